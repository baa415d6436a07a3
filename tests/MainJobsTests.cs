/*
 * Drives the game through its screens by tapping nodes found by their hierarchy path, reading the
 * shown texts, sprites and active flags, and reaching into presenters only to set up state a
 * player could not reach quickly. Each test starts from the fresh save the GameTest constructor
 * boots, and many call Boot again on the same save folder to prove what survived a restart, then
 * fetch presenters and their info objects again. Expected star totals are sums of the rewards
 * earned along the way, counted from the seeded 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Girl.Tests
{
    /// <summary>Jobs 1 to 11: taps through the screens as a player would, then the saved state.</summary>
    public class MainJobsTests : GameTest
    {
        const string Main = "UIManager/MainUI/";
        /// <summary>
        /// Nodes of the running level's script exist here only while Level1(Clone) is open under
        /// Home; Job09 shows it removed after the success button.
        /// </summary>
        const string Level = "UIManager/Home/Level1(Clone)/ScriptManager/Content/";

        /// <summary>
        /// Reads only the first tip, so the tests call it right after the tap that should warn.
        /// </summary>
        static string Warning() => Text("UIManager/WarnningPopupUI/panel/tips(Clone)/Text");

        /// <summary>The shown children of a node whose names start with prefix, in order.</summary>
        static List<GameObject> Items(string path, string prefix) => Rows(path).Where(g => g.name.StartsWith(prefix)).ToList();

        /// <summary>
        /// A day can only end at stamina 50 or less (Job05), and each new day refills stamina to
        /// 100, so every call first spends 50 to let the next-day tap go through.
        /// </summary>
        void NextDay()
        {
            Presenter<PlayerPresenter>().TryAddStamina(-50, out _);
            Click(Main + "nextDayBtn");
        }

        [Fact]
        public void Job01_start_opens_the_main_screen_on_a_save_seeded_from_the_configs()
        {
            // Boot already waited for the preloader to hide, but its last text still reads full
            // progress.
            Assert.Equal("100%", Text("Game(Clone)/Preloader/Percent"));
            Assert.True(Game.Initialized);
            foreach (var ui in new[] { "MainUI", "ClosetUI", "ResourceUI", "PlayerStatusUI", "PlayerRole", "PlayerDecoration" })
                Assert.True(Active("UIManager/" + ui), ui);
            Assert.Equal("连衣裙", Text("UIManager/ClosetUI/closetContent/equipItem(Clone)/ItemName"));
            Assert.Equal("变成妹子第1天", Text("UIManager/ResourceUI/titleText"));
            Assert.Equal("1000", Stars());
            Assert.Equal("10", Text("UIManager/ResourceUI/lifeButton/lifeText"));
            Assert.Equal("100", Text("UIManager/PlayerStatusUI/staminaSlider/staminaText"));
            Assert.Equal(10, Presenter<PlayerPresenter>().GetIQ());
            Assert.StartsWith("cloth_school", Find("UIManager/PlayerRole/player/cloth").GetComponent<Image>().sprite.name);
            Assert.StartsWith("bed_1", Find("UIManager/PlayerDecoration/bedroomBtn/bed").GetComponent<Image>().sprite.name);
            var role = Presenter<PlayerPresenter>().RoleInfo.Value;
            Assert.Equal((100, 10, 2001), (role.Stamina, role.EQ, role.ClothEquip.Id));
            // Cloth 2001 and bed 101 are RoleConfig's ClothId and BedId, as RulesTests reads them.
            Assert.Equal(101, Presenter<DecoratePresenter>().FurnitureInfo.Value.Bed.Id);
        }

        [Fact]
        public void Job02_the_guide_tells_six_lines_then_never_again()
        {
            var lines = new List<string>();
            for (int i = 0; i < 6; i++)
            {
                lines.Add(Text("UIManager/GuideUI/nextClick/dialog"));
                Click("UIManager/GuideUI/nextClick");
            }
            Assert.Equal("一觉醒来，竟然变成漂亮妹子！", lines[0]);
            // Six distinct lines show that each tap advances the dialog instead of repeating a
            // line.
            Assert.Equal(6, lines.Distinct().Count());
            Assert.False(Active("UIManager/GuideUI"));
            Boot();
            // After a restart the guide is not created at all, so the lookup gives null rather
            // than an inactive node.
            Assert.Null(Find("UIManager").transform.Find("GuideUI"));
        }

        /// <summary>
        /// Each row is a button, the stars it pays and its cooldown in minutes, matching GetStudy
        /// 20, GetHousework 30, StudyInterval 1 and HouseworkInterval 2 in ConstantsConfig.
        /// </summary>
        [Theory]
        [InlineData("studyBtn", 20, 1)]
        [InlineData("houseworkBtn", 30, 2)]
        public void Job03_04_a_ready_tap_gives_stars_then_cools_down(string btn, int stars, int minutes)
        {
            var info = Presenter<BonusPresenter>().BonusInfo;
            // The local function captures the variable info, so it still reads the right object
            // after info is fetched again below.
            DateTime Ready() => btn == "studyBtn" ? info.Value.Study : info.Value.Housework;
            Assert.Equal(stars.ToString(), Text(Main + btn + "/Image/Count"));
            Click(Main + btn);
            // This second tap lands inside the cooldown, so the total below counts one tap only:
            // 1000 + 20 for study.
            Click(Main + btn);
            Assert.Equal((1000 + stars).ToString(), Stars());
            // The ready time is the tap time plus the interval; the 0.1-minute slack covers the
            // time the taps and frame runs took.
            Assert.InRange((Ready() - DateTime.Now).TotalMinutes, minutes - 0.1, minutes);
            Boot();
            // The cooldown was saved, so after the restart the button still shows Disable instead
            // of the count.
            Assert.True(Active(Main + btn + "/Disable"));
            Assert.False(Active(Main + btn + "/Image"));
            info = Presenter<BonusPresenter>().BonusInfo;
            // Setting the ready time to now and saving ends the cooldown without waiting; the
            // second of frames that follows lets the view pick it up.
            if (btn == "studyBtn")
                info.Value.Study = DateTime.Now;
            else
                info.Value.Housework = DateTime.Now;
            info.Save();
            Player.Run(1f);
            Assert.True(Active(Main + btn + "/Image"));
            Click(Main + btn);
            // Second paid tap: 1000 + 2 × 20 = 1040 for study, 1000 + 2 × 30 = 1060 for housework.
            Assert.Equal((1000 + 2 * stars).ToString(), Stars());
        }

        [Fact]
        public void Job05_next_day_only_at_stamina_50_or_less()
        {
            Click(Main + "nextDayBtn");
            Assert.Equal("体力低于50方可进入下一天", Warning());
            // At full stamina neither the next-day red dot nor the bonus flare shows.
            Assert.False(Dot(Find(Main + "nextDayBtn")));
            Assert.False(Active(Main + "bonusBtn/flear"));
            Presenter<PlayerPresenter>().TryAddStamina(-50, out _);
            // A second of frames lets the red dot follow the stamina change.
            Player.Run(1f);
            Assert.True(Dot(Find(Main + "nextDayBtn")));
            Click(Main + "nextDayBtn");
            Assert.Equal("变成妹子第2天", Text("UIManager/ResourceUI/titleText"));
            // RemainDay reads 7 on day 1 (Job11), so day 2 leaves 6.
            Assert.Equal("6", Text(Main + "nextDayBtn/RemainDay"));
            Assert.Equal("100", Text("UIManager/PlayerStatusUI/staminaSlider/staminaText"));
            Assert.True(Active(Main + "bonusBtn/flear"));
            // The day count and the bonus flare both survive a restart.
            Boot();
            Assert.Equal("6", Text(Main + "nextDayBtn/RemainDay"));
            Assert.True(Active(Main + "bonusBtn/flear"));
        }

        [Fact]
        public void Job06_the_table_bonus_comes_with_a_new_day_plain_or_tripled_by_an_ad()
        {
            Click(Main + "bonusBtn");
            Assert.Equal("110", Text("UIManager/BonusUI/rewardCount"));
            // Day 1 has nothing to claim, though its amount is shown.
            Click("UIManager/BonusUI/getRewardBtn");
            Assert.Equal("今天没有奖励可以领取", Warning());
            NextDay();
            Click(Main + "bonusBtn");
            // The shown reward grows by 10 a day: 110 on day 1, 120 on day 2.
            Assert.Equal("120", Text("UIManager/BonusUI/rewardCount"));
            Click("UIManager/BonusUI/getRewardBtn");
            Assert.Equal("1120", Stars());
            Assert.False(Active(Main + "bonusBtn/flear"));
            // Once claimed, the flare goes and bonusDisable shows until a new day.
            Assert.True(Active(Main + "bonusBtn/bonusDisable"));
            NextDay();
            Click(Main + "bonusBtn");
            Click("UIManager/BonusUI/adRewardBtn");
            // Three seconds of frames let the ad finish; 1510 = 1120 + 390, three times the day-3
            // reward of 130 that the 10-a-day step gives.
            Player.Run(3f);
            Assert.Equal("1510", Stars());
            Assert.False(Presenter<BonusPresenter>().BonusInfo.Value.haveBonus);
        }

        [Fact]
        public void Job07_the_daily_mission_counts_pays_and_moves_on()
        {
            Assert.Equal("学习1次", Text(Main + "missionBtn/missionContent"));
            Click(Main + "missionBtn");
            Assert.Equal("20", Text("UIManager/MissionUI/rewardCount"));
            // With the mission not done, the claim button shows its Disable overlay and the tap is
            // refused with a warning.
            Assert.True(Active("UIManager/MissionUI/getRewardBtn/Disable"));
            Click("UIManager/MissionUI/getRewardBtn");
            Assert.Equal("任务未完成", Warning());
            Click("UIManager/MissionUI/closeBtn");
            // Study pays 20 stars and counts toward the mission, so the status and red dot flip.
            Click(Main + "studyBtn");
            Assert.Equal("已完成", Text(Main + "missionBtn/missionStatus"));
            Assert.True(Active(Main + "missionBtn/RedDot"));
            Click(Main + "missionBtn");
            Assert.True(Active("UIManager/MissionUI/finish"));
            Click("UIManager/MissionUI/getRewardBtn");
            // 1040 = 1000 + 20 from study + the mission's 20.
            Assert.Equal("1040", Stars());
            // Claiming moves the popup, still open, to the next daily mission: housework once.
            Assert.Equal("做家务1次", Text("UIManager/MissionUI/missionText"));
            Assert.Equal("未完成", Text(Main + "missionBtn/missionStatus"));
            Click(Main + "houseworkBtn");
            Click("UIManager/MissionUI/adRewardBtn");
            Player.Run(3f);
            // 1130 = 1070 after the housework tap's 30, plus 60 from the ad claim of this mission.
            Assert.Equal("1130", Stars());
            Boot();
            // After the ad claim and a restart, the main screen already names the third mission.
            Assert.Equal("完成任意关卡1次", Text(Main + "missionBtn/missionContent"));
        }

        [Fact]
        public void Job08_the_level_list_shows_titles_endings_locks_and_red_dots()
        {
            // A second of frames lets the red dot on homeBtn appear.
            Player.Run(1f);
            Assert.True(Dot(Find(Main + "homeBtn")));
            Click(Main + "homeBtn");
            var items = Items("UIManager/Home/levelScrollView/content", "levelItem");
            Assert.Equal(2, items.Count);
            string T(int i, string name) => items[i].transform.Find(name).GetComponent<Text>().text;
            // EndingCount is reached endings over the level's endings.
            Assert.Equal(("第1关", "舞会邀请", "0/2", "50"), (T(0, "LevelNum"), T(0, "LevelTitle"), T(0, "EndingCount"), T(0, "RewardCount")));
            Assert.Equal(("第2关", "舞会之后", "0/1"), (T(1, "LevelNum"), T(1, "LevelTitle"), T(1, "EndingCount")));
            Button Start(int i) => items[i].transform.Find("StartBtn").GetComponent<Button>();
            Assert.True(Start(0).interactable);
            // Level 2 stays locked until level 1 has a reached ending (Job09).
            Assert.False(Start(1).interactable);
            Assert.True(Start(0).transform.Find("RedDot(Clone)").gameObject.activeSelf);
            Assert.False(Start(1).transform.Find("RedDot(Clone)").gameObject.activeSelf);
            Assert.False(items[0].transform.Find("Mask").gameObject.activeSelf);
            // Tapping the locked start passes Tap's shown check but spends no heart: lives stay at
            // 10.
            Tap(Start(1).gameObject);
            Assert.Equal("10", Text("UIManager/ResourceUI/lifeButton/lifeText"));
        }

        /// <summary>
        /// Replays level 1 from the level list: start it, let the script reach its popup, confirm,
        /// pick the choice at that index and tap through to the named ending. Each call costs one
        /// heart.
        /// </summary>
        void PlayLevel1(int choice, string ending)
        {
            Tap(Items("UIManager/Home/levelScrollView/content", "levelItem")[0].transform.Find("StartBtn").gameObject);
            // The extra half second lets the script show its chat lines and popup before OK is
            // tapped.
            Player.Run(0.5f);
            Click(Level + "Popup/OkBtn");
            Tap(Items(Level + "Choice", "Item")[choice]);
            Click(Level + ending + "/EndDialog");
        }

        [Fact]
        public void Job09_a_level_costs_a_heart_runs_its_script_and_grants_its_ending_once()
        {
            Click(Main + "homeBtn");
            Tap(Items("UIManager/Home/levelScrollView/content", "levelItem")[0].transform.Find("StartBtn").gameObject);
            Player.Run(0.5f);
            // Starting a level spends one of the 10 hearts.
            Assert.Equal("9", Text("UIManager/ResourceUI/lifeButton/lifeText"));
            Assert.Equal("周末一起去参加舞会吗？", Text(Level + "Chat1/ChatBox/ChatText"));
            Assert.Equal("小美发来了一张舞会邀请函", Text(Level + "Chat2/SystemText"));
            Assert.Equal("舞会今晚八点开始，记得打扮一下哦！", Text(Level + "Popup/Content"));
            // Choices stay hidden until the popup is confirmed.
            Assert.False(Active(Level + "Choice"));
            Click(Level + "Popup/OkBtn");
            var choices = Items(Level + "Choice", "Item");
            Assert.Equal(3, choices.Count);
            Assert.Equal("<color=#ECC606>+50</color>", choices[0].transform.Find("RewardImg/RewardText").GetComponent<Text>().text);
            Assert.True(choices[1].GetComponent<Button>().interactable);
            Assert.False(choices[2].GetComponent<Button>().interactable);
            Tap(choices[0]);
            Assert.Equal("好呀，我一定去！", Text(Level + "ChatItem(Clone)/ChatBox/ChatText"));
            Click(Level + "Ending1/EndDialog");
            Assert.Equal("星星+50 情商+5 魅力+5 好感+10 知识+5", Text(Level + "Ending1/Score/RewardText"));
            Assert.True(Active(Level + "Ending1/Score/SuccessBtn"));
            Assert.False(Active(Level + "Ending1/Score/FailBtn"));
            // The ending's +50 stars are paid when the ending shows, before Success is tapped:
            // 1000 + 50.
            Assert.Equal("1050", Stars());
            Click(Level + "Ending1/Score/SuccessBtn");
            Assert.Null(Find("UIManager/Home").transform.Find("Level1(Clone)"));
            var items = Items("UIManager/Home/levelScrollView/content", "levelItem");
            Assert.Equal("1/2", items[0].transform.Find("EndingCount").GetComponent<Text>().text);
            // One reached ending is enough to unlock level 2.
            Assert.True(items[1].transform.Find("StartBtn").GetComponent<Button>().interactable);

            // Second run: choice 1 leads to Ending2, a failed ending that shows FailBtn instead of
            // SuccessBtn.
            PlayLevel1(1, "Ending2");
            Assert.True(Active(Level + "Ending2/Score/FailBtn"));
            Assert.False(Active(Level + "Ending2/Score/SuccessBtn"));
            Click(Level + "Ending2/Score/FailBtn");
            PlayLevel1(0, "Ending1");
            // Third run, back to the already reached Ending1: no reward text, no stars (still
            // 1050) and the fail button. Three plays cost three hearts, so 10 − 3 = 7.
            Assert.Equal("", Text(Level + "Ending1/Score/RewardText"));
            Assert.False(Active(Level + "Ending1/Score/SuccessBtn"));
            Assert.True(Active(Level + "Ending1/Score/FailBtn"));
            Assert.Equal("1050", Stars());
            Assert.Equal("7", Text("UIManager/ResourceUI/lifeButton/lifeText"));
            Click(Level + "Ending1/Score/CloseBtn");
            Boot();
            // MaxLevelId 2 records level 2 as open; Ending[0] of the first level is the reached
            // Ending1.
            Assert.Equal(2, Presenter<HomePresenter>().MaxLevelId);
            Assert.True(Presenter<HomePresenter>().LevelDatas[0].Ending[0]);
        }

        [Fact]
        public void Job10_the_gallery_lists_reached_endings_first_with_their_stats()
        {
            var player = Presenter<PlayerPresenter>().PlayerInfo;
            // Writes ending 3 into the book directly, its stats in EQ, Charm, Love, IQ order,
            // which is the order the gallery row shows them.
            player.Value.EndingBook[3] = new List<int> { 31, 32, 33, 44 };
            player.Save();
            Click(Main + "endingBtn");
            // Opening the gallery leaves the ending detail panel hidden.
            Assert.False(Active("UIManager/EndingUI/ending"));
            var items = Items("UIManager/EndingUI/endingScrollView/content", "endingItem");
            string T(int i, string name) => items[i].transform.Find(name).GetComponent<Text>().text;
            Assert.Equal(4, items.Count);
            Assert.Equal(("学霸少女", "情商: 31", "魅力: 32", "好感: 33", "知识: 44"),
                (T(0, "EndingName"), T(0, "EQText"), T(0, "CharmText"), T(0, "LoveText"), T(0, "IQText")));
            Assert.False(items[0].transform.Find("Mask").gameObject.activeSelf);
            // Reached endings come first; the unreached ones follow, each under its Mask.
            Assert.Equal(new[] { "平凡的一周", "人见人爱", "甜蜜恋爱" }, items.Skip(1).Select(i => i.transform.Find("EndingName").GetComponent<Text>().text));
            Assert.All(items.Skip(1), i => Assert.True(i.transform.Find("Mask").gameObject.activeSelf));
        }

        [Fact]
        public void Job11_after_day_7_the_game_ends_saves_the_ending_and_starts_again()
        {
            // IQ 10 + 30 = 40 leads to the ending checked below.
            Presenter<PlayerPresenter>().TryAddIQ(30, out _);
            // Study adds 20 stars; the total stays 1020 after the week restarts, while stats go
            // back to their seeds.
            Click(Main + "studyBtn");
            // Seven NextDay calls run past day 7 and end the game.
            for (int day = 1; day <= 7; day++)
                NextDay();
            Assert.True(Active("UIManager/EndingUI/ending"));
            Assert.Equal("学霸少女", Text("UIManager/EndingUI/ending/endingTitle"));
            Assert.Equal("知识: 40", Text("UIManager/EndingUI/ending/IQCount"));
            Assert.Equal("情商: 10", Text("UIManager/EndingUI/ending/EQCount"));
            // The week restarts at once, before resetBtn is tapped: day 1, 7 days left, no bonus
            // flare, IQ back to 10.
            Assert.Equal("变成妹子第1天", Text("UIManager/ResourceUI/titleText"));
            Assert.Equal("7", Text(Main + "nextDayBtn/RemainDay"));
            Assert.False(Active(Main + "bonusBtn/flear"));
            Assert.Equal(10, Presenter<PlayerPresenter>().GetIQ());
            Assert.Equal("1020", Stars());
            Player.Run(1f);
            // Much less than the one-minute study cooldown has run since the tap, so the shown
            // Image means the end of the game cleared it.
            Assert.True(Active(Main + "studyBtn/Image"));
            Click("UIManager/EndingUI/ending/resetBtn");
            Assert.False(Active("UIManager/EndingUI"));
            Boot();
            var player = Presenter<PlayerPresenter>().PlayerInfo.Value;
            Assert.True(player.isPassGame);
            // Only the ending just reached is in the book, and it is kept across the restart along
            // with isPassGame.
            Assert.Equal(new[] { 3 }, player.EndingBook.Keys);
            Assert.Equal(1, player.GameDay);
        }
    }
}
