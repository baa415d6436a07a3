/*
 * Persists one object of type T as a JSON string in Unity PlayerPrefs under a fixed key. The
 * constructor loads and deserializes any stored string, assigning Value writes it back at once,
 * and Clear deletes the key. A custom contract resolver limits the JSON to writable properties.
 */
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Velrezo
{
    public class WritablePropertiesOnlyResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        /// <summary>
        /// Drops read-only properties, so getter-only values are neither written to PlayerPrefs nor
        /// expected when reading back.
        /// </summary>
        protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization);
            return properties.Where(p => p.Writable).ToList();
        }
    }
    
 

    public class LocalStorageItem<T> : IStorageItem<T> where T : class, new()
    {
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            //  Reserve writable fields
            ContractResolver = new WritablePropertiesOnlyResolver()
        };
        
        
        T data;

        public LocalStorageItem(string key) {
            Key = key;
            // A missing key or a blank stored string leaves data null instead of deserializing it.
            if (!IsNullOrEmpty)
                data = JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(Key), SerializerSettings);
        }
        
        
        public string Key { get; private set; }

        public bool IsNullOrEmpty => !PlayerPrefs.HasKey(Key) || String.IsNullOrWhiteSpace(PlayerPrefs.GetString(this.Key));
        
        public T Value {
            get => data;
            // Every assignment, including the one made by FromJson, is persisted immediately
            // through Save.
            set {
                data = value;
                Save();
            }
        }

        public string ToJson() {
            return JsonConvert.SerializeObject(this.Value, SerializerSettings);
        }

        public void FromJson(string json) {
            this.Value = JsonConvert.DeserializeObject<T>(json, SerializerSettings);
        }

        public void Save() {
            var stored = PlayerPrefs.GetString(this.Key, String.Empty);
            var currentValue = JsonConvert.SerializeObject(this.Value, SerializerSettings);
            
            // Skips the PlayerPrefs write when the serialized value matches the string already
            // stored under the key.
            if(stored.Equals(currentValue)) return;
            
            PlayerPrefs.SetString(this.Key, currentValue);   
        }

        public void Clear() {
            PlayerPrefs.DeleteKey(this.Key);
            PlayerPrefs.Save();
            
            // After Clear, Value stays null until it is reassigned.
            this.data = null;
        }
    }
}
