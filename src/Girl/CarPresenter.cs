/*
 * Handles car purchases. A car is picked with OnSelectedTarget, then TryBuyCar checks its config,
 * its price, whether it was already bought this game and whether it is unlocked, before charging
 * TradeInfo money and recording the buy in the saved BuyCarInfo achievements. CheckCarIsUnlock
 * decides whether a car is on sale and saves the unlock once it is granted. CurrGameLevels holds
 * the cars bought since OnStartGame and blocks buying the same car twice in one game.
 */
using System.Collections.Generic;
using System.Linq;
using Velrezo;
using static Girl.GameMath;

namespace Girl
{
    public class CarPresenter : PresenterBase
    {
        public IStorageItem<TradeInfo> TradeInfo { get; protected set; }

        public IStorageItem<BuyCarInfo> BuyCarInfo { get; protected set; }

        public IReadOnlyList<CarsConfData> CarConfs => Game.ConfigManager.Get<CarsConf>().List;

        public int TargetCarId { get; set; }

        /// <summary>
        /// Emptied by OnStartGame; each successful TryBuyCar adds the bought car's record here.
        /// </summary>
        public List<AchievementDef> CurrGameLevels = new List<AchievementDef>();

        public override void Initialize()
        {
            base.Initialize();
            TradeInfo = Game.StorageManager.GetOrCreate<TradeInfo>();
            BuyCarInfo = Game.StorageManager.GetOrCreate<BuyCarInfo>();
        }

        public void OnStartGame()
        {
            CurrGameLevels = new List<AchievementDef>();
        }

        public void OnSelectedTarget(int carId)
        {
            TargetCarId = carId;
        }

        /// <summary>
        /// The car's position in Achievements, not its Id, drives the rule. A car already flagged
        /// Unlock returns true at once. Otherwise it unlocks if it is among the first three, if
        /// Money covers its Level, or if the car just before it has been bought at least once. For
        /// example, index 4 opens once index 3 has GetTime above 0. A new unlock is saved, so later
        /// calls return true without checking again.
        /// </summary>
        public bool CheckCarIsUnlock(int carId)
        {
            //必须按数组顺序购买
            int index = 0;
            for (; index < BuyCarInfo.Value.Achievements.Count; index++)
            {
                if (BuyCarInfo.Value.Achievements[index].CarId == carId) break;
            }
            if (BuyCarInfo.Value.Achievements[index].Unlock) return true;
            var carConf = CarConfs.FirstOrDefault(i => i.Id == carId);
            if (
                index < 3 | // 前三辆车解锁
                (TradeInfo.Value.Money >= carConf.Level) | // 达到该车全款
                (index > 0 && BuyCarInfo.Value.Achievements[index - 1].GetTime > 0) // 有前置车购买记录
            )
            {
                BuyCarInfo.Value.Achievements[index].Unlock = true;
                BuyCarInfo.Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The checks run in this order. The first failure sets error and returns false without
        /// changing any data, so a refused purchase costs nothing.
        /// </summary>
        public bool TryBuyCar(out string error)
        {
            error = string.Empty;
            var carConf = CarConfs.FirstOrDefault(i => i.Id == TargetCarId);
            if (carConf == null)
            {
                error = "选择你的汽车";
                return false;
            }
            if (TradeInfo.Value.Money < carConf.Level)
            {
                var priceStr = EaseExeToStr(carConf.Level.ToString());
                var moneyStr = EaseExeToStr(TradeInfo.Value.Money.ToString());
                error = $"够买汽车{carConf.Name}需要{priceStr}，你只有{moneyStr}";
                return false;
            }
            var ownedCar = CurrGameLevels.FirstOrDefault(i => i.CarId == TargetCarId);
            if (ownedCar != null)
            {
                error = $"你已经拥有这辆车";
                return false;
            }
            var carRecord = BuyCarInfo.Value.Achievements.FirstOrDefault(i => i.CarId == TargetCarId);
            if (carRecord == null)
            {
                error = "数据错误，没有这款汽车";
                return false;
            }
            if (!CheckCarIsUnlock(TargetCarId))
            {
                error = "该款汽车还没发售";
                return false;
            }
            // Level is used as the price. With Money 5000 and Level 3000, Money drops to 2000, and
            // the car's Reward is added to InitMoney in the same step.
            BuyCarInfo.Value.HaveGame = false;
            BuyCarInfo.Value.InitMoney += carConf.Reward;
            TradeInfo.Value.Money -= carConf.Level;

            // FirstTime keeps only the first purchase time. GetTime counts every purchase, and
            // CheckCarIsUnlock reads it to open the next car.
            if (carRecord.FirstTime == default) carRecord.FirstTime = System.DateTime.Now;
            carRecord.GetTime++;

            CurrGameLevels.Add(carRecord);
            // The record is saved before the game-over call and the success event, so their
            // handlers read the updated data.
            BuyCarInfo.Save();
            Game.PresenterManager.Get<BuyCarPresenter>().OnGameOver();
            Game.EventManager.Publish(this, ReferencePool.Take<BuyCarSucceesEventArgs>(e =>
            {
                e.CarId = TargetCarId;
            }));
            return true;
        }
        public void FinishTutorial()
        {
            BuyCarInfo.Value.IsNewPlayer = false;
            BuyCarInfo.Save();
        }
    }
}
