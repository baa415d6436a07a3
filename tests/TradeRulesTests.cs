/*
 * Checks the rules behind the trading, car shop, closet and ad flows by calling presenters
 * directly on prepared state and reading back the saved info. Trade overwrites the current trading
 * game with given money, storage, held goods and one good on the market, then saves it. Most
 * theories compare the saved result with numbers worked out in their inline data, so changing a
 * cost, formula or cap means updating those rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Girl.Tests
{
    /// <summary>
    /// The rules under jobs 12, 13, 17, 18 and 21: trading, the car unlock rule, item series and unlock
    /// scripts, and a repeated ad request.
    /// </summary>
    public class TradeRulesTests : GameTest
    {
        /// <summary>A trading game with this money, storage and held goods, saved.</summary>
        BuyCarPresenter Trade(int money, int capacity, int sellId, int sellPrice, params CarInfo[] held)
        {
            // The market good is put at tier 2, and saving keeps the presenter's state and the
            // saved copy in step for the later reads.
            var bc = Presenter<BuyCarPresenter>();
            var t = bc.TradeInfo.Value;
            (t.Money, t.Capacity, t.Items) = (money, capacity, held.ToList());
            t.Sells = new List<CarInfo> { new CarInfo { Id = sellId, Price = sellPrice, Level = 2 } };
            bc.TradeInfo.Save();
            return bc;
        }

        /// <summary>
        /// The limit is the lower of money / price and the free storage. For example, 2000 / 300 =
        /// 6, and 97 held in 100 leaves 3. Asking for one more than the limit fails with the limit
        /// in the message, and buying exactly the limit succeeds only if it is above zero.
        /// </summary>
        [Theory]
        [InlineData(2000, 0, 300, 6)]   // money bound
        [InlineData(2000, 97, 100, 3)]  // storage bound
        [InlineData(2000, 100, 10, 0)]  // storage full
        [InlineData(250, 0, 300, 0)]    // not one affordable
        public void Buying_is_bound_by_money_and_free_storage(int money, int held, int price, int max)
        {
            var bc = Trade(money, 100, 1, price, new CarInfo { Id = 2, Count = held, Price = 50 });
            Assert.Equal(max, bc.GetMaxBuyCount(1));
            Assert.False(bc.TryBuyItem(1, max + 1, out var error));
            Assert.Equal($"没有足够灵石或空间, 最多只可购买{max}个", error);
            Assert.Equal(max > 0, bc.TryBuyItem(1, max, out _));
            var saved = Saved<TradeInfo>();
            Assert.Equal((money - max * price, held + max), (saved.Money, saved.Items.Sum(i => i.Count)));
        }

        /// <summary>
        /// The held good's price becomes the count-weighted average, rounded down. For example, (3
        /// × 100 + 40) / 4 = 85 and (300 + 3 × 250) / 6 = 175. The tier column gives the level
        /// expected after buying.
        /// </summary>
        [Theory]
        [InlineData(40, 1, 85, 1)]
        [InlineData(101, 2, 100, 2)]  // 502 / 5, rounded down
        [InlineData(250, 3, 175, 4)]
        public void Buying_more_of_a_held_good_averages_its_price_and_sets_its_tier(int price, int count, int average, int tier)
        {
            var bc = Trade(5000, 100, 1, price, new CarInfo { Id = 1, Count = 3, Price = 100, Level = 2 });
            Assert.True(bc.TryBuyItem(1, count, out _));
            var saved = Saved<TradeInfo>();
            var held = saved.Items.Single();
            Assert.Equal((3 + count, average, tier, 5000 - price * count), (held.Count, held.Price, held.Level, saved.Money));
        }

        /// <summary>
        /// The market price is 150, while 3 are held at 100. Selling 2 pays 300, and selling all 3
        /// pays 450 and removes the entry. Selling 4 is refused, as is selling a good the market
        /// does not list.
        /// </summary>
        [Theory]
        [InlineData(2, 1, "", 300, 1)]
        [InlineData(3, 1, "", 450, 0)]
        [InlineData(4, 1, "物品数量不足，你最多可以卖出3个", 0, 3)]
        [InlineData(1, 2, "市场没有这种货物，你无法出售", 0, 3)]
        public void Selling_pays_the_market_price_for_what_is_held(int count, int market, string error, int gain, int left)
        {
            var bc = Trade(1000, 100, market, 150, new CarInfo { Id = 1, Count = 3, Price = 100 });
            Assert.Equal(error == "", bc.TrySellItem(1, count, out var e));
            Assert.Equal(error, e);
            var saved = Saved<TradeInfo>();
            Assert.Equal((1000 + gain, left, left > 0), (saved.Money, saved.Items.Sum(i => i.Count), saved.Items.Any()));
        }

        /// <summary>
        /// Each growth adds 50 plus 10 for every earlier one, capped at 200. Cash pays 1000 unless
        /// the ad is used. For example, 100 after two growths with an ad gives 170 and keeps the
        /// money. The growth count rises only when capacity actually grew.
        /// </summary>
        [Theory]
        [InlineData(100, 0, 2000, false, 150, 1000)]
        [InlineData(150, 1, 2000, false, 200, 1000)] // 150 + 50 + 10, capped at 200
        [InlineData(100, 2, 0, true, 170, 0)]        // an ad pays
        [InlineData(100, 0, 999, false, 100, 999)]   // too little cash
        [InlineData(200, 0, 2000, true, 200, 2000)]  // at the limit
        public void Storage_grows_more_each_time_up_to_the_limit(int capacity, int times, int money, bool ad, int after, int moneyAfter)
        {
            var bc = Trade(money, capacity, 1, 100);
            bc.TradeInfo.Value.CapacityAdTime = times;
            bc.TryAddCapacity(ad);
            var saved = Saved<TradeInfo>();
            Assert.Equal((after, moneyAfter, after > capacity ? times + 1 : times), (saved.Capacity, saved.Money, saved.CapacityAdTime));
        }

        /// <summary>
        /// Going to a venue at round 13 with 60 stamina shows the third event once. Afterward its
        /// flag is set whether it fired before or just now.
        /// </summary>
        [Theory]
        [InlineData(13, 60, false, "老板请客")]
        [InlineData(14, 60, false, null)] // not an eighth round
        [InlineData(13, 30, false, null)] // its condition fails
        [InlineData(13, 60, true, null)]  // once a game
        public void An_event_comes_every_eighth_round_once_when_its_condition_holds(int round, int stamina, bool fired, string title)
        {
            var bc = Presenter<BuyCarPresenter>();
            Presenter<RolePresenter>().RoleInfo.Value.Stamina = stamina;
            bc.TradeInfo.Value.Round = round;
            bc.TradeInfo.Value.Events = new List<bool> { true, true, fired };
            Assert.True(bc.TryGoToState(1));
            Assert.Equal(title, Shown("EventUI") ? Text("UIManager/EventUI/title") : null);
            Assert.Equal(fired || title != null, bc.TradeInfo.Value.Events[2]);
        }

        /// <summary>
        /// Event 1 pays 500 with its first option and ten percent with its second (2000 → 2200).
        /// Event 2 takes money to 0 from 100 instead of going negative. The panel closes after any
        /// option.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 2000, 2500)]
        [InlineData(1, 1, 2000, 2200)] // ten percent
        [InlineData(2, 0, 100, 0)]     // never below zero
        public void An_event_option_runs_its_money_script(int id, int option, int money, int after)
        {
            Trade(money, 100, 1, 100);
            Game.UIManager.Show<EventUI, int>(id);
            Tap(Rows("UIManager/EventUI/content")[option]);
            Assert.Equal(after, Saved<TradeInfo>().Money);
            Assert.False(Shown("EventUI"));
        }

        /// <summary>
        /// Index car - 2 is the car before's achievement and car - 1 is this car's. Checking again
        /// with the money and the earlier purchase cleared gives the same answer, so the unlock is
        /// stored for good.
        /// </summary>
        [Theory]
        [InlineData(3, 0, false, true)]      // the first three are on sale
        [InlineData(4, 14999, false, false)]
        [InlineData(4, 15000, false, true)]  // its full price in hand
        [InlineData(4, 0, true, true)]       // the car before it bought
        public void A_car_goes_on_sale_by_its_place_money_or_the_car_before_for_good(int car, int money, bool before, bool onSale)
        {
            var cp = Presenter<CarPresenter>();
            cp.TradeInfo.Value.Money = money;
            cp.BuyCarInfo.Value.Achievements[car - 2].GetTime = before ? 1 : 0;
            Assert.Equal(onSale, cp.CheckCarIsUnlock(car));
            cp.TradeInfo.Value.Money = 0;
            cp.BuyCarInfo.Value.Achievements[car - 2].GetTime = 0;
            Assert.Equal(onSale, cp.CheckCarIsUnlock(car));
            Assert.Equal(onSale, Saved<BuyCarInfo>().Achievements[car - 1].Unlock);
        }

        [Theory]
        [InlineData(2003, 2002, 1, -1, false, false)] // SomethingLv(2002,2)
        [InlineData(2003, 2002, 2, -1, true, true)]   // a variant takes its head's bought state
        [InlineData(106, 105, 2, -1, true, false)]    // SomethingLv(105,2), head not bought
        [InlineData(106, 105, 1, -1, false, false)]
        [InlineData(5001, 3002, 2, -1, true, false)]  // AnythingLv(1,2)
        [InlineData(2004, 0, 0, 0, true, false)]      // PassLevel(1): the ending with stars
        [InlineData(2004, 0, 0, 1, false, false)]     // an ending without them
        public void Unlock_scripts_open_items_and_variants_follow_their_head(int id, int raised, int level, int ending, bool open, bool bought)
        {
            // Ids above 1000 are equips and the rest are furniture. Raising the given item's
            // level, or marking an ending of level 1001, sets up the script's condition. A failed
            // unlock returns the item's condition text as the error.
            var role = Presenter<RolePresenter>();
            var deco = Presenter<DecoratePresenter>();
            if (raised > 1000)
                role.RoleInfo.Value.EquipDct[raised].Level = level;
            else if (raised > 0)
                deco.FurnitureInfo.Value.FurnitureDct[raised].Level = level;
            if (ending >= 0)
                Presenter<HomePresenter>().storageItem.Value.LevelDatas[1001][0].Ending[ending] = true;
            bool furniture = id < 1000;
            string error;
            Assert.Equal(open, furniture ? deco.TryUnlockFurniture(id, out error) : role.TryUnlockEquip(id, out error));
            var condition = furniture ? deco.FurnitureInfo.Value.FurnitureDct[id].ConfData.Condition : role.RoleInfo.Value.EquipDct[id].ConfData.Condition;
            Assert.Equal(open ? "" : condition, error);
            if (furniture)
            {
                var f = Saved<FurnitureInfo>().FurnitureDct[id];
                Assert.Equal((open, bought), (f.isUnlook, f.isBuy));
            }
            else
            {
                var e = Saved<RoleInfo>().EquipDct[id];
                Assert.Equal((open, bought), (e.isUnlook, e.isBuy));
            }
        }

        /// <summary>
        /// With the head owned at level 2 and its variant unlocked, wearing the variant puts it in
        /// the slot and records it as the head's series, with only the variant flagged as in use.
        /// Wearing the head reverses both.
        /// </summary>
        [Theory]
        [InlineData(2002, 2003)]
        [InlineData(105, 106)]
        public void A_variant_is_worn_in_its_heads_place_and_back(int head, int variant)
        {
            var role = Presenter<RolePresenter>();
            var deco = Presenter<DecoratePresenter>();
            bool furniture = head < 1000;
            if (furniture)
            {
                deco.TryBuyFurniture(head, out _);
                deco.FurnitureInfo.Value.FurnitureDct[head].Level = 2;
                deco.TryUnlockFurniture(variant, out _);
            }
            else
            {
                role.RoleInfo.Value.EquipDct[head].Level = 2;
                role.TryUnlockEquip(variant, out _);
            }
            bool Wear(int id) => furniture ? deco.TryUseItem(id, out _) : role.TryEquipItem(id, out _);
            (int, int, bool, bool) Worn()
            {
                if (furniture)
                {
                    var f = Saved<FurnitureInfo>();
                    return (f.Picture.Id, f.FurnitureDct[head].SeriesId, f.FurnitureDct[head].isUsed, f.FurnitureDct[variant].isUsed);
                }
                var r = Saved<RoleInfo>();
                return (r.ClothEquip.Id, r.EquipDct[head].SeriesId, r.EquipDct[head].isEquipped, r.EquipDct[variant].isEquipped);
            }
            Assert.True(Wear(variant));
            Assert.Equal((variant, variant, false, true), Worn());
            Assert.True(Wear(head));
            Assert.Equal((head, head, true, false), Worn());
        }

        [Theory]
        [InlineData(nameof(Advertise.AdsLife), nameof(Advertise.AdsLife), true)]
        [InlineData(nameof(Advertise.AdsThripleReward), nameof(Advertise.AdsAddCapacity), true)] // one placement, two names
        [InlineData(nameof(Advertise.AdsLife), nameof(Advertise.AdsStamina), false)]
        public void An_ad_asked_for_while_under_way_is_refused_and_the_first_keeps_its_reward(string first, string second, bool busy)
        {
            // Reads the ad placement id from the static field of that name.
            static string Id(string name) => (string)typeof(Advertise).GetField(name).GetValue(null);
            var log = new List<string>();
            AdsManager.Instance.LoadVideo(Id(first), () => log.Add("first"), e => log.Add("first " + e));
            // Both requests are made in the same frame. A second request for the same placement,
            // or for another name that shares it, is refused as busy, while a different placement
            // runs.
            AdsManager.Instance.LoadVideo(Id(second), () => log.Add("second"), e => log.Add("second " + e));
            Player.Run(0.5f);
            // Sorting makes the check independent of the callback order.
            Assert.Equal(busy ? new[] { "first", "second 广告进行中" } : new[] { "first", "second" }, log.OrderBy(l => l));
            // Once the first ad has finished, the same placement can be asked for again and
            // succeeds.
            AdsManager.Instance.LoadVideo(Id(second), () => log.Add("again"));
            Player.Run(0.5f);
            Assert.Equal("again", log.Last());
        }
    }
}
