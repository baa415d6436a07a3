// Stands in for Unity Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations):
// assets are files under Application.dataPath; views in the JSON view format, ScriptableObjects as JSON naming their type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct DownloadStatus
    {
        public long TotalBytes, DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1 : 0;
    }

    internal sealed class Operation
    {
        internal Func<object> load;
        internal object result;
        internal bool IsDone;
        internal bool released;
        internal readonly List<(object key, Action run)> completed = new();

        internal void Complete()
        {
            if (IsDone) return;
            // A load that throws is only logged: the handle still ends done with a default Result,
            // where Unity's Addressables marks the operation failed and keeps the exception.
            try { result = load(); }
            catch (Exception e) { Debug.LogException(e); }
            IsDone = true;
            foreach (var c in completed.ToList()) Player.Try(c.run);
            completed.Clear();
        }

        internal void OnCompleted(object key, Action run)
        {
            if (IsDone) run();
            else completed.Add((key, run));
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly Operation op;
        internal AsyncOperationHandle(Operation op) => this.op = op;
        public bool IsDone => op.IsDone;
        /// <summary>
        /// No download is tracked here: the status never has bytes, so Percent is 0 until the load
        /// is done and 1 after, where Unity's reports the bytes of remote content.
        /// </summary>
        public DownloadStatus GetDownloadStatus() => new() { IsDone = IsDone };
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation op;
        internal AsyncOperationHandle(Operation op) => this.op = op;
        public bool IsDone => op.IsDone;
        public TObject Result => op.result is TObject r ? r : default;
        public bool IsValid() => op != null && !op.released;
        public TObject WaitForCompletion() { AddressableAssets.Addressables.Complete(op); return Result; }
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = this; op.OnCompleted(value, () => value(h)); }
            remove { op.completed.RemoveAll(c => Equals(c.key, value)); }
        }
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new(h.op);
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly List<Operation> pending = new();
        static readonly Dictionary<string, Object> cache = new();

        internal static void ClearCache() { pending.Clear(); cache.Clear(); }

        // Handles made before this frame finish now, in the order they were made.
        internal static void CompletePending()
        {
            var ops = pending.ToList();
            pending.Clear();
            foreach (var op in ops) op.Complete();
        }

        internal static void Complete(Operation op)
        {
            pending.Remove(op);
            op.Complete();
        }

        static AsyncOperationHandle<T> Start<T>(Func<object> load)
        {
            var op = new Operation { load = load };
            pending.Add(op);
            return new AsyncOperationHandle<T>(op);
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => Start<T>(() => Load(key.ToString(), typeof(T)));
        [Obsolete("Use LoadAssetAsync")]
        public static AsyncOperationHandle<T> LoadAsset<T>(object key) => LoadAssetAsync<T>(key);

        // A label is the folder of that name: every file in it, sorted by name.
        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback) => Start<IList<T>>(() =>
        {
            var list = new List<T>();
            var folder = Path.Combine(Application.dataPath, key.ToString());
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                var asset = (T)Load(Path.GetRelativePath(Application.dataPath, file), typeof(T));
                list.Add(asset);
                callback?.Invoke(asset);
            }
            return list;
        });

        /// <summary>
        /// trackHandle is ignored, and no instance is tracked, where Unity's Addressables records
        /// the instance so that ReleaseInstance can release it.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null,
            bool instantiateInWorldSpace = false, bool trackHandle = true) =>
            Start<GameObject>(() => Object.Instantiate((GameObject)Load(key.ToString(), typeof(GameObject)), parent, instantiateInWorldSpace));

        /// <summary>
        /// This only flags the handle, so IsValid turns false; the asset stays in the cache and
        /// nothing is unloaded, unlike Unity's Addressables, which drops a reference count and can
        /// unload the asset.
        /// </summary>
        public static void Release(AsyncOperationHandle handle) => handle.op.released = true;

        // No remote content here: nothing to update, nothing to download. An auto-released handle is
        // released once it completes.
        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true)
        {
            var handle = Start<List<string>>(() => new List<string>());
            if (autoReleaseHandle) handle.op.OnCompleted(null, () => handle.op.released = true);
            return handle;
        }
        /// <summary>
        /// Unity's InitializeAsync returns a handle typed to the resource locator; here the handle
        /// is untyped and completes with nothing.
        /// </summary>
        public static AsyncOperationHandle InitializeAsync() => Start<object>(() => null);
        /// <summary>
        /// The size is always 0, so nothing ever needs a download, where Unity's gives the bytes
        /// still to fetch for the key.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Start<long>(() => 0L);
        /// <summary>
        /// autoReleaseHandle is ignored here, while in Unity's Addressables true releases the
        /// handle once it completes.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) =>
            Start<object>(() => null);

        internal static object Load(string address, Type type)
        {
            var path = Path.Combine(Application.dataPath, address);
            var ext = Path.GetExtension(address).ToLowerInvariant();
            bool Is<T>(params string[] exts) => type == typeof(T) || type.IsAssignableFrom(typeof(T)) && exts.Contains(ext);
            // Missing art: blank placeholders named after the file.
            if (Is<Sprite>(".png", ".jpg")) return new Sprite { name = Path.GetFileNameWithoutExtension(address) };
            if (Is<AudioClip>(".mp3", ".wav", ".ogg")) return new AudioClip { name = Path.GetFileNameWithoutExtension(address) };
            if (type == typeof(GameObject) && !File.Exists(path)) path += ".prefab";
            if (Is<GameObject>(".prefab"))
                return cache.TryGetValue(path, out var view) ? view : cache[path] = ViewLoader.Load(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type) || Is<ScriptableObject>(".asset"))
                return cache.TryGetValue(path, out var conf) ? conf : cache[path] = ViewLoader.LoadConfig(path);
            throw new InvalidOperationException($"No asset of type {type.Name} for key {address}");
        }
    }

    // Reads the JSON view format into a template hierarchy (not in the scene) and ScriptableObject configs.
    internal static class ViewLoader
    {
        static readonly Dictionary<string, Type> types = new();
        static bool assembliesLoaded;

        internal static GameObject Load(string path)
        {
            var fills = new List<(Component, JObject)>();
            var root = Build(JObject.Parse(File.ReadAllText(path)), null, fills);
            foreach (var (c, j) in fills)
                foreach (var p in j.Properties().OrderBy(p => p.Name == "value")) // a Slider value after its bounds
                    if (p.Name != "t") Set(c, p.Name, p.Value, root);
            return root;
        }

        static GameObject Build(JObject node, Transform parent, List<(Component, JObject)> fills)
        {
            var go = new GameObject((string)node["n"], true) { activeSelfValue = (bool?)node["a"] ?? true };
            go.transform.SetParentRaw(parent);
            foreach (JObject c in node["c"] as JArray ?? new JArray())
            {
                var type = FindType((string)c["t"], typeof(Component));
                fills.Add((typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type), c));
            }
            foreach (JObject child in node["ch"] as JArray ?? new JArray()) Build(child, go.transform, fills);
            return go;
        }

        static void Set(object target, string name, JToken value, GameObject root)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var prop = t.GetProperty(name, flags);
                if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(value, prop.PropertyType, root)); return; }
                var field = t.GetField(name, flags);
                if (field != null) { field.SetValue(target, Convert(value, field.FieldType, root)); return; }
            }
            throw new InvalidOperationException($"{target.GetType().Name} has no member '{name}'");
        }

        static object Convert(JToken value, Type type, GameObject root)
        {
            if (value.Type == JTokenType.Null) return null;
            if (value is JObject o && o["ref"] != null) return Resolve(root, (string)o["ref"], type);
            if (value is JObject a && a["asset"] != null) return AddressableAssets.Addressables.Load((string)a["asset"], type);
            if (value is JArray calls && typeof(UnityEventBase).IsAssignableFrom(type))
            {
                var ev = (UnityEventBase)Activator.CreateInstance(type, true);
                foreach (JObject call in calls)
                {
                    var go = (GameObject)Resolve(root, (string)call["ref"], typeof(GameObject));
                    var callName = (string)call["call"];
                    var typeName = callName.Substring(0, callName.LastIndexOf('.'));
                    Object target = typeName == "GameObject" ? go
                        : go.comps.First(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
                    ev.persistent.Add(new PersistentCall { target = target, method = callName.Substring(callName.LastIndexOf('.') + 1) });
                }
                return ev;
            }
            if (value is JArray items)
            {
                var elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                foreach (var item in items) list.Add(Convert(item, elem, root));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(elem, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (value is JObject fields)
            {
                var inst = Activator.CreateInstance(type, true);
                foreach (var p in fields.Properties()) Set(inst, p.Name, p.Value, root);
                return inst;
            }
            return value.ToObject(type);
        }

        // A path from the view's root ("" = the root): the GameObject, its Transform, or the component of that type.
        static object Resolve(GameObject root, string path, Type type)
        {
            var go = path == "" ? root : root.transform.Find(path)?.gameObject
                ?? throw new InvalidOperationException($"View {root.name}: no object at '{path}'");
            if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(object)) return go;
            return go.GetComponent(type) ?? throw new InvalidOperationException($"View {root.name}: no {type.Name} at '{path}'");
        }

        internal static ScriptableObject LoadConfig(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            var so = ScriptableObject.CreateInstance(FindType((string)json["type"], typeof(ScriptableObject)));
            so.name = Path.GetFileNameWithoutExtension(path);
            json.Remove("type");
            var settings = new JsonSerializerSettings
                { ContractResolver = new UnityFields(), ObjectCreationHandling = ObjectCreationHandling.Replace };
            using (var reader = json.CreateReader()) JsonSerializer.Create(settings).Populate(reader, so);
            return so;
        }

        // The fields Unity serializes (public, [SerializeField]); a [JsonProperty] name wins.
        sealed class UnityFields : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type t) =>
                typeof(ScriptableObject).IsAssignableFrom(t) ? CreateObjectContract(t) : base.CreateContract(t);

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
                Cloner.SerializedFields(type).Select(f =>
                {
                    var p = CreateProperty(f, memberSerialization);
                    p.Readable = p.Writable = true;
                    p.Ignored = false;
                    return p;
                }).ToList();
        }

        // A type by simple name (or full name where two share one) among the loaded assemblies and those beside the program.
        internal static Type FindType(string name, Type baseType)
        {
            if (types.TryGetValue(baseType.Name + ":" + name, out var found)) return found;
            var matches = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .Where(t => baseType.IsAssignableFrom(t) && (t.Name == name || t.FullName == name)).Distinct().ToList();
            if (matches.Count == 0 && !assembliesLoaded)
            {
                assembliesLoaded = true;
                foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
                return FindType(name, baseType);
            }
            if (matches.Count != 1)
                throw new InvalidOperationException($"{(matches.Count == 0 ? "No" : "More than one")} {baseType.Name} type named '{name}'");
            return types[baseType.Name + ":" + name] = matches[0];
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
