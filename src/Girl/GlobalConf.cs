/*
 * Stores global settings as rows that each name a target class and hold its content as text.
 * GetData<T> turns the matching row into a T on first request and keeps it for later calls. The
 * lookup runs from T's simple name to a row's ClassDef, then through URLParams.Convert and
 * ToObject<T>, and the result goes into an in-memory cache keyed by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using ExcelForUnity;

namespace Girl
{
    /// <summary>
    /// 全局配置表:游戏的开始场景、开始资源等内容。
    /// </summary>
    [Serializable]
    public class GlobalConf : ScriptableObject, IEnumerable<GlobalConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<GlobalConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        [SerializeField] private List<GlobalConfData> list = new();
        /// <summary>
        /// This cache is an in-memory dictionary that Unity does not serialize, and nothing here
        /// removes entries, so a cached object lives as long as this asset instance.
        /// </summary>
        private readonly Dictionary<Type, object> confCaches = new();
        
        IEnumerator<GlobalConfData> IEnumerable<GlobalConfData>.GetEnumerator()
        {
            foreach (var data in list)
                yield return data;
        }
        public IEnumerator GetEnumerator()
        {
            foreach (var data in list)
                yield return data;
        }

        /// <summary>
        /// 根据类名获取全局配置对象
        /// </summary>
        /// <typeparam name="T">类名</typeparam>
        /// <returns>全局配置对象，请确保类名的有效性和类型拥有无参构造函数</returns>
        public T GetData<T>()
        {
            // A hit returns the same instance each time, so changes a caller makes to a
            // reference-typed result are seen by every later caller.
            var type = typeof(T);
            if (confCaches.ContainsKey(type))
                return (T)confCaches[type];

            // This compares the type's simple Name, without its namespace, to ClassDef ignoring
            // case, and the first matching row in list order wins.
            var data = List.FirstOrDefault(t => t.ClassDef.Equals(type.Name,StringComparison.OrdinalIgnoreCase));
            if (data == null)
            {
                Debug.LogError($"Cannot found GlobalConf->{type.Name}!");
                // Failures are not cached, so every later call for the same T searches again and
                // logs the error again.
                return default;
            }

            var conf = URLParams.Convert(data.Content).ToObject<T>();
            if (conf == null)
            {
                Debug.LogError($"Cannot deserialize GlobalConf->{type.Name}!");
                return default;
            }
            // The assignment expression stores conf in the cache and passes the same value on to
            // be cast and returned.
            return (T)(confCaches[type] = conf);
        }

    }

    [Serializable]
    public class GlobalConfData
    {
        [SerializeField, JsonProperty("ClassDef")] private string classDef;
        [JsonIgnore] public string ClassDef => classDef; // 类定义:内容序列化到游戏中的Dto类名
        
        [SerializeField, JsonProperty("Content")] private string content;
        [JsonIgnore] public string Content => content; // 内容:以圆括号、中括号配置内容。圆括号为单一对象，中括号为对象列表。
        
        [SerializeField, JsonProperty("Description")] private string description;
        [JsonIgnore] public string Description => description; // 描述:配置内容的描述
        
        public GlobalConfData Clone() => (GlobalConfData)MemberwiseClone();
    }
}
