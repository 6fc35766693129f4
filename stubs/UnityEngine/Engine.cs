// Stand-in for the Unity engine's player loop (UnityEngine): the host's frame step, engine messages, Instantiate's tree copy, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Host entry: Step(deltaTime) runs one frame of the live world; Reset() clears it. Objects made with `new GameObject` are live;
    /// prefabs (GameObject.isPrefab, Engine.Prefab, Engine.ClonePrefab, asset placeholders) and everything under them get no messages
    /// until instantiated. Exceptions thrown by messages are logged (Debug.LogException, Engine.errors) as the engine does, or rethrown when throwOnError.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        public static readonly List<Exception> errors = new List<Exception>();
        public static bool throwOnError;
        public static bool inFrame { get; private set; }

        /// <summary>Makes an empty prefab (out of the live world), with the given components.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var g = new GameObject(name, true);
            foreach (var c in components) g.AddComponent(c);
            return g;
        }
        /// <summary>Copies a GameObject tree into a new prefab (no messages), as R2API's PrefabAPI.InstantiateClone does.</summary>
        public static GameObject ClonePrefab(GameObject original, string name)
        {
            var g = (GameObject)CloneTree(original, true);
            g.name = name;
            return g;
        }

        internal static IEnumerable<GameObject> LiveObjects() => all.Where(g => g.inWorld).ToArray();
        internal static bool Running(GameObject g) => g != null && !g.building && g.inWorld && g.activeInHierarchy;

        public static void Reset()
        {
            // the scene goes: its behaviours get OnDisable and OnDestroy (what they spawn meanwhile goes too)
            foreach (var g in all.ToArray()) if (!g.destroyed && !g.InPrefab() && !g.Kept())
                foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour m && m.awoken) { if (m.enabled && Running(g)) Send(m, "OnDisable"); Send(m, "OnDestroy"); }
            foreach (var g in all.ToArray()) if (!g.InPrefab() && !g.Kept()) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            all.RemoveAll(g => g.destroyed);
            doomed.Clear(); errors.Clear();
            Time.Reset(); Input.Reset(); all.Remove(Physics.ground); Physics.ground = null;
            Networking.NetworkServer.Reset();
        }

        public static void Step(float deltaTime)
        {
            inFrame = true;
            try
            {
                Time.Advance(deltaTime);
                Flush();
                var live = Behaviours();
                foreach (var b in live) Start(b);
                // FixedUpdate runs exactly once per Step, with the whole frame's deltaTime. Unity
                // instead runs it zero or more times per frame, at fixed steps.
                foreach (var b in live) Frame(b, "FixedUpdate");
                Rigidbody.Simulate(Time.fixedDeltaTime);
                foreach (var b in Behaviours()) Frame(b, "Update");
                foreach (var b in Behaviours()) Frame(b, "LateUpdate");
                Flush();
            }
            finally { inFrame = false; Input.EndFrame(); }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var r = new List<MonoBehaviour>();
            foreach (var g in all.ToArray()) if (Running(g)) foreach (var c in g.comps) if (c is MonoBehaviour m && m.enabled && m.awoken) r.Add(m);
            return r.OrderBy(OrderOf).ToList();
        }
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int OrderOf(MonoBehaviour b)
        {
            var t = b.GetType();
            if (!orders.TryGetValue(t, out var o)) orders[t] = o = (t.GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault() as DefaultExecutionOrder)?.order ?? 0;
            return o;
        }
        static void Start(MonoBehaviour b) { if (b.started || !b || !b.enabled || !Running(b.gameObject)) return; b.started = true; Send(b, "Start"); }
        static void Frame(MonoBehaviour b, string msg) { if (!b || !b.enabled || !Running(b.gameObject)) return; Start(b); Send(b, msg); }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Find(Type t, string name, int args)
        {
            if (methods.TryGetValue((t, name + args), out var m)) return m;
            for (var x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition);
            return methods[(t, name + args)] = m;
        }
        internal static void Send(object target, string msg, object arg = null)
        {
            var m = arg != null ? Find(target.GetType(), msg, 1) ?? Find(target.GetType(), msg, 0) : Find(target.GetType(), msg, 0);
            if (m == null) return;
            Invoke(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }
        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Fail(e.InnerException); return null; }
        }
        internal static void Fail(Exception e)
        {
            if (throwOnError) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            errors.Add(e); Debug.LogException(e);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour m) || m.awoken) return;
            m.awoken = true; Send(m, "Awake");
            if (m.enabled && m && Running(m.gameObject)) Send(m, "OnEnable");
        }
        internal static void ActivationChanged(GameObject g, bool wasRunning)
        {
            if (g == null || g.building) return;
            bool now = Running(g);
            if (now == wasRunning) return;
            if (now) foreach (var x in g.Tree(false).ToArray()) foreach (var c in x.comps.ToArray())
                    { if (c is MonoBehaviour m && !m.awoken) Wake(m); else if (c is MonoBehaviour m2 && m2.enabled) Send(m2, "OnEnable"); }
            else foreach (var x in new[] { g }.Concat(g.transform.children.SelectMany(ch => ch.gameObject.Tree(false))).ToArray())
                    foreach (var c in x.comps.ToArray()) if (c is MonoBehaviour m && m.awoken && m.enabled) Send(m, "OnDisable");
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t) { if (!doomed.Any(d => ReferenceEquals(d.obj, obj) && d.at <= Time.time + t)) doomed.Add((obj, Time.time + t)); }
        static void Flush()
        {
            foreach (var d in doomed.ToArray())
            {
                if (d.at > Time.time + 1e-5f) continue;
                doomed.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject g:
                    bool run = Running(g);
                    foreach (var x in g.Tree(true).Reverse().ToArray())
                    {
                        foreach (var c in x.comps.ToArray())
                        {
                            if (c is MonoBehaviour m && m.awoken)
                            {
                                if (run && m.enabled && x.activeInHierarchy) Send(m, "OnDisable");
                                Send(m, "OnDestroy");
                            }
                            c.destroyed = true;
                        }
                        x.destroyed = true;
                    }
                    g.transform.parentT?.children.Remove(g.transform);
                    g.transform.parentT = null;
                    all.RemoveAll(x => x.destroyed);
                    break;
                // Destroying a Transform is silently ignored here. Unity refuses it too, but also
                // logs an error.
                case Transform t: break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (Running(c.gameObject) && mb.enabled) Send(mb, "OnDisable");
                        Send(mb, "OnDestroy");
                    }
                    c.gameObject?.comps.Remove(c);
                    c.destroyed = true;
                    break;
                default: Send(obj, "OnDestroy"); obj.destroyed = true; break;
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var g = (GameObject)CloneTree(src, false, map, true);
                var t = g.transform;
                if (parent != null)
                {
                    t.parentT = parent; parent.children.Add(t);
                    if (worldStays && pos == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
                }
                else if (pos == null) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
                if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
                Finish(g);
                return (Object)map[original];
            }
            // Assets and other non-scene objects get a memberwise copy, so their reference fields,
            // such as lists, stay shared with the original unless the type's AfterClone replaces
            // them. Unity's Instantiate copies the serialized data instead.
            var copy = (Object)ShallowClone(original);
            copy.NewId(); copy.name = original.name + "(Clone)";
            copy.AfterClone();
            return copy;
        }
        static object ShallowClone(object o) => typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        internal static Object CloneTree(GameObject src, bool asPrefab) { var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance); var g = CloneTree(src, asPrefab, map, false); Finish(g); return g; }
        static GameObject CloneTree(GameObject src, bool asPrefab, Dictionary<object, object> map, bool rename)
        {
            var pairs = new List<(Component s, Component d)>();
            var root = Build(src, null, asPrefab, map, pairs);
            if (rename) root.name = src.name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            foreach (var (s, d) in pairs) d.AfterClone();
            return root;
        }
        static GameObject Build(GameObject src, Transform parent, bool asPrefab, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, asPrefab && parent == null, src.transform.GetType()) { building = true, layer = src.layer, tag = src.tag, isStatic = src.isStatic, hideFlags = src.hideFlags };
            if (!src.activeSelf) g.SetActive(false);
            map[src] = g; map[src.transform] = g.transform;
            g.transform.CopyLocal(src.transform);
            if (parent != null) { g.transform.parentT = parent; parent.children.Add(g.transform); }
            pairs.Add((src.transform, g.transform));
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = g; g.comps.Add(d); map[c] = d; pairs.Add((c, d));
                if (c is Behaviour b) ((Behaviour)d).SetEnabledRaw(b.enabled);
            }
            foreach (var ch in src.transform.children) Build(ch.gameObject, g.transform, asPrefab, map, pairs);
            return g;
        }
        static void Finish(GameObject g)
        {
            var tree = g.Tree(true).ToArray();
            foreach (var x in tree) x.building = false;
            if (!Running(g)) return;
            foreach (var x in g.Tree(false).ToArray()) foreach (var c in x.comps.ToArray()) if (c) Wake(c);
        }

        static readonly HashSet<Type> engineTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var l = new List<FieldInfo>();
            // Every instance field is copied, private unserialized ones included, while readonly
            // and delegate fields are skipped and keep the new instance's own initial value. Unity
            // copies only serialized fields, so a clone's private state can differ from Unity's.
            for (var x = type; x != null && x != typeof(object) && !engineTypes.Contains(x); x = x.BaseType)
                l.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(fi => !fi.IsInitOnly && !typeof(Delegate).IsAssignableFrom(fi.FieldType)));
            return fieldCache[type] = l.ToArray();
        }
        static void CopyFields(object s, object d, Dictionary<object, object> map, int depth = 0)
        {
            foreach (var f in Fields(s.GetType())) f.SetValue(d, Remap(f.GetValue(s), map, depth));
        }
        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object) return map.TryGetValue(v, out var m) ? m : v;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || depth > 6) return v;
            if (map.TryGetValue(v, out var seen)) return seen;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(Remap(e, map, depth + 1));
                return nl;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                try { return map[v] = Activator.CreateInstance(t, v); } catch { return v; }
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            if (t.IsValueType)
            {
                if (Fields(t).Length == 0) return v;
                var boxed = ShallowClone(v);
                CopyFields(v, boxed, map, depth + 1);
                return boxed;
            }
            if (t.IsSerializable)
            {
                var nc = ShallowClone(v);
                map[v] = nc;
                CopyFields(v, nc, map, depth + 1);
                return nc;
            }
            return v;
        }
    }

    sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
        public new bool Equals(object a, object b) => ReferenceEquals(a, b);
        public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedTime => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            // Each step overwrites fixedDeltaTime with the scaled frame time, so a value the game
            // sets lasts only until the next Step. In Unity it stays as set and differs from
            // deltaTime.
            fixedDeltaTime = deltaTime; frameCount++;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; }
    }
}
