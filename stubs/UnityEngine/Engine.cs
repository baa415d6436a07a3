// Stands in for the Unity engine core (UnityEngine): objects, scene graph, life cycle, coroutines, frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal string objName;

        public string name
        {
            get => this is Component c ? c.gameObject.objName : objName;
            set { if (this is Component c) c.gameObject.objName = value; else objName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = Cloner.CloneTree(src, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) Cloner.CopyFields(c, (Component)pair.Value, map);
            root.objName = src.objName + "(Clone)";
            Player.Attach(root, parent, worldPositionStays);
            return (T)map[original];
        }

        public static void Destroy(Object obj) { if (obj != null) Player.destroyQueue.Add(obj); }
        /// <summary>
        /// The body is empty: nothing is kept or moved, unlike Unity, which keeps the target object
        /// alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    // Deep copy for Instantiate: the fields Unity serializes, references into the copy remapped.
    internal static class Cloner
    {
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.objName, true) { activeSelfValue = src.activeSelfValue };
            map[src] = go;
            foreach (var c in src.comps)
            {
                var copy = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) { copy.go = go; go.comps.Add(copy); }
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (own || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        list.Add(f);
            }
            return fieldCache[type] = list.ToArray();
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                if (TryCopy(f.GetValue(src), f.FieldType, map, out var v)) f.SetValue(dst, v);
        }

        static bool TryCopy(object v, Type type, Dictionary<Object, Object> map, out object result)
        {
            result = v;
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return true;
            if (v is Object o) { result = map.TryGetValue(o, out var m) ? m : o; return true; }
            var t = v.GetType();
            if (t.IsValueType) return true;
            if (v is Events.UnityEventBase ev) { result = ev.CloneFor(map); return true; }
            if (t.IsArray)
            {
                var a = (Array)v;
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    if (TryCopy(a.GetValue(i), t.GetElementType(), map, out var e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                    list.Add(TryCopy(item, t.GetGenericArguments()[0], map, out var e) ? e : null);
                result = list;
                return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t))
            {
                result = Activator.CreateInstance(t, true);
                CopyFields(v, result, map);
                return true;
            }
            return false;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new();
        [NonSerialized] internal bool activeSelfValue = true;
        [NonSerialized] internal bool asset;

        public GameObject(string name) : this(name, false) { Player.Register(this); }
        internal GameObject(string name, bool asset)
        {
            objName = name;
            this.asset = asset;
            // Every GameObject starts with a RectTransform here. Unity gives a plain GameObject an
            // ordinary Transform and uses RectTransform only for UI objects.
            comps.Add(new RectTransform { go = this });
        }

        public Transform transform => (Transform)comps[0];
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy =>
            !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Player.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (!asset && c is MonoBehaviour mb)
            {
                Player.behaviours.Add(mb);
                Player.Sync(this);
            }
            return c;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.comps.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, result);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentValue;
        [NonSerialized] internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Here world position is only the sum of local positions up the parent chain, so parent
        /// rotation and localScale are ignored. Unity applies each parent's rotation and scale.
        /// </summary>
        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.position + localPosition;
            set => localPosition = parentValue == null ? value : value - parentValue.position;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position;
            SetParentRaw(p);
            if (worldPositionStays) position = pos;
            if (!go.asset) Player.SyncTree(go);
        }
        internal void SetParentRaw(Transform p)
        {
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.go.objName == part);
                if (t == null) return null;
            }
            return t;
        }
        public void DetachChildren()
        {
            foreach (var c in children.ToList()) c.SetParent(null);
        }
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentValue) if (t == p) return true;
            return false;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition, sizeDelta, anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; if (!go.asset) Player.Sync(go); }
        }
        public bool isActiveAndEnabled => enabledValue && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Player.Start(routine, this);
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the instance. Unity also calls the new ScriptableObject's Awake and
        /// OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    /// <summary>The stand-in of the Unity player loop, driven by the host and tests.</summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<Object> destroyQueue = new();
        internal static readonly List<Animation> animations = new();
        internal static int frameCount;

        public static event Action<float> FrameTick;

        public static IReadOnlyList<GameObject> Roots => objects.Where(o => o.transform.parent == null).ToList();

        public static void Reset(string dataPath = null, string persistentDataPath = null)
        {
            foreach (var go in Roots) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            animations.Clear();
            FrameTick = null;
            frameCount = 0;
            Time.time = Time.deltaTime = 0;
            Application.dataPath = dataPath ?? Path.Combine(AppContext.BaseDirectory, "Assets");
            Application.persistentDataPath = persistentDataPath ?? Path.Combine(Environment.CurrentDirectory, "save");
            PlayerPrefs.Load();
            AddressableAssets.Addressables.ClearCache();
        }

        public static void Frame(float deltaTime = 1f / 30)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += Time.deltaTime;
            AddressableAssets.Addressables.CompletePending();
            foreach (var b in behaviours.ToList())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    var r = Call(b, "Start");
                    if (r is IEnumerator e) Start(e, b);
                }
            // Only Start and Update are called each frame. Unity also calls FixedUpdate and
            // LateUpdate, which no code here ever invokes.
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var a in animations.ToList()) a.Tick();
            foreach (var c in coroutines.ToList())
                if (!c.done && c.lastFrame != frameCount && Time.time >= c.resumeAt) Step(c);
            if (FrameTick != null)
                foreach (Action<float> tick in FrameTick.GetInvocationList())
                    Try(() => tick(Time.deltaTime));
            foreach (var o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Ceiling(seconds * 30 - 1e-3); i < n; i++) Frame();
        }

        public static Coroutine StartCoroutine(IEnumerator routine) => Start(routine, null);
        public static void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public static void Click(GameObject go)
        {
            var data = new EventSystems.PointerEventData(null);
            foreach (var h in go.GetComponents<EventSystems.IPointerClickHandler>())
                Try(() => h.OnPointerClick(data));
        }

        public static GameObject Instantiate(string address) =>
            AddressableAssets.Addressables.InstantiateAsync(address).WaitForCompletion();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Attach(GameObject root, Transform parent, bool worldPositionStays)
        {
            foreach (var go in root.GetComponentsInChildren<Transform>(true).Select(t => t.go))
            {
                go.asset = false;
                objects.Add(go);
                behaviours.AddRange(go.comps.OfType<MonoBehaviour>());
            }
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            else SyncTree(root);
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) Sync(t.go);
        }

        // Brings the behaviours of one object in line with its activeInHierarchy (Awake, OnEnable).
        internal static void Sync(GameObject go)
        {
            if (go.asset) return;
            foreach (var b in go.comps.OfType<MonoBehaviour>().ToList())
            {
                if (go.activeInHierarchy && !b.destroyed)
                {
                    if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
                    if (go.activeInHierarchy && b.enabledValue && !b.onEnabled) { b.onEnabled = true; Call(b, "OnEnable"); }
                }
                // Here the flag is only cleared and OnDisable is never called. Unity calls
                // OnDisable when an enabled behaviour is disabled, its object goes inactive, or it
                // is destroyed.
                if (!go.activeInHierarchy || !b.enabledValue) b.onEnabled = false;
                if (!go.activeInHierarchy)
                    foreach (var c in coroutines.Where(c => c.owner == b).ToList()) StopCoroutine(c);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Component comp && !(obj is Transform))
            {
                DestroyComponent(comp);
                comp.go.comps.Remove(comp);
                return;
            }
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.go).ToList();
            go.activeSelfValue = false;
            foreach (var g in all) Sync(g);
            foreach (var g in all)
            {
                foreach (var c in g.comps) DestroyComponent(c);
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform.SetParentRaw(null);
        }

        static void DestroyComponent(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b)
            {
                foreach (var co in coroutines.Where(co => co.owner == b).ToList()) StopCoroutine(co);
                behaviours.Remove(b);
                if (b.awoken) Call(b, "OnDestroy");
            }
            if (c is Animation a) animations.Remove(a);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        internal static object Call(object target, string name)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            if (m == null) return null;
            object result = null;
            Try(() => result = m.Invoke(target, null));
            return result;
        }

        internal static void Try(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static Coroutine Start(IEnumerator routine, MonoBehaviour owner)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs a coroutine until its next wait.
        static void Step(Coroutine c)
        {
            c.lastFrame = frameCount;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(c);
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) StopCoroutine(c);
                    continue;
                }
                switch (top.Current)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        c.resumeAt = Time.time + w.seconds;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    // Any other yielded value, including a Coroutine or another YieldInstruction,
                    // only resumes the routine on the next frame here. Unity waits for a yielded
                    // Coroutine to finish before resuming.
                    default:
                        return;
                }
            }
        }

    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string dataPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string persistentDataPath { get; internal set; } = Path.Combine(Environment.CurrentDirectory, "save");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// This is always false in this stub. Unity returns true when running inside the Editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// The value is stored but never read by Player.Frame, so it has no effect on frame pacing.
        /// Unity uses it to limit the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This is fixed to a reachable value. Unity reports the device's actual network state,
        /// including NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Screen
    {
        public static bool autorotateToPortrait { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages only go to standard error. Unity sends them to its console and player log.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    /// <summary>Kept in a JSON file under Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load() =>
            values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        /// <summary>
        /// Each Set call writes the whole file at once. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, object value) { values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out var v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) =>
            values.TryGetValue(key, out var v) && !(v is string) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }
    }

    public static class Random
    {
        static readonly System.Random rng = new();
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 one => new(1, 1);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public enum TextAnchor { MiddleLeft }

    /// <summary>Missing art: a blank placeholder with a name.</summary>
    public sealed class Sprite : Object { }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float startedAt;

        // Nothing is heard: a clip plays for its length (0 for the blank placeholders), a looping one until stopped.
        public bool isPlaying => playing && !paused && clip != null && (loop || Time.time < startedAt + clip.length);
        public void Play() { playing = true; paused = false; startedAt = Time.time; }
        public void Pause() => paused = true;
    }

    /// <summary>Clips as the view names them: a length, and the paths switched on / off when it ends.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [Serializable]
        public class Clip
        {
            public string name;
            public float length;
            public List<string> on = new(), off = new();
        }

        public List<Clip> clips = new();
        [NonSerialized] Clip playing;
        [NonSerialized] float endTime;

        public bool isPlaying => playing != null;
        /// <summary>
        /// Without an argument this plays the first entry of clips. Unity's Animation.Play() plays
        /// the component's default clip instead.
        /// </summary>
        public bool Play() => clips.Count > 0 && Play(clips[0].name);
        public bool Play(string animation)
        {
            var clip = clips.FirstOrDefault(c => c.name == animation);
            if (clip == null) return false;
            playing = clip;
            endTime = Time.time + clip.length;
            if (!Player.animations.Contains(this)) Player.animations.Add(this);
            return true;
        }
        public void Stop() { playing = null; Player.animations.Remove(this); }
        IEnumerator IEnumerable.GetEnumerator() => clips.GetEnumerator();

        internal void Tick()
        {
            if (playing == null || Time.time < endTime) return;
            var clip = playing;
            Stop();
            foreach (var p in clip.on) Target(p)?.SetActive(true);
            foreach (var p in clip.off) Target(p)?.SetActive(false);
        }
        GameObject Target(string path) => path == "" ? gameObject : transform.Find(path)?.gameObject;
    }
}
