// Stand-in for Unity rendering (UnityEngine): renderers, materials, shaders, textures, sprites, meshes, lights, cameras; they store what they are given and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Rendering types only keep what they are given, and nothing is drawn. Material holds its
    /// properties by name, and Renderer copies its shared materials on the first read of material.
    /// Mesh keeps copies of its arrays and computes bounds and normals only on request.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20, DXT1 = 10, DXT5 = 12, BC7 = 25 }
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment, Static }
    public enum LineAlignment { View, Local, TransformZ = 1 }
    public enum SpriteMeshType { FullRect, Tight }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        /// <summary>Every shader name is known (the game's shaders stand as placeholders).</summary>
        public static Shader Find(string name) { if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name }; return s; }
        /// <summary>
        /// IDs count up from 0 in first-request order, and NameOf maps them back, so property
        /// blocks store names.
        /// </summary>
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var i)) { ids[name] = i = idNames.Count; idNames.Add(name); } return i; }
        internal static string NameOf(int id) => id >= 0 && id < idNames.Count ? idNames[id] : "#" + id;
        public int renderQueue { get; set; } = 2000;
    }

    /// <summary>Stores every property set on it; any shader takes any property (HasProperty is true).</summary>
    public partial class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();
        Dictionary<string, string> tags = new Dictionary<string, string>();
        Shader sh;
        int queue = -1;
        public Material(Shader shader) { sh = shader; name = ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); sh = source.sh; queue = source.queue; name = source.name; }
        internal override void AfterClone() { props = new Dictionary<string, object>(props); keywords = new HashSet<string>(keywords); tags = new Dictionary<string, string>(tags); }
        public Shader shader { get => sh; set => sh = value; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get => queue >= 0 ? queue : sh != null ? sh.renderQueue : 2000; set => queue = value; }

        T Get<T>(string n, T def) => props.TryGetValue(n, out var v) && v is T t ? t : def;
        public bool HasProperty(string name) => true;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) ? v is Color c ? c : v is Vector4 q ? (Color)q : default : default;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void CopyPropertiesFromMaterial(Material mat) { props = new Dictionary<string, object>(mat.props); keywords = new HashSet<string>(mat.keywords); tags = new Dictionary<string, string>(mat.tags); }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public void Clear() => props.Clear();
        public void SetFloat(int nameID, float value) => props[Shader.NameOf(nameID)] = value;
        public void SetColor(int nameID, Color value) => props[Shader.NameOf(nameID)] = value;
        internal void CopyTo(MaterialPropertyBlock o) { o.props.Clear(); foreach (var kv in props) o.props[kv.Key] = kv.Value; }
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color[] px;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; format = textureFormat; px = new Color[Math.Max(0, width * height)]; }
        internal override void AfterClone() => px = (Color[])px?.Clone();
        /// <summary>
        /// A mismatched array length reshapes the texture to that length by 1, unlike Unity, which
        /// rejects the array.
        /// </summary>
        public void SetPixels(Color[] colors) { px = (Color[])colors.Clone(); if (px.Length != width * height) { width = px.Length; height = 1; } }
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        /// <summary>
        /// Both Apply overloads do nothing, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }


    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = pivot * 1f, pixelsPerUnit = pixelsPerUnit, border = border, name = texture ? texture.name : "" };
    }

    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
        Color[] cols = new Color[0];
        Vector4[] tans = new Vector4[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        public Mesh() { }
        internal override void AfterClone() { verts = (Vector3[])verts.Clone(); norms = (Vector3[])norms.Clone(); uv0 = (Vector2[])uv0.Clone(); uv1 = (Vector2[])uv1.Clone(); cols = (Color[])cols.Clone(); tans = (Vector4[])tans.Clone(); subs = subs.Select(s => (int[])s.Clone()).ToList(); }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector2[] uv2 { get => (Vector2[])uv1.Clone(); set => uv1 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; } }
        public int subMeshCount { get => subs.Count; set { while (subs.Count < value) subs.Add(new int[0]); while (subs.Count > value && subs.Count > 1) subs.RemoveAt(subs.Count - 1); } }
        public Bounds bounds { get; set; }
        /// <summary>
        /// This is always true, while in Unity it depends on how the mesh was imported or created.
        /// </summary>
        public bool isReadable => true;
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout) { verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color[0]; tans = new Vector4[0]; subs = new List<int[]> { new int[0] }; bounds = default; }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);
        /// <summary>
        /// The calculateBounds argument is ignored and the bounds are left as they were, whereas
        /// Unity recalculates them when it is true.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) { subMeshCount = Math.Max(subMeshCount, submesh + 1); subs[submesh] = (int[])tris.Clone(); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) b.Encapsulate(v); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3) { var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]); n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f; }
            norms = n.Select(v => v.normalized).ToArray();
        }
        public void MarkDynamic() { }
    }

    public partial class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        MaterialPropertyBlock block;
        bool en = true;
        internal override void AfterClone() { shared = (Material[])shared.Clone(); instanced = false; }
        public bool enabled { get => en; set => en = value; }
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { if (shared.Length == 0) shared = new Material[1]; else shared = (Material[])shared.Clone(); shared[0] = value; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = false; } }
        /// <summary>As the engine does: the first read makes the renderer's own copies of its shared materials.</summary>
        public Material material
        {
            get { Instance(); return shared.Length > 0 ? shared[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            shared = shared.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
        }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public virtual Bounds bounds { get => new Bounds(transform.position, transform.lossyScale); set { } }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = block ?? new MaterialPropertyBlock(); if (properties == null) block.Clear(); else properties.CopyTo(block); }
    }

    public partial class MeshFilter : Component
    {
        Mesh m;
        bool own;
        public Mesh sharedMesh { get => m; set { m = value; own = false; } }
        internal override void AfterClone() => own = false;
    }
    public partial class MeshRenderer : Renderer
    {
        public override Bounds bounds { get { var f = GetComponent<MeshFilter>(); if (f && f.sharedMesh) { var b = f.sharedMesh.bounds; return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale)); } return base.bounds; } set { } }
    }
    public class SkinnedMeshRenderer : Renderer
    {
        Dictionary<int, float> shapes = new Dictionary<int, float>();
        internal override void AfterClone() { base.AfterClone(); shapes = new Dictionary<int, float>(shapes); }
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);
        /// <summary>
        /// The shared mesh is copied as it stands: bones, blend shapes and useScale are ignored,
        /// and tangents and uv2 are not copied. Unity instead bakes the current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.Clear();
            if (!sharedMesh) return;
            mesh.vertices = sharedMesh.vertices; mesh.normals = sharedMesh.normals; mesh.uv = sharedMesh.uv; mesh.colors = sharedMesh.colors;
            mesh.subMeshCount = sharedMesh.subMeshCount;
            for (int i = 0; i < sharedMesh.subMeshCount; i++) mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
            mesh.RecalculateBounds();
        }
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> pts = new List<Vector3>();
        internal override void AfterClone() { base.AfterClone(); pts = new List<Vector3>(pts); }
        public int positionCount { get => pts.Count; set { while (pts.Count < value) pts.Add(Vector3.zero); if (pts.Count > value) pts.RemoveRange(value, pts.Count - value); } }
        public void SetPosition(int index, Vector3 position) => pts[index] = position;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        List<Vector3> pts = new List<Vector3>();
        internal override void AfterClone() { base.AfterClone(); pts = new List<Vector3>(); }
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public bool emitting { get; set; } = true;
        public void Clear() => pts.Clear();
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// When no camera is tagged MainCamera, this falls back to any camera, while Unity returns
        /// null.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>();
    }

}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}
