/*
 * Defines the equip table asset and its rows, plus EquipInfo, the runtime record that ties an
 * equip id to its EquipConfData row and the player's state for it. EquipInfo.SeriesId uses the
 * same upgrade-chain rules as the decoration version. It reads the row's own SeriesId. For base
 * items it searches the EquipConf from Game.ConfigManager for a row that names this item as its
 * predecessor.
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
    /// 服装表:商店内售卖的服装道具，服装的效果信息。
    /// </summary>
    [Serializable]
    public class EquipConf : ScriptableObject, IEnumerable<EquipConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<EquipConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// The rows are kept in serialized order, and List returns this list itself as a read-only
        /// view.
        /// </summary>
        [SerializeField] private List<EquipConfData> list = new();
        
        IEnumerator<EquipConfData> IEnumerable<EquipConfData>.GetEnumerator()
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
    public class EquipConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键。数字编码，全局唯一
        
        [SerializeField, JsonProperty("Name")] private string name;
        [JsonIgnore] public string Name => name; // 服装名称:服装名称
        
        [SerializeField, JsonProperty("AssetId")] private string assetId;
        [JsonIgnore] public string AssetId => assetId; // 资产ID:从资产表中获取资产详情
        
        [SerializeField, JsonProperty("IconId")] private string iconId;
        [JsonIgnore] public string IconId => iconId; // 图标ID:从资产表中获取资产详情
        
        [SerializeField, JsonProperty("EquipType")] private EquipType equipType;
        [JsonIgnore] public EquipType EquipType => equipType; // 服装位置:道具所属的装饰位置
        
        [SerializeField, JsonProperty("SeriesId")] private int seriesId;
        [JsonIgnore] public int SeriesId => seriesId; // 道具系列编码:配置值为本道具的升级前置装饰品，为0时表示非升级装饰品
        
        [SerializeField, JsonProperty("BuyCost")] private int buyCost;
        [JsonIgnore] public int BuyCost => buyCost; // 购买金额:道具的安装金额
        
        [SerializeField, JsonProperty("UpgradeCost")] private int upgradeCost;
        [JsonIgnore] public int UpgradeCost => upgradeCost; // 升级花费:升级装饰品所需花费的金额
        
        [SerializeField, JsonProperty("Condition")] private string condition;
        [JsonIgnore] public string Condition => condition; // 解锁条件:解锁、显示道具的条件组合
        
        [SerializeField, JsonProperty("Discription")] private string discription;
        [JsonIgnore] public string Discription => discription; // 详情描述:服装的效果介绍
        
        public EquipConfData Clone() => (EquipConfData)MemberwiseClone();
    }

    /// <summary>
    /// The fields are public and unchecked, and Type is stored separately from ConfData.EquipType,
    /// so nothing here keeps the two equal.
    /// </summary>
    public class EquipInfo
    {
        public int Id;
        public int Level;
        public bool isEquipped;
        public bool isBuy;
        public bool isUnlook;
        public EquipType Type;
        public EquipConfData ConfData; // 服装表
        private int seriesId;
        public int SeriesId
        {
            get => seriesId;
            set
            {
                // SeriesId can only be set after Id is non-zero and ConfData is assigned; any
                // earlier assignment is silently dropped.
                if (Id == 0 || ConfData == null)
                    return;

                // An item whose row has a non-zero SeriesId takes that value on its first set and
                // keeps it afterwards, whatever value is passed. For example, row 202 with
                // SeriesId 201 always ends with 201.
                if (ConfData.SeriesId != 0)
                {
                    if (seriesId == 0)
                        seriesId = ConfData.SeriesId;
                    return;
                }

                // A base item accepts its own Id. Otherwise the value must belong to a row whose
                // SeriesId is this Id. For example, with Id 201, assigning 202 works when row 202
                // has SeriesId 201, while 203, which follows 202, is rejected.
                if (Id == value)
                    seriesId = value;
                else
                {
                    // This is a linear search of the equip table on each assignment; when no row
                    // matches, the current seriesId is kept.
                    var successor = Game.ConfigManager.Get<EquipConf>().List.FirstOrDefault(i => i.Id == value && i.SeriesId == Id);
                    if (successor != null)
                        seriesId = value;
                }
            }
        }
    }
}
