// Stand-in for Unity asset bundles (UnityEngine): a bundle loads when its file exists; its assets are blank placeholders of the asked type named after the asset (the art is missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
        readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var full = Path.GetFullPath(path);
            if (!loaded.TryGetValue(full, out var b) || !b) loaded[full] = b = new AssetBundle { name = Path.GetFileName(path) };
            return b;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The input asset name cannot be null or empty.");
            if (type == typeof(Object)) type = typeof(GameObject);
            if (!assets.TryGetValue((name, type), out var a) || !a) assets[(name, type)] = a = Placeholder(AssetName(name), type);
            return a;
        }

        static string AssetName(string name) { var n = name.Replace('\\', '/'); n = n.Substring(n.LastIndexOf('/') + 1); int dot = n.LastIndexOf('.'); return dot > 0 ? n.Substring(0, dot) : n; }

        /// <summary>A blank object of the asked type: a GameObject is an empty active prefab (out of the live world); a component comes on such a prefab.</summary>
        public static Object Placeholder(string name, Type type)
        {
            Object o;
            if (type == typeof(GameObject)) o = Engine.Prefab(name);
            else if (typeof(Component).IsAssignableFrom(type)) { var g = Engine.Prefab(name); o = typeof(Transform).IsAssignableFrom(type) ? g.transform : g.AddComponent(type); }
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(4, 4);
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Shader)) o = Shader.Find(name);
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

}
