/*
 * Mutable player state record. isGuide starts as true and EndingBook starts as an empty
 * dictionary, and all other members take their type defaults.
 */
using System;
using System.Collections.Generic;

namespace Girl
{
    public class PlayerInfo
    {
        /// <summary>
        /// 新手引导
        /// </summary>
        public bool isGuide { get; set; } = true;

        /// <summary>
        /// 打了几天
        /// </summary>
        public int GameDay { get; set; }

        /// <summary>
        /// 金钱
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// 爱情币
        /// </summary>
        public int Life { get; set; }

        /// <summary>
        /// 是否通关
        /// </summary>
        public bool isPassGame { get; set; }

        /// <summary>
        /// Created empty, so a new instance can be added to without a null check. Both keys and
        /// list items are plain ints.
        /// </summary>
        public Dictionary<int, List<int>> EndingBook { get; set; } = new Dictionary<int, List<int>>();

        public DateTime Today { get; set; }

        public int AdStartLimit { get; set; }

        public int AdLifeLimit { get; set; }
        public int AdStaminaLimit { get; set; }
    }
}
