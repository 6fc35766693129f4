// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform t;
        internal bool building;
        bool prefab;
        internal bool kept;
        public bool inWorld => !destroyed && !InPrefab();
        internal bool Kept() => t.root.gameObject.kept;
        internal bool InPrefab() { for (var x = t; x != null; x = x.parentT) if (x.gameObject.prefab) return true; return false; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) { foreach (var c in components) AddComponent(c); }
        internal GameObject(string name, bool asPrefab, Type transformType = null)
        {
            this.name = name; prefab = asPrefab;
            t = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            t.go = this; comps.Add(t);
            Engine.all.Add(this);
        }

        public Transform transform => t;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (t.parentT == null || t.parentT.go.activeInHierarchy);
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = Engine.Running(this);
            activeSelf = value;
            Engine.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(t)) return t;
                var old = t; var nt = (Transform)Activator.CreateInstance(type, true);
                nt.CopyFrom(old); nt.go = this; comps[comps.IndexOf(old)] = nt; t = nt;
                foreach (var ch in nt.children) ch.parentT = nt;
                if (nt.parentT != null) nt.parentT.children[nt.parentT.children.IndexOf(old)] = nt;
                return nt;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && !GetComponent(rt) && !rt.IsAbstract) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (!building && Engine.Running(this)) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Tree(includeInactive).SelectMany(g => g.comps).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray();
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) { for (var x = t; x != null; x = x.parentT) { var c = x.go.GetComponent(type); if (c) return c; } return null; }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeSelf) yield break;
            yield return this;
            foreach (var ch in t.children.ToArray()) foreach (var g in ch.go.Tree(includeInactive)) yield return g;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // The mesh is empty and only named after the shape, unlike Unity, which assigns the
            // built-in primitive mesh.
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            g.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: g.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: g.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Quad: case PrimitiveType.Plane: g.AddComponent<MeshCollider>(); break;
                default: g.AddComponent<BoxCollider>(); break;
            }
            return g;
        }
    }

    public partial class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.t;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        /// <summary>
        /// This stub compares plainly, while Unity's CompareTag reports an error for a tag that is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public partial class Behaviour : Component
    {
        bool en = true;
        public bool enabled
        {
            get => en;
            set
            {
                if (en == value) return;
                en = value;
                if (go != null && Engine.Running(go) && this is MonoBehaviour mb && mb.awoken)
                { if (value) Engine.Send(this, "OnEnable"); else { Engine.Send(this, "OnDisable"); } }
            }
        }
        internal void SetEnabledRaw(bool v) => en = v;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }
}
