/*
 * Stores the shop goods table as a ScriptableObject list of GoodsConfData rows. Each row holds a
 * name, two icon references, a rarity, a description and a PriceDef array. The values are filled
 * through the private serialized fields and exposed read-only. List and both enumerators read the
 * rows in serialized order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// 物品表:商店内售卖的物品，包含价格，名称等信息。
    /// </summary>
    [Serializable]
    public class GoodsConf : ScriptableObject, IEnumerable<GoodsConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<GoodsConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// List returns this same list typed as IReadOnlyList, so reading it does not copy the
        /// rows.
        /// </summary>
        [SerializeField] private List<GoodsConfData> list = new();
        
        IEnumerator<GoodsConfData> IEnumerable<GoodsConfData>.GetEnumerator()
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
    public class GoodsConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键。数字编码。
        
        [SerializeField, JsonProperty("Name")] private string name;
        [JsonIgnore] public string Name => name; // 物品名称:物品的名称
        
        [SerializeField, JsonProperty("SellIcon")] private string sellIcon;
        [JsonIgnore] public string SellIcon => sellIcon; // 售卖图标:出售界面的图标显示
        
        [SerializeField, JsonProperty("StoreIcon")] private string storeIcon;
        [JsonIgnore] public string StoreIcon => storeIcon; // 仓库图标:商店仓库界面的图标显示
        
        [SerializeField, JsonProperty("Rarity")] private int rarity;
        [JsonIgnore] public int Rarity => rarity; // 稀有度:道具稀有度
        
        [SerializeField, JsonProperty("Discriptions")] private string discriptions;
        [JsonIgnore] public string Discriptions => discriptions; // 功能描述:物品的功能描述
        
        /// <summary>
        /// The field starts as an empty array, so a newly constructed row reports no prices rather
        /// than null until data is loaded into it.
        /// </summary>
        [SerializeField, JsonProperty("Price")] private PriceDef[] price = Array.Empty<PriceDef>();
        [JsonIgnore] public PriceDef[] Price => price; // 价格:道具价格+道具数量列表
        
        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the Price array, and changing an element
        /// through either one is visible through both.
        /// </summary>
        public GoodsConfData Clone() => (GoodsConfData)MemberwiseClone();
    }
}
