/*
 * Stores the girl's emotion table as a ScriptableObject holding an ordered list of EmotionConfData
 * rows. Each row links an emotion to an equip id, voice ids and a set of bubble texts. The values
 * are read-only after loading and are filled by Unity serialization or Newtonsoft.Json through the
 * private fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Girl
{
    /// <summary>
    /// 小女孩情感表:存储小女孩表情相关的配置和描述。
    /// </summary>
    [Serializable]
    public class EmotionConf : ScriptableObject, IEnumerable<EmotionConfData>
    {
        [HideInInspector, SerializeField] private string sheetName;
        [HideInInspector, SerializeField] private string worksheetName;
        
        public IReadOnlyList<EmotionConfData> List => list;
        public string SheetName => sheetName;
        public string WorksheetName => worksheetName;
        
        /// <summary>
        /// Both enumerators walk this list in order without copying it.
        /// </summary>
        [SerializeField] private List<EmotionConfData> list = new();
        
        IEnumerator<EmotionConfData> IEnumerable<EmotionConfData>.GetEnumerator()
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
    public class EmotionConfData
    {
        [SerializeField, JsonProperty("Id")] private int id;
        [JsonIgnore] public int Id => id; // Id:主键。数字编码。
        
        [SerializeField, JsonProperty("Name")] private string name;
        [JsonIgnore] public string Name => name; // 表情描述:情感的名称。
        
        [SerializeField, JsonProperty("EquipId")] private int equipId;
        [JsonIgnore] public int EquipId => equipId; // 服装关联:表情与服装的关联ID。
        
        [SerializeField, JsonProperty("VoiceId")] private string voiceId;
        [JsonIgnore] public string VoiceId => voiceId; // 语音关联:语音编码列表。随机获取进行播报。
        
        /// <summary>
        /// The field starts as an empty array, so a freshly constructed row has no texts rather
        /// than a null array; data loaded later replaces it.
        /// </summary>
        [SerializeField, JsonProperty("SaySomething")] private string[] saySomething = Array.Empty<string>();
        [JsonIgnore] public string[] SaySomething => saySomething; // 冒泡文字:文字内容列表。随机获取进行展示。
        
        /// <summary>
        /// The copy is shallow and shares the same SaySomething array, so editing an element
        /// through the clone also changes the original row.
        /// </summary>
        public EmotionConfData Clone() => (EmotionConfData)MemberwiseClone();
    }
}
