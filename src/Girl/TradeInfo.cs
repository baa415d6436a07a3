using System.Collections.Generic;
namespace Girl
{
    /// <summary>
    /// Round and Capacity grow through ads up to the limits in ConstantsConfig. The three ad
    /// counters track how often each was used.
    /// </summary>
    public class TradeInfo
    {
        /// <summary>
        /// 玩过的
        /// </summary>
        public bool FirstPlay { get; set; }

        /// <summary>
        /// 回合数
        /// </summary>
        public int Round { get; set; }

        /// <summary>
        /// 金钱数
        /// </summary>
        public int Money { get; set; }

        /// <summary>
        /// 存储站
        /// </summary>
        public int Capacity { get; set; }

        /// <summary>
        /// 金钱观看广告的次数
        /// </summary>
        public int AdMoneyCount { get; set; }

        /// <summary>
        /// 回合数观看广告的次数
        /// </summary>
        public int ADRoundCount { get; set; }

        /// <summary>
        /// 存储仓观看广告的次数
        /// </summary>
        public int CapacityAdTime { get; set; }
        /// <summary>
        /// 当前状态ID
        /// </summary>
        public int CurrStateId { get; set; }
        /// <summary>
        /// 汽车数量
        /// </summary>
        public List<CarInfo> Sells { get; set; }

        /// <summary>
        /// 所有的商品表
        /// </summary>
        public List<CarInfo> Items { get; set; }

        /// <summary>
        /// 事件表
        /// </summary>
        public List<bool> Events { get; set; }
    }
}
