/*
 * Defines the decoration table asset and its rows, plus DecorationInfo, a runtime record that
 * pairs a decoration id with its DecorationConfData row and the player's state for it. The table
 * asset follows the same pattern as the other configuration assets: a serialized row list that is
 * enumerated in order. DecorationInfo.SeriesId accepts only values that fit the table's upgrade
 * chain. It checks the row's own SeriesId first. For a base item it then searches the
 * DecorationConf returned by Game.ConfigManager to confirm that the proposed value is a direct
 * upgrade of this item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// 装饰品表:商店内售卖的装饰道具，装饰品的效果信息。
    /// </summary>
    [Serializable]
    public class DecorationConf : ScriptableObject, IEnumerable<DecorationConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<DecorationConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// The rows keep the order in which they were serialized, and both enumerators yield them
        /// in that order.
        /// </summary>
        [SerializeField] private List<DecorationConfData> list = new();
        
        IEnumerator<DecorationConfData> IEnumerable<DecorationConfData>.GetEnumerator()
        {
            foreach (var data in list)
                yield return data;
        }
        public IEnumerator GetEnumerator()
        {
            foreach (var data in list)
                yield return data;
        }
    }

    [Serializable]
    public class DecorationConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键。数字编码，全局唯一
        
        [SerializeField, JsonProperty("Name")] private string name;
        [JsonIgnore] public string Name => name; // 道具名称:装饰品名称
        
        [SerializeField, JsonProperty("AssetId")] private string assetId;
        [JsonIgnore] public string AssetId => assetId; // 资产ID:从资产表中获取资产详情
        
        [SerializeField, JsonProperty("IconId")] private string iconId;
        [JsonIgnore] public string IconId => iconId; // 图标ID:从资产表中获取资产详情
        
        [SerializeField, JsonProperty("DecorationType")] private DecorationType decorationType;
        [JsonIgnore] public DecorationType DecorationType => decorationType; // 装饰位置:道具所属的装饰位置
        
        [SerializeField, JsonProperty("SeriesId")] private int seriesId;
        [JsonIgnore] public int SeriesId => seriesId; // 道具系列编码:配置值为本道具的升级前置装饰品，为0时表示非升级装饰品
        
        [SerializeField, JsonProperty("BuyCost")] private int buyCost;
        [JsonIgnore] public int BuyCost => buyCost; // 购买金额:道具的安装金额
        
        [SerializeField, JsonProperty("UpgradeCost")] private int upgradeCost;
        [JsonIgnore] public int UpgradeCost => upgradeCost; // 升级花费:升级装饰品所需花费的金额
        
        [SerializeField, JsonProperty("Condition")] private string condition;
        [JsonIgnore] public string Condition => condition; // 解锁条件:解锁、显示道具的条件组合
        
        [SerializeField, JsonProperty("Discription")] private string discription;
        [JsonIgnore] public string Discription => discription; // 详情描述:装饰品的效果介绍
        
        public DecorationConfData Clone() => (DecorationConfData)MemberwiseClone();
    }

    /// <summary>
    /// The fields are plain public fields with no checks, and Type is not taken from
    /// ConfData.DecorationType, so the two can differ when they are set separately.
    /// </summary>
    public class DecorationInfo
    {
        public int Id;
        public int Level;
        public bool isUsed;
        public bool isBuy;
        public bool isUnlook;
        public DecorationType Type;
        public DecorationConfData ConfData; // 装饰品表
        private int seriesId;
        public int SeriesId
        {
            get => seriesId;
            set
            {
                // Id and ConfData must be assigned before SeriesId is set; until then every
                // assignment is dropped and SeriesId stays 0.
                if (Id == 0 || ConfData == null)
                    return;

                // An upgraded item, whose row has a non-zero SeriesId, ignores the value passed
                // in. The first set stores the row's SeriesId and later sets leave it unchanged.
                // For example, row 102 with SeriesId 101 ends with 101 whatever value is assigned.
                if (ConfData.SeriesId != 0)
                {
                    if (seriesId == 0)
                        seriesId = ConfData.SeriesId;
                    return;
                }

                // For a base item, its own Id is always accepted. Any other value must be the Id
                // of a row whose SeriesId equals this Id. For example, with Id 101, assigning 102
                // sticks if row 102 has SeriesId 101, but 103 with SeriesId 102 is ignored because
                // it is not a direct upgrade of 101.
                if (Id == value)
                    seriesId = value;
                else
                {
                    // This scans the whole table on every such assignment, and a value with no
                    // matching row leaves the previous seriesId in place.
                    var successor = Game.ConfigManager.Get<DecorationConf>().List.FirstOrDefault(i => i.Id == value && i.SeriesId == Id);
                    if (successor != null)
                        seriesId = value;
                }
            }
        }
    }
}
