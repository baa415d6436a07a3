/*
 * Manages the saved furniture collection: buying, upgrading, equipping one item per slot, and
 * unlocking items through script conditions. On first run, Initialize seeds one DecorationInfo per
 * decoration config. SetContext exposes SomethingLv, AnythingLv and PassLevel to a script scope as
 * actions that throw when a requirement is not met, so a condition passes only if its script runs
 * without an exception. Each successful upgrade re-runs the unlock check for every item, because
 * conditions can depend on furniture levels. A repeating timer keeps the buy and upgrade red dots
 * in line with the player's Start balance.
 */
using static UnityEngine.Debug;
using System.Collections.Generic;
using System.Linq;

using Velrezo;
using UnityEngine;
using System;

namespace Girl
{
    public class DecoratePresenter : PresenterBase
    {
        public IStorageItem<FurnitureInfo> FurnitureInfo { get; protected set; }

        public IScriptScope ScriptScope { get; private set; } 

        /// <summary>
        /// Read from config when the presenter is constructed, before Initialize runs; the seeding
        /// below walks this list.
        /// </summary>
        private IReadOnlyList<DecorationConfData> DecorateConfLst = Game.ConfigManager.Get<DecorationConf>().List;

        /// <summary>
        /// Holds the red-dot timer so that ObserveEquipRedDot can dispose the old one before
        /// registering a new one.
        /// </summary>
        protected IDisposable countdownTimer;

        public override void Initialize()
        {
            base.Initialize();
            // The script scope must exist before any unlock check runs, because TryUnlockFurniture
            // executes conditions in it.
            SetContext();

            FurnitureInfo = Game.StorageManager.GetOrCreate<FurnitureInfo>(nameof(FurnitureInfo));
            //数据为空
            if (FurnitureInfo.IsNullOrEmpty)
            {
                FurnitureInfo.Value = new FurnitureInfo();
                FurnitureInfo.Value.FurnitureDct = new Dictionary<int, DecorationInfo>();
                var globalConf = Game.ConfigManager.Get<GlobalConf>().GetData<RoleConfig>();
                // These four ids come from the role config and fill the Picture, Bed, Desk and
                // Clock slots. They must also appear in the decoration config, or the slot lookups
                // below throw.
                var basics = new int[] { globalConf.PictureId, globalConf.BedId, globalConf.DeskId, globalConf.ClockId };
                foreach (var item in DecorateConfLst)
                {
                    // Every item starts at level 1 and is its own series head. It counts as
                    // unlocked only when it has no Condition text.
                    var decoInfo = new DecorationInfo
                    {
                        Id = item.Id,
                        Level = 1,
                        isUnlook = string.IsNullOrEmpty(item.Condition),
                        Type = item.DecorationType,
                        ConfData = item,
                        SeriesId = item.Id,
                    };
                    //初始家具默认购买并使用
                    if (basics.Contains(item.Id))
                    {
                        decoInfo.isUnlook = true;
                        decoInfo.isUsed = true;
                        decoInfo.isBuy = true;
                    }
                    FurnitureInfo.Value.FurnitureDct.Add(item.Id, decoInfo);
                }
                // The slots point at the same objects stored in FurnitureDct, so a later change to
                // an item also shows through its slot.
                FurnitureInfo.Value.Bed = FurnitureInfo.Value.FurnitureDct[globalConf.BedId];
                FurnitureInfo.Value.Picture = FurnitureInfo.Value.FurnitureDct[globalConf.PictureId];
                FurnitureInfo.Value.Clock = FurnitureInfo.Value.FurnitureDct[globalConf.ClockId];
                FurnitureInfo.Value.Desk = FurnitureInfo.Value.FurnitureDct[globalConf.DeskId];
                FurnitureInfo.Save();
            }
            ObserveEquipRedDot();
        }

