/*
 * Checks the rules beneath the screens by calling presenters, configs, storage and level
 * controllers directly, then reads the results back from presenters or from a restarted game.
 * GameMathTests needs no running game, while each RulesTests test inherits GameTest's fresh boot
 * and calls Boot again where a value must survive a restart. Several tests edit loaded config
 * objects in place with JsonConvert.PopulateObject, which sets only the fields named in the JSON
 * and leaves the rest as loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Velrezo;
using Xunit;

namespace Girl.Tests
{
    public class GameMathTests
    {
        /// <summary>
        /// Digits are grouped in fours from the right, with 万 after the second group and 亿 after
        /// the third; an all-zero group is dropped and a group's leading zeros are not shown:
        /// 123450006 splits as 1|2345|0006 and gives 1亿2345万6.
        /// </summary>
        [Theory]
        [InlineData("9999", "9999")]
        [InlineData("12345", "1万2345")]
        [InlineData("50000", "5万")]
        [InlineData("10005", "1万5")]
        [InlineData("12345678", "1234万5678")]
        [InlineData("100000000", "1亿")]
        [InlineData("123450006", "1亿2345万6")]
        [InlineData("1000012345", "10亿1万2345")]
        public void EaseExeToStr_groups_digits_in_yi_and_wan_dropping_zero_groups(string digits, string shown)
        {
            Assert.Equal(shown, GameMath.EaseExeToStr(digits));
        }
    }

    /// <summary>The rules the jobs rest on, run inside a started game.</summary>
    public class RulesTests : GameTest
    {
        /// <summary>
        /// The last column is the value after adding 150 to 0: Start and Life have no cap, while
        /// the role stats stop at 100.
        /// </summary>
        [Theory]
        [InlineData("Start", 1000, 150)]
        [InlineData("Life", 10, 150)]
        [InlineData("Stamina", 100, 100)]
        [InlineData("EQ", 10, 100)]
        [InlineData("Charm", 10, 100)]
        [InlineData("Love", 10, 100)]
        [InlineData("IQ", 10, 100)]
        public void TryAdd_refuses_zero_and_going_below_zero_and_clamps_role_stats_at_100(string stat, int start, int after150)
        {
            var p = Presenter<PlayerPresenter>();
            // Turns each TryAdd into a function returning result and error together, so one body
            // covers all seven stats.
            Func<int, (bool, string)> add = stat switch
            {
                "Start" => v => (p.TryAddStart(v, out var e), e),
                "Life" => v => (p.TryAddLife(v, out var e), e),
                "Stamina" => v => (p.TryAddStamina(v, out var e), e),
                "EQ" => v => (p.TryAddEQ(v, out var e), e),
                "Charm" => v => (p.TryAddCharm(v, out var e), e),
                "Love" => v => (p.TryAddLove(v, out var e), e),
                _ => v => (p.TryAddIQ(v, out var e), e),
            };
            // Fetches the presenter on every call, so the read after Boot comes from the restarted
            // game.
            int Get()
            {
                var q = Presenter<PlayerPresenter>();
                return stat switch
                {
                    "Start" => q.GetStart(), "Life" => q.GetLife(), "Stamina" => q.GetStamina(),
                    "EQ" => q.GetEQ(), "Charm" => q.GetCharm(), "Love" => q.GetLove(), _ => q.GetIQ(),
                };
            }
            Assert.Equal((false, ""), add(0));
            // For Start at 1000: −1001 is refused with a message and the value kept, −1000 gives
            // 0, +150 gives 150; for IQ at 10, +150 from 0 gives 100.
            var (ok, error) = add(-start - 1);
            Assert.False(ok);
            Assert.NotEmpty(error);
            Assert.Equal(start, Get());
            Assert.True(add(-start).Item1);
            Assert.Equal(0, Get());
            Assert.True(add(150).Item1);
            Assert.Equal(after150, Get());
            Boot();
            Assert.Equal(after150, Get());
        }

        /// <summary>
        /// Publishes each task trigger's event with null arguments; the keys are the Trigger names
        /// of the daily task configs, as the cycle test looks them up by conf.Trigger.
        /// </summary>
        static readonly Dictionary<string, Action> Fire = new Dictionary<string, Action>
        {
            ["GetStudyReward"] = () => Game.EventManager.Publish<GetStudyReward>(null),
            ["GetHouseworkReward"] = () => Game.EventManager.Publish<GetHouseworkReward>(null),
            ["PassAnyLevel"] = () => Game.EventManager.Publish<PassLevelEventArgs>(null),
            ["UpgradeApprearance"] = () => Game.EventManager.Publish<EquipUpgradeEventArgs>(null),
            ["GetBonusReward"] = () => Game.EventManager.Publish<GetBonusEventArgs>(null),
            ["UpgradeFurniture"] = () => Game.EventManager.Publish<FurnitureUpgradeEventArgs>(null),
        };

        static TaskDef Current() => Presenter<TaskPresenter>().TaskInfo.Value.DailyTasksLst[0];

        [Fact]
        public void A_task_counts_only_its_own_event_up_to_its_count_and_pays_only_when_done()
        {
            var tasks = Presenter<TaskPresenter>();
            // A housework event does not count for task 1, the study task.
            Fire["GetHouseworkReward"]();
            Assert.Equal((1, 0), (Current().Id, Current().Count));
            Assert.False(tasks.TryGetTaskReward(1, false, out var error));
            Assert.Equal("任务未完成", error);
            // Claiming a task that is not the current one fails with a different error.
            Assert.False(tasks.TryGetTaskReward(2, false, out error));
            Assert.Equal("任务数据错误", error);
            Fire["GetStudyReward"]();
            Fire["GetStudyReward"]();
            // The second study event is not counted past the task's count of 1.
            Assert.Equal(1, Current().Count);
            Assert.True(tasks.TryGetTaskReward(1, false, out _));
            // Events pay no stars themselves, so 1020 is 1000 plus the task's 20.
            Assert.Equal(1020, Presenter<PlayerPresenter>().GetStart());
            // A study event after the move to task 2 leaves its count at 0; the housework event
            // then counts, and the count survives the restart.
            Fire["GetStudyReward"]();
            Assert.Equal((2, 0), (Current().Id, Current().Count));
            Fire["GetHouseworkReward"]();
            Boot();
            Assert.Equal((2, 1), (Current().Id, Current().Count));
        }

        [Fact]
        public void The_task_cycle_wraps_to_the_first_task_with_a_reward_5_higher_and_tripled_by_an_ad()
        {
            var tasks = Presenter<TaskPresenter>();
            var player = Presenter<PlayerPresenter>();
            // Completes and claims every configured task in order; 1000 plus their rewards gives
            // 1150.
            foreach (var conf in tasks.DailyTaskConfDatas)
            {
                Assert.Equal(conf.Id, Current().Id);
                Fire[conf.Trigger]();
                Assert.True(tasks.TryGetTaskReward(conf.Id, false, out _));
            }
            Assert.Equal(1150, player.GetStart());
            // After the last task the list wraps to task 1 and Circle becomes 1.
            Assert.Equal((1, 1), (Current().Id, tasks.TaskInfo.Value.Circle));
            Fire["GetStudyReward"]();
            Assert.True(tasks.TryGetTaskReward(1, true, out _));
            // With the ad the wrapped task pays 75: three times 25, its first-cycle 20 raised by
            // 5.
            Assert.Equal(1150 + 75, player.GetStart());
            tasks.ResetTaskData();
            Assert.Equal((1, 0, 0), (Current().Id, Current().Count, tasks.TaskInfo.Value.Circle));
        }

        /// <summary>
        /// Each row is EQ, Charm, Love, IQ, whether level 1's first ending was reached, and the
        /// ending expected. Row 4 shows ending 4 outranking ending 3, whose IQ 40 also holds there,
        /// and the last row shows that Love 20 without the passed level falls back to ending 1.
        /// </summary>
        [Theory]
        [InlineData(10, 10, 10, 10, false, 1)]
        [InlineData(30, 30, 10, 10, false, 2)]
        [InlineData(30, 10, 10, 40, false, 3)]
        [InlineData(10, 10, 20, 40, true, 4)]
        [InlineData(10, 10, 20, 10, false, 1)]
        public void The_game_ends_on_the_highest_priority_ending_whose_conditions_all_hold(int eq, int charm, int love, int iq, bool passed, int ending)
        {
            var role = Presenter<PlayerPresenter>().RoleInfo;
            (role.Value.EQ, role.Value.Charm, role.Value.Love, role.Value.IQ) = (eq, charm, love, iq);
            role.Save();
            // Ending[0] of the first level's data marks its first ending as reached.
            Presenter<HomePresenter>().LevelDatas[0].Ending[0] = passed;
            Presenter<GameEndPresenter>().GameEnding();
            var book = Presenter<PlayerPresenter>().PlayerInfo.Value.EndingBook;
            Assert.Equal(new[] { ending }, book.Keys);
            // The book keeps the final stats under the ending id, in EQ, Charm, Love, IQ order.
            Assert.Equal(new[] { eq, charm, love, iq }, book[ending]);
        }

        [Theory]
        [InlineData(2, "{\"Conditions\":\"EQClamp(30,100)&CharmClamp(30,100)\"}")]
        [InlineData(1, "{\"Priority\":-1}")]
        public void An_ending_needs_every_part_joined_by_and_and_may_rank_below_zero(int id, string change)
        {
            var role = Presenter<PlayerPresenter>().RoleInfo;
            (role.Value.EQ, role.Value.Charm) = (30, 10);
            role.Save();
            var endings = Presenter<GameEndPresenter>();
            // First row: ending 2 now needs both EQ and Charm in 30 to 100, and Charm 10 fails the
            // second part. Second row: ending 1 ranked at −1 is still the one chosen. Both rows
            // end on ending 1.
            JsonConvert.PopulateObject(change, endings.EndingConfs.Single(e => e.Id == id));
            endings.GameEnding();
            Assert.Equal(new[] { 1 }, Presenter<PlayerPresenter>().PlayerInfo.Value.EndingBook.Keys);
        }

        [Theory]
        [InlineData("S>=100", true)]
        [InlineData("S>100", false)]
        [InlineData("E=11", true)]
        [InlineData("C<12", false)]
        [InlineData("C<=12", true)]
        [InlineData("L!=13", false)]
        [InlineData("Q>13", true)]
        [InlineData("Q>=9999", false)]
        [InlineData("E==11", false)]
        public void A_choice_condition_compares_the_stat_its_letter_names(string condition, bool holds)
        {
            var role = Presenter<PlayerPresenter>().RoleInfo.Value;
            (role.EQ, role.Charm, role.Love, role.IQ) = (11, 12, 13, 14);
            // Takes the first choice controller in the level prefab, inactive ones included, only
            // to call Check.
            var choice = Player.Instantiate("Levels/Level1.prefab").GetComponentInChildren<ConversationItemController>(true);
            Assert.Equal(holds, choice.Check(condition));
        }

        [Fact]
        public void A_level_that_fails_to_load_leaves_the_next_play_allowed()
        {
            var home = Presenter<HomePresenter>();
            var conf = home.levelsConf[0];
            var asset = conf.LevelAsset;
            // Points the level at an asset path that does not load; TryGotoPlay still accepts it.
            JsonConvert.PopulateObject("{\"LevelAsset\":\"Levels/Missing.prefab\"}", conf);
            Assert.True(home.TryGotoPlay(conf.Id, null, out _));
            Player.Run(0.5f);
            // Restores the path from an anonymous object, so only LevelAsset changes; the next
            // play must then be accepted, with the error as the assert message.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(new { LevelAsset = asset }), conf);
            Assert.True(home.TryGotoPlay(conf.Id, null, out var error), error);
        }

        [Fact]
        public void An_ending_step_run_again_completes_only_the_new_run()
        {
            var ending = Player.Instantiate("Levels/Level1.prefab").GetComponentInChildren<EndingItemController>(true);
            int first = 0, second = 0;
            ending.RunAction(() => first++);
            // Starting the step a second time replaces its completion callback, so closing runs
            // only the second one.
            ending.RunAction(() => second++);
            ending.closeBtn.onClick.Invoke();
            Assert.Equal((0, 1), (first, second));
        }

        [Fact]
        public void A_chat_line_names_its_speaker_by_the_whole_icon_name()
        {
            var level = Player.Instantiate("Levels/Level1.prefab");
            // The level is activated before the chat item runs its step.
            level.SetActive(true);
            var chat = level.GetComponentInChildren<ChatItemControler>(true);
            chat.speakerIcon = new Sprite { name = "Xiaoming" };
            chat.RunAction(null);
            // The speaker label shows the icon's whole name.
            Assert.Equal("Xiaoming", chat.transform.Find("SpeakerName").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void GlobalConf_reads_a_row_into_its_class_once_and_gives_null_without_a_row()
        {
            var conf = Game.ConfigManager.Get<GlobalConf>();
            var c = conf.GetData<ConstantsConfig>();
            // The config values the jobs rely on: 1000 stars, 10 lives, 1- and 2-minute cooldowns
            // paying 20 and 30, and 25 stamina to buy a car.
            Assert.Equal((1000, 10, 1, 2, 20, 30, 25), (c.Start, c.Life, c.StudyInterval, c.HouseworkInterval, c.GetStudy, c.GetHousework, c.BuyCarNeedStamina));
            // The second call returns the same object, so a row is read into its class only once.
            Assert.Same(c, conf.GetData<ConstantsConfig>());
            var r = conf.GetData<RoleConfig>();
            Assert.Equal((100, 10, 2001, 101, 104), (r.Stamina, r.IQ, r.ClothId, r.BedId, r.ClockId));
            Assert.Null(conf.GetData<PlayerInfo>());
        }

        /// <summary>
        /// The JSON of each stored item in a fixed order, so two snapshots compare element by
        /// element.
        /// </summary>
        static string[] Saved() => new[]
        {
            Game.StorageManager.GetOrCreate<PlayerInfo>().ToJson(), Game.StorageManager.GetOrCreate<RoleInfo>().ToJson(),
            Game.StorageManager.GetOrCreate<BonusInfo>().ToJson(), Game.StorageManager.GetOrCreate<TaskInfo>().ToJson(),
            Game.StorageManager.GetOrCreate<LevelInfo>().ToJson(), Game.StorageManager.GetOrCreate<FurnitureInfo>().ToJson(),
            Game.StorageManager.GetOrCreate<BuyCarInfo>().ToJson(), Game.StorageManager.GetOrCreate<TradeInfo>().ToJson(),
        };

        [Fact]
        public void The_daily_ad_limits_reset_once_on_the_first_launch_of_a_new_day()
        {
            var info = Presenter<PlayerPresenter>().PlayerInfo;
            // A stored Today of yesterday makes the next Boot the first launch of a new day.
            info.Value.Today = DateTime.Now.AddDays(-1);
            info.Value.AdLifeLimit = 3;
            info.Save();
            Boot();
            info = Presenter<PlayerPresenter>().PlayerInfo;
            Assert.Equal(0, info.Value.AdLifeLimit);
            info.Value.AdLifeLimit = 3;
            info.Save();
            // A second launch on the same day keeps the limit, so the reset also moved Today
            // forward.
            Boot();
            Assert.Equal(3, Presenter<PlayerPresenter>().PlayerInfo.Value.AdLifeLimit);
        }

        [Fact]
        public void Storage_knows_its_tables_and_a_stored_key_is_read_back()
        {
            Assert.True(Game.StorageManager.Exists("PlayerInfo"));
            Assert.False(Game.StorageManager.Exists("NeverMade"));
            // The key's JSON is written to PlayerPrefs directly; Save, then a new item on the same
            // key, reads back GameDay 3.
            PlayerPrefs.SetString("Local", JsonConvert.SerializeObject(new PlayerInfo { GameDay = 3 }, LocalStorageItem<PlayerInfo>.SerializerSettings));
            new LocalStorageItem<PlayerInfo>("Local").Save();
            Assert.Equal(3, new LocalStorageItem<PlayerInfo>("Local").Value.GameDay);
        }

        [Fact]
        public void Everything_saved_comes_back_after_a_restart()
        {
            var player = Presenter<PlayerPresenter>();
            // Changes every stored item through its presenter: study and its task reward, EQ,
            // stamina and a new day, an ending book entry, level 1's first ending, and a started
            // car game.
            Click("UIManager/MainUI/studyBtn");
            Presenter<TaskPresenter>().TryGetTaskReward(1, false, out _);
            player.TryAddEQ(7, out _);
            player.TryAddStamina(-50, out _);
            player.TryAddGameDay(out _);
            player.PlayerInfo.Value.EndingBook[2] = new List<int> { 1, 2, 3, 4 };
            player.PlayerInfo.Save();
            var home = Presenter<HomePresenter>();
            home.CurrLevelId = 1;
            home.OnEnding(0);
            Presenter<BuyCarPresenter>().TryStartGame();
            Player.Run(0.5f);
            var before = Saved();
            Boot();
            Assert.Equal(before, Saved());
            Assert.Equal("变成妹子第2天", Text("UIManager/ResourceUI/titleText"));
            // 1090 = 1000 + 20 for study + 20 for the task reward + 50 for level 1's first ending.
            Assert.Equal("1090", Text("UIManager/ResourceUI/startButton/startText"));
        }
    }
}
