/*
 * Stores the ending table as a ScriptableObject list of EndingConfData rows. Each row holds a
 * name, a priority, a multiple-ending flag, a condition string and a description. Rows are read
 * through List or the enumerators in serialized order. Nothing in these types evaluates Conditions
 * or compares Priority; they only carry the values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// 结局条件表:游戏达成的结局
    /// </summary>
    [Serializable]
    public class EndingConf : ScriptableObject, IEnumerable<EndingConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<EndingConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// List exposes this same instance read-only, so callers see the serialized order, which is
        /// not sorted by Priority.
        /// </summary>
        [SerializeField] private List<EndingConfData> list = new();
        
        IEnumerator<EndingConfData> IEnumerable<EndingConfData>.GetEnumerator()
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
    public class EndingConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键。数字编码，全局唯一。
        
        [SerializeField, JsonProperty("Name")] private string name;
        [JsonIgnore] public string Name => name; // 结局名:结局的名称。
        
        [SerializeField, JsonProperty("Priority")] private int priority;
        [JsonIgnore] public int Priority => priority; // 优先级:当有多个结局条件相同时，优先级较高的生效。
        
        /// <summary>
        /// The field defaults to false when the data omits it, because that is the default value of
        /// bool.
        /// </summary>
        [SerializeField, JsonProperty("Multiple")] private bool multiple;
        [JsonIgnore] public bool Multiple => multiple; // 多结局:是否支持多结局。默认为false。
        
        [SerializeField, JsonProperty("Conditions")] private string conditions;
        [JsonIgnore] public string Conditions => conditions; // 结局条件:产生结局需要的条件组的组成。
        
        [SerializeField, JsonProperty("Discription")] private string discription;
        [JsonIgnore] public string Discription => discription; // 结局描述:结局描述
        
        /// <summary>
        /// The copy is shallow, but every field here is a value type or an immutable string, so the
        /// clone can't change the original.
        /// </summary>
        public EndingConfData Clone() => (EndingConfData)MemberwiseClone();
    }
}
