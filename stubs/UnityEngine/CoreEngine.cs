// Stand-in for the Unity engine's player loop: scene loading, messages sent by reflection,
// frames of 1/60 s, coroutines, Instantiate and Destroy. The host drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator routine;
        internal object waitingFor;
        internal float resumeAt;
        internal bool done;
    }

    public static class Engine
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly List<GameObject> _all = new List<GameObject>();
        static readonly List<Component> _pendingStart = new List<Component>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> _destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<string, Object> _prefabs = new Dictionary<string, Object>();
        static bool _building;

        /// <summary>
        /// Raised once a frame, after Update and the coroutines, with the scaled delta time.
        /// </summary>
        public static event Action<float> Updated;
        /// <summary>
        /// Raised by Reset, so every stand-in clears its static state.
        /// </summary>
        public static event Action Resetting;
        /// <summary>
        /// Every line the stand-ins print.
        /// </summary>
        public static event Action<string> Log;
        /// <summary>
        /// Exceptions thrown by the game's messages and coroutines (also logged as errors).
        /// </summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static IEnumerable<GameObject> Objects => _all.Where(g => g.live && !g.destroyed).ToList();

        public static void Print(string line)
        {
            Console.WriteLine(line);
            Log?.Invoke(line);
        }

        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject g in _all.ToList()) g.destroyed = true;
            _all.Clear();
            _pendingStart.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _prefabs.Clear();
            Errors.Clear();
            _building = false;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Random.Reset(0);
            Application.Reset(persistentDataPath);
            PlayerPrefs.Load();
            Resetting?.Invoke();
        }

        public static void BeginScene() => _building = true;

        public static void MakePrefab(GameObject root, string resourcePath = null)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.isAsset = true;
                t.gameObject.live = false;
            }
            if (resourcePath != null) _prefabs[resourcePath] = root;
        }

        internal static Object LoadPrefab(string path) => _prefabs.TryGetValue(path, out Object o) ? o : null;

        public static void LoadScene()
        {
            _building = false;
            var scene = _all.Where(g => !g.isAsset && !g.live).ToList();
            foreach (GameObject g in scene) g.live = true;
            Wake(scene);
        }

        /// <summary>
        /// Awake and OnEnable for every component of the active objects given, object by object.
        /// </summary>
        static void Wake(IEnumerable<GameObject> objects)
        {
            foreach (GameObject g in objects.ToList())
            {
                if (!g.activeInHierarchy || g.destroyed) continue;
                foreach (Component c in g.components.ToList()) Activate(c);
            }
        }

        static void Activate(Component c)
        {
            if (c.destroyed || !c.gameObject.live || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && b.gameObject.activeInHierarchy && !c.destroyed)
            {
                Send(c, "OnEnable");
                if (!c.startQueued)
                {
                    c.startQueued = true;
                    _pendingStart.Add(c);
                }
            }
        }

        internal static void Register(GameObject g)
        {
            _all.Add(g);
            g.live = !_building && !_cloning;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.live && !_cloning) Activate(c);
        }

        internal static List<(GameObject, bool)> Snapshot(GameObject root) =>
            root.GetComponentsInChildren<Transform>(true).Select(t => (t.gameObject, t.gameObject.activeInHierarchy)).ToList();

        internal static void ActivationChanged(List<(GameObject go, bool was)> before)
        {
            foreach (var (go, was) in before)
            {
                if (!go.live || go.destroyed || was == go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList())
                {
                    if (go.activeInHierarchy) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.enabled && c.awoken) Send(c, "OnDisable");
            if (c is MonoBehaviour m) StopCoroutines(m);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.live || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else if (b.awoken) Send(b, "OnDisable");
        }

        static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(Any | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            }
            return _methods[(type, name)] = m;
        }

        /// <summary>
        /// Calls a message on a component as the engine does; an exception is logged, not thrown.
        /// </summary>
        internal static object Send(Component c, string name, object arg = null)
        {
            if (!(c is MonoBehaviour)) return null;
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return null;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
                object result = m.Invoke(c, args);
                if (result is IEnumerator e) StartCoroutine((MonoBehaviour)c, e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Fault(ex.InnerException);
                return null;
            }
        }

        static void Fault(Exception ex)
        {
            Errors.Add(ex);
            Debug.LogException(ex);
        }

        static void Broadcast(string message, object arg = null, bool startedOnly = false)
        {
            foreach (GameObject g in Objects)
            {
                if (!g.activeInHierarchy) continue;
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy && (!startedOnly || b.started)) Send(b, message, arg);
                }
            }
        }

        /// <summary>
        /// FixedUpdate is sent exactly once a frame with the frame's delta time, where Unity sends
        /// it zero or more times at a fixed step.
        /// </summary>
        public static void Step()
        {
            Time.Advance();
            foreach (Component c in _pendingStart.ToList())
            {
                if (c.destroyed || !((Behaviour)c).isActiveAndEnabled) continue;
                _pendingStart.Remove(c);
                c.started = true;
                Send(c, "Start");
            }
            Broadcast("FixedUpdate", null, true);
            Physics.Step(Time.deltaTime);
            Broadcast("Update", null, true);
            RunCoroutines();
            Updated?.Invoke(Time.deltaTime);
            Broadcast("LateUpdate", null, true);
            foreach (var (obj, at) in _destroyQueue.ToList())
            {
                if (at > Time.time + 1e-4f) continue;
                _destroyQueue.Remove((obj, at));
                DestroyNow(obj);
            }
            Input.Advance();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The first step runs at once even when the owner's object is inactive, where Unity logs
        /// an error and does not start it; such a routine is then stopped at the next coroutine
        /// pass.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) =>
            _coroutines.Where(c => c.owner == owner && c.routine == routine).ToList().ForEach(StopCoroutine);

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            _coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner) =>
            _coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList().ForEach(StopCoroutine);

        /// <summary>
        /// Runs a coroutine up to its next wait; nested enumerators run at once.
        /// </summary>
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    StopCoroutine(co);
                    Fault(ex);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        StopCoroutine(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingFor = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    StopCoroutine(co);
                    continue;
                }
                object w = co.waitingFor;
                if (w is WaitForSeconds && Time.time < co.resumeAt - 1e-5f) continue;
                if (w is CustomYieldInstruction custom && custom.keepWaiting) continue;
                if (w is Coroutine other && !other.done) continue;
                Advance(co);
            }
        }

        /// <summary>
        /// A Transform is queued like anything else, but DestroyNow passes over it without a word,
        /// while Unity reports an error for destroying a Transform.
        /// </summary>
        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            _destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject g)
            {
                var all = g.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
                foreach (GameObject o in all)
                {
                    foreach (Component c in o.components.ToList()) Remove(c, o.live && o.activeInHierarchy);
                }
                g.transform.parentT?.children.Remove(g.transform);
                g.transform.parentT = null;
                foreach (GameObject o in all)
                {
                    o.destroyed = true;
                    _all.Remove(o);
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                Remove(c, c.gameObject.live && c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
        }

        static void Remove(Component c, bool active)
        {
            if (c.destroyed) return;
            if (active) Deactivate(c);
            if (c.awoken) Send(c, "OnDestroy");
            if (c is MonoBehaviour m) StopCoroutines(m);
            c.OnCoreDestroyed();
            c.destroyed = true;
            _pendingStart.Remove(c);
        }

        static bool _cloning;

        /// <summary>
        /// Clones a whole hierarchy as the engine's serializer does: serialized fields are copied,
        /// references into the cloned hierarchy point at the copies, then the copies wake up.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            _cloning = true;
            try
            {
                copy = CloneObject(source, map);
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
                }
            }
            finally
            {
                _cloning = false;
            }
            copy.name = source.name + "(Clone)";
            var created = map.Values.OfType<GameObject>().ToList();
            foreach (GameObject g in created)
            {
                g.live = !_building;
            }
            if (parent != null)
            {
                copy.transform.parentT = parent;
                parent.children.Add(copy.transform);
            }
            if (!_building) Wake(created);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            Transform t = copy.transform;
            t.localPos = source.transform.localPos;
            t.localRot = source.transform.localRot;
            t.localScl = source.transform.localScl;
            foreach (Component c in source.components.Skip(1))
            {
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.gameObject = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map);
                childCopy.transform.parentT = t;
                t.children.Add(childCopy.transform);
            }
            foreach (Component made in copy.components.Skip(1)) made.OnCoreAdded();
            return copy;
        }

        static readonly object Skip = new object();

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = CloneValue(f.GetValue(from), map);
                    if (v != Skip) f.SetValue(to, v);
                }
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            // A null field of a serializable class stays null in the copy; Unity's serializer
            // would fill it with a new instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType) return v;
            if (v is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e = CloneValue(array.GetValue(i), map);
                    if (e != Skip) copy.SetValue(e, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v)
                {
                    object c = CloneValue(e, map);
                    if (c != Skip) list.Add(c);
                }
                return list;
            }
            // A field typed as a base class but holding a derived object is copied as the derived
            // type; Unity's serializer, without SerializeReference, keeps only the field's
            // declared type.
            if (type.IsSerializable && type.IsClass && !type.IsGenericType)
            {
                object copy = Activator.CreateInstance(type, true);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        object e = CloneValue(f.GetValue(v), map);
                        if (e != Skip) f.SetValue(copy, e);
                    }
                }
                return copy;
            }
            return Skip;
        }
    }
}
