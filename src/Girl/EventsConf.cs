/*
 * Stores the dialogue event table as a ScriptableObject list of EventsConfData rows. Each row
 * carries a rarity, a condition string, a description and an array of EventOptionDef choices. The
 * types only hold data read from serialization and do not interpret Condition, Rarity or option
 * results. Rows are read through List or the enumerators in list order.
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
    /// 事件表:与小女孩对话触发的事件，包含对事件及选项描述，选项效果，稀有度和触发条件。
    /// </summary>
    [Serializable]
    public class EventsConf : ScriptableObject, IEnumerable<EventsConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<EventsConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// Both enumerators and List read this list directly, so the order is the serialized order.
        /// </summary>
        [SerializeField] private List<EventsConfData> list = new();
        
        IEnumerator<EventsConfData> IEnumerable<EventsConfData>.GetEnumerator()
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
    public class EventsConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键。数字编码。
        
        [SerializeField, JsonProperty("Name")] private string name;
        [JsonIgnore] public string Name => name; // 事件名:事件的名称。
        
        [SerializeField, JsonProperty("Rarity")] private int rarity;
        [JsonIgnore] public int Rarity => rarity; // 稀有度:数值越高时越容易触发；0表示不会随机触发。
        
        [SerializeField, JsonProperty("Condition")] private string condition;
        [JsonIgnore] public string Condition => condition; // 触发条件:事件触发需要满足的条件。
        
        [SerializeField, JsonProperty("Description")] private string description;
        [JsonIgnore] public string Description => description; // 事件描述:事件发生的原因起因等内容。
        
        /// <summary>
        /// The field starts as an empty array, so a newly constructed event has zero options
        /// instead of null.
        /// </summary>
        [SerializeField, JsonProperty("Options")] private EventOptionDef[] options = Array.Empty<EventOptionDef>();
        [JsonIgnore] public EventOptionDef[] Options => options; // 事件选项:以选项数组形式记录事件选项及描述。
        
        /// <summary>
        /// The clone is shallow and shares the Options array and its EventOptionDef objects, so
        /// editing an option through the copy changes the original.
        /// </summary>
        public EventsConfData Clone() => (EventsConfData)MemberwiseClone();
    }

    /// <summary>
    /// The JSON keys are the short strings N, D and R, so renaming the C# fields leaves the data
    /// readable, but changing the attribute keys stops existing data from matching. Unity
    /// serializes the public fields because the class is marked Serializable.
    /// </summary>
    [Serializable]
    public class EventOptionDef
    {
        /// <summary>
        /// 选项文本:与选项组件绑定的文本。
        /// </summary>
        [JsonProperty("N")] public string Name;
        
        /// <summary>
        /// 详情描述:选项的详情描述。
        /// </summary>
        [JsonProperty("D")] public string Desc;

        /// <summary>
        /// 选项结果:选择选项后触发的结果，包括属性修改等。
        /// </summary>
        [JsonProperty("R")] public string Result;
    }
}
