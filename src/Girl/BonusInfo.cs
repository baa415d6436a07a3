/*
 * Plain data record holding three timestamps, Study, Housework and Reset, plus the haveBonus flag,
 * with no logic.
 */
using System;
namespace Girl
{
    public class BonusInfo
    {
        public DateTime Study { get; set; }
        public DateTime Housework { get; set; }
        public DateTime Reset { get; set; }
        /// <summary>
        /// 牌桌上有奖励
        /// </summary>
        public bool haveBonus { get; set; }
    }
}
