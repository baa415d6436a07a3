/*
 * Plays side features of the game through clicks and taps on scene objects found by hierarchy
 * path, then checks the texts, sprites, audio sources and saved info objects that result. Star and
 * stamina readouts carry over from step to step, so each assertion depends on the costs already
 * paid earlier in the same test. Player.Run advances game time so that timed effects, ad rewards
 * and coroutines can finish before the next check. Boot restarts the game, which lets later
 * asserts show that saved state is read back. The last test runs three loading coroutines and
 * reads the dialogue files they write into a folder that it deletes afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Velrezo;
using Xunit;

namespace Girl.Tests
{
    /// <summary>Jobs 12 to 22, each through the taps a player (or a caller) makes.</summary>
    public class SideJobsTests : GameTest
    {
        /// <summary>
        /// Upgrading the dress takes stars from 1000 to 750 and stamina to 98. Reaching level 2
        /// meets the shoe's condition of any clothing at level 2, so the shoe turns buyable for 100
        /// stars, leaving 650. Tapping a worn item a second time opens its colour series, and
        /// picking the pink variant swaps the cloth sprite. The saved role then has 2003 equipped,
        /// with 2003 as the dress's series at level 2.
        /// </summary>
        [Fact]
        public void Job12_closet_outfits_upgrade_unlock_buy_wear_and_series()
        {
            // The dress row is fetched once and reused, so the later taps act on the same row
            // object after each refresh.
            var dress = Row(Closet, "连衣裙");
            Assert.Equal("通关第1关解锁", Text(Row(Closet, "晚礼服"), "Locked/Condition"));
            Assert.Equal("任意服装升到2级解锁", Text(Row(Closet, "小白鞋"), "Locked/Condition"));
            Tap(dress, "Unlocked");
            Assert.Equal(("2级", "750", "98"), (Text(dress, "ItemLv"), Stars(), Stamina()));
            var shoe = Row(Closet, "小白鞋");
            Assert.Equal(("<color=#3CCE56>点击购买</color>", "100"), (Text(shoe, "useText"), Text(shoe, "Unlocked/Price")));
            Tap(shoe, "Unlocked");
            Assert.Equal("650", Stars());
            Tap(dress);
            Assert.Equal("<color=#D55AF8>点击换色</color>", Text(dress, "useText"));
            Assert.Equal("cloth_dress", Sprite("UIManager/PlayerRole/player/cloth"));
            Tap(dress);
            Tap(Row(Series, "cloth_dress_pink"));
            Assert.Equal("cloth_dress_pink", Sprite("UIManager/PlayerRole/player/cloth"));
            var role = Saved<RoleInfo>();
            Assert.Equal((2003, 2003, 2), (role.ClothEquip.Id, role.EquipDct[2002].SeriesId, role.EquipDct[2002].Level));
            Assert.True(role.EquipDct[5001].isBuy && role.EquipDct[2003].isUnlook && !role.EquipDct[2004].isUnlook);
        }

        /// <summary>
        /// Mirrors job 12 for bedroom furniture: buying the star picture costs 100 stars and using
        /// it shows its sprite. Upgrading it costs 150 stars and 10 stamina, which matches the
        /// "750" and "90" below. Its night variant then replaces it in the picture slot.
        /// </summary>
        [Fact]
        public void Job13_bedroom_furniture_buy_use_upgrade_and_picture()
        {
            // The bedroom button switches the closet list from clothing to furniture, which is why
            // only two rows are listed.
            Click("UIManager/PlayerDecoration/bedroomBtn");
            Assert.Equal(new[] { "星空画", "公主床" }, Rows(Closet).Select(r => Text(r, "ItemName")));
            var star = Row(Closet, "星空画");
            Assert.Equal(("<color=#3CCE56>点击购买</color>", "100"), (Text(star, "useText"), Text(star, "Unlocked/Price")));
            Tap(star, "Unlocked");
            Tap(star);
            Assert.Equal(("picture_star", "900"), (Sprite("UIManager/PlayerDecoration/bedroomBtn/picture"), Stars()));
            Tap(star, "Unlocked");
            Assert.Equal(("2级", "750", "90"), (Text(star, "ItemLv"), Stars(), Stamina()));
            Tap(star);
            Tap(Row(Series, "picture_star_night"));
            Assert.Equal("picture_star_night", Sprite("UIManager/PlayerDecoration/bedroomBtn/picture"));
            var saved = Saved<FurnitureInfo>();
            // Furniture 105 carries its variant 106 as SeriesId, the same way equip 2002 carries
            // 2003 in job 12.
            Assert.Equal((106, 106, 2), (saved.Picture.Id, saved.FurnitureDct[105].SeriesId, saved.FurnitureDct[105].Level));
        }

        /// <summary>
        /// The loop taps the character up to 20 times until a tap shows the speech bubble with a
        /// face other than the default smile. Running 3 seconds before each tap lets any earlier
        /// expression end first.
        /// </summary>
        [Fact]
        public void Job14_character_tap_shows_an_expression_line_and_voice_for_three_seconds()
        {
            const string speak = "UIManager/PlayerRole/speak", player = "UIManager/PlayerRole/player";
            for (int i = 0; i < 20 && !(Active(speak) && Sprite(player + "/face") != "face_smile"); i++)
            {
                Player.Run(3);
                Click(player);
            }
            var face = Sprite(player + "/face");
            // The emotion is found by matching the shown face sprite to the asset of its equip
            // config; Single fails if the match is missing or not unique.
            var emotion = Game.ConfigManager.Get<EmotionConf>().List
                .Single(e => Game.ConfigManager.GetData<EquipConfData>(e.EquipId).AssetId == $"Role/{face}.png");
            Assert.Contains(Text(speak + "/dialog"), emotion.SaySomething);
            // At least one sound-effect source must hold the clip named by the emotion's voice
            // path.
            Assert.Contains(Find("Settings/SEGroup").GetComponents<AudioSource>(), s => $"Voice/{s.clip?.name}.mp3" == emotion.VoiceId);
            // After 2 more seconds (3 since the tap) the bubble is still up, and one more second
            // hides it and resets the face and the dialog text.
            Player.Run(2);
            Assert.True(Active(speak));
            Player.Run(1);
            Assert.False(Active(speak));
            Assert.Equal(("face_smile", ""), (Sprite(player + "/face"), Text(speak + "/dialog")));
        }

        /// <summary>
        /// Both toggles are switched off and the music source drops to volume 0. After Boot both
        /// audio groups are still at 0 and the toggles still show off. Switching music back on
        /// restores volume 1.
        /// </summary>
        [Fact]
        public void Job15_settings_panel_mutes_sound_effects_and_music_and_keeps_it()
        {
            const string s = "UIManager/MainUI/setting/";
            Click(s + "SettingBtn");
            Click(s + "BG/SE_On");
            Click(s + "BG/Mu_On");
            Assert.True(Active(s + "BG/SE_On/SE_Off") && Active(s + "BG/Mu_On/MU_Off"));
            Assert.Equal(0, Find("Settings/BGMGroup").GetComponent<AudioSource>().volume);
            Click(s + "SettingHide");
            Assert.False(Active(s + "BG"));
            Boot();
            Assert.Equal((0f, 0f), (Game.AudioManager.GetGroup<SEGroup>().Volume, Game.AudioManager.GetGroup<BGMGroup>().Volume));
            Click(s + "SettingBtn");
            Assert.True(Active(s + "BG/SE_On/SE_Off") && Active(s + "BG/Mu_On/MU_Off"));
            Click(s + "BG/Mu_On");
            Assert.False(Active(s + "BG/Mu_On/MU_Off"));
            Assert.Equal(1, Find("Settings/BGMGroup").GetComponent<AudioSource>().volume);
        }

        /// <summary>
        /// Day 1 starts with 1000 stars, 10 lives, full stamina and IQ at 0.1. Adding 5 EQ raises
        /// its readout to 15.
        /// </summary>
        [Fact]
        public void Job16_resources_and_status_show_changes_and_offer_ads_within_the_daily_limit()
        {
            Assert.Equal(("变成妹子第1天", "1000", "10"), (Text("UIManager/ResourceUI/titleText"), Stars(), Text("UIManager/ResourceUI/lifeButton/lifeText")));
            Assert.Equal((1f, 0.1f), (Find("UIManager/PlayerStatusUI/staminaSlider").GetComponent<Slider>().value,
                Find("UIManager/PlayerStatusUI/IQSlider").GetComponent<Slider>().value));
            Presenter<PlayerPresenter>().TryAddEQ(5, out _);
            Assert.Equal("15", Text("UIManager/PlayerStatusUI/EQSlider/EQText"));
            var dress = Row(Closet, "连衣裙");
            // The first three upgrades cost 250, 280 and 370 stars (1000 → 100) and 2 stamina each
            // (100 → 94). The fourth fails with the not-enough-stars warning and opens the star ad
            // panel.
            for (int i = 0; i < 4; i++)
                Tap(dress, "Unlocked");
            Assert.Equal(("100", "94"), (Stars(), Stamina()));
            Assert.True(Warned("星星不足"));
            const string ad = "UIManager/BuySourceUI/";
            Assert.True(Active(ad + "startCount") && !Active(ad + "lifeCount"));
            // Each pass checks the counter reads i/3 before the ad, then waits 1 second for the
            // reward. After the first pass the panel is reopened with the star button. Three
            // rewards of 100 take stars from 100 to 400.
            for (int i = 0; i < 3; i++)
            {
                if (i > 0)
                    Click("UIManager/ResourceUI/startButton");
                Assert.Equal($"{i}/3", Text(ad + "adRewardBtn/Text"));
                Click(ad + "adRewardBtn");
                Player.Run(1);
            }
            Assert.Equal("400", Stars());
            Assert.Contains(Rows("UIManager/TipsPopupUI/panel"), r => Text(r, "Text") == "+100");
            // With 3 of 3 ads used, the reopened panel shows the limit and disables the ad button,
            // and the saved count is 3.
            Click("UIManager/ResourceUI/startButton");
            Assert.Equal("3/3", Text(ad + "adRewardBtn/Text"));
            Assert.False(Find(ad + "adRewardBtn").GetComponent<Button>().interactable);
            Assert.Equal(3, Saved<PlayerInfo>().AdStartLimit);
        }

        /// <summary>
        /// Entering the trading game costs 25 stamina, and the four tutorial steps close the
        /// tutorial. A game starts with 19 rounds, 2000 cash and 6 goods on sale.
        /// </summary>
        [Fact]
        public void Job17_car_trading_from_start_to_game_over_and_restart()
        {
            var bc = Presenter<BuyCarPresenter>();
            Click("UIManager/MainUI/buyCarBtn");
            Assert.Equal("75", Stamina());
            for (int i = 0; i < 4; i++)
                Click($"UIManager/TutorialUI/bg1/step_{i}");
            Assert.False(Active("UIManager/TutorialUI"));
            Assert.Equal(("结束还有<color=red>19</color>回合", "2000", 6), (Text(Car + "timeText"), Text(Car + "cashText"), Rows(Car + "tradePanel/sellBar").Count));

            // buy the cheapest goods: +/-, slider, a typed number, then 2
            var cheap = bc.Sells.OrderBy(s => s.Price).First();
            Tap(Rows(Car + "tradePanel/sellBar")[bc.Sells.ToList().IndexOf(cheap)], "ItemBtn");
            const string shop = "UIManager/ShoppingUI/";
            var num = Find(shop + "numText").GetComponent<TMP_InputField>();
            // The quantity dialog opens at the most that is affordable, capped at 100. For
            // example, a price of 30 gives min(66, 100) = 66.
            int max = Math.Min(2000 / cheap.Price, 100);
            Assert.Equal(max.ToString(), num.text);
            Click(shop + "subBtn");
            Assert.Equal((max - 1).ToString(), num.text);
            // Setting the slider to half picks the rounded half of max, for example 33 when max is
            // 66.
            Find(shop + "slider").GetComponent<Slider>().value = 0.5f;
            Assert.Equal(Mathf.RoundToInt(0.5f * max).ToString(), num.text);
            // Clearing the field and ending the edit leaves a value from which the add button
            // gives 1.
            num.text = "";
            num.onEndEdit.Invoke("");
            Click(shop + "addBtn");
            Assert.Equal("1", num.text);
            // Typing 2, adding and subtracting ends at 2, so two units are bought for 2 × price.
            num.text = "2";
            num.onEndEdit.Invoke("2");
            Click(shop + "addBtn");
            Click(shop + "subBtn");
            Click(shop + "transBtn");
            var store = Rows(Car + "tradePanel/storeBar").Single();
            Assert.Equal(("2", "2/100"), (store.transform.Find("Count").GetComponent<TextMeshProUGUI>().text, Find(Car + "capacityText").GetComponent<TextMeshProUGUI>().text));
            Assert.Equal(2000 - 2 * cheap.Price, bc.Money);

            // sell one back at the market price
            Tap(store, "ItemBtn");
            Click(shop + "subBtn");
            Click(shop + "transBtn");
            Assert.Equal(2000 - cheap.Price, bc.Money);

            // storage: cash, then an ad
            Click(Car + "addCapacityBtn");
            Assert.Equal("花1000现金扩充50个仓库", Text("UIManager/ADCapacityUI/dialogText"));
            Click("UIManager/ADCapacityUI/cashAddBtn");
            Click(Car + "addCapacityBtn");
            Click("UIManager/ADCapacityUI/adAddBtn");
            Assert.Equal(("1/200", 1000 - cheap.Price), (Find(Car + "capacityText").GetComponent<TextMeshProUGUI>().text, bc.Money));

            // rounds through the venues, events with options, an extra round through an ad, game over
            string[] venues = { "taobaoBtn", "pinxixiBtn", "ababaBtn", "pifaBtn" };
            // Event titles map to their first option's money change, which the loop checks with a
            // floor at zero.
            var gains = new Dictionary<string, int> { ["路边捡钱"] = 500, ["车被剐蹭"] = -300, ["老板请客"] = 1000 };
            int events = 0, specials = 0;
            // Up to 40 turns run while a game is on, each visiting the venue after the current one
            // in a cycle of four. When the round ad panel is up, its ad adds 5 rounds.
            for (int i = 0; i < 40 && bc.BuyCarInfo.Value.HaveGame; i++)
            {
                if (Shown("BuySourceUI"))
                {
                    Assert.Equal("+5", Text("UIManager/BuySourceUI/roundCount"));
                    Click("UIManager/BuySourceUI/adRewardBtn");
                    Assert.Equal(5, bc.Round);
                }
                Click(Car + venues[(bc.TradeInfo.Value.CurrStateId + 1) % 4]);
                // A good at price tier 0 or 4 counts as a special price, and the message must show
                // that tier's description from the goods config.
                var special = bc.Sells.FirstOrDefault(s => s.Level is 0 or 4);
                if (special != null)
                {
                    Assert.Equal(bc.GoodsConfs.First(c => c.Id == special.Id).Price[special.Level].Description, Text(Car + "message"));
                    specials++;
                }
                if (Shown("EventUI"))
                {
                    int money = bc.Money;
                    var title = Text("UIManager/EventUI/title");
                    Click("UIManager/EventUI/content/template");
                    Assert.Equal(Math.Max(0, money + gains[title]), bc.Money);
                    events++;
                }
            }
            Assert.True(events > 0 && specials > 0, "no event or no special price in 25 rounds");
            // Game over leaves the game off, exactly one round ad used, only the start button
            // showing and the venue buttons disabled, and this is saved.
            Assert.Equal((false, 1), (bc.BuyCarInfo.Value.HaveGame, bc.TradeInfo.Value.ADRoundCount));
            Assert.True(Active(Car + "startBtn") && !Active(Car + "restartBtn"));
            Assert.False(Find(Car + "taobaoBtn").GetComponent<Button>().interactable);
            Assert.False(Saved<BuyCarInfo>().HaveGame);

            // start again: starting money and its ad top-up, then a restart
            Click(Car + "startBtn");
            Assert.Equal(("2000", "0/2"), (Text("UIManager/InitMoneyUI/moneyText"), Text("UIManager/InitMoneyUI/addMoneyBtn")));
            Click("UIManager/InitMoneyUI/addMoneyBtn");
            Assert.Equal(("3000", "1/2"), (Text("UIManager/InitMoneyUI/moneyText"), Text("UIManager/InitMoneyUI/addMoneyBtn")));
            Click("UIManager/InitMoneyUI/startBtn");
            // Restarting resets cash to 2000 rather than the topped-up 3000, along with 19 rounds,
            // capacity 100 and an empty store. Stamina is now 25 after the two later starts, and
            // the player no longer counts as new.
            Click(Car + "restartBtn");
            Click("UIManager/RestartBuyCarUI/confirmBtn");
            Assert.Equal(("2000", "结束还有<color=red>19</color>回合", "25"), (Text(Car + "cashText"), Text(Car + "timeText"), Stamina()));
            var saved = Saved<TradeInfo>();
            Assert.Equal((2000, 19, 100, 0), (saved.Money, saved.Round, saved.Capacity, saved.Items.Count));
            Assert.False(Saved<BuyCarInfo>().IsNewPlayer);
        }

        /// <summary>
        /// Only the first three cars show a price, and the fourth shows its unlock rule instead.
        /// The SUV at 4000 is refused with a warning, since cash is 2000. The beetle costs 1500,
        /// leaving 500, and it is marked owned with its buy button hidden. The record's first row
        /// counts one purchase with a time, and the second is still unreached.
        /// </summary>
        [Fact]
        public void Job18_car_shop_buys_by_the_unlock_rules_and_keeps_a_record()
        {
            Click("UIManager/MainUI/buyCarBtn");
            Click("UIManager/TutorialUI/close");
            Click(Car + "buyCarBtn");
            const string list = "UIManager/CarShopUI/content";
            Assert.Equal(new[] { "小甲壳虫", "城市SUV", "敞篷跑车", "豪华轿车" }, Rows(list).Select(r => Text(r, "Name")));
            var luxury = Row(list, "豪华轿车");
            Assert.True(luxury.transform.Find("Unlock").gameObject.activeSelf && !luxury.transform.Find("Price").gameObject.activeSelf);
            Tap(Row(list, "城市SUV"), "BuyBtn");
            Assert.Equal(("4000", "宽敞舒适的SUV"), (Text("UIManager/AcceptOrRejectUI/priceText"), Text("UIManager/AcceptOrRejectUI/descText")));
            Click("UIManager/AcceptOrRejectUI/confirmBtn");
            Assert.True(Warned("够买汽车城市SUV需要4000，你只有2000"));
            Click("UIManager/AcceptOrRejectUI/cancelBtn");
            var beetle = Row(list, "小甲壳虫");
            Tap(beetle, "BuyBtn");
            Click("UIManager/AcceptOrRejectUI/confirmBtn");
            Assert.Equal("我终于拥有了一辆小甲壳虫", Text("UIManager/BuyCarCompleteUI/dialog"));
            Assert.False(Active("UIManager/AcceptOrRejectUI"));
            Assert.True(beetle.transform.Find("Icon_check").gameObject.activeSelf && !beetle.transform.Find("BuyBtn").gameObject.activeSelf);
            Assert.Equal("500", Text("UIManager/CarShopUI/moneyText"));
            Click("UIManager/BuyCarCompleteUI/closeMask");
            Click("UIManager/CarShopUI/closeBtn");
            Assert.True(Active(Car + "startBtn"));
            Click(Car + "buyRecordBtn");
            var record = Rows("UIManager/BuyRecordUI/content");
            Assert.Equal("1", Text(record[0], "Count"));
            Assert.NotEqual("尚未达成", Text(record[0], "FirstTime"));
            Assert.Equal(("尚未达成", "0"), (Text(record[1], "FirstTime"), Text(record[1], "Count")));
            var saved = Saved<BuyCarInfo>();
            Assert.Equal((1, 200, false), (saved.Achievements[0].GetTime, saved.InitMoney, saved.HaveGame));
        }

        /// <summary>
        /// The closet's dot sits on the dress's upgrade button and not on the row. After the
        /// upgrade the row gets a dot for its new variant, and the shoe gets one because it is now
        /// buyable. Buying the shoe clears its dot, and each check waits 1 second for the dots to
        /// refresh.
        /// </summary>
        [Fact]
        public void Job19_red_dots_for_new_levels_next_day_and_the_closet()
        {
            Assert.True(Dot(Find("UIManager/MainUI/homeBtn")));
            Assert.False(Dot(Find("UIManager/MainUI/nextDayBtn")));
            var dress = Row(Closet, "连衣裙");
            var shoe = Row(Closet, "小白鞋");
            Assert.Equal((true, false, false), (Dot(dress.transform.Find("Unlocked").gameObject), Dot(dress), Dot(shoe)));
            Tap(dress, "Unlocked");
            Player.Run(1);
            Assert.True(Dot(dress), "variant unlocked");
            Assert.True(Dot(shoe), "shoe to buy");
            Tap(shoe, "Unlocked");
            Player.Run(1);
            Assert.False(Dot(shoe));
            // Spending 50 stamina lights the next-day dot, and taking the next day clears it.
            Presenter<PlayerPresenter>().TryAddStamina(-50, out _);
            Player.Run(1);
            Assert.True(Dot(Find("UIManager/MainUI/nextDayBtn")));
            Click("UIManager/MainUI/nextDayBtn");
            Player.Run(1);
            Assert.False(Dot(Find("UIManager/MainUI/nextDayBtn")));
            Click("UIManager/PlayerDecoration/bedroomBtn");
            Assert.True(Dot(Row(Closet, "星空画")), "picture to buy");
            // Closing and reopening the closet must rebuild the picture's dot, not drop it.
            Game.UIManager.Close<ClosetUI>();
            Game.UIManager.Show<ClosetUI>();
            Click("UIManager/PlayerDecoration/bedroomBtn");
            Assert.True(Dot(Row(Closet, "星空画")), "again after the closet was closed");
        }

        /// <summary>
        /// After Boot, stars are 370 (1000 less 100 for the picture, 250 and 280 for two upgrades).
        /// Stamina is 71 (100 less 25 for the car game and 2 per upgrade). The dress stays at level
        /// 3 and worn, the picture is kept, and the car tutorial is not shown again.
        /// </summary>
        [Fact]
        public void Job20_progress_is_there_after_a_restart()
        {
            Click("UIManager/MainUI/studyBtn");
            Click("UIManager/PlayerDecoration/bedroomBtn");
            var star = Row(Closet, "星空画");
            Tap(star, "Unlocked");
            Tap(star);
            Click("UIManager/MainUI/buyCarBtn");
            Click("UIManager/TutorialUI/close");
            Click(Car + "closeBtn");
            Click("UIManager/PlayerRole/player");
            var dress = Row(Closet, "连衣裙");
            Tap(dress);
            Tap(dress, "Unlocked");
            Tap(dress, "Unlocked");
            Boot();
            Assert.Equal(("370", "71"), (Stars(), Stamina()));
            Assert.False(Active("UIManager/MainUI/studyBtn/Image"));
            dress = Row(Closet, "连衣裙");
            Assert.Equal(("3级", "<color=#D55AF8>点击换色</color>"), (Text(dress, "ItemLv"), Text(dress, "useText")));
            Assert.Equal(("cloth_dress", "picture_star"), (Sprite("UIManager/PlayerRole/player/cloth"), Sprite("UIManager/PlayerDecoration/bedroomBtn/picture")));
            Click("UIManager/MainUI/buyCarBtn");
            Assert.False(Shown("TutorialUI"));
            Assert.Equal(("71", "结束还有<color=red>19</color>回合"), (Stamina(), Text(Car + "timeText")));
        }

        /// <summary>
        /// The first ad request shows the loading popup. A second request half a second into it is
        /// refused with the ad-in-progress warning. The first still pays its reward once, taking
        /// lives from 10 to 12, and one life ad is recorded.
        /// </summary>
        [Fact]
        public void Job21_ads_show_the_loading_popup_reward_once_and_refuse_a_second_ask()
        {
            Click("UIManager/ResourceUI/lifeButton");
            Player.Click(Find("UIManager/BuySourceUI/adRewardBtn"));
            Assert.True(Active("UIManager/AdsLoadingUI"));
            Player.Click(Find("UIManager/ResourceUI/lifeButton"));
            Player.Click(Find("UIManager/BuySourceUI/adRewardBtn"));
            Player.Run(0.5f);
            Assert.True(Warned("广告进行中"));
            Assert.False(Active("UIManager/AdsLoadingUI"));
            Assert.Equal("12", Text("UIManager/ResourceUI/lifeButton/lifeText"));
            Assert.Equal(1, Saved<PlayerInfo>().AdLifeLimit);
        }

        [Fact]
        public void Job22_callers_check_the_network_update_remote_assets_and_write_the_dialogue()
        {
            var game = Find("Game(Clone)").GetComponent<Game>();
            var done = new List<string>();
            // Yields the wrapped job so it runs to the end inside this coroutine, then records the
            // name, so done lists only the jobs that finished.
            IEnumerator Run(string name, IEnumerator job)
            {
                yield return job;
                done.Add(name);
            }
            // The dialogue loader writes its per-level text files here, and the folder is removed
            // in the finally block even if an assert fails.
            var dir = Path.Combine(Application.dataPath, "JuQing");
            Directory.CreateDirectory(dir);
            try
            {
                var log = new StringWriter();
                var stderr = Console.Error;
                // Error output is captured so that the remote asset job's preload size line can be
                // checked.
                Console.SetError(log);
                game.StartCoroutine(Run("network", game.CheckNetworkStatus()));
                game.StartCoroutine(Run("remote", game.InitializeRemoteAsset()));
                game.StartCoroutine(Run("dialog", Presenter<LevelPresenterBase>().LoadAllDialog()));
                Player.Run(1);
                Console.SetError(stderr);
                Assert.Contains("预加载大小:0", log.ToString());
                // Sorting makes the check independent of the order in which the three jobs
                // finished within the second of game time.
                Assert.Equal(new[] { "dialog", "network", "remote" }, done.OrderBy(n => n));
                Assert.True(Game.onNetwork);
                Assert.False(Active("Game(Clone)/Preloader/NetworkTips"));
                // Each dialogue line is written as a two-digit index, a speaker, a colon and the
                // text. Option lines carry their jump target after the colon.
                var level1 = File.ReadAllLines(Path.Combine(dir, "1.txt"));
                Assert.Equal("01 小美:周末一起去参加舞会吗？", level1[0]);
                Assert.Contains("02 系统:小美发来了一张舞会邀请函", level1);
                Assert.Contains(level1, l => l.StartsWith("04 A.好呀，我一定去！:选项跳转4"));
                Assert.True(File.Exists(Path.Combine(dir, "2.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