        public void SetContext()
        {
            ScriptScope = Game.Interpreter.GetOrCreate(nameof(DecoratePresenter));
            // A false check is turned into an exception, because TryUnlockFurniture treats a
            // thrown exception as an unmet condition.
            ScriptScope.SetValue(nameof(SomethingLv), new System.Action<int, int>((id, lv) =>
            {
                if (!SomethingLv(id, lv))
                {
                    throw new Exception($"物品{id}等级没达到{lv}");
                }
            }));

            ScriptScope.SetValue(nameof(AnythingLv), new System.Action<int, int>((count, lv) =>
            {
                if (!AnythingLv(count, lv))
                {
                    throw new Exception($"没有足够的物品达到等级{lv}");
                }
            }));

            ScriptScope.SetValue(nameof(PassLevel), new System.Action<int>((id) =>
            {
                if (!PassLevel(id))
                {
                    throw new Exception("没有通关指定关卡");
                }
            }));
        }

        /// <summary>
        /// 购买家具
        /// </summary>
        /// <param name="furnitureId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool TryBuyFurniture(int furnitureId, out string error)
        {
            error = "";
            if (!FurnitureInfo.Value.FurnitureDct.ContainsKey(furnitureId))
            {
                error = "错误的家具数据";
                return false;
            }
            var player = Game.PresenterManager.Get<PlayerPresenter>();
            var decoInfo = FurnitureInfo.Value.FurnitureDct[furnitureId];
            // An item that is already bought or still locked returns false with an empty error.
            if (decoInfo.isBuy || !decoInfo.isUnlook) return false;
            // The cost is passed as a negative amount. If the player cannot pay, TryAddStart
            // supplies the error and nothing is marked bought.
            if (!player.TryAddStart(-decoInfo.ConfData.BuyCost, out error)) return false;
            decoInfo.isBuy = true;
            FurnitureInfo.Save();
            Game.EventManager.Publish(GameEventArgs<FurnitureBuyEventArgs>.EventId, ReferencePool.Take<FurnitureBuyEventArgs>());
            return true;
        }

        /// <summary>
        /// 升级家具
        /// </summary>
        /// <param name="furnitureId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool TryUpgradeFurniture(int furnitureId, out string error)
        {
            error = "";
            if (!FurnitureInfo.Value.FurnitureDct.ContainsKey(furnitureId))
            {
                error = "错误的家具数据";
                return false;
            }
            var player = Game.PresenterManager.Get<PlayerPresenter>();
            var decoInfo = FurnitureInfo.Value.FurnitureDct[furnitureId];
            if (!decoInfo.isBuy || !decoInfo.isUnlook) return false;
            // The price grows with level. With BuyCost 100, UpgradeCost 50 and Level 2, the
            // upgrade costs 100 + 50 × 2 = 200.
            var needStart = decoInfo.ConfData.BuyCost + decoInfo.ConfData.UpgradeCost * decoInfo.Level;
            // Both Start and stamina are checked before either is spent, so a shortfall in one
            // leaves the other untouched. Each shortfall also publishes its own shortage event.
            if (player.GetStart() < needStart)
            {
                error = "星星不足";
                Game.EventManager.Publish<PlayerStartShortEventArgs>(null);
                return false;
            }
            if (player.GetStamina() < 10)
            {
                error = "体力不足";
                Game.EventManager.Publish<PlayerStaminaShortEventArgs>(null);
                return false;
            }
            if (!player.TryAddStart(-needStart, out error)) return false;
            if (!player.TryAddStamina(-10, out error)) return false;
            // The level is raised before the unlock sweep below, so conditions that use
            // SomethingLv or AnythingLv see the new level.
            decoInfo.Level++;
            Log($"{decoInfo.ConfData.Name} {decoInfo.Level}");
            //遍历检查所有家具解锁
            foreach (var item in FurnitureInfo.Value.FurnitureDct.Values)
            {
                TryUnlockFurniture(item.Id, out _);
            }
            FurnitureInfo.Save();
            Game.EventManager.Publish(GameEventArgs<FurnitureUpgradeEventArgs>.EventId, ReferencePool.Take<FurnitureUpgradeEventArgs>());
            return true;
        }

