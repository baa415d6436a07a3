/*
 * Data types for levels, rewards and prices. The JsonProperty attributes map one-letter JSON keys
 * to fields for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Girl
{
    /// <summary>
    /// Has no JsonProperty attributes, so it serializes under its full property names.
    /// </summary>
    public class LevelDef
    {
        public int Id { get; set; }

        public List<bool> Ending { get; set; }

        public LevelsConfData ConfData { get; set; }
    }

    /// <summary>
    /// Here "U" maps to Get and "C" to Charm. Neither matches RewardDef, where the same keys mean
    /// Use and Count.
    /// </summary>
    [Serializable]
    public class LevelRewardDef
    {
        //编号
        [JsonProperty("I")]
        public int Id;

        //数量
        [JsonProperty("N")]
        public int Num;

        //使用
        [JsonProperty("U")]
        public bool Get;

        //体力
        [JsonProperty("S")]
        public int Stamina;

        //情商
        [JsonProperty("E")]
        public int EQ;

        //魅力
        [JsonProperty("C")]
        public int Charm;

        //感性
        [JsonProperty("L")]
        public int Love;

        //智商
        [JsonProperty("Q")]
        public int IQ;
    }

    /// <summary>
    /// "N" maps to Min and "M" to Max; nothing here checks that Min is at most Max.
    /// </summary>
    [Serializable]
    public class PriceDef
    {
        /// <summary>
        /// 最低价格
        /// </summary>
        [JsonProperty("N")]
        public int Min;

        /// <summary>
        /// 最高价格
        /// </summary>
        [JsonProperty("M")]
        public int Max;

        /// <summary>
        /// 形容文字
        /// </summary>
        [JsonProperty("D")]
        public string Description;
    }

    /// <summary>
    /// Count starts at 1, so a JSON object without a "C" key keeps 1 rather than 0.
    /// </summary>
    [Serializable]
    public class RewardDef
    {
        /// <summary>
        /// 编号
        /// </summary>
        [JsonProperty("I")]
        public int Id;

        /// <summary>
        /// 是否拥有
        /// </summary>
        [JsonProperty("U")]
        public bool Use;

        /// <summary>
        /// 购买数量
        /// </summary>
        [JsonProperty("C")]
        public int Count = 1;
    }
}
