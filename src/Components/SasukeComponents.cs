using System.Collections.Generic;
using RoR2;
using RoR2.SurvivorMannequins;
using SasukeMangekyouMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    /// <summary>
    /// The katana leaves a stroke behind it.
    ///
    /// The stroke is a thin flat ribbon that follows the blade. Each frame the blade is
    /// sampled into points across the swing: those points flow back along the surface,
    /// paired along the blade, while the whole stroke thins and fades.
    ///
    /// The points are given as a Catmull-Rom curve rather than a straight line. Between
    /// two sparse samples a line is a poor model of the real path the tip followed, so
    /// at a coarse frame rate the ribbon would cut the corner. Fitting a curve through
    /// the points keeps the ribbon on the real path.
    /// </summary>
    public class BladeTrail : MonoBehaviour
    {
        //how long a point is kept
        private const float lifetime = 0.16f;
        private const int maxSamples = 24;
        //curve segments drawn between two recorded points
        private const int subdivisions = 4;
        //a blade shorter than this is not recorded
        private const float minBladeLength = 0.3f;

        private Transform bladeBase;
        private Transform bladeTip;

        private struct Sample
        {
            public Vector3 bottom;
            public Vector3 top;
            public float time;
        }

        public enum Style
        {
            //blue
            Plain,
            //the same stroke, but with the lightning material
            Lightning,
            Mangekyou
        }

        public static void Emit(GameObject bodyObject, float seconds, bool lightning = false)
            => Emit(bodyObject, seconds, lightning ? Style.Lightning : Style.Plain);

        /// <summary>
        /// Starts (or keeps going) a trail from the blade on the body's model.
        ///
        /// Emitting again while one is already running simply carries on.
        /// </summary>
        public static void Emit(GameObject bodyObject, float seconds, Style style)
        {
            BladeTrail trail = Find(bodyObject);
            if (!trail) return;

            // A later Emit replaces the end time and style rather than extending the time, so a
            // shorter call can cut a running trail short.
            trail.emitUntil = Time.time + seconds;
            trail.style = style;
        }

        /// <summary>
        /// Stops recording new points; what is already drawn fades out on its own.
        /// </summary>
        public static void Stop(GameObject bodyObject)
        {
            BladeTrail trail = Find(bodyObject);
            if (trail) trail.emitUntil = 0f;
        }

        private static BladeTrail Find(GameObject bodyObject)
        {
            ModelLocator modelLocator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            if (!modelLocator || !modelLocator.modelTransform) return null;

            return modelLocator.modelTransform.GetComponent<BladeTrail>();
        }

        private float emitUntil;
        private Style style;

        private readonly List<Sample> samples = new List<Sample>();

        private GameObject ribbon;
        private Mesh mesh;
        private MeshRenderer meshRenderer;
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<int> triangles = new List<int>();

        private void Awake()
        {
            ChildLocator locator = GetComponent<ChildLocator>();
            if (!locator) return;

            bladeBase = locator.FindChild("BladeBase");
            bladeTip = locator.FindChild("BladeTip");
        }

        private void LateUpdate()
        {
            float now = Time.time;

            // Samples are kept newest first, so the oldest sits at the end; expired ones are
            // trimmed from there until one still within lifetime is found.
            while (samples.Count > 0 && now - samples[samples.Count - 1].time > lifetime)
                samples.RemoveAt(samples.Count - 1);

            if (now < emitUntil && bladeBase && bladeTip)
            {
                if ((bladeTip.position - bladeBase.position).sqrMagnitude > minBladeLength * minBladeLength)
                {
                    // Inserting at the front keeps index 0 as the point being drawn now, which
                    // Rebuild maps to U = 0. At most maxSamples points are held, so a long swing
                    // drops its oldest point rather than growing.
                    samples.Insert(0, new Sample { bottom = bladeBase.position, top = bladeTip.position, time = now });
                    if (samples.Count > maxSamples) samples.RemoveAt(samples.Count - 1);
                }
            }

            // A ribbon needs two samples to span a segment; with fewer it is hidden but kept for
            // reuse.
            if (samples.Count < 2)
            {
                if (ribbon) ribbon.SetActive(false);
                return;
            }

            // Lightning uses its material even when that material is missing; Mangekyou falls back
            // to the plain material when the dark one is missing.
            Material material = style == Style.Lightning ? SasukeAssets.bladeTrailLightningMaterial : (style == Style.Mangekyou && SasukeAssets.bladeTrailDarkMaterial ? SasukeAssets.bladeTrailDarkMaterial : SasukeAssets.bladeTrailMaterial);

            // With no material the ribbon is left as it last was rather than drawn blank.
            if (!material) return;

            if (!ribbon) CreateRibbon();
            ribbon.SetActive(true);
            meshRenderer.sharedMaterial = material;

            Rebuild(now);
        }

        private void CreateRibbon()
        {
            ribbon = new GameObject("SasukeBladeTrail");

            mesh = new Mesh { name = "SasukeBladeTrail" };
            mesh.MarkDynamic();

            ribbon.AddComponent<MeshFilter>().sharedMesh = mesh;

            meshRenderer = ribbon.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
        }

        /// <summary>
        /// Rebuilds the ribbon from the recorded samples.
        ///
        /// The ribbon keeps the blade's path as it was drawn in world space rather than
        /// riding along after the blade.
        ///
        /// U runs along the stroke, 0 where it is currently being drawn and 1 where it has
        /// faded. V runs across the blade.
        /// </summary>
        private void Rebuild(float now)
        {
            vertices.Clear();
            uvs.Clear();
            triangles.Clear();

            //emitted newest first. Between two recorded samples the blade's path gets its
            //own curve, fitted through the surrounding samples as well, so the ribbon
            //follows the swing rather than dragging a line straight across it.
            for (int i = 0; i < samples.Count - 1; i++)
            {
                // At the two ends there is no neighbour beyond, so the end sample is repeated as
                // its own control point. This keeps the curve inside the samples instead of
                // reading past the list.
                Sample a = samples[Mathf.Max(i - 1, 0)];
                Sample b0 = samples[i];
                Sample b1 = samples[i + 1];
                Sample c = samples[Mathf.Min(i + 2, samples.Count - 1)];

                for (int step = 0; step < subdivisions; step++)
                {
                    // t runs 0, 0.25, 0.5, 0.75 for four subdivisions and never reaches 1; the
                    // next segment's t = 0 supplies that point, so no pair is written twice.
                    float t = step / (float)subdivisions;

                    AddPair(
                        CatmullRom(a.bottom, b0.bottom, b1.bottom, c.bottom, t),
                        CatmullRom(a.top, b0.top, b1.top, c.top, t),
                        Mathf.Lerp(b0.time, b1.time, t),
                        now);
                }
            }

            //the loop stops short of the oldest sample, so the ribbon is closed on it
            Sample tip = samples[samples.Count - 1];
            AddPair(tip.bottom, tip.top, tip.time, now);

            // Vertices come in bottom/top pairs, so each step of two joins one pair to the next
            // with two triangles. With n pairs there are n - 1 quads; for example 3 samples give 2
            // * 4 + 1 = 9 pairs and 8 quads.
            for (int i = 0; i + 3 < vertices.Count; i += 2)
            {
                triangles.Add(i);
                triangles.Add(i + 1);
                triangles.Add(i + 2);

                triangles.Add(i + 1);
                triangles.Add(i + 3);
                triangles.Add(i + 2);
            }

            // Clear comes before setting vertices so that old triangles never index past a shorter
            // vertex list.
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
        }

        private void AddPair(Vector3 bottom, Vector3 top, float time, float now)
        {
            // Age is the point's share of lifetime, clamped to 0..1. For example, a point 0.08 s
            // old gives U = 0.08 / 0.16 = 0.5.
            float age = Mathf.Clamp01((now - time) / lifetime);

            vertices.Add(bottom);
            vertices.Add(top);
            uvs.Add(new Vector2(age, 0f));
            uvs.Add(new Vector2(age, 1f));
        }

        /// <summary>
        /// The curve passes through p1 and p2 and is only bent in between.
        /// </summary>
        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;

            // The standard uniform Catmull-Rom form: t = 0 gives p1 and t = 1 gives p2, so the
            // curve passes through every recorded point.
            return 0.5f * (
                2f * p1
                + (p2 - p0) * t
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        private void OnDisable()
        {
            // Old points are dropped so that a re-enabled trail does not draw a stroke across the
            // gap.
            samples.Clear();
            if (ribbon) ribbon.SetActive(false);
        }

        private void OnDestroy()
        {
            if (ribbon) Destroy(ribbon);
            if (mesh) Destroy(mesh);
        }
    }

    /// <summary>
    /// Lightning that keeps jumping. Each arc is redrawn in a fresh jagged shape every
    /// interval and is often skipped altogether, which is what reads as lightning.
    ///
    /// Sphere starts every arc near the middle; Segment starts each one somewhere along
    /// an axis, as if running over a held object.
    /// </summary>
    public class LightningArcs : MonoBehaviour
    {
        public enum Shape
        {
            Sphere,
            Segment
        }

        public Shape shape;
        public int count = 4;
        //each arc reaches a random distance between these
        public float reachMin = 0.4f;
        public float reachMax = 1f;
        //Segment only: how long it is
        public float length = 0.75f;
        public float width = 0.035f;
        //a fresh pattern this often
        public float interval = 0.05f;
        //chance a pattern shows at all - lightning keeps skipping
        public float showChance = 0.8f;
        //fades out over this long; zero or less keeps it going
        public float lifetime = -1f;
        public int points = 8;
        public float jag = 0.2f;
        public Color color = new Color(0.8f, 0.92f, 1f, 1f);
        public Material material;

        private LineRenderer[] lines;
        private float nextJump;
        private float age;

        private void Awake()
        {
            // count and points are read once here, so changing them after Awake has no effect on
            // the lines already made.
            lines = new LineRenderer[count];
            for (int i = 0; i < count; i++)
            {
                GameObject arc = new GameObject("Arc" + i);
                arc.transform.SetParent(transform, false);

                LineRenderer line = arc.AddComponent<LineRenderer>();
                line.useWorldSpace = false;
                line.positionCount = points;
                line.sharedMaterial = material;
                line.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.3f));
                line.textureMode = LineTextureMode.Stretch;
                line.alignment = LineAlignment.View;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.enabled = false;

                lines[i] = line;
            }
        }

        private void OnEnable()
        {
            age = 0f;
            nextJump = 0f;
        }

        private void Update()
        {
            age += Time.deltaTime;

            float overall = 1f;
            if (lifetime > 0f)
            {
                // For example, with lifetime 0.5, at age 0.25 the arcs show at half their alpha.
                overall = 1f - age / lifetime;
                if (overall <= 0f)
                {
                    foreach (LineRenderer line in lines) line.enabled = false;
                    return;
                }
            }

            // Jumps use the same age clock, so the first frame after OnEnable always draws.
            if (age < nextJump) return;
            // The interval is jittered by 0.7 to 1.3 so that arcs do not redraw at a steady beat.
            nextJump = age + interval * Random.Range(0.7f, 1.3f);

            Color shown = new Color(color.r, color.g, color.b, color.a * overall);

            foreach (LineRenderer line in lines) Redraw(line, shown);
        }

        private void Redraw(LineRenderer line, Color shown)
        {
            //lightning is often not there at all - that, more than the shape of any one
            //bolt, is what makes it read as lightning rather than a glow
            line.enabled = Random.value < showChance;
            if (!line.enabled) return;

            Vector3 from = shape == Shape.Sphere
                ? Random.insideUnitSphere * 0.05f
                : new Vector3(0f, 0f, Random.Range(-length / 2f, length / 2f));

            Vector3 reach = Random.onUnitSphere * Random.Range(reachMin, reachMax);
            // across is perpendicular to reach and other is perpendicular to both, so the wander
            // stays off the line of the arc.
            Vector3 across = Vector3.Cross(reach, Random.onUnitSphere).normalized;
            Vector3 other = Vector3.Cross(reach.normalized, across);

            float spread = jag * reach.magnitude;

            for (int j = 0; j < points; j++)
            {
                // This divides by points - 1, so points must be at least 2.
                float along = j / (float)(points - 1);
                // The sine is 0 at both ends, so each arc starts at from and ends exactly at from
                // + reach.
                float held = Mathf.Sin(along * Mathf.PI);

                Vector3 wander = (across * Random.Range(-1f, 1f) + other * Random.Range(-1f, 1f)) * spread * held;
                line.SetPosition(j, from + reach * along + wander);
            }

            line.widthMultiplier = width * Random.Range(0.7f, 1.3f);

            line.startColor = shown;
            line.endColor = new Color(shown.r, shown.g, shown.b, shown.a * 0.6f);
        }
    }

    /// <summary>
    /// A ghost held over where the character just was.
    ///
    /// The model has to be baked (BakeMesh) rather than drawn from the live renderer:
    /// a live one simply follows the body to its new place.
    /// </summary>
    public class Afterimage : MonoBehaviour
    {
        private readonly List<MeshRenderer> renderers = new List<MeshRenderer>();
        private readonly List<Mesh> meshes = new List<Mesh>();
        private MaterialPropertyBlock block;

        private Color rim;
        private Color fill;
        private float lifetime;
        private float age;

        private static readonly int intensityId = Shader.PropertyToID("_Intensity");
        private static readonly int rimId = Shader.PropertyToID("_RimColor");
        private static readonly int fillId = Shader.PropertyToID("_FillColor");

        public static void Spawn(GameObject bodyObject, Color rim, Color fill, float lifetime)
        {
            ModelLocator modelLocator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            Transform model = modelLocator ? modelLocator.modelTransform : null;
            if (!model || !SasukeAssets.ghostMaterial) return;

            Afterimage afterimage = new GameObject("SasukeAfterimage").AddComponent<Afterimage>();
            afterimage.rim = rim;
            afterimage.fill = fill;
            afterimage.lifetime = lifetime;
            afterimage.block = new MaterialPropertyBlock();

            foreach (SkinnedMeshRenderer skinned in model.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // Hidden parts are left out so the ghost matches what was visible.
                if (!skinned.enabled || !skinned.gameObject.activeInHierarchy) continue;

                //the eyes are left out of the ghost
                if (skinned.name.Contains("Eyes")) continue;

                Mesh shot = new Mesh { name = "SasukeAfterimage" };
                // The baked copy freezes the current pose; this object owns it and destroys it in
                // OnDestroy.
                skinned.BakeMesh(shot);

                GameObject part = new GameObject(skinned.name);
                part.transform.SetParent(afterimage.transform, false);
                // Each part is placed in world space at the renderer's pose and does not follow
                // the body afterwards.
                part.transform.SetPositionAndRotation(skinned.transform.position, skinned.transform.rotation);

                part.AddComponent<MeshFilter>().sharedMesh = shot;

                MeshRenderer renderer = part.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = SasukeAssets.ghostMaterial;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;

                afterimage.renderers.Add(renderer);
                afterimage.meshes.Add(shot);
            }

            afterimage.Apply(1f);
        }

        private void Apply(float intensity)
        {
            block.SetFloat(intensityId, intensity);
            block.SetColor(rimId, rim);
            block.SetColor(fillId, fill);

            foreach (MeshRenderer renderer in renderers)
                renderer.SetPropertyBlock(block);
        }

        private void Update()
        {
            age += Time.deltaTime;

            // A lifetime of zero or less makes t reach 1 or go non-finite on the first frame, so
            // the ghost is gone at once.
            float t = age / lifetime;
            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            //fades faster at the start than a straight line would
            Apply(Mathf.Pow(1f - t, 1.5f));
        }

        private void OnDestroy()
        {
            foreach (Mesh mesh in meshes)
                if (mesh) Destroy(mesh);
        }
    }

    /// <summary>
    /// A single bolt between two points that flickers and fades out over its lifetime.
    /// LightningArcs is for something that keeps arcing; this is one strike.
    /// </summary>
    public class LightningBolt : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private bool pinned;
        private float width;
        private float lifetime;
        private float age;
        private float nextJump;

        private LineRenderer line;

        private const int points = 10;
        private const float interval = 0.04f;
        private const float jag = 0.14f;

        private static readonly Color color = new Color(0.8f, 0.92f, 1f, 1f);

        public static void Create(Vector3 from, Vector3 to, float width, float lifetime, bool pinned)
        {
            if (!SasukeAssets.arcMaterial) return;

            LightningBolt bolt = new GameObject("SasukeLightningBolt").AddComponent<LightningBolt>();
            bolt.from = from;
            bolt.to = to;
            bolt.width = width;
            bolt.lifetime = lifetime;
            bolt.pinned = pinned;

            LineRenderer line = bolt.gameObject.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = points;
            line.sharedMaterial = SasukeAssets.arcMaterial;
            line.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.35f));
            line.textureMode = LineTextureMode.Stretch;
            line.alignment = LineAlignment.View;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;

            bolt.line = line;
            // The first draw happens at creation, so the bolt is visible on the frame it is made.
            bolt.Redraw(1f);
        }

        private void Update()
        {
            age += Time.deltaTime;

            float alpha = 1f - age / lifetime;
            if (alpha <= 0f)
            {
                Object.Destroy(gameObject);
                return;
            }

            if (age < nextJump) return;
            nextJump = age + interval * Random.Range(0.7f, 1.3f);

            Redraw(alpha);
        }

        private void Redraw(float alpha)
        {
            Vector3 axis = to - from;
            // When the two ends meet, up is used in place of a zero direction so the cross
            // products stay defined.
            Vector3 direction = axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.up;

            Vector3 across = Vector3.Cross(direction, Random.onUnitSphere);
            // When the random vector is parallel to the direction, a fallback against the x axis
            // is used instead.
            across = across.sqrMagnitude > 0.0001f ? across.normalized : Vector3.Cross(direction, Vector3.right).normalized;
            Vector3 other = Vector3.Cross(direction, across);

            float spread = jag * axis.magnitude;

            for (int i = 0; i < points; i++)
            {
                float along = i / (float)(points - 1);

                //a pinned bolt is held at both ends; otherwise the far end is left free
                float held = pinned ? Mathf.Sin(along * Mathf.PI) : Mathf.Sin(along * Mathf.PI * 0.5f);

                Vector3 wander = (across * Random.Range(-1f, 1f) + other * Random.Range(-1f, 1f)) * spread * held;
                line.SetPosition(i, from + axis * along + wander);
            }

            //skipping some frames reads as flicker rather than a steady line
            line.enabled = Random.value < 0.85f;

            //not every frame is as bright as the last: lightning gutters rather than burning
            line.widthMultiplier = width * Random.Range(0.7f, 1.3f);

            line.startColor = new Color(color.r, color.g, color.b, alpha);
            line.endColor = new Color(color.r, color.g, color.b, alpha * 0.6f);
        }
    }

    /// <summary>
    /// Moves an effect from the effect data's start to where it was spawned, along a
    /// shallow arc, and stops its particles once it arrives.
    /// </summary>
    public class FlameStreak : MonoBehaviour
    {
        public float duration = 0.3f;
        public float arc = 1.5f;

        private Vector3 from;
        private Vector3 to;
        private float age;
        private bool landed;

        private void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();

            to = transform.position;
            // Without effect data the start equals the end, and the streak only bobs in place.
            from = effect && effect.effectData != null ? effect.effectData.start : to;

            transform.position = from;

            //the trail would otherwise draw a line from where it was spawned
            TrailRenderer trail = GetComponent<TrailRenderer>();
            if (trail) trail.Clear();
        }

        private void Update()
        {
            if (landed) return;

            age += Time.deltaTime;
            float t = Mathf.Clamp01(age / duration);

            // The rise is greatest halfway; for example, at t = 0.5 it is arc = 1.5 units above
            // the straight line.
            transform.position = Vector3.Lerp(from, to, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * arc;

            if (t < 1f) return;

            //it has reached where it was aimed, so it stops emitting and lets what is
            //already there fade
            landed = true;

            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            TrailRenderer trail = GetComponent<TrailRenderer>();
            if (trail) trail.emitting = false;
        }
    }

    /// <summary>
    /// The Amaterasu flames a burning body wears, cleaned up when the effect goes.
    ///
    /// An overlay material is put on the body, and flame particles are emitted over
    /// its surface: either straight off its meshes, or - where a mesh cannot be read -
    /// from points around its bones.
    /// </summary>
    public class AmaterasuBody : MonoBehaviour
    {
        //the flames grow with the body, up to this many times their normal size
        private const float maxSizeFactor = 2.2f;
        private const float referenceArea = 5f;
        private const float minRateFactor = 0.5f;
        private const float maxRateFactor = 3.5f;
        private const float dieOut = 1f;
        private const float boneSpread = 0.25f;

        private TemporaryOverlayInstance overlay;
        private readonly List<GameObject> surfaces = new List<GameObject>();
        private readonly List<BoneEmitter> boneEmitters = new List<BoneEmitter>();

        private void Start()
        {
            TemporaryVisualEffect effect = GetComponent<TemporaryVisualEffect>();
            CharacterBody character = effect && effect.healthComponent ? effect.healthComponent.body : null;
            Transform model = character && character.modelLocator ? character.modelLocator.modelTransform : null;
            CharacterModel characterModel = model ? model.GetComponent<CharacterModel>() : null;

            // Without a character model, neither an overlay nor flames are added.
            if (!characterModel) return;

            if (SasukeAssets.amaterasuOverlayMaterial)
            {
                overlay = TemporaryOverlayManager.AddOverlay(model.gameObject);
                overlay.originalMaterial = SasukeAssets.amaterasuOverlayMaterial;
                overlay.animateShaderAlpha = false;
                overlay.AddToCharacterModel(characterModel);
            }

            if (!SasukeAssets.amaterasuSurfacePrefab || characterModel.baseRendererInfos == null) return;

            //larger bodies get larger flames, up to the cap
            float size = Mathf.Clamp(Mathf.Sqrt(Mathf.Max(character.bestFitRadius, 0.01f)), 1f, maxSizeFactor);

            foreach (CharacterModel.RendererInfo info in characterModel.baseRendererInfos)
                Surface(info, character.transform, size);
        }

        private void Surface(CharacterModel.RendererInfo info, Transform holder, float size)
        {
            Renderer renderer = info.renderer;

            //parts that take no overlays, or are not shown, get no flames either
            if (info.ignoreOverlays || !renderer || !renderer.enabled || !renderer.gameObject.activeInHierarchy) return;

            SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
            MeshRenderer mesh = renderer as MeshRenderer;
            MeshFilter filter = mesh ? mesh.GetComponent<MeshFilter>() : null;

            Mesh baked = skinned ? skinned.sharedMesh : (filter ? filter.sharedMesh : null);
            if (!baked) return;

            //a mesh locked away from the CPU cannot be used as a particle shape
            bool readable = baked.isReadable;

            Transform[] bones = null;
            if (!readable)
            {
                bones = skinned
                    ? System.Array.FindAll(skinned.bones, (Transform bone) => bone)
                    : null;

                if (bones == null || bones.Length == 0) return;
            }

            //a larger part gets more flames, so a big part is not sparse next to a small one
            Vector3 box = renderer.bounds.size;
            // This is the surface area of the bounds box over 5, clamped to 0.5..3.5. For example,
            // a 1×2×1 box has area 10, which gives 2.
            float rateFactor = Mathf.Clamp(2f * (box.x * box.y + box.y * box.z + box.z * box.x) / referenceArea, minRateFactor, maxRateFactor);

            GameObject surface = Instantiate(SasukeAssets.amaterasuSurfacePrefab, holder);
            surface.transform.localPosition = Vector3.zero;
            surfaces.Add(surface);

            foreach (ParticleSystem particles in surface.GetComponentsInChildren<ParticleSystem>())
            {
                ParticleSystem.MainModule main = particles.main;
                // Size and rate are multiplied into the prefab's values, so each new instance is
                // scaled once from its prefab.
                main.startSizeMultiplier *= size;

                ParticleSystem.EmissionModule emission = particles.emission;
                emission.rateOverTimeMultiplier *= rateFactor;

                ParticleSystem.ShapeModule shape = particles.shape;

                if (readable && skinned)
                {
                    shape.enabled = true;
                    shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                    shape.skinnedMeshRenderer = skinned;
                }
                else if (readable)
                {
                    shape.enabled = true;
                    shape.shapeType = ParticleSystemShapeType.MeshRenderer;
                    shape.meshRenderer = mesh;
                }
                else
                {
                    //the emission is carried from bone to bone by code instead
                    boneEmitters.Add(new BoneEmitter
                    {
                        particles = particles,
                        bones = bones,
                        rate = emission.rateOverTimeMultiplier,
                        //a blob is drawn around each bone
                        spread = boneSpread * size
                    });

                    shape.enabled = false;
                    // Built-in emission is turned off so that only the code in Update emits for
                    // this system.
                    emission.enabled = false;
                }

                particles.Play(false);
            }
        }

        private void Update()
        {
            foreach (BoneEmitter emitter in boneEmitters)
            {
                if (!emitter.particles) continue;

                // Fractional particles carry over between frames. For example, a rate of 30 at 60
                // fps emits one particle every second frame.
                emitter.due += emitter.rate * Time.deltaTime;
                int count = (int)emitter.due;
                emitter.due -= count;

                for (int i = 0; i < count; i++)
                {
                    Transform bone = emitter.bones[Random.Range(0, emitter.bones.Length)];
                    if (!bone) continue;

                    ParticleSystem.EmitParams burst = new ParticleSystem.EmitParams
                    {
                        position = bone.position + Random.insideUnitSphere * emitter.spread,
                        applyShapeToPosition = false
                    };

                    emitter.particles.Emit(burst, 1);
                }
            }
        }

        private void OnDestroy()
        {
            // The overlay is removed as soon as the effect goes, while the particles linger.
            if (overlay != null) overlay.Destroy();
            overlay = null;

            boneEmitters.Clear();

            foreach (GameObject surface in surfaces)
            {
                if (!surface) continue;

                foreach (ParticleSystem particles in surface.GetComponentsInChildren<ParticleSystem>())
                    particles.Stop(false, ParticleSystemStopBehavior.StopEmitting);

                Destroy(surface, dieOut);
            }
            surfaces.Clear();
        }

        private class BoneEmitter
        {
            public ParticleSystem particles;
            public Transform[] bones;
            public float rate;
            public float spread;
            public float due;
        }
    }
}
