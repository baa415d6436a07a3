/*
 * Runs a car-trading round game over two stored records. TradeInfo holds the current run's money,
 * capacity, rounds, market offers and owned stock, while BuyCarInfo holds whether a run is active
 * and per-car achievements. TryStartGame charges stamina, resets the run and calls TryGoToState,
 * which spends a round and rolls a new market. TryBuyItem and TrySellItem move money and stock
 * against that market. Each mutation saves its record and publishes an event for listeners. Every
 * few rounds SomethingHappen evaluates scripted event conditions in a scope that Initialize
 * prepares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Velrezo;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// Every member after Initialize reads TradeInfo and BuyCarInfo, so Initialize must run first.
    /// </summary>
    public class BuyCarPresenter : Velrezo.PresenterBase
    {
        ConstantsConfig constantsConfig;
        public Velrezo.IStorageItem<TradeInfo> TradeInfo
        {
            get;
            protected set;
        }

        public Velrezo.IStorageItem<BuyCarInfo> BuyCarInfo
        {
            get;
            protected set;
        }

        public IReadOnlyList<GoodsConfData> GoodsConfs
        {
            get { return Game.ConfigManager.Get<GoodsConf>().List; }
        }

        public IReadOnlyList<EventsConfData> EventConfs
        {
            get { return Game.ConfigManager.Get<EventsConf>().List; }
        }

        public ConstantsConfig ConstantsConfig
        {
            get { return Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>(); }
        }

        /// <summary>
        /// When nothing is stored, this returns a fresh empty list, so callers never get null.
        /// </summary>
        public IReadOnlyList<CarInfo> Sells
        {
            get
            {
                if (!TradeInfo.IsNullOrEmpty)
                {
                    return TradeInfo.Value.Sells;
                }

                return new List<CarInfo>();
            }
        }

        public IReadOnlyList<CarInfo> Items
        {
            get
            {
                if (!TradeInfo.IsNullOrEmpty)
                {
                    return TradeInfo.Value.Items;
                }

                return new List<CarInfo>();
            }
        }

        public IReadOnlyList<AchievementDef> Achievements
        {
            get
            {
                if (!BuyCarInfo.IsNullOrEmpty)
                {
                    return BuyCarInfo.Value.Achievements;
                }

                return new List<AchievementDef>();
            }
        }

        public int Money
        {
            get
            {
                if (!TradeInfo.IsNullOrEmpty)
                {
                    return TradeInfo.Value.Money;
                }

                return 0;
            }
        }

        /// <summary>
        /// When nothing is stored, this falls back to the configured starting capacity.
        /// </summary>
        public int Capacity
        {
            get
            {
                if (!TradeInfo.IsNullOrEmpty)
                {
                    return TradeInfo.Value.Capacity;
                }

                return Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>().InitCapacity;
            }
        }

        public int Round
        {
            get
            {
                if (!TradeInfo.IsNullOrEmpty)
                {
                    return TradeInfo.Value.Round;
                }

                return Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>().Round;
            }
        }
        
        /// <summary>
        /// This scope is named after the presenter, and event condition scripts from
        /// SomethingHappen run in it.
        /// </summary>
        public Velrezo.IScriptScope ScriptScope
        {
            get;
            set;
        }

        /// <summary>
        /// Loads or creates both stored records, seeds empty ones with configured starting values,
        /// and exposes this presenter to the script scope.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            constantsConfig = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            TradeInfo = Game.StorageManager.GetOrCreate<TradeInfo>();
            BuyCarInfo = Game.StorageManager.GetOrCreate<BuyCarInfo>();
            if (TradeInfo.IsNullOrEmpty)
            {
                TradeInfo.Value = new TradeInfo();
                TradeInfo.Value.Round = ConstantsConfig.Round;
                TradeInfo.Value.Money = constantsConfig.InitMoney;
                TradeInfo.Value.Capacity = ConstantsConfig.InitCapacity;
                TradeInfo.Value.AdMoneyCount = 0;
                TradeInfo.Value.ADRoundCount = 0;
                TradeInfo.Value.CapacityAdTime = 0;
                TradeInfo.Value.Sells = new List<CarInfo>();
                TradeInfo.Value.Items = new List<CarInfo>();
                TradeInfo.Value.Events = new List<bool>();
                TradeInfo.Save();
            }

            // A new BuyCarInfo gets one achievement entry per configured car, keyed by car id.
            if (BuyCarInfo.IsNullOrEmpty)
            {
                BuyCarInfo.Value = new BuyCarInfo();
                BuyCarInfo.Value.IsNewPlayer = true;
                BuyCarInfo.Value.InitMoney = 0;
                var achievements = new List<AchievementDef>();
                foreach (var carConf in Game.ConfigManager.Get<CarsConf>().List)
                {
                    var def = new AchievementDef();
                    def.CarId = carConf.Id;
                    achievements.Add(def);
                }

                BuyCarInfo.Value.Achievements = achievements;
                BuyCarInfo.Save();
            }

            // Scripts can then use the presenter as Self, call Money(amount, isPercent) to change
            // money, and call StaminaClamp(min, max) as a condition.
            ScriptScope = Game.Interpreter.GetOrCreate("BuyCarPresenter");
            ScriptScope.SetValue("Self", this);
            ScriptScope.SetValue("Money", new Action<int, bool>(AddMoney));
            ScriptScope.SetValue("StaminaClamp", new Func<int, int, bool>(StaminaClamp)); 
        }

        /// <summary>
        /// Puts the run back to configured starting values and publishes the game-over event. It
        /// does nothing if no trade record is loaded.
        /// </summary>
        public void ResetGame()
        {
            if (TradeInfo.IsNullOrEmpty)
            {
                return;
            }

            if (TradeInfo.Value == null)
            {
                return;
            }

            TradeInfo.Value.Round = ConstantsConfig.Round;
            TradeInfo.Value.Money = constantsConfig.InitMoney;
            TradeInfo.Value.Capacity = ConstantsConfig.InitCapacity;
            TradeInfo.Value.AdMoneyCount = 0;
            TradeInfo.Value.ADRoundCount = 0;
            TradeInfo.Value.CapacityAdTime = 0;
            TradeInfo.Value.Sells = new List<CarInfo>();
            TradeInfo.Value.Items = new List<CarInfo>();
            TradeInfo.Value.Events = new List<bool>();
            TradeInfo.Save();

            BuyCarInfo.Value.HaveGame = false;
            Game.EventManager.Publish(this, ReferencePool.Take<BuyCarOverEventArgs>());
        }
        
        /// <summary>
        /// Stamina is charged first, and a failure shows the returned message and leaves the run
        /// untouched. Random.Range with int bounds excludes the maximum, so the opening state is 0
        /// to 3, and TryGoToState already uses up one round here.
        /// </summary>
        public bool TryStartGame()
        {
            string err;
            if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddStamina(-constantsConfig.BuyCarNeedStamina, out err))
            {
                Game.UIManager.Show<WarnningPopupUI, string>(err);
                return false;
            }

            ResetGame();
            int r = UnityEngine.Random.Range(0, 4);
            TryGoToState(r);
            Game.PresenterManager.Get<CarPresenter>().OnStartGame();
            BuyCarInfo.Value.HaveGame = true;
            BuyCarInfo.Value.InitMoney = 0;
            // Money is set back to the starting amount again after the first state has been
            // rolled.
            TradeInfo.Value.Money = constantsConfig.InitMoney;
            BuyCarInfo.Save();
            TradeInfo.Save();
            Game.EventManager.Publish(GameEventArgs<OnBuyCarArgs>.EventId, ReferencePool.Take<OnBuyCarArgs>());
            return true;
        }

        /// <summary>
        /// Advances to a state. This uses up one round, rolls six market offers, orders them
        /// against owned stock, and may add a special price. With no rounds left, it ends the game
        /// if the round-ad limit is used up and otherwise offers more rounds, returning false
        /// either way.
        /// </summary>
        public bool TryGoToState(int stateIdx)
        {
            if (Round <= 0)
            {
                if (TradeInfo.Value.ADRoundCount >= ConstantsConfig.AddRoundLimit)
                {
                    OnGameOver();
                }
                else
                {
                    Game.UIManager.Show<BuySourceUI, RewardType>(RewardType.Round);
                }

                return false;
            }

            TradeInfo.Value.CurrStateId = stateIdx;
            TradeInfo.Value.Round--;

            var goodsIdList = GetRandomItems();
            var goodsList = new List<CarInfo>();
            foreach (var goodsId in goodsIdList)
            {
                var goods = GoodsConfs.FirstOrDefault(i => i.Id == goodsId);
                var goodsInfo = new CarInfo();
                goodsInfo.Id = goodsId;
                goodsInfo.Name = goods.Name;
                // The tier is 2 half of the time, otherwise 1 or 3 with a quarter chance each. The
                // int Range for the price excludes Max.
                goodsInfo.Level = (UnityEngine.Random.Range(0, 100) < 50) ? 2 :
                    (UnityEngine.Random.Range(0, 100) < 50) ? 1 : 3;
                var priceDef = goods.Price[goodsInfo.Level];
                goodsInfo.Price =
                    UnityEngine.Random.Range(priceDef.Min, priceDef.Max);
                goodsList.Add(goodsInfo);
            }

            TradeInfo.Value.Sells.Clear();
            // Puts offers into Sells so that position k lines up with owned item k. The matching
            // offer is used if the market has one, otherwise the next unowned offer. Example:
            // Items [A,B] and offers [C,A,D,E,F,G] give Sells [A,C,D,E,F,G].
            var exceptLs =
                goodsList.Select(i => i.Id).Except(Items.Select(i => i.Id)).ToList();
            foreach (var item in Items)
            {
                var sellInfo = goodsList.FirstOrDefault(i => i.Id == item.Id);
                if (sellInfo == null)
                {
                    if (exceptLs.Count == 0)
                    {
                        continue;
                    }

                    sellInfo = goodsList.FirstOrDefault(i => i.Id == exceptLs[0]);
                    exceptLs.RemoveAt(0);
                }

                TradeInfo.Value.Sells.Add(sellInfo);
                goodsList.Remove(sellInfo);
            }

            goodsList.ForEach(i => { TradeInfo.Value.Sells.Add(i); });
            // There is a 60% chance of a special price, split evenly between tier 4 and tier 0,
            // and otherwise -1 means none. Across this method the price tiers are indexed 0 to 4.
            int level = UnityEngine.Random.Range(0, 100) < 60 ? (UnityEngine.Random.Range(0, 2) > 0) ? 4 : 0 : -1;
            // Specials apply only once fewer than 45 rounds remain. One random offer is repriced
            // from the special tier and its tier description is published.
            if (TradeInfo.Value.Round < 45 && level > -1)
            {
                var index = UnityEngine.Random.Range(0, TradeInfo.Value.Sells.Count);
                var specialOffer = TradeInfo.Value.Sells[index];
                var conf = GoodsConfs.FirstOrDefault(i => i.Id == specialOffer.Id);
                specialOffer.Price = UnityEngine.Random.Range(conf.Price[level].Min, conf.Price[level].Max);
                specialOffer.Level = level;
                Game.EventManager.Publish(this, ReferencePool.Take<ChangePriceEventArgs>(m =>
                {
                    m.Message = conf.Price[level].Description;
                }));
            }

            TradeInfo.Save();
            // This counts rounds used since the configured total. With a total of 50, events are
            // rolled when Round reaches 42, 34 and so on. TryAddRound raises Round, which shifts
            // this count.
            if ((ConstantsConfig.Round - Round) % 8 == 0)
            {
                SomethingHappen();
            }
            Game.EventManager.Publish(this, ReferencePool.Take<GoToStateArgs>());
            return true;
        }

        /// <summary>
        /// Draws six distinct goods ids by removing each pick from the pool. The goods config needs
        /// at least six entries for the loop to complete.
        /// </summary>
        public List<int> GetRandomItems()
        {
            var idList = GoodsConfs.Select(i => i.Id).ToList();
            var selectList = new List<int>();
            for (int i = 0; i < 6; i++)
            {
                var pickIndex = UnityEngine.Random.Range(0, idList.Count);
                selectList.Add(idList[pickIndex]);
                idList.RemoveAt(pickIndex);
            }

            return selectList;
        }

        /// <summary>
        /// Returns the smaller of what money affords and the free capacity, using integer division.
        /// Example: money 1000, price 300 and 5 free slots give 3. An id not on the market, or a
        /// full hold, gives 0.
        /// </summary>
        public int GetMaxBuyCount(int buyId)
        {
            var buyItem = Sells.FirstOrDefault(i => i.Id == buyId);
            if (buyItem == null)
            {
                return 0;
            }

            var usedCapacity = Items.Sum(i => i.Count);
            var freeCapacity = Capacity - usedCapacity;
            if (freeCapacity <= 0)
            {
                return 0;
            }

            return Mathf.Min(Money / buyItem.Price, freeCapacity);
        }

        /// <summary>
        /// The error out-parameter is empty on success and holds a message for the UI on failure.
        /// </summary>
        public bool TryBuyItem(int buyId, int count, out string error)
        {
            error = string.Empty;
            var buyItem = Sells.FirstOrDefault(i => i.Id == buyId);
            if (buyItem == null || count <= 0)
            {
                error = "物品信息错误";
                return false;
            }

            var maxCount = GetMaxBuyCount(buyId);
            if (count > maxCount)
            {
                error = string.Format("没有足够灵石或空间, 最多只可购买{0}个", maxCount);
                return false;
            }

            var cost = buyItem.Price * count;
            if (Money < cost)
            {
                error = string.Format("没有足够灵石, 最多只可购买{0}个", maxCount);
                return false;
            }

            TradeInfo.Value.Money -= cost;
            // A new stock entry reuses the market offer's CarInfo with its count set.
            var item = TradeInfo.Value.Items.FirstOrDefault(i => i.Id == buyItem.Id);
            if (item == null)
            {
                buyItem.Count = count;
                TradeInfo.Value.Items.Add(buyItem);
            }
            else
            {
                var conf = GoodsConfs.FirstOrDefault(i => i.Id == item.Id);
                // The new price is the weighted average, truncated. Example: 3 held at 100 plus 2
                // bought for 300 gives (300+300)/5 = 120.
                item.Price = (item.Price * item.Count + cost) / (item.Count + count);
                item.Count += count;
                // The level becomes the first tier whose Max is at least the averaged price, or
                // conf.Price.Length if no tier's Max reaches it.
                var tier = 0;
                for (; tier < conf.Price.Length; tier++)
                {
                    if (item.Price <= conf.Price[tier].Max)
                    {
                        break;
                    }
                }

                item.Level = tier;
            }

            TradeInfo.Save();
            Game.EventManager.Publish(this, ReferencePool.Take<MoneyChangeEventArgs>());
            return true;
        }

        /// <summary>
        /// Selling needs the goods both in stock and on the current market, and pays the market
        /// price rather than the price paid.
        /// </summary>
        public bool TrySellItem(int sellId, int count, out string error)
        {
            error = string.Empty;
            var sellOut = TradeInfo.Value.Sells.FirstOrDefault(i => i.Id == sellId);
            var item = TradeInfo.Value.Items.FirstOrDefault(i => i.Id == sellId);
            if (item == null || sellOut == null)
            {
                error = "市场没有这种货物，你无法出售";
                return false;
            }

            if (item.Count < count)
            {
                error = string.Format("物品数量不足，你最多可以卖出{0}个", item.Count);
                return false;
            }

            TradeInfo.Value.Money += sellOut.Price * count;
            item.Count -= count;
            // An emptied stock entry is removed, so Items holds only positive counts.
            if (item.Count <= 0)
            {
                TradeInfo.Value.Items.Remove(item);
            }

            TradeInfo.Save();
            Game.EventManager.Publish(this, ReferencePool.Take<MoneyChangeEventArgs>());
            return true;
        }

        /// <summary>
        /// Raises capacity by 50 plus the number of earlier raises times AddCapacity, capped at
        /// CapacityLimit. Example: capacity 100, one earlier raise, AddCapacity 20 and limit 300
        /// add 70. Without an ad, each added slot costs AddCapacityPrice, and with too little money
        /// nothing changes.
        /// </summary>
        public void TryAddCapacity(bool isAd)
        {
            if (ConstantsConfig.CapacityLimit <= TradeInfo.Value.Capacity)
            {
                return;
            }

            var addCapacity = Mathf.Clamp(TradeInfo.Value.Capacity + 50 +
                                  TradeInfo.Value.CapacityAdTime * ConstantsConfig.AddCapacity,
                0, ConstantsConfig.CapacityLimit) - TradeInfo.Value.Capacity;
            if (!isAd)
            {
                if (Money < addCapacity * ConstantsConfig.AddCapacityPrice)
                {
                    return;
                }

                TradeInfo.Value.Money -= addCapacity * ConstantsConfig.AddCapacityPrice;
            }

            TradeInfo.Value.Capacity += addCapacity;
            TradeInfo.Value.CapacityAdTime++;
            TradeInfo.Save();
            Game.EventManager.Publish(this, ReferencePool.Take<AddCapacityEventArgs>());
        }

        /// <summary>
        /// Each call adds AddRound rounds and counts toward AddRoundLimit. TryGoToState checks the
        /// same limit to decide between game over and offering more rounds.
        /// </summary>
        public void TryAddRound()
        {
            if (ConstantsConfig.AddRoundLimit <= TradeInfo.Value.ADRoundCount)
            {
                return;
            }
                
            TradeInfo.Value.Round += constantsConfig.AddRound;
            TradeInfo.Value.ADRoundCount++;
            TradeInfo.Save();
            Game.EventManager.Publish(this, ReferencePool.Take<GoToStateArgs>());
        }

        public void OnGameOver()
        {
            BuyCarInfo.Value.HaveGame = false;
            BuyCarInfo.Save();
            Game.EventManager.Publish(this, ReferencePool.Take<BuyCarOverEventArgs>());
        }

        /// <summary>
        /// Picks an event by rarity weight. Each event's share of the total rarity is accumulated,
        /// and the first event whose running total reaches the random roll is tried. Example:
        /// rarities 1 and 3 give thresholds 0.25 and 1.0, so a roll of 0.6 tries event 1. An event
        /// that already fired, or whose condition is false, lets later events be tried.
        /// </summary>
        protected void SomethingHappen()
        {
            var sum = EventConfs.Sum(i => i.Rarity);
            var rate = UnityEngine.Random.Range(0f, 1f);
            var tempRate = 0f;
            for (int i = 0; i < EventConfs.Count; i++)
            {
                var eventData = EventConfs[i];
                tempRate += (float)eventData.Rarity / sum;
                // The fired-flag list grows here to match the number of configured events.
                if (i >= TradeInfo.Value.Events.Count)
                {
                    TradeInfo.Value.Events.Add(false);
                }

                if (rate <= tempRate)
                {
                    if (TradeInfo.Value.Events[i])
                    {
                        continue;
                    }

                    try
                    {
                        // Full-width commas are turned into ASCII commas before the condition is
                        // run as a script.
                        var condition = eventData.Condition.Replace('，', ',');
                        if (ScriptScope.TryExecute(condition, out bool res))
                        {
                            if (res)
                            {
                                TradeInfo.Value.Events[i] = true;
                                Game.UIManager.Show<EventUI, int>(eventData.Id);
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing condition is logged and the loop moves on to the next event.
                        Debug.LogError(e);
                    }
                }
            }
        }

        protected void AddMoney(int amount, bool isPercent = false)
        {
            Debug.Log($"AddMoney {amount} {isPercent}");
            if (isPercent)
            {
                // Percent of current money. With 250 and amount 10, 25 is added. The total is floored
                // at 0 below.
                TradeInfo.Value.Money += Mathf.RoundToInt(TradeInfo.Value.Money * amount / 100f);
            }
            else
            {
                TradeInfo.Value.Money += amount;
            }

            // Money never goes below zero, whatever amount or percent is applied.
            TradeInfo.Value.Money = Mathf.Max(0, TradeInfo.Value.Money);
            TradeInfo.Save();
            Game.EventManager.Publish(this, ReferencePool.Take<MoneyChangeEventArgs>());
        }

        /// <summary>
        /// Returns true once the video request is made, not when it is rewarded. The count and
        /// money change only in the success callback.
        /// </summary>
        public bool TryAddInitMoney()
        {
            if (TradeInfo.Value.AdMoneyCount >= constantsConfig.AddMoneyLimit)
            {
                return false;
            }

            AdsManager.Instance.LoadVideo(Advertise.AdsStart, () =>
            {
                TradeInfo.Value.AdMoneyCount++;
                AddMoney(constantsConfig.AddMoney);
                TradeInfo.Save();
            }, error => { Game.UIManager.Show<WarnningPopupUI, string>(error); });
            return true;
        }

        /// <summary>
        /// Checks whether the role's stamina lies in the inclusive range from min to max.
        /// </summary>
        protected bool StaminaClamp(int min, int max)
        {
            Debug.Log($"StaminaClamp {min} {max}");
            var roleInfo = Game.PresenterManager.Get<RolePresenter>().RoleInfo.Value;
            return roleInfo.Stamina >= min && roleInfo.Stamina <= max;
        }
    }
}
