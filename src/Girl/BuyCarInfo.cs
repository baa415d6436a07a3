using System;
using System.Collections.Generic;
namespace Girl
{
    /// <summary>
    /// Saved state of the car-trading side game.
    /// </summary>
    public class BuyCarInfo
    {
        /// <summary>
        /// 进行过游戏
        /// </summary>
        public bool HaveGame { get; set; }
        /// <summary>
        /// 重新玩
        /// </summary>
        public bool IsNewPlayer { get; set; }

        public int InitMoney { get; set; }

        /// <summary>
        /// One entry per car, tracking unlock state and how often it was obtained.
        /// </summary>
        public List<AchievementDef> Achievements { get; set; }
    }

    public class AchievementDef
    {
        /// <summary>
        /// 汽车ID
        /// </summary>
        public int CarId { get; set; }

        /// <summary>
        /// 解锁
        /// </summary>
        public bool Unlock { get; set; }

        /// <summary>
        /// 首次解锁时间
        /// </summary>
        public DateTime FirstTime { get; set; }

        /// <summary>
        /// 获取次数
        /// </summary>
        public int GetTime { get; set; }
    }
}
