// Stand-in for the Unity engine's object model: objects, components, hierarchy, lifecycle and the frame loop.
// Only what the scripts and the player call, with Unity's behaviour where the scripts rely on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every object in static lists inside Engine, so Awake and OnEnable run as objects
    /// change, but Start, the updates, coroutines, deferred destroys and scene loads run only when
    /// the host calls Engine.frame or Engine.settle; unlike Unity, nothing advances by itself.
    /// </summary>
    public class Object
    {
        string objname = "";
        internal bool destroyed;
        public virtual string name { get => objname; set => objname = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.instantiate(original, parent);
        public static void Destroy(Object o) { if (o) Engine.todestroy.Add(o); }
        public static void DontDestroyOnLoad(Object o) { if (o is Component c) o = c.gameObject; if (o is GameObject g) g.keep = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        internal bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, so casts to RectTransform always
            // succeed; in Unity a new GameObject has a plain Transform unless it is a UI object.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.roots.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parentt is null || transform.parentt.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c.gameObject = this;
            components.Add(c);
            Engine.sync(this);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>()
        {
            var l = new List<T>();
            collect(this, l);
            return l.ToArray();
        }
        static void collect<T>(GameObject g, List<T> l)
        {
            if (!g.activeInHierarchy) return;
            l.AddRange(g.GetComponents<T>());
            foreach (var t in g.transform.children.ToArray()) collect(t.gameObject, l);
        }

        /// <summary>
        /// A tag that was never defined gives an empty array in this stub, unlike Unity, which
        /// throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.all().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        internal bool awoken, started, live;
        public bool enabled { get => on; set { on = value; if (gameObject != null) Engine.sync(gameObject); } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The routine starts and runs to its first yield even when the object is inactive, unlike
        /// Unity, which logs an error and does not start a coroutine on an inactive object.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(c);
            Engine.step(c);
            return c;
        }
    }

    public class Transform : Component
    {
        internal Transform parentt;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 eulerAngles;
        public Transform parent { get => parentt; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p)
        {
            if (parentt is null) Engine.roots.Remove(gameObject); else parentt.children.Remove(this);
            parentt = p;
            if (p is null) Engine.roots.Add(gameObject); else p.children.Add(this);
            Engine.sync(gameObject);
        }
        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order here, unlike Unity, where SetSiblingIndex also
            // reorders the root objects of a scene.
            var l = parentt is null ? null : parentt.children;
            if (l == null) return;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        /// <summary>
        /// Adds each angle separately modulo 360, so a negative sum stays negative (e.g. -30);
        /// Unity composes the rotation and reports euler angles in 0 to 360.
        /// </summary>
        public void Rotate(Vector3 e) => eulerAngles = new Vector3((eulerAngles.x + e.x) % 360, (eulerAngles.y + e.y) % 360, (eulerAngles.z + e.z) % 360);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain independent fields with no anchors or layout, unlike Unity, where
        /// setting sizeDelta also changes offsetMin and offsetMax and the reverse.
        /// </summary>
        public Vector2 sizeDelta;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public class YieldInstruction { }
    public abstract class CustomYieldInstruction : YieldInstruction { public abstract bool keepWaiting { get; } }
    public class AsyncOperation : YieldInstruction { public virtual bool isDone => true; }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
    }

    /// <summary>
    /// The host's part of the engine: the player and the tests run frames and register scene builders here.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> todestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(int, LoadSceneMode)> toload = new List<(int, LoadSceneMode)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;

        public static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        public static readonly List<Exception> exceptions = new List<Exception>();
        public static IReadOnlyList<GameObject> rootobjects => roots;

        public static IEnumerable<GameObject> all()
        {
            var stack = new Stack<GameObject>(roots.AsEnumerable().Reverse());
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                yield return g;
                for (int i = g.transform.children.Count - 1; i >= 0; i--) stack.Push(g.transform.children[i].gameObject);
            }
        }

        static IEnumerable<Behaviour> behaviours() =>
            all().ToList().SelectMany(g => g.components.OfType<Behaviour>()).ToList();

        internal static void call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { report(e.InnerException); }
        }

        internal static void report(Exception e)
        {
            exceptions.Add(e);
            Debug.LogError(e.ToString());
        }

        /// <summary>Sends Awake, OnEnable and OnDisable to the components of g and its children whose state changed.</summary>
        internal static void sync(GameObject g)
        {
            if (loading) return;
            bool act = g.activeInHierarchy;
            foreach (var b in g.components.OfType<Behaviour>().ToArray())
            {
                // Awake needs the behaviour to be enabled here, so a disabled script on an active
                // object gets no Awake until it is enabled; Unity calls Awake on such scripts too.
                bool should = act && b.enabled && !b.destroyed;
                if (should && !b.live)
                {
                    if (!b.awoken) { b.awoken = true; call(b, "Awake"); }
                    if (b.live || !(g.activeInHierarchy && b.enabled)) continue;
                    b.live = true;
                    call(b, "OnEnable");
                }
                else if (!should && b.live)
                {
                    b.live = false;
                    call(b, "OnDisable");
                }
            }
            foreach (var t in g.transform.children.ToArray()) sync(t.gameObject);
        }

        internal static void step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { report(e); more = false; }
            if (!more) { c.done = true; coroutines.Remove(c); }
        }

        static bool ready(object y) => y switch
        {
            CustomYieldInstruction w => !w.keepWaiting,
            AsyncOperation a => a.isDone,
            Coroutine k => k.done,
            _ => true
        };

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, then deferred destroys and scene loads.</summary>
        public static void frame()
        {
            Input.nextframe();
            UI.InputBase.nextframe();
            foreach (var b in behaviours()) if (b.live && !b.started) { b.started = true; call(b, "Start"); }
            // FixedUpdate runs exactly once per frame and there is no LateUpdate, whereas Unity
            // runs FixedUpdate zero or more times per frame depending on the fixed timestep.
            foreach (var b in behaviours()) if (b.live && b.started) call(b, "FixedUpdate");
            foreach (var b in behaviours()) if (b.live && b.started) call(b, "Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                // A disabled behaviour is not live, so disabling it ends its coroutines here; in
                // Unity, disabling the component leaves them running, and only deactivating or
                // destroying the object stops them.
                if (!c.owner || !c.owner.live) { c.done = true; coroutines.Remove(c); continue; }
                if (ready(c.routine.Current)) step(c);
            }
            foreach (var o in todestroy.ToArray()) destroynow(o);
            todestroy.Clear();
            var loads = toload.ToArray();
            toload.Clear();
            foreach (var (index, mode) in loads) loadnow(index, mode);
        }

        /// <summary>Runs frames until no web request has been sent or in flight for a few frames, or the time is up.</summary>
        public static void settle(int maxms = 5000)
        {
            var end = Environment.TickCount64 + maxms;
            int quiet = 0, sent = UnityWebRequest.sent;
            while (quiet < 5 && Environment.TickCount64 < end)
            {
                frame();
                if (UnityWebRequest.inflight > 0 || toload.Count > 0 || sent != UnityWebRequest.sent)
                {
                    quiet = 0;
                    sent = UnityWebRequest.sent;
                    System.Threading.Thread.Sleep(2);
                }
                else quiet++;
            }
        }

        internal static void queueload(int index, LoadSceneMode mode) => toload.Add((index, mode));

        static void loadnow(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var g in roots.ToArray()) if (!g.keep) destroynow(g);
            // With an index that has no builder, a Single load has already destroyed the scene and
            // then loads nothing, without an error; Unity logs an error for an invalid index and
            // keeps the current scene.
            if (!builders.TryGetValue(index, out var build)) return;
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (var g in roots.ToArray()) sync(g);
        }

        /// <summary>Destroys every object and forgets pending work: a fresh engine for the next test.</summary>
        public static void reset()
        {
            foreach (var g in roots.ToArray()) destroynow(g);
            todestroy.Clear();
            toload.Clear();
            coroutines.Clear();
            exceptions.Clear();
        }

        static void destroynow(Object o)
        {
            if (o.destroyed) return;
            if (o is Component c)
            {
                if (c is Behaviour b && b.live) { b.live = false; call(b, "OnDisable"); }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var g = (GameObject)o;
            var tree = new List<GameObject>();
            void walk(GameObject x) { tree.Add(x); foreach (var t in x.transform.children) walk(t.gameObject); }
            walk(g);
            foreach (var x in tree)
                foreach (var b in x.components.OfType<Behaviour>().ToArray())
                    if (b.live) { b.live = false; call(b, "OnDisable"); }
            // Destroyed behaviours get OnDisable but no OnDestroy here, unlike Unity, which sends
            // OnDestroy to them.
            foreach (var x in tree) { x.destroyed = true; foreach (var k in x.components) k.destroyed = true; }
            if (g.transform.parentt is null) roots.Remove(g); else g.transform.parentt.children.Remove(g.transform);
        }

        internal static Object instantiate(Object original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var src = original as GameObject ?? ((Component)original).gameObject;
            var g = clone(src, map);
            g.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) copyfields(from, (Component)pair.Value, map);
            roots.Remove(g);
            g.transform.parentt = parent;
            if (parent is null) roots.Add(g); else parent.children.Add(g.transform);
            sync(g);
            return (Object)map[original];
        }

        static GameObject clone(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, active = src.active };
            roots.Remove(g);
            map[src] = g;
            map[src.transform] = g.transform;
            var (rs, rd) = ((RectTransform)src.transform, (RectTransform)g.transform);
            (rd.sizeDelta, rd.offsetMin, rd.offsetMax, rd.eulerAngles) = (rs.sizeDelta, rs.offsetMin, rs.offsetMax, rs.eulerAngles);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var t in src.transform.children)
            {
                var k = clone(t.gameObject, map);
                k.transform.parentt = g.transform;
                g.transform.children.Add(k.transform);
            }
            return g;
        }

        /// <summary>Copies the fields as a scene does; references into the cloned hierarchy, event listeners included, point to the clones.</summary>
        static void copyfields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).on = fb.on;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, remap(f.GetValue(from), map));
        }

        static object remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is UnityEventBase e) return e.copy(o => map.TryGetValue(o, out var x) ? x : o);
            if (v is IList l && v.GetType().IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) n.Add(remap(x, map));
                return n;
            }
            return v;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of the frame, through the builder the player registered for that index.</summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.queueload(sceneBuildIndex, mode);
    }
}
