/*
 * Builds six network-spawned visual effects for a boss fight and gives the server one spawn method
 * for each. Init loads a shader from an asset bundle, makes the shared meshes and registers one
 * effect prefab per nested MonoBehaviour. Each server-side method (Warn, Fly, Sweep, Arm, Eye,
 * Veil) packs its arguments into the loosely typed EffectData fields and spawns its prefab through
 * EffectManager with transmission on. On each client the matching component reads those fields
 * back in Start, builds its meshes, materials or screen canvases, animates them in Update against
 * its own age, and destroys what it created when it ends. The packing in each spawn method and the
 * unpacking in its component must stay in step, field for field, and Init must run before any
 * spawn method, which does nothing while its prefab is null.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using SasukeMangekyouMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Visual effects for the boss fight: ground warnings, flying blades and
    // arrows, a burning sweep line, the susanoo arm, the Mangekyou eye and
    // the genjutsu veil. Each one is an effect prefab registered with the
    // mod's content pack; the server spawns it through the EffectManager and
    // every client builds the visuals locally from the EffectData.
    public static class BossVfx
    {
        // technique colours
        public static readonly Color red = new Color(1f, 0.06f, 0.05f);
        public static readonly Color blue = new Color(0.35f, 0.7f, 1f);
        public static readonly Color violet = new Color(0.62f, 0.3f, 1f);

        // built by Init
        public static GameObject telegraph;
        /// <summary>
        /// Each prefab stays null until Init assigns it, and the matching spawn method returns
        /// without doing anything while it is null.
        /// </summary>
        public static GameObject flight;
        public static GameObject sweep;
        public static GameObject arm;
        public static GameObject eye;
        public static GameObject veil;

        // loaded from the bundle by Init
        internal static Shader chakraShader;

        // meshes
        internal static Mesh sphereMesh;
        /// <summary>
        /// Made once in Init and handed to renderers as shared meshes by every effect instance; no
        /// component's OnDestroy touches them, so they last for the session.
        /// </summary>
        internal static Mesh cylinderMesh;
        internal static Mesh starMesh;
        internal static Mesh arrowMesh;

        /// <summary>
        /// Carried as EffectData.genericUInt from Warn to Telegraph; Telegraph's switch draws any
        /// value not listed here as a Circle.
        /// </summary>
        public enum Shape : uint
        {
            Circle = 0,
            Ring = 1,
            Strip = 2,
            Sector = 3
        }

        /// <summary>
        /// Carried as EffectData.genericUInt from Fly to Flight; Flight treats Shuriken specially
        /// and draws every other value as an arrow.
        /// </summary>
        public enum Look : uint
        {
            Shuriken = 0,
            Arrow = 1
        }

        /// <summary>
        /// Must run once before any spawn method. The shader is taken from a material rather than
        /// loaded directly. With no material the shader stays null and the effects are still
        /// registered, but Telegraph, Flight, SusanooArm and GazeEye then destroy themselves in
        /// Start, while SweepLine and GenjutsuVeil, which draw nothing with it, still run.
        /// </summary>
        public static void Init(AssetBundle bundle)
        {
            Material chakra = bundle.LoadAsset<Material>("matTakaBossChakra");
            chakraShader = chakra ? chakra.shader : null;
            if (!chakraShader)
            {
                Log.Error("the Taka rival: no chakra shader in the bundle (matTakaBossChakra): his warnings won't show");
            }

            sphereMesh = BuiltIn(PrimitiveType.Sphere);
            cylinderMesh = BuiltIn(PrimitiveType.Cylinder);
            starMesh = StarMesh();
            arrowMesh = ArrowMesh();

            // The lifetime here only sets the DestroyOnTimer backstop; each component also
            // destroys its own object once its EffectData timing runs out, so an animation longer
            // than this lifetime is cut short. Example: a Warn with time 11 plus the 0.25 s fade
            // ends at 11.25 s, inside the 12 s backstop.
            telegraph = Effect<Telegraph>("TakaBossTelegraph", 12f);
            flight = Effect<Flight>("TakaBossFlight", 4f);
            sweep = Effect<SweepLine>("TakaBossSweep", 8f);
            arm = Effect<SusanooArm>("TakaBossArm", 5f);
            eye = Effect<GazeEye>("TakaBossEye", 5f);
            veil = Effect<GenjutsuVeil>("TakaBossVeil", 6f);
        }

        // One effect prefab, destroyed after its lifetime, with the given
        // component doing the drawing.
        private static GameObject Effect<T>(string name, float lifetime) where T : MonoBehaviour
        {
            // A throwaway object is cloned into a prefab through PrefabAPI with network
            // registration off, and the original is destroyed so only the clone remains.
            GameObject holder = new GameObject(name);
            GameObject prefab = PrefabAPI.InstantiateClone(holder, name, false);
            Object.Destroy(holder);
            prefab.AddComponent<DestroyOnTimer>().duration = lifetime;
            prefab.AddComponent<NetworkIdentity>();
            VFXAttributes attributes = prefab.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            // Pooling is off because each component builds its objects in Start, which runs once
            // per instance, and destroys them in OnDestroy; a reused instance would not rebuild.
            attributes.DoNotPool = true;
            EffectComponent center = prefab.AddComponent<EffectComponent>();
            // Scale is off because the spawn methods use EffectData.scale as a data value (a
            // radius, a length or a size), not a transform scale; the position flags are off since
            // the components place their own objects.
            center.applyScale = false;
            center.parentToReferencedTransform = false;
            center.positionAtReferencedTransform = false;
            prefab.AddComponent<T>();
            Content.CreateAndAddEffectDef(prefab);
            return prefab;
        }

        // The warning on the ground. Server only.
        //
        // With a follow object the warning tracks that body's feet until
        // lockBefore seconds before the strike lands, and stays put after.
        public static void Warn(Shape shape, Vector3 at, Vector3 facing, float size, float time, Color color,
            float width = 0f, GameObject follow = null, float lockBefore = 0f)
        {
            // On a client this returns at once: the effect only comes from the server, which sends
            // it to every client.
            if (!telegraph || !NetworkServer.active) return;

            // The facing is flattened so the shape lies on the ground; a zero facing, or one
            // straight up or down, leaves almost nothing, and the shape then keeps the identity
            // rotation, pointing along world +z.
            facing.y = 0f;
            Quaternion rotation = facing.sqrMagnitude > 0.001f ? Quaternion.LookRotation(facing.normalized) : Quaternion.identity;
            // The fields carry: origin the spot, scale the size (radius for Circle, Ring and
            // Sector, length for Strip), genericFloat the warning time, start.x the width (ring
            // thickness, strip width, or sector half-angle in degrees), start.y the lock time, and
            // rootObject the body to follow. Telegraph.Start reads them back in this layout.
            EffectManager.SpawnEffect(telegraph, new EffectData
            {
                origin = at,
                rotation = rotation,
                scale = size,
                genericFloat = time,
                genericUInt = (uint)shape,
                start = new Vector3(width, lockBefore, 0f),
                color = color,
                rootObject = follow
            }, true);
        }

        // A blade or an arrow going from one spot to another. Server only.
        public static void Fly(Look look, Vector3 from, Vector3 to, float time, float size, float height)
        {
            if (!flight || !NetworkServer.active) return;

            // from rides in start and to in origin. The arc height has no float slot left, so it
            // goes into the red byte of the colour in half-unit steps: a height of 3.2 becomes
            // round(6.4) = 6, which Flight reads back as 3.0; heights clamp to 0 through 127.5 and
            // negatives become 0.
            EffectManager.SpawnEffect(flight, new EffectData
            {
                start = from,
                origin = to,
                genericFloat = time,
                genericUInt = (uint)look,
                scale = size,
                color = new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(height * 2f), 0, 255), 0, 0, 255)
            }, true);
        }

        // A line of flames turning from one angle to another around a spot
        // for the AMATERASU sweep. Server only; the effect places and times
        // its own flames.
        public static void Sweep(Vector3 at, Vector3 facing, float from, float to, float radius, float time)
        {
            if (!sweep || !NetworkServer.active) return;

            facing.y = 0f;
            // start packs the two angles in degrees and the radius, and genericFloat the sweep
            // time. A zero flattened facing falls back to world +z as the zero angle.
            EffectManager.SpawnEffect(sweep, new EffectData
            {
                origin = at,
                rotation = Quaternion.LookRotation(facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward),
                start = new Vector3(from, to, radius),
                genericFloat = time
            }, true);
        }

        // The susanoo arm reaching out from the boss: a cylinder with a fist
        // at its end. strike is the thrust straight ahead; otherwise it's a
        // sweep across the front. delay is the raise before it moves and
        // time the length of the move. Server only; the effect follows the
        // boss and ends on its own.
        public static void Arm(GameObject boss, Vector3 facing, bool strike, float reach, float delay, float time)
        {
            // The boss is required because its transform is what the arm follows on each client.
            if (!arm || !NetworkServer.active || !boss) return;

            facing.y = 0f;
            // start carries reach, delay and time in that order, and genericUInt 1 marks the
            // thrust; SusanooArm.Start unpacks them the same way.
            EffectManager.SpawnEffect(arm, new EffectData
            {
                origin = boss.transform.position,
                rotation = Quaternion.LookRotation(facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward),
                rootObject = boss,
                genericUInt = strike ? 1u : 0u,
                start = new Vector3(reach, delay, time)
            }, true);
        }

        // The Mangekyou Sharingan over the boss: a red disc with blades
        // turning inside it, and the edges of the screen going red. Each
        // client turns it to its own camera. Server only; the effect
        // follows the boss and ends on its own.
        public static void Eye(GameObject boss, float time)
        {
            if (!eye || !NetworkServer.active || !boss) return;

            // Only the duration travels; the eye takes its position from the boss every frame, so
            // origin only places the effect object itself.
            EffectManager.SpawnEffect(eye, new EffectData
            {
                origin = boss.transform.position,
                rootObject = boss,
                genericFloat = time
            }, true);
        }

        // The screen going black through a red wash, held, and cleared, on
        // every player's screen. Server only.
        public static void Veil(float fadeIn, float hold, float fadeOut)
        {
            if (!veil || !NetworkServer.active) return;

            // The veil is drawn on a screen overlay, so the position is unused; start carries the
            // fade-in, hold and fade-out seconds.
            EffectManager.SpawnEffect(veil, new EffectData
            {
                origin = Vector3.zero,
                start = new Vector3(fadeIn, hold, fadeOut)
            }, true);
        }

        /// <summary>
        /// Builds a new material on the bundle's shader on each call, so every caller owns its copy
        /// and has to destroy it; the components below do so in OnDestroy. Returns null when the
        /// shader failed to load. The string names are properties of that shader.
        /// </summary>
        internal static Material Chakra(Color color, float alpha, bool glow, float noise = 0.25f, float noiseScale = 0.3f)
        {
            if (!chakraShader) return null;

            Material material = new Material(chakraShader);
            material.SetColor("_Color", color);
            material.SetColor("_RimColor", color);
            material.SetFloat("_RimPower", 2f);
            // The same alpha goes to the core and the rim; Shell later overrides the rim.
            material.SetFloat("_CoreAlpha", alpha);
            material.SetFloat("_RimAlpha", alpha);
            material.SetFloat("_NoiseScale", noiseScale);
            material.SetFloat("_NoiseAmount", noise);
            material.SetFloat("_NoiseSharp", 1.2f);
            material.SetVector("_Flow", new Vector4(0.2f, 0f, 0.6f, 0f));
            material.SetFloat("_VertexColor", 1f);
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            // glow picks additive blending (source alpha, one), so overlaps brighten; otherwise
            // ordinary alpha blending. Culling is off so both faces show, depth writes are off,
            // and queue 3000 is Unity's transparent queue, drawn after opaque geometry.
            material.SetFloat("_DstBlend", (float)(glow ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
            material.SetFloat("_ZWrite", 0f);
            material.renderQueue = 3000;
            return material;
        }

        // Culls back faces, for the flat patterns below, which are seen
        // from above.
        internal static Material FromAbove(Material material)
        {
            // A null material passes straight through, so this can wrap Chakra directly when the
            // shader is missing.
            if (material) material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
            return material;
        }

        // A solid surface with its own rim colour, noise by normal and back
        // faces culled.
        internal static Material Shell(Color facing, Color rim, float facingAlpha, float rimAlpha, bool glow)
        {
            // Uses more noise and a much larger noise scale than Chakra's defaults, then sets the
            // rim colour, alpha and power apart from the face.
            Material material = Chakra(facing, facingAlpha, glow, 0.35f, 2f);
            if (!material) return null;

            material.SetColor("_RimColor", rim);
            material.SetFloat("_RimAlpha", rimAlpha);
            material.SetFloat("_RimPower", 2.5f);
            material.SetFloat("_NoiseByNormal", 1f);
            material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
            return material;
        }

        /// <summary>
        /// The object is parented without keeping its world position, and shadows are off both
        /// ways; with no parent it sits at the scene root and whoever made it has to destroy it.
        /// </summary>
        internal static GameObject MeshObject(string name, Transform parent, Mesh mesh, Material material)
        {
            GameObject gameObject = new GameObject(name);
            if (parent) gameObject.transform.SetParent(parent, false);
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return renderer.gameObject;
        }

        // A flat shape in the ground plane: a fan from the inside point out
        // to a band rim wide along the outline, the fan in the fill colour
        // and the outer edge of the band in the edge colour.
        internal static Mesh Flat(List<Vector2> outline, Vector2 inside, float rim, Color fill, Color edge)
        {
            // Vertex layout: index 0 is the inside point, 1..count the inner band points and
            // count+1..2count the outline points. Each outline point gives three triangles: one
            // fan triangle from the centre and two forming the band quad to the next point.
            // Example: a 72-point circle gives 145 vertices and 216 triangles.
            int count = outline.Count;
            Vector3[] vertices = new Vector3[1 + count * 2];
            Color[] colors = new Color[vertices.Length];
            Vector2[] uv = new Vector2[vertices.Length];
            vertices[0] = new Vector3(inside.x, 0f, inside.y);
            colors[0] = fill;
            for (int p = 0; p < count; p++)
            {
                Vector2 point = outline[p];
                Vector2 towards = inside - point;
                float distance = towards.magnitude;
                // The band point sits rim units in from the outline toward the inside point; if
                // the outline point is no farther than rim from it, the band point collapses onto
                // the inside point and that fan triangle has no area. Example: outline (4,0),
                // inside (0,0), rim 0.48 gives (3.52,0).
                Vector2 bound = distance > rim ? point + towards / distance * rim : inside;
                vertices[1 + p] = new Vector3(bound.x, 0f, bound.y);
                colors[1 + p] = fill;
                vertices[1 + count + p] = new Vector3(point.x, 0f, point.y);
                colors[1 + count + p] = edge;
            }
            for (int p = 0; p < vertices.Length; p++)
            {
                // The UVs are just the local x and z, so one unit of texture coordinate is one
                // unit of distance on any shape.
                uv[p] = new Vector2(vertices[p].x, vertices[p].z);
            }
            List<int> triangles = new List<int>();
            for (int p = 0; p < count; p++)
            {
                // next wraps to 0 on the last point, closing the shape; for a sector outline this
                // wrap joins the last arc point back to the apex.
                int next = (p + 1) % count;
                triangles.Add(0); triangles.Add(1 + next); triangles.Add(1 + p);
                triangles.Add(1 + p); triangles.Add(1 + next); triangles.Add(1 + count + next);
                triangles.Add(1 + p); triangles.Add(1 + count + next); triangles.Add(1 + count + p);
            }
            Mesh mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A flat ring from one radius to another.
        internal static Mesh Annulus(float from, float to, int segments, Color inner, Color outer)
        {
            // Even vertices are on the inner radius and odd ones on the outer, with two triangles
            // per segment joining each pair to the next; colours run from inner to outer across
            // the band. Example: 96 segments give 192 vertices and 192 triangles.
            Vector3[] vertices = new Vector3[segments * 2];
            Color[] colors = new Color[vertices.Length];
            Vector2[] uv = new Vector2[vertices.Length];
            int[] triangles = new int[segments * 6];
            for (int p = 0; p < segments; p++)
            {
                // Angles start at +x and step by 360/segments degrees, with the points laid in the
                // xz plane.
                float angle = p * Mathf.PI * 2f / segments;
                Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                vertices[p * 2] = direction * from;
                vertices[p * 2 + 1] = direction * to;
                colors[p * 2] = inner;
                colors[p * 2 + 1] = outer;
                uv[p * 2] = new Vector2(vertices[p * 2].x, vertices[p * 2].z);
                uv[p * 2 + 1] = new Vector2(vertices[p * 2 + 1].x, vertices[p * 2 + 1].z);
                int next = (p + 1) % segments;
                triangles[p * 6] = p * 2; triangles[p * 6 + 1] = next * 2; triangles[p * 6 + 2] = p * 2 + 1;
                triangles[p * 6 + 3] = p * 2 + 1; triangles[p * 6 + 4] = next * 2; triangles[p * 6 + 5] = next * 2 + 1;
            }
            Mesh mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        internal static List<Vector2> CircleOutline(float radius, int segments)
        {
            // Points start at +x and go round in equal steps; the first is not repeated at the
            // end, since Flat closes the loop itself.
            List<Vector2> points = new List<Vector2>(segments);
            for (int p = 0; p < segments; p++)
            {
                float angle = p * Mathf.PI * 2f / segments;
                points.Add(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius);
            }
            return points;
        }

        // A sector fanning out around +y, which is forward once the shape
        // is laid on the ground.
        internal static List<Vector2> SectorOutline(float radius, float halfAngle, int segments)
        {
            // The apex at the origin comes first, then segments + 1 arc points so both ends are on
            // the arc. halfAngle is in degrees, 0 points along +y, and the -sin puts positive
            // angles toward -x. Example: radius 10, halfAngle 45, 48 segments gives 50 points, the
            // arc running from (7.07, 7.07) to (-7.07, 7.07).
            List<Vector2> points = new List<Vector2> { Vector2.zero };
            for (int p = 0; p <= segments; p++)
            {
                float angle = Mathf.Deg2Rad * Mathf.Lerp(-halfAngle, halfAngle, (float)p / segments);
                points.Add(new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle)) * radius);
            }
            return points;
        }

        // A strip running out ahead of the forward axis.
        internal static List<Vector2> StripOutline(float length, float width)
        {
            // The strip starts at the origin and ends length ahead, centred across x, its corners
            // listed counter-clockwise in x and y.
            float half = width * 0.5f;
            return new List<Vector2> { new Vector2(-half, 0f), new Vector2(half, 0f), new Vector2(half, length), new Vector2(-half, length) };
        }

        private static Mesh BuiltIn(PrimitiveType type)
        {
            // A temporary primitive is made only to take its built-in mesh, then the object is
            // destroyed; the built-in mesh is a shared asset and stays usable.
            GameObject primitive = GameObject.CreatePrimitive(type);
            Mesh mesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            Object.Destroy(primitive);
            return mesh;
        }

        // An eight-pointed star, long and short spikes alternating.
        private static Mesh StarMesh()
        {
            // Points alternate between 0.5 and 0.16 from the centre every 45 degrees, so the star
            // is one unit across at scale 1; the white vertex colours leave the tint to the
            // material.
            List<Vector2> points = new List<Vector2>();
            for (int p = 0; p < 8; p++)
            {
                float angle = p * Mathf.PI / 4f;
                float reach = p % 2 == 0 ? 0.5f : 0.16f;
                points.Add(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * reach);
            }
            // With fill and edge both white, the thin 0.04 band carries no colour difference.
            return Flat(points, Vector2.zero, 0.04f, Color.white, Color.white);
        }

        // A little arrow pointing along +z: a shaft of two crossed strips
        // and a head of two crossed strips.
        private static Mesh ArrowMesh()
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            // Adds four corners as two triangles (a, b, c and a, c, d) to the shared lists.
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                int start = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            Quad(new Vector3(-0.03f, 0f, -0.5f), new Vector3(0.03f, 0f, -0.5f), new Vector3(0.03f, 0f, 0.3f), new Vector3(-0.03f, 0f, 0.3f));
            Quad(new Vector3(0f, -0.03f, -0.5f), new Vector3(0f, 0.03f, -0.5f), new Vector3(0f, 0.03f, 0.3f), new Vector3(0f, -0.03f, 0.3f));
            // The head narrows from 0.24 wide at z 0.3 to a 0.002 tip at z 0.5; shaft and head are
            // each two crossed planes, so the arrow has width seen from the side and from above.
            Quad(new Vector3(-0.12f, 0f, 0.3f), new Vector3(0.12f, 0f, 0.3f), new Vector3(0.001f, 0f, 0.5f), new Vector3(-0.001f, 0f, 0.5f));
            Quad(new Vector3(0f, -0.12f, 0.3f), new Vector3(0f, 0.12f, 0.3f), new Vector3(0f, 0.001f, 0.5f), new Vector3(0f, -0.001f, 0.5f));
            Color[] colors = new Color[vertices.Count];
            for (int p = 0; p < colors.Length; p++) colors[p] = Color.white;
            // No UVs are set, only white vertex colours.
            Mesh mesh = new Mesh { vertices = vertices.ToArray(), colors = colors, triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        internal static Vector3 Ground(Vector3 at, float above = 3f, float below = 25f)
        {
            // Just forwards to BossStrike.Ground, with 3 above and 25 below as defaults where a
            // caller gives none.
            return BossStrike.Ground(at, above, below);
        }

        // A shape on the ground: a bright outline, and a fill that grows out
        // to it over the warning time, then everything fades out.
        public class Telegraph : MonoBehaviour
        {
            /// <summary>
            /// lift raises the shapes off the ground point and also sets the circle's outline band
            /// at 12% of its radius. flash is used three ways: the outline material's noise amount,
            /// the pulse depth, and the seconds of the closing fade.
            /// </summary>
            private const float lift = 0.12f;
            private const float flash = 0.25f;

            private Shape shape;
            private float time;
            private float size;
            private float width;
            private float lockBefore;
            private float age;
            private Transform outline;
            private Transform fill;
            private Material outlineMaterial;
            private Material fillMaterial;
            private CharacterBody follow;
            private Color color;

            private void Start()
            {
                EffectData data = GetComponent<EffectComponent>().effectData;
                // Without data or shader there is nothing to draw, so the object goes at once.
                if (data == null || !chakraShader)
                {
                    Destroy(gameObject);
                    return;
                }

                shape = (Shape)data.genericUInt;
                // The 0.05 floor keeps age / time finite in Update.
                time = Mathf.Max(0.05f, data.genericFloat);
                size = data.scale;
                width = data.start.x;
                lockBefore = data.start.y;
                color = data.color;
                // rootObject may not be a character; follow is then null and the warning stays
                // where it was placed.
                follow = data.rootObject ? data.rootObject.GetComponent<CharacterBody>() : null;

                transform.position = Ground(data.origin) + Vector3.up * lift;
                transform.rotation = data.rotation;

                // Both materials take the same colour, 10% brighter; the outline and fill differ
                // in the vertex colours given to their meshes below.
                Color bright = color * 1.1f;
                outlineMaterial = FromAbove(Chakra(bright, 1f, false, flash, 0.3f));
                fillMaterial = FromAbove(Chakra(bright, 1f, false, 0.1f, 0.3f));

                Color faint = new Color(1f, 1f, 1f, 0.1f);
                Color edge = new Color(1f, 1f, 1f, 0.95f);
                Color faintCenter = new Color(1f, 1f, 1f, 0.2f);
                Color faintEdge = new Color(1f, 1f, 1f, 0.45f);

                Mesh outlineMesh;
                Mesh fillMesh;
                switch (shape)
                {
                    case Shape.Ring:
                        // The outline is a band width thick just inside the radius, and the fill
                        // covers the disc within it, fainter toward the centre. Example: size 8,
                        // width 2 gives an outline from 6 to 8 and a fill from 0 to 6.
                        outlineMesh = Annulus(Mathf.Max(0f, size - width), size, 96, edge, edge);
                        fillMesh = Annulus(0f, size - width, 96, new Color(1f, 1f, 1f, 0.05f), faintCenter);
                        break;
                    case Shape.Strip:
                        // The inside point is the strip's middle, half its length ahead.
                        outlineMesh = Flat(StripOutline(size, width), new Vector2(0f, size * 0.5f), 0.45f, faint, edge);
                        fillMesh = Flat(StripOutline(size, width), new Vector2(0f, size * 0.5f), 0.3f, faintCenter, faintEdge);
                        break;
                    case Shape.Sector:
                        // Here width is the half-angle in degrees, and the inside point is 40% of
                        // the way out along the centre line.
                        outlineMesh = Flat(SectorOutline(size, width, 48), new Vector2(0f, size * 0.4f), 0.6f, faint, edge);
                        fillMesh = Flat(SectorOutline(size, width, 48), new Vector2(0f, size * 0.4f), 0.4f, faintCenter, faintEdge);
                        break;
                    default:
                        // The outline band is 12% of the radius, at most 0.6, and the fill's band
                        // 8%, at most 0.4. Example: radius 4 gives 0.48 and 0.32; radius 10 gives
                        // 0.6 and 0.4.
                        outlineMesh = Flat(CircleOutline(size, 72), Vector2.zero, Mathf.Min(0.6f, size * lift), faint, edge);
                        fillMesh = Flat(CircleOutline(size, 72), Vector2.zero, Mathf.Min(0.4f, size * 0.08f), faintCenter, faintEdge);
                        break;
                }

                outline = MeshObject("Outline", transform, outlineMesh, outlineMaterial).transform;
                // The fill sits a touch above the outline.
                fill = MeshObject("Fill", transform, fillMesh, fillMaterial).transform;
                fill.localPosition = Vector3.up * 0.02f;

                // Starts the fill at its smallest so it doesn't show at full size before the first
                // Update.
                Grow(0f);
            }

            // Scales the fill to the given share of the outline; a strip
            // grows along its length only.
            private void Grow(float share)
            {
                if (!fill) return;
                // share is clamped so the fill stays full after the warning time, and the scale
                // never drops below 0.001. Every shape has its base at the local origin, so
                // scaling grows the circle and ring from the centre, the sector from its apex and
                // the strip from its near end.
                share = Mathf.Clamp01(share);
                if (shape == Shape.Strip)
                {
                    fill.localScale = new Vector3(1f, 1f, Mathf.Max(0.001f, share));
                }
                else
                {
                    fill.localScale = new Vector3(Mathf.Max(0.001f, share), 1f, Mathf.Max(0.001f, share));
                }
            }

            private void Update()
            {
                if (!outline) return;
                age += Time.deltaTime;

                // tracks the target until lockBefore seconds before the
                // strike, then stays where it is
                if (follow && age < time - lockBefore)
                {
                    // Example: time 2 and lockBefore 0.5 track the body for the first 1.5 seconds;
                    // lockBefore 0 tracks right up to the strike. The ground lookup here reaches 2
                    // above and 40 below.
                    transform.position = Ground(follow.footPosition, 2f, 40f) + Vector3.up * lift;
                }

                // the fill grows over the warning while the outline pulses
                // faster and faster, and at the end it all fades out
                Grow(age / time);
                // The pulse swings 0.25 either side of 1 and its rate rises from 8 to 30 radians a
                // second over the warning.
                float envelope = 1f + flash * Mathf.Sin(age * Mathf.Lerp(8f, 30f, age / time));
                // After the warning, fade drops from 2 to 0 over 0.25 seconds; starting at 2 keeps
                // the clamped fill at full for the first half of that. Example: 0.125 s after,
                // fade is 1, the outline at 0.85 and the fill at 1.
                float fade = age < time ? envelope : Mathf.Max(0f, 1f - (age - time) / flash) * 2f;
                outlineMaterial.SetFloat("_Intensity", Mathf.Clamp01(0.85f * fade));
                fillMaterial.SetFloat("_Intensity", Mathf.Clamp01(age < time ? 0.9f : fade));

                if (age >= time + flash) Destroy(gameObject);
            }

            private void OnDestroy()
            {
                // Materials made with new Material are not freed with the object, so they are
                // destroyed here.
                if (outlineMaterial) Destroy(outlineMaterial);
                if (fillMaterial) Destroy(fillMaterial);
            }
        }

        // A blade or an arrow going from one spot to another along an arc;
        // the shuriken spins, the arrow faces its travel and leaves a trail.
        public class Flight : MonoBehaviour
        {
            private Vector3 from;
            private Vector3 to;
            private Vector3 last;
            private float time;
            private float age;
            private float height;
            private Look look;
            private GameObject thing;
            private Material material;

            private void Start()
            {
                EffectData data = GetComponent<EffectComponent>().effectData;
                if (data == null || !chakraShader)
                {
                    Destroy(gameObject);
                    return;
                }

                // The points are crossed over from their EffectData names: start is the launch
                // point and origin the target, as Fly packed them.
                from = data.start;
                to = data.origin;
                time = Mathf.Max(0.1f, data.genericFloat);
                // Undoes Fly's packing: the red byte held twice the height.
                height = data.color.r / 2f;
                look = (Look)data.genericUInt;

                // The 0.2 floor keeps tiny sizes visible; the size also sets the trail width.
                float size = Mathf.Max(0.2f, data.scale);
                if (look == Look.Shuriken)
                {
                    material = Chakra(new Color(0.25f, 0.27f, 0.32f), 1f, false, 0.05f);
                    thing = MeshObject("Shuriken", null, starMesh, material);
                }
                else
                {
                    // The arrow glows additively in violet with a lighter rim, and its trail uses
                    // the same material, narrowing from full to zero width over its 0.25 seconds.
                    material = Shell(violet * 1.4f, new Color(0.9f, 0.6f, 1f) * 1.6f, 0.9f, 1f, true);
                    thing = MeshObject("Arrow", null, arrowMesh, material);
                    TrailRenderer trail = thing.AddComponent<TrailRenderer>();
                    trail.sharedMaterial = material;
                    trail.time = 0.25f;
                    trail.widthMultiplier = size * 0.15f;
                    trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                }
                // thing has no parent, so it moves in world space apart from the effect object and
                // is destroyed in OnDestroy.
                thing.transform.localScale = Vector3.one * size;
                thing.transform.position = from;
                last = from;
            }

            private void Update()
            {
                if (!thing) return;

                age += Time.deltaTime;
                float share = Mathf.Clamp01(age / time);
                Vector3 at = Vector3.Lerp(from, to, share);
                // A parabola added to the straight line: 4·s·(1−s) is 0 at both ends and 1
                // halfway, so the peak is exactly height above the midpoint. Example: height 3 at
                // share 0.25 adds 2.25.
                at.y += height * 4f * share * (1f - share);
                thing.transform.position = at;

                Vector3 travel = at - last;
                if (look == Look.Shuriken)
                {
                    // The shuriken lies flat and spins 1400 degrees a second about world up,
                    // whatever its path.
                    thing.transform.rotation = Quaternion.Euler(0f, age * 1400f, 0f);
                }
                else if (travel.sqrMagnitude > 0.0001f)
                {
                    // The arrow looks along this frame's movement, which follows the arc; it keeps
                    // its old facing when it barely moved, since LookRotation needs a non-zero
                    // direction.
                    thing.transform.rotation = Quaternion.LookRotation(travel.normalized);
                }
                last = at;

                if (share >= 1f) Destroy(gameObject);
            }

            private void OnDestroy()
            {
                // thing is a root object, not a child of the effect, so it has to be destroyed
                // here along with its material.
                if (thing) Destroy(thing);
                if (material) Destroy(material);
            }
        }

        // An ignition line across the ground (AMATERASU): every 0.12 seconds
        // a row of flames, one every 4 units out to the radius, along a line
        // turning from one angle to the other over the sweep's time. The
        // flames are spawned locally on each client.
        public class SweepLine : MonoBehaviour
        {
            private Vector3 origin;
            private Vector3 forward;
            private float from;
            private float to;
            private float radius;
            private float time;
            private float age;
            private float next;

            private void Start()
            {
                EffectData data = GetComponent<EffectComponent>().effectData;
                if (data == null)
                {
                    Destroy(gameObject);
                    return;
                }

                origin = data.origin;
                // The zero angle is the flattened facing Sweep sent.
                forward = data.rotation * Vector3.forward;
                from = data.start.x;
                to = data.start.y;
                radius = data.start.z;
                // The 0.1 floor keeps age / time finite.
                time = Mathf.Max(0.1f, data.genericFloat);
            }

            private void Update()
            {
                // time stays 0 when Start found no data; Destroy only takes effect at the end of
                // the frame, so this skips the Update that can still run.
                if (time <= 0f) return;

                age += Time.deltaTime;
                // next starts at 0, so the first row fires on the first frame; with no ignite
                // effect loaded no flames appear, but the line still ends at its time.
                if (age >= next && SasukeAssets.amaterasuIgniteEffect)
                {
                    next = age + 0.12f;
                    // The angle is interpolated in degrees about world up, where a positive angle
                    // turns forward toward the right seen from above. Example: from −60 to 60 over
                    // 1.2 s points straight along the facing at 0.6 s.
                    Vector3 along = Quaternion.AngleAxis(Mathf.Lerp(from, to, Mathf.Clamp01(age / time)), Vector3.up) * forward;
                    // Flames go at 4, 8, 12 and on, up to and including the radius; a radius of 10
                    // gives two per row and anything under 4 gives none.
                    for (float reach = 4f; reach <= radius; reach += 4f)
                    {
                        // transmit is false, so each client spawns these flames for itself only,
                        // from its own copy of the line.
                        EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                        {
                            origin = Ground(origin + along * reach, 6f, 12f),
                            scale = 1.6f
                        }, false);
                    }
                }

                if (age >= time) Destroy(gameObject);
            }
        }

        // The susanoo arm: a cylinder from above the boss's shoulder to a
        // fist, raised over the delay and then moved. As the thrust it
        // reaches straight ahead; as the sweep it swings across his front.
        // It pulls back over the last half second.
        public class SusanooArm : MonoBehaviour
        {
            private Transform boss;
            private Quaternion facing;
            private bool strike;
            private float reach;
            private float delay;
            private float time;
            private float age;
            private GameObject limb;
            private GameObject fist;
            private Material material;

            private void Start()
            {
                EffectData data = GetComponent<EffectComponent>().effectData;
                if (data == null || !data.rootObject || !chakraShader)
                {
                    Destroy(gameObject);
                    return;
                }

                boss = data.rootObject.transform;
                facing = data.rotation;
                strike = data.genericUInt == 1u;
                // reach is at least 2 and time at least 0.1; delay may be 0, which Update's growth
                // handles with its own floor.
                reach = Mathf.Max(2f, data.start.x);
                delay = data.start.y;
                time = Mathf.Max(0.1f, data.start.z);

                material = Shell(violet * 1.3f, new Color(0.85f, 0.55f, 1f) * 1.5f, 0.75f, 1f, true);
                limb = MeshObject("SusanooArm", null, cylinderMesh, material);
                fist = MeshObject("SusanooFist", null, sphereMesh, material);
                // Both pieces stay hidden until the first Update has placed them.
                limb.SetActive(false);
                fist.SetActive(false);
            }

            private void Update()
            {
                if (!limb) return;

                age += Time.deltaTime;
                // The arm also ends early if the boss is gone; its full life is the raise, the
                // move and a half-second retraction.
                if (!boss || age > delay + time + 0.5f)
                {
                    Destroy(gameObject);
                    return;
                }

                // The shoulder is a fixed 5 units above the boss's position.
                float height = 5f;
                Vector3 shoulder = boss.position + Vector3.up * height;
                // growing runs 0 to 1 over the delay (over 0.05 s when the delay is 0); sweeping
                // runs 0 to 1 over the move after it.
                float growing = Mathf.Clamp01(age / Mathf.Max(0.05f, delay));
                float sweeping = Mathf.Clamp01((age - delay) / time);
                // it retracts over the last half second
                float emerged = age > delay + time ? Mathf.Clamp01(1f - (age - delay - time) / 0.5f) : 1f;

                Vector3 outward;
                float extend;
                if (strike)
                {
                    // thrown straight ahead: out from the shoulder and down
                    // onto the spot
                    outward = facing * Vector3.forward;
                    // Squared progress starts the thrust slow and speeds it up, from a quarter of
                    // the reach to all of it, while the shoulder drops from 2 units higher to its
                    // base.
                    extend = Mathf.Lerp(reach * 0.25f, reach, sweeping * sweeping) * emerged;
                    shoulder += Vector3.up * 2f * (1f - sweeping);
                }
                else
                {
                    // swung across from one side to the other, reaching
                    // further as it is raised
                    outward = Quaternion.AngleAxis(Mathf.Lerp(-100f, 100f, sweeping), Vector3.up) * (facing * Vector3.forward);
                    // The swing turns from 100 degrees on one side to 100 on the other about world
                    // up during the move, and the reach grows from 60% to full over the raise.
                    extend = reach * Mathf.Lerp(0.6f, 1f, growing) * emerged;
                }

                // The fist drops as the arm extends, by up to 3.5 units at full reach, so at full
                // stretch it sits 1.5 above the boss's position. Example: reach 10, extend 5 puts
                // the fist 5 ahead and 1.75 below the shoulder.
                Vector3 fistAt = shoulder + outward * extend + Vector3.down * (height - 1.5f) * Mathf.Clamp01(extend / reach);
                // Girth thickens from 30% to full over the raise and shrinks with the retraction;
                // both pieces hide once it falls to 0.05 or below.
                float girth = 1.6f * Mathf.Lerp(0.3f, 1f, growing) * emerged;
                limb.SetActive(girth > 0.05f);
                fist.SetActive(girth > 0.05f);

                Vector3 line = fistAt - shoulder;
                limb.transform.position = shoulder + line * 0.5f;
                // Unity's built-in cylinder is 2 units tall along y and 1 across, so it is turned
                // onto the shoulder-to-fist line, centred on its midpoint and scaled by half the
                // line's length to span it exactly; the girth becomes its diameter.
                limb.transform.rotation = Quaternion.FromToRotation(Vector3.up, line.sqrMagnitude > 0.01f ? line.normalized : Vector3.up);
                limb.transform.localScale = new Vector3(girth, line.magnitude * 0.5f, girth);
                fist.transform.position = fistAt;
                // The built-in sphere is 1 across, so the fist is 2.2 times the arm's girth
                // across.
                fist.transform.localScale = Vector3.one * girth * 2.2f;
                material.SetFloat("_Intensity", Mathf.Clamp01(0.4f + 0.6f * growing) * emerged);
            }

            private void OnDestroy()
            {
                if (limb) Destroy(limb);
                if (fist) Destroy(fist);
                if (material) Destroy(material);
            }
        }

        // The Mangekyou Sharingan: a red disc above the boss with blades
        // turning inside it, and red bars pulsing round the screen's edges.
        // The disc faces the main camera, or lies flat when there is none.
        public class GazeEye : MonoBehaviour
        {
            private Transform boss;
            private float time;
            private float age;
            private GameObject disc;
            private GameObject blades;
            private Material discMaterial;
            private Material bladeMaterial;
            private GameObject edges;
            private Image[] bars;

            private void Start()
            {
                EffectData data = GetComponent<EffectComponent>().effectData;
                if (data == null || !data.rootObject || !chakraShader)
                {
                    Destroy(gameObject);
                    return;
                }

                boss = data.rootObject.transform;
                time = Mathf.Max(0.1f, data.genericFloat);

                // The disc is deep red and the blades nearly black, both alpha-blended.
                discMaterial = Chakra(new Color(0.85f, 0.02f, 0.04f), 0.9f, false, 0.1f);
                bladeMaterial = Chakra(new Color(0.02f, 0f, 0f), 1f, false, 0.05f);

                // A unit circle with a thin brighter rim in the local xz plane; Update scales it
                // to radius 5.
                disc = MeshObject("MangekyouDisc", null,
                    Flat(CircleOutline(1f, 64), Vector2.zero, 0.12f, new Color(1f, 1f, 1f, 0.9f), new Color(1f, 1f, 1f, 1f)),
                    discMaterial);
                blades = MeshObject("MangekyouBlades", null, BladesMesh(), bladeMaterial);

                Edges();
            }

            // Three curved blades round the centre, each a band of quads,
            // and a small disc in the middle.
            private static Mesh BladesMesh()
            {
                List<Vector3> vertices = new List<Vector3>();
                List<int> triangles = new List<int>();
                List<Color> colors = new List<Color>();
                int over;
                for (int tomoe = 0; tomoe < 3; tomoe++)
                {
                    // each blade curves through 100 degrees and widens
                    // outward
                    float at = tomoe * 120f;
                    // Each blade starts 120 degrees after the last and sweeps through 100, with 11
                    // pairs of inner and outer points making 10 quads.
                    int start = vertices.Count;
                    for (int segment = 0; segment <= 10; segment++)
                    {
                        float along = segment / 10f;
                        float angle = (at + along * 100f) * Mathf.Deg2Rad;
                        float inner = Mathf.Lerp(0.18f, 0.55f, along);
                        // The inner edge moves out from 0.18 to 0.55 evenly, while the outer edge
                        // goes from 0.3 to 0.95 along a quarter sine, so it swells early.
                        float outer = Mathf.Lerp(0.3f, 0.95f, Mathf.Sin(along * Mathf.PI * 0.5f));
                        vertices.Add(new Vector3(Mathf.Cos(angle) * inner, 0.01f, Mathf.Sin(angle) * inner));
                        vertices.Add(new Vector3(Mathf.Cos(angle) * outer, 0.01f, Mathf.Sin(angle) * outer));
                        colors.Add(Color.white);
                        colors.Add(Color.white);
                        if (segment > 0)
                        {
                            // corner is the first vertex of the previous pair; each quad joins
                            // that pair to the current one.
                            int corner = start + (segment - 1) * 2;
                            triangles.AddRange(new[] { corner, corner + 1, corner + 2, corner + 1, corner + 3, corner + 2 });
                        }
                    }
                }
                // over marks the centre of the middle disc, 0.01 above the blades; its 24 rim
                // points at radius 0.2 follow it.
                over = vertices.Count;
                vertices.Add(new Vector3(0f, 0.02f, 0f));
                colors.Add(Color.white);
                for (int point = 0; point < 24; point++)
                {
                    float angle = point * Mathf.PI * 2f / 24;
                    vertices.Add(new Vector3(Mathf.Cos(angle) * 0.2f, 0.02f, Mathf.Sin(angle) * 0.2f));
                    colors.Add(Color.white);
                }
                for (int point = 0; point < 24; point++)
                {
                    triangles.AddRange(new[] { over, over + 1 + (point + 1) % 24, over + 1 + point });
                }
                Mesh mesh = new Mesh { vertices = vertices.ToArray(), colors = colors.ToArray(), triangles = triangles.ToArray() };
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }

            private void Edges()
            {
                edges = new GameObject("TakaBossGazeEdges");
                // A separate screen-overlay canvas, not parented to the effect, holds the bars;
                // sorting order −10 puts it behind canvases with higher orders, such as the veil's
                // 500.
                Canvas canvas = edges.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = -10;
                bars = new Image[4];
                // Anchor pairs give the bars as screen fractions: the bottom and top 9% and the
                // left and right 6%. Zero offsets make each bar fill its anchors exactly at any
                // resolution.
                Vector2[][] bounds = new[]
                {
                    new[] { new Vector2(0f, 0f), new Vector2(1f, 0.09f) },
                    new[] { new Vector2(0f, 0.91f), new Vector2(1f, 1f) },
                    new[] { new Vector2(0f, 0f), new Vector2(0.06f, 1f) },
                    new[] { new Vector2(0.94f, 0f), new Vector2(1f, 1f) }
                };
                for (int p = 0; p < 4; p++)
                {
                    GameObject bar = new GameObject("Edge" + p);
                    bar.transform.SetParent(edges.transform, false);
                    Image image = bar.AddComponent<Image>();
                    // The bars are not raycast targets, so they take no clicks from other UI, and
                    // they start fully transparent until Update sets their alpha.
                    image.raycastTarget = false;
                    image.color = new Color(0.8f, 0f, 0.02f, 0f);
                    RectTransform rect = image.rectTransform;
                    rect.anchorMin = bounds[p][0];
                    rect.anchorMax = bounds[p][1];
                    rect.offsetMin = Vector2.zero;
                    rect.offsetMax = Vector2.zero;
                    bars[p] = image;
                }
            }

            private void Update()
            {
                if (!disc) return;

                age += Time.deltaTime;
                if (!boss || age >= time + 0.3f)
                {
                    Destroy(gameObject);
                    return;
                }

                // fades in over the first 0.35 seconds and out over the
                // last 0.3, so it doesn't just appear
                float visible = Mathf.Clamp01(age / 0.35f) * Mathf.Clamp01((time + 0.3f - age) / 0.3f);
                // Example: time 2 shows fully from 0.35 to 2.0 seconds and is gone at 2.3. The eye
                // floats 11 units above the boss.
                Vector3 center = boss.position + Vector3.up * 11f;
                Camera camera = Camera.main;
                Vector3 away = camera ? camera.transform.position - center : Vector3.zero;
                // The extra 90 degrees about x turns the disc's up onto forward, and LookRotation
                // then aims forward at the camera, so the flat disc faces it. With no main camera
                // it stays flat in the world.
                Quaternion toCamera = camera ? Quaternion.LookRotation(camera.transform.position - center) * Quaternion.Euler(90f, 0f, 0f) : Quaternion.identity;
                disc.transform.SetPositionAndRotation(center, toCamera);
                disc.transform.localScale = Vector3.one * 5f * visible;
                // The blades sit 0.05 nearer the camera than the disc and spin 220 degrees a
                // second about its face.
                blades.transform.SetPositionAndRotation(center + away.normalized * 0.05f, toCamera * Quaternion.Euler(0f, age * 220f, 0f));
                blades.transform.localScale = Vector3.one * 5f * visible;

                // and the screen's edges pulse red, faster as it goes on
                float beat = 0.5f + 0.5f * Mathf.Sin(age * Mathf.Lerp(8f, 26f, age / time));
                // Each bar's alpha is 0.45 times visible, swinging between half and all of that
                // with the beat, whose rate rises from 8 to 26 radians a second.
                foreach (Image bar in bars)
                {
                    if (bar) bar.color = new Color(0.8f, 0f, 0.02f, 0.45f * visible * (0.5f + 0.5f * beat));
                }
            }

            private void OnDestroy()
            {
                // The disc, blades and edge canvas are root objects, so they are destroyed here
                // with their materials.
                if (disc) Destroy(disc);
                if (blades) Destroy(blades);
                if (discMaterial) Destroy(discMaterial);
                if (bladeMaterial) Destroy(bladeMaterial);
                if (edges) Destroy(edges);
            }
        }

        // The screen going black through a red wash, held, and cleared. The
        // numbers ride on the EffectData: the fade in, the hold, and the
        // fade out, in seconds.
        public class GenjutsuVeil : MonoBehaviour
        {
            private float fadeIn;
            private float hold;
            private float fadeOut;
            private float age;
            private GameObject canvasObject;
            private Image dark;
            private Image red;

            private void Start()
            {
                EffectData data = GetComponent<EffectComponent>().effectData;
                if (data == null)
                {
                    Destroy(gameObject);
                    return;
                }

                // Fade times are floored at 0.05 s so the divisions in Update stay finite; the
                // hold may be 0.
                fadeIn = Mathf.Max(0.05f, data.start.x);
                hold = Mathf.Max(0f, data.start.y);
                fadeOut = Mathf.Max(0.05f, data.start.z);

                canvasObject = new GameObject("TakaBossVeil");
                Canvas canvas = canvasObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Order 500 puts the veil over overlay canvases with lower orders, including the
                // eye's edges at −10.
                canvas.sortingOrder = 500;
                dark = Layer(canvasObject.transform, new Color(0.02f, 0f, 0f, 0f));
                // Made after dark, so the red layer draws on top of it.
                red = Layer(canvasObject.transform, new Color(0.7f, 0f, 0.03f, 0f));
            }

            private static Image Layer(Transform parent, Color color)
            {
                GameObject gameObject = new GameObject("Layer");
                gameObject.transform.SetParent(parent, false);
                Image image = gameObject.AddComponent<Image>();
                image.raycastTarget = false;
                image.color = color;
                RectTransform rect = image.rectTransform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                return image;
            }

            private void Update()
            {
                if (!canvasObject) return;

                age += Time.deltaTime;
                // A ramp up over fadeIn, 1 through the hold, then a ramp down over fadeOut.
                float fade = age < fadeIn ? age / fadeIn : age < fadeIn + hold ? 1f : 1f - (age - fadeIn - hold) / fadeOut;
                fade = Mathf.Clamp01(fade);
                // the red comes in first and eases as the dark deepens
                red.color = new Color(0.7f, 0f, 0.03f, 0.55f * Mathf.Clamp01(fade * 2f) * (1f - 0.5f * fade));
                // The dark rises with the square of fade, so it lags the red. Example: at fade 0.5
                // the red alpha is 0.55 × 1 × 0.75 ≈ 0.41 and the dark 0.24; at full fade the red
                // is 0.275 and the dark 0.97.
                dark.color = new Color(0.02f, 0f, 0f, fade * fade * 0.97f);

                // Example: 0.5, 1 and 0.8 seconds end the veil at 2.3 seconds.
                if (age >= fadeIn + hold + fadeOut) Destroy(gameObject);
            }

            private void OnDestroy()
            {
                // The canvas has no parent, so without this it would stay on screen after the
                // effect is gone.
                if (canvasObject) Destroy(canvasObject);
            }
        }
    }
}