        /// <summary>
        /// 使用某栋物品
        /// </summary>
        /// <param name="furnitureId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool TryUseItem(int furnitureId, out string error)
        {
            error = "";
            if (!FurnitureInfo.Value.FurnitureDct.ContainsKey(furnitureId))
            {
                error = "错误的家具数据";
                return false;
            }
            var decoInfo = FurnitureInfo.Value.FurnitureDct[furnitureId];
            if (!decoInfo.isUnlook || !decoInfo.isBuy)
            {
                Log("切换未解锁家具.");
                error = "你尚未拥有该家具。";
                return false;
            }
            // For an item whose config has a non-zero SeriesId, that id names a series head entry.
            // The head's SeriesId field then records which variant is chosen; otherwise the item
            // is its own head.
            var targetFurnitureInfo = decoInfo;
            if (decoInfo.ConfData.SeriesId != 0)
            {
                if (!FurnitureInfo.Value.FurnitureDct.ContainsKey(decoInfo.ConfData.SeriesId))
                {
                    error = "错误的家具数据";
                    return false;
                }
                targetFurnitureInfo = FurnitureInfo.Value.FurnitureDct[decoInfo.ConfData.SeriesId];

            }
            var oldId = 0;
            if (targetFurnitureInfo.SeriesId != furnitureId)
            {
                targetFurnitureInfo.SeriesId = furnitureId;
                if (targetFurnitureInfo.SeriesId != furnitureId)
                {
                    Debug.LogError($"切换家具Id{targetFurnitureInfo.SeriesId}=>{furnitureId}失败!请检查配置.");
                    error = "错误的家具数据";
                    return false;
                }
            }
            // Only the four slot types swap an item in. For any other type oldId stays 0, and the
            // old item is cleared only if an entry with that id exists.
            switch (decoInfo.ConfData.DecorationType)
            {
                case DecorationType.Bed:
                    oldId = FurnitureInfo.Value.Bed.Id;
                    FurnitureInfo.Value.Bed = decoInfo;
                    break;
                case DecorationType.Picture:
                    oldId = FurnitureInfo.Value.Picture.Id;
                    FurnitureInfo.Value.Picture = decoInfo;
                    break;
                case DecorationType.Clock:
                    oldId = FurnitureInfo.Value.Clock.Id;
                    FurnitureInfo.Value.Clock = decoInfo;
                    break;
                case DecorationType.Desk:
                    oldId = FurnitureInfo.Value.Desk.Id;
                    FurnitureInfo.Value.Desk = decoInfo;
                    break;
            }
            // The old item is cleared before the new one is set. When an item is equipped again in
            // its own slot, it therefore ends up marked used and not cleared.
            if (FurnitureInfo.Value.FurnitureDct.ContainsKey(oldId))
            {
                FurnitureInfo.Value.FurnitureDct[oldId].isUsed = false;
            }
            decoInfo.isUsed = true;

            FurnitureInfo.Save();
            Game.EventManager.Publish(GameEventArgs<UseFurnitureEventArgs>.EventId, ReferencePool.Take<UseFurnitureEventArgs>(e =>
            {
                e.DecorationType = decoInfo.ConfData.DecorationType;
            }));
            return true;
        }

        /// <summary>
        /// 解锁家具
        /// </summary>
        /// <param name="furnitureId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool TryUnlockFurniture(int furnitureId, out string error)
        {
            error = "";
            if (!FurnitureInfo.Value.FurnitureDct.ContainsKey(furnitureId))
            {
                error = "错误的家具数据";
                return false;
            }
            // An item that is already unlocked returns false with an empty error, so the upgrade
            // sweep does not unlock it again or publish another red dot.
            if (FurnitureInfo.Value.FurnitureDct[furnitureId].isUnlook)
            {
                return false;
            }
            var decoConf = FurnitureInfo.Value.FurnitureDct[furnitureId].ConfData;
            // An empty Condition returns true without changing any data.
            if (string.IsNullOrEmpty(decoConf.Condition))
            {
                //没有解锁条件的，直接返回成功
                return true;
            }
            // Conditions run in the scope built by SetContext. Any exception, whether a failed
            // check or a script error, leaves the item locked and puts the condition text in
            // error.
            try
            {
                ScriptScope.Execute(decoConf.Condition);
            }
            catch (Exception e)
            {
                Log(e);
                error = decoConf.Condition;
                return false;
            }

            Log($"{decoConf.Name} 解锁");
            FurnitureInfo.Value.FurnitureDct[furnitureId].isUnlook = true;
            //同系列的需要同购买
            if (decoConf.SeriesId != 0)
            {
                FurnitureInfo.Value.FurnitureDct[furnitureId].isBuy = FurnitureInfo.Value.FurnitureDct[decoConf.SeriesId].isBuy;
            }
            // The red-dot key is offset by the config SeriesId, so every member of a series lights
            // the same dot. Items outside a series use the offset 0.
            Game.RedDotSystem.PublishEvent(RedDotType.NotifyFurnitureUnlock + decoConf.SeriesId, on: true);
            FurnitureInfo.Save();
            return true;
        }

