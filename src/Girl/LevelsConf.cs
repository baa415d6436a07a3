/*
 * Stores the story level table as a ScriptableObject list of LevelsConfData rows. Each row holds a
 * scene id, a game day, a title, a level script asset reference, a cost and an array of
 * LevelRewardDef entries. The types hold data only and are read through List or the enumerators in
 * serialized order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// 关卡表:以剧情推进的关卡配置
    /// </summary>
    [Serializable]
    public class LevelsConf : ScriptableObject, IEnumerable<LevelsConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<LevelsConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// The rows stay in serialized order; nothing here sorts them by Id or GameDay.
        /// </summary>
        [SerializeField] private List<LevelsConfData> list = new();
        
        IEnumerator<LevelsConfData> IEnumerable<LevelsConfData>.GetEnumerator()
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
    public class LevelsConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键，关卡序号。数字编码，全局唯一。
        
        [SerializeField, JsonProperty("SceneId")] private int sceneId;
        [JsonIgnore] public int SceneId => sceneId; // 场景:场景Id
        
        [SerializeField, JsonProperty("GameDay")] private int gameDay;
        [JsonIgnore] public int GameDay => gameDay; // 游戏时间:距离开始游戏的天数。
        
        [SerializeField, JsonProperty("Title")] private string title;
        [JsonIgnore] public string Title => title; // 标题:用于查找标题字段
        
        [SerializeField, JsonProperty("LevelAsset")] private string levelAsset;
        [JsonIgnore] public string LevelAsset => levelAsset; // 关卡脚本:用于关卡流程的脚本资产。
        
        [SerializeField, JsonProperty("Cost")] private int cost;
        [JsonIgnore] public int Cost => cost; // 费用:默认花费
        
        /// <summary>
        /// The field starts as an empty array, so a freshly constructed level has zero rewards
        /// instead of null.
        /// </summary>
        [SerializeField, JsonProperty("Rewards")] private LevelRewardDef[] rewards = Array.Empty<LevelRewardDef>();
        [JsonIgnore] public LevelRewardDef[] Rewards => rewards; // 关卡奖励列表:列表，对象类型【关卡奖励】
        
        /// <summary>
        /// The copy is shallow and shares the Rewards array with the original, so editing it
        /// through either object affects both.
        /// </summary>
        public LevelsConfData Clone() => (LevelsConfData)MemberwiseClone();
    }

}
