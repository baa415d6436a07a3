/*
 * Loads every ScriptableObject under an Addressables label into one list and serves them by type.
 * Get returns the first config of a type; GetData searches the rows of every config that
 * enumerates that row type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Velrezo
{
    public interface IConfigManager
    {
        IEnumerator InitializeAsync(string label);
        T Get<T>();
        TData GetData<TData>(int id);
    }

    internal sealed class ConfigManager : GameModule, IConfigManager
    {
        readonly List<ScriptableObject> _configs = new List<ScriptableObject>();

        public IEnumerator InitializeAsync(string label)
        {
            var handle = Addressables.LoadAssetsAsync<ScriptableObject>(label, null);
            yield return handle;
            _configs.AddRange(handle.Result);
        }

        public T Get<T>() => _configs.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The row whose Id is id, in the config that lists TData rows.
        /// </summary>
        public TData GetData<TData>(int id)
        {
            // Id is read by reflection and must be an int; for example, GetData<Item>(3) scans all
            // configs that are IEnumerable<Item>.
            var idProperty = typeof(TData).GetProperty("Id");
            return _configs.OfType<IEnumerable<TData>>().SelectMany(c => c)
                .FirstOrDefault(d => (int) idProperty.GetValue(d) == id);
        }
    }
}