        /// <summary>
        /// Returns false for an unknown id. Otherwise it returns true when the item's level is at
        /// or above level.
        /// </summary>
        public bool SomethingLv(int furnitureId, int level)
        {
            Log( $"SomethingLv {FurnitureInfo.Value.FurnitureDct.ContainsKey(furnitureId)}");
            if (!FurnitureInfo.Value.FurnitureDct.ContainsKey(furnitureId))
            {
                return false;
            }
            Log($"SomethingLv2 {FurnitureInfo.Value.FurnitureDct[furnitureId].Level >= level}");

            return FurnitureInfo.Value.FurnitureDct[furnitureId].Level >= level;
        }

        /// <summary>
        /// Counts all items at or above level. With furnitureCount 3 and level 2, at least three
        /// items must be level 2 or higher. A count of 0 always passes.
        /// </summary>
        public bool AnythingLv(int furnitureCount, int level)
        {
            return FurnitureInfo.Value.FurnitureDct.Values.Count(e => e.Level >= level) >= furnitureCount;
        }

        /// <summary>
        /// Searches the level lists of every scene for levelId. It passes when some ending of that
        /// level has been reached and the reward at the same index has a non-zero Num, which relies
        /// on Ending and Rewards having matching lengths.
        /// </summary>
        public bool PassLevel(int levelId)
        {
            foreach (var levelDefs in Game.StorageManager.GetOrCreate<LevelInfo>().Value.LevelDatas.Values)
            {
                var levelDef = levelDefs.FirstOrDefault(i => i.Id == levelId);
                if (levelDef != null)
                {
                    for (int i = 0; i < levelDef.Ending.Count; i++)
                    {
                        if (levelDef.Ending[i] && levelDef.ConfData.Rewards[i].Num != 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void ObserveEquipRedDot()
        {
            // Disposing first stops repeated calls from stacking several timers.
            countdownTimer?.Dispose();
            var playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
            countdownTimer = RegisterTimer(0, 1, (l) =>
            {
                var canBuy = false;
                var canUpgrade = false;
                foreach (var item in FurnitureInfo.Value.FurnitureDct.Values)
                {
                    // Only entries whose config SeriesId is 0 get buy and upgrade dots.
                    if (item.ConfData.SeriesId == 0)
                    {
                        // The buy dot shows when the item is unlocked, not yet bought and its
                        // BuyCost fits the current Start balance.
                        canBuy = item.isUnlook && !item.isBuy && item.ConfData.BuyCost <= playerPresenter.PlayerInfo.Value.Start;
                        Game.RedDotSystem.HandleEvent(canBuy, RedDotType.NotifyFurnitureBuy + item.Id);
                        if (item.isBuy)
                        {
                            // This uses the same cost formula as TryUpgradeFurniture, but it
                            // leaves out the stamina check.
                            canUpgrade = item.ConfData.BuyCost + item.ConfData.UpgradeCost * item.Level <= playerPresenter.PlayerInfo.Value.Start;
                            Game.RedDotSystem.HandleEvent(canUpgrade, RedDotType.NotifyFurnitureUpgrade + item.Id);
                        }
                    }
                }
            });
        }
    }
}
