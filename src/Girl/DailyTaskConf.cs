/*
 * Holds the daily task table as a Unity ScriptableObject asset made of a serialized list of
 * DailyTaskConfData rows. Each row keeps its values in private fields that both Unity
 * serialization and Newtonsoft.Json fill, and exposes them only through read-only getters. The
 * asset enumerates its rows in list order, and List hands out the same backing list as a read-only
 * view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// 每日任务
    /// </summary>
    [Serializable]
    public class DailyTaskConf : ScriptableObject, IEnumerable<DailyTaskConfData>
    {
        /// <summary>
        /// No member here assigns sheetName or worksheetName, so their values come only from the
        /// serialized asset; HideInInspector hides them in the Inspector but they are still saved.
        /// </summary>
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<DailyTaskConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        [SerializeField] private List<DailyTaskConfData> list = new();
        
        IEnumerator<DailyTaskConfData> IEnumerable<DailyTaskConfData>.GetEnumerator()
        {
            foreach (var data in list)
                yield return data;
        }
        /// <summary>
        /// This public method returns the non-generic IEnumerator, so a foreach written directly on
        /// the asset binds to it and yields object; iterate List, or give the loop variable an
        /// explicit type, to get typed rows.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var data in list)
                yield return data;
        }
    }

    [Serializable]
    public class DailyTaskConfData
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json read and write the private field under this key, and
        /// JsonIgnore on the getter keeps the same value from being written a second time under the
        /// property name.
        /// </summary>
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键，任务ID，全局唯一
        
        [SerializeField, JsonProperty("Trigger")] private string trigger;
        [JsonIgnore] public string Trigger => trigger; // 触发:任务触发时的检测方式和检测目标
        
        [SerializeField, JsonProperty("Count")] private int count;
        [JsonIgnore] public int Count => count; // 数量:检测目标达到一定次数时判定任务完成。
        
        [SerializeField, JsonProperty("Rewards")] private RewardDef rewards;
        [JsonIgnore] public RewardDef Rewards => rewards; // 绑定奖励:任务奖励ID，具体配置详情见【通用奖励】
        
        [SerializeField, JsonProperty("Description")] private string description;
        [JsonIgnore] public string Description => description; // 描述:任务描述
        
        /// <summary>
        /// MemberwiseClone is shallow, so any reference-typed field of the copy points at the same
        /// object as the original.
        /// </summary>
        public DailyTaskConfData Clone() => (DailyTaskConfData)MemberwiseClone();
    }
}
