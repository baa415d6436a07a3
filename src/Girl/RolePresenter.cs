/*
 * Owns the saved role record: base stats plus a dictionary of outfit items keyed by config id,
 * each tracking its level and whether it is unlocked, bought and equipped. Initialize registers
 * the script helpers, loads or builds the record, aligns the dictionary with the current config
 * list and starts the red-dot timer. Buying and upgrading spend stars through PlayerPresenter.
 * Unlock conditions are script strings run in ScriptScope, where the helpers throw on a failed
 * check, so a condition counts as met when it runs without an exception.
 */
using Velrezo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Girl
{
    public class RolePresenter : PresenterBase
    {
        public IStorageItem<RoleInfo> RoleInfo { get; protected set; }

        /// <summary>
        /// Handle of the red-dot timer, kept so ObserveEquipRedDot can dispose the previous timer
        /// before starting another.
        /// </summary>
        protected IDisposable countdownTimer;

        public IScriptScope ScriptScope { get; private set; }

        /// <summary>
        /// Read in the field initializer, so the config manager must already be loaded when this
        /// presenter is constructed.
        /// </summary>
        private IReadOnlyList<EquipConfData> EquipConfLst = Game.ConfigManager.Get<EquipConf>().List;

        public override void Initialize()
        {
            base.Initialize();

            SetContext();

            RoleInfo = Game.StorageManager.GetOrCreate<RoleInfo>("RoleInfo");

            // First run: stats come from RoleConfig and every configured item gets a record; items
            // without a Condition start unlocked and bought.
            if (RoleInfo.IsNullOrEmpty)
            {
                RoleInfo.Value = new RoleInfo();

                var conf = Game.ConfigManager.Get<GlobalConf>().GetData<RoleConfig>();

                RoleInfo.Value.Stamina = conf.Stamina;
                RoleInfo.Value.EQ = conf.EQ;
                RoleInfo.Value.Charm = conf.Charm;
                RoleInfo.Value.Love = conf.Love;
                RoleInfo.Value.IQ = conf.IQ;
                RoleInfo.Value.EquipDct = new Dictionary<int, EquipInfo>();
                // The four starting item ids from RoleConfig are forced unlocked, bought and
                // equipped. They must exist in the config list, because the slot assignments below
                // index the dictionary by them.
                var startingEquipIds = new int[] { conf.FaceId, conf.ClothId, conf.HairFrontId, conf.HairTailId };
                foreach (var item in EquipConfLst)
                {
                    var equipInfo = new EquipInfo
                    {
                        Id = item.Id,
                        Level = 1,
                        isUnlook = string.IsNullOrEmpty(item.Condition),
                        isBuy = string.IsNullOrEmpty(item.Condition),
                        Type = item.EquipType,
                        ConfData = item,
                        SeriesId = item.Id
                    };
                    if(startingEquipIds.Contains(item.Id))
                    {
                        equipInfo.isUnlook = true;
                        equipInfo.isEquipped = true;
                        equipInfo.isBuy = true;
                    }
                    RoleInfo.Value.EquipDct.Add(item.Id, equipInfo);
                }

                RoleInfo.Value.FaceEquip = RoleInfo.Value.EquipDct[conf.FaceId];
                RoleInfo.Value.LegEquip = new EquipInfo();
                RoleInfo.Value.ClothEquip = RoleInfo.Value.EquipDct[conf.ClothId];
                RoleInfo.Value.ShoeEquip = new EquipInfo();
                RoleInfo.Value.HairFrontEquip = RoleInfo.Value.EquipDct[conf.HairFrontId];
                RoleInfo.Value.HairTailEquip = RoleInfo.Value.EquipDct[conf.HairTailId];
                RoleInfo.Value.GrassesEquip = new EquipInfo();

                RoleInfo.Save();
            }

            // Runs on every start, giving config items added after the record was saved a fresh
            // record. Unlike the first-run branch, isBuy is not set, so even an item without a
            // Condition has to be bought.
            foreach (var item in EquipConfLst)
            {
                if(!RoleInfo.Value.EquipDct.ContainsKey(item.Id))
                {
                    var equipInfo = new EquipInfo
                    {
                        Id = item.Id,
                        Level = 1,
                        isUnlook = string.IsNullOrEmpty(item.Condition),
                        Type = item.EquipType,
                        ConfData = item,
                        SeriesId = item.Id
                    };
                    RoleInfo.Value.EquipDct.Add(item.Id, equipInfo);
                }
            }

            //清理多余的装备
            if(RoleInfo.Value.EquipDct.Count > EquipConfLst.Count)
            {
                List<int> removeKeys = new List<int>();
                foreach (var entry in RoleInfo.Value.EquipDct)
                {
                    if (EquipConfLst.FirstOrDefault(i => i.Id == entry.Key) == null)
                    {
                        removeKeys.Add(entry.Key);
                    }
                }
                foreach(var key in removeKeys)
                {
                    RoleInfo.Value.EquipDct.Remove(key);
                }
            }

            RoleInfo.Save();

            ObserveEquipRedDot();
        }
        public void SetContext()
        {
            ScriptScope = Game.Interpreter.GetOrCreate("TaskPresenter");

            //SomethingLv检查物品是否达到指定等级
            ScriptScope.SetValue("SomethingLv", new Action<int, int>((id, lv) => { if (!SomethingLv(id, lv)) { throw new Exception($"物品{id}等级没达到{lv}"); } }));
            //AnythingLv检查指定数量的物品是否达到指定等级
            ScriptScope.SetValue("AnythingLv", new Action<int, int>((count, lv) => { if (!AnythingLv(count, lv)) { throw new Exception($"没有足够的物品达到等级{lv}"); } }));
            // Each helper wraps a bool check and throws on false; the exception is how a failed
            // check reaches the catch in TryUnlockEquip.
            ScriptScope.SetValue("PassLevel", new Action<int>((id) => { if (!PassLevel(id)) { throw new Exception($"没有通关指定关卡"); } }));
        }
        /// <summary>
        /// Buys an unlocked item not yet owned by passing its negative BuyCost to TryAddStart,
        /// which supplies the error when stars fall short. An item already bought or still locked
        /// returns false with an empty error, and nothing changes.
        /// </summary>
        public bool TryBuyEquip(int equipId, out string error)
        {
            error = "";
            if (!RoleInfo.Value.EquipDct.ContainsKey(equipId))
            {
                error = "错误的服装数据";
                return false;
            }
            var player = Game.PresenterManager.Get<PlayerPresenter>();
            var equipInfo = RoleInfo.Value.EquipDct[equipId];
            if (equipInfo.isBuy || !equipInfo.isUnlook) return default;
            if (!player.TryAddStart(-equipInfo.ConfData.BuyCost, out error))
                return default;

            equipInfo.isBuy = true;

            RoleInfo.Save();

            Game.EventManager.Publish(GameEventArgs<EquipBuyEventArgs>.EventId, ReferencePool.Take<EquipBuyEventArgs>());

            return true;
        }
        /// <summary>
        /// Raises an owned, unlocked item by one level at a cost of 2 stamina plus stars; an
        /// unowned or locked item returns false with an empty error. Shortfalls publish the
        /// stamina-short or star-short event so other UI can react.
        /// </summary>
        public bool TryUpgradeEquip(int equipId, out string error)
        {
            error = "";
            if (!RoleInfo.Value.EquipDct.ContainsKey(equipId))
            {
                error = "错误的服装数据";
                return false;
            }
            var player = Game.PresenterManager.Get<PlayerPresenter>();
            var equipInfo = RoleInfo.Value.EquipDct[equipId];
            if (!equipInfo.isBuy || !equipInfo.isUnlook) return default;

            // Cost grows linearly with level: BuyCost 100 and UpgradeCost 20 at level 3 cost 160
            // stars.
            var upgradeCost = equipInfo.ConfData.BuyCost + equipInfo.ConfData.UpgradeCost * equipInfo.Level;

            if (player.GetStamina() < 2)
            {
                error = "体力不足";
                Game.EventManager.Publish<PlayerStaminaShortEventArgs>(null);
                return default;
            }
            if (player.GetStart() < upgradeCost)
            {
                error = "星星不足";
                Game.EventManager.Publish<PlayerStartShortEventArgs>(null);
                return default;
            }
            // The LevelTest preference lowers the charge to 1 only after the checks above, so the
            // player still needs enough stars for the full cost.
            if(PlayerPrefs.GetInt("LevelTest", 0) == 1)
            {
                upgradeCost = 1;
            }
            if (!player.TryAddStart(-upgradeCost, out error))
                return default;
            if (!player.TryAddStamina(-2, out error))
                return default;
            equipInfo.Level++;

            // A level change can satisfy other outfits' conditions, so every record is re-checked
            // here.
            foreach(var item in RoleInfo.Value.EquipDct.Values)
            {
                // Already unlocked records return at once, so only locked ones run their
                // condition; each successful unlock also saves.
                TryUnlockEquip(item.Id, out _);
            }
            RoleInfo.Save();

            Game.EventManager.Publish(GameEventArgs<EquipUpgradeEventArgs>.EventId, ReferencePool.Take<EquipUpgradeEventArgs>());

            return true;
        }
        /// <summary>
        /// Equips an owned, unlocked item into the slot for its EquipType and clears isEquipped on
        /// the item it replaces, then saves and publishes the type.
        /// </summary>
        public bool TryEquipItem(int equipId, out string error)
        {
            error = "";
            if (!RoleInfo.Value.EquipDct.ContainsKey(equipId))
            {
                error = "错误的服装数据";
                return false;
            }
            EquipInfo equipInfo = RoleInfo.Value.EquipDct[equipId];
            Debug.Log("啊？" + !equipInfo.isUnlook + "???" + !equipInfo.isBuy);
            if (!equipInfo.isUnlook || !equipInfo.isBuy)
            {
                Debug.Log("切换未解锁套装.");
                error = "你尚未拥有该服装。";
                return false;
            }

            // For a variant, ConfData.SeriesId names the series head record, whose SeriesId field
            // stores the variant currently chosen; a head is its own series record.
            EquipInfo seriesInfo = equipInfo;
            if (equipInfo.ConfData.SeriesId != 0)
            {
                if (!RoleInfo.Value.EquipDct.ContainsKey(equipInfo.ConfData.SeriesId))
                {
                    error = "错误的服装数据";
                    return false;
                }
                seriesInfo = RoleInfo.Value.EquipDct[equipInfo.ConfData.SeriesId];
            }
            if (seriesInfo.SeriesId != equipId)
            {
                seriesInfo.SeriesId = equipId;
                if (seriesInfo.SeriesId != equipId)
                {
                    Debug.LogError($"切换套装Id{seriesInfo.SeriesId}=>{equipId}失败!请检查配置.");
                    error = $"错误的服装数据";
                    return false;
                }
            }

            Debug.Log($"{RoleInfo.Value.ClothEquip.ConfData.Name} {RoleInfo.Value.ClothEquip.isEquipped} {equipInfo.ConfData.Name} {equipInfo.isEquipped}");


            // A blank slot yields Id 0, which is skipped below unless the dictionary holds key 0.
            // Types not listed leave every slot unchanged and lastEquipedId at 0, yet the item is
            // still marked equipped.
            int lastEquipedId = 0;
            switch (equipInfo.ConfData.EquipType)
            {
                case EquipType.Cloth:
                    lastEquipedId = RoleInfo.Value.ClothEquip.Id;
                    RoleInfo.Value.ClothEquip = equipInfo;
                    break;
                case EquipType.HairFront:
                    lastEquipedId = RoleInfo.Value.HairFrontEquip.Id;
                    RoleInfo.Value.HairFrontEquip = equipInfo;
                    break;
                case EquipType.HairTail:
                    lastEquipedId = RoleInfo.Value.HairTailEquip.Id;
                    RoleInfo.Value.HairTailEquip = equipInfo;
                    break;
                case EquipType.Leg:
                    lastEquipedId = RoleInfo.Value.LegEquip.Id;
                    RoleInfo.Value.LegEquip = equipInfo;
                    break;
                case EquipType.Shoe:
                    lastEquipedId = RoleInfo.Value.ShoeEquip.Id;
                    RoleInfo.Value.ShoeEquip = equipInfo;
                    break;
                case EquipType.Grasses:
                    lastEquipedId = RoleInfo.Value.GrassesEquip.Id;
                    RoleInfo.Value.GrassesEquip = equipInfo;
                    break;
                default:
                    break;
            }
            if (RoleInfo.Value.EquipDct.ContainsKey(lastEquipedId))
            {
                RoleInfo.Value.EquipDct[lastEquipedId].isEquipped = false;
            }

            equipInfo.isEquipped = true;
            RoleInfo.Save();
            Game.EventManager.Publish(GameEventArgs<RoleEquipEventArgs>.EventId, ReferencePool.Take<RoleEquipEventArgs>(c => { c.EquipType = equipInfo.ConfData.EquipType; }));

            return true;
        }
        /// <summary>
        /// Unlocks a locked item when its Condition script runs without throwing. An already
        /// unlocked item returns false with an empty error, and an empty Condition returns true
        /// without touching the record. A condition that throws returns false with the Condition
        /// text as the error.
        /// </summary>
        public bool TryUnlockEquip(int equipId, out string error)
        {
            error = "";
            if (!RoleInfo.Value.EquipDct.ContainsKey(equipId))
            {
                error = "错误的服装数据";
                return false;
            }
            if (RoleInfo.Value.EquipDct[equipId].isUnlook)
                return default;
            var confData = RoleInfo.Value.EquipDct[equipId].ConfData;
            if (string.IsNullOrEmpty(confData.Condition))
                return true;

            try
            {
                Debug.Log($"{confData.Name} 条件是{confData.Condition}");
                ScriptScope.Execute(confData.Condition);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                error = confData.Condition;
                return default;
            }

            Debug.Log($"{confData.Name} 解锁");
            RoleInfo.Value.EquipDct[equipId].isUnlook = true;
            // A variant takes its ownership from its series head, so unlocking a variant of an
            // owned series makes it wearable at once.
            if (confData.SeriesId != 0)
            {
                RoleInfo.Value.EquipDct[equipId].isBuy = RoleInfo.Value.EquipDct[confData.SeriesId].isBuy;
            }
            // The red-dot key is offset by SeriesId, so every series head (SeriesId 0) shares the
            // plain NotifyEquipUnlock key, while a variant of head 1005 uses NotifyEquipUnlock +
            // 1005.
            Game.RedDotSystem.PublishEvent(RedDotType.NotifyEquipUnlock + confData.SeriesId, 0, true);
            RoleInfo.Save();
            return true;
        }
        /// <summary>
        /// Returns false for an unknown id; otherwise returns whether that item's level is at least
        /// the given one.
        /// </summary>
        public bool SomethingLv(int equipId, int level)
        {
            if (!RoleInfo.Value.EquipDct.ContainsKey(equipId))
            {
                return false;
            }
            return RoleInfo.Value.EquipDct[equipId].Level >= level;
        }
        /// <summary>
        /// Counts records at or above the level; e.g. (3, 5) needs three items at level 5 or
        /// higher.
        /// </summary>
        public bool AnythingLv(int equipCount, int level)
        {
            return RoleInfo.Value.EquipDct.Values.Count(e => e.Level >= level) >= equipCount;
        }
        /// <summary>
        /// Searches every level list for the id. A level counts as passed when any ending flag is
        /// set whose reward at the same index has a non-default Num.
        /// </summary>
        public bool PassLevel(int levelId)
        {
            var dct = Game.StorageManager.GetOrCreate<LevelInfo>(null).Value.LevelDatas;
            foreach (var key in dct.Keys)
            {
                var lvl = dct[key].FirstOrDefault(i => i.Id == levelId);
                if (lvl != null)
                {
                    for (int i = 0; i < lvl.Ending.Count; i++)
                    {
                        if (lvl.Ending[i] && lvl.ConfData.Rewards[i].Num != default)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// On each timer tick, every series head (SeriesId 0) gets a buy red dot when it is
        /// unlocked, unbought and affordable. Once bought, it gets an upgrade red dot based on the
        /// same star cost as TryUpgradeEquip; variants are skipped. Disposing the old timer first
        /// keeps repeated calls from stacking timers.
        /// </summary>
        public void ObserveEquipRedDot()
        {
            countdownTimer?.Dispose();
            PlayerPresenter player = Game.PresenterManager.Get<PlayerPresenter>();
            countdownTimer = RegisterTimer(0, 1, _ =>
            {
                bool canBuy = false;
                bool canUpgrade = false;
                foreach (var info in RoleInfo.Value.EquipDct.Values)
                {
                    if (info.ConfData.SeriesId == 0)
                    {
                        canBuy = info.isUnlook && !info.isBuy && !(info.ConfData.BuyCost > player.PlayerInfo.Value.Start);
                        Game.RedDotSystem.HandleEvent(canBuy, RedDotType.NotifyEquipBuy + info.Id, 0);
                        if (info.isBuy)
                        {
                            canUpgrade = (info.ConfData.BuyCost + info.ConfData.UpgradeCost * info.Level) <= player.PlayerInfo.Value.Start;
                            Game.RedDotSystem.HandleEvent(canUpgrade, RedDotType.NotifyEquipUpgrade + info.Id, 0);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Restores the stats from RoleConfig, empties the equipment dictionary and announces the
        /// configured stamina.
        /// </summary>
        public void ResetRoleData()
        {
            var conf = Game.ConfigManager.Get<GlobalConf>().GetData<RoleConfig>();

            RoleInfo.Value.Stamina = conf.Stamina;
            RoleInfo.Value.EQ = conf.EQ;
            RoleInfo.Value.Charm = conf.Charm;
            RoleInfo.Value.Love = conf.Love;
            RoleInfo.Value.IQ = conf.IQ;
            RoleInfo.Value.EquipDct = new Dictionary<int, EquipInfo>();

            Game.EventManager.Publish(GameEventArgs<RoleStaminaEventArgs>.EventId, ReferencePool.Take<RoleStaminaEventArgs>(i => i.Amount = conf.Stamina));
        }
    }
}
