/*
 * Registers three networked effect prefabs and supplies the cone mesh, materials and flame helpers
 * they draw with. Init must run first, since each spawn helper returns early while its prefab is
 * null. Arrow, Loose and Stake act only on the server and transmit their EffectData, and on each
 * machine the matching behaviour reads that data in Start and animates a thrown blade, a stake
 * through a body, or a burst of spikes with a dome and ground ring. The cone mesh and the two
 * materials are built on first use and then shared by all instances.
 */
using RoR2;
using RoR2.Networking;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    public static class EntonVisuals
    {
        public static GameObject arrowEffect;
        public static GameObject stakeEffect;
        public static GameObject burstEffect;

        /// <summary>
        /// Flag carried in genericUInt marking a loose blade that should ignite where it lands.
        /// </summary>
        internal const uint intoSurface = 1;

        private static Mesh coneMesh;
        private static Material stakeMaterial;
        private static Material trailMaterial;

        public static void Init()
        {
            arrowEffect = Effect<EntonArrow>("SasukeEntonArrow", 3f);
            stakeEffect = Effect<EntonStake>("SasukeEntonStake", 2f);
            burstEffect = Effect<EntonBurst>("SasukeEntonBurst", 2f);
        }

        /// <summary>
        /// Builds an empty prefab by cloning a throwaway object, which is then destroyed.
        /// DestroyOnTimer sets the hard lifetime, pooling is off, and applyScale is off so each
        /// behaviour reads EffectData.scale itself instead of the prefab being scaled.
        /// </summary>
        private static GameObject Effect<T>(string name, float lifetime) where T : MonoBehaviour
        {
            var source = new GameObject(name);
            var e = R2API.PrefabAPI.InstantiateClone(source, name, false);
            Object.Destroy(source);
            e.AddComponent<DestroyOnTimer>().duration = lifetime;
            e.AddComponent<NetworkIdentity>();
            var attributes = e.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.DoNotPool = true;
            var ec = e.AddComponent<EffectComponent>();
            ec.applyScale = false;
            ec.parentToReferencedTransform = false;
            ec.positionAtReferencedTransform = false;
            e.AddComponent<T>();
            Modules.Content.CreateAndAddEffectDef(e);
            return e;
        }

        public static void Arrow(Vector3 from, CharacterBody target, float time)
        {
            if (!arrowEffect || !NetworkServer.active || !target) return;
            // The target rides in rootObject so each client can home on its core transform; origin
            // is only the first aim point.
            EffectManager.SpawnEffect(arrowEffect, new EffectData
            {
                start = from,
                origin = target.corePosition,
                rootObject = target.gameObject,
                genericFloat = time
            }, true);
        }

        public static void Loose(Vector3 from, Vector3 to, float time, bool surface)
        {
            if (!arrowEffect || !NetworkServer.active) return;
            // With no rootObject the blade flies to a fixed point.
            EffectManager.SpawnEffect(arrowEffect, new EffectData
            {
                start = from,
                origin = to,
                genericFloat = time,
                genericUInt = surface ? intoSurface : 0u
            }, true);
        }

        public static void Stake(CharacterBody body)
        {
            if (!stakeEffect || !NetworkServer.active || !body) return;
            EffectManager.SpawnEffect(stakeEffect, new EffectData
            {
                origin = body.corePosition,
                rootObject = body.gameObject
            }, true);
        }

        public static void Burst(Vector3 at, float radius)
        {
            if (burstEffect) EffectManager.SpawnEffect(burstEffect, new EffectData
            {
                origin = at,
                scale = radius
            }, true);

            // The bond's catch effect is used when loaded, otherwise the ignite effect; the ignite
            // effect below is spawned in either case, both at 60% of the radius.
            var fire = Bonds.TakaKizuna.entonCatchEffect ? Bonds.TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (fire) EffectManager.SpawnEffect(fire, new EffectData
            {
                origin = at,
                scale = radius * 0.6f
            }, true);
            if (SasukeAssets.amaterasuIgniteEffect) EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
            {
                origin = at,
                scale = radius * 0.6f
            }, true);

            // The shake reaches four times the burst radius and lasts 0.4 seconds.
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = 4f, frequency = 22f }, 0.4f, radius * 4f, true);
        }

        internal static Material StakeMaterial
        {
            get
            {
                // A null result from Chakra leaves the field empty, so the build is tried again on
                // the next access.
                if (!stakeMaterial)
                {
                    stakeMaterial = BossVfx.Chakra(new Color(0.02f, 0.004f, 0.008f), 1f, false, noise: 2f);
                    if (stakeMaterial)
                    {
                        stakeMaterial.SetColor("_RimColor", new Color(1.6f, 0.07f, 0.09f));
                        stakeMaterial.SetFloat("_RimPower", 3f);
                        stakeMaterial.SetFloat("_NoiseByNormal", 1f);
                        stakeMaterial.SetFloat("_Cull", 2f);
                    }
                }
                return stakeMaterial;
            }
        }

        internal static Mesh Cone
        {
            get
            {
                // Ten sides and six rings give 7 rows of 11 vertices, 77 in all, and 120
                // triangles.
                if (!coneMesh) coneMesh = BuildCone(10, 6);
                return coneMesh;
            }
        }

        private static Mesh BuildCone(int sides, int rings)
        {
            var verts = new List<Vector3>();
            var uv = new List<Vector2>();
            var tris = new List<int>();
            // The mesh runs along local z from the mouth at 0, radius 0.5, to the point at 1, so
            // scaling by (w, w, len) yields a cone w wide and len long.
            for (int j = 0; j <= rings; j++)
            {
                float t = (float)j / rings;
                float r = 0.5f * Mathf.Pow(1f - t, 0.8f); // full size at the mouth, sharp at the point
                // Each ring repeats its first vertex at i = sides so the seam gets u = 1 instead
                // of wrapping back to 0.
                for (int i = 0; i <= sides; i++)
                {
                    float a = Mathf.PI * 2f * i / sides;
                    verts.Add(new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, t));
                    uv.Add(new Vector2((float)i / sides, t));
                }
            }
            int row = sides + 1;
            for (int j = 0; j < rings; j++) for (int i = 0; i < sides; i++)
            {
                // Each cell between ring j and ring j + 1 becomes two triangles sharing the
                // diagonal from v + 1 to v + row.
                int v = j * row + i;
                tris.Add(v); tris.Add(v + 1); tris.Add(v + row);
                tris.Add(v + 1); tris.Add(v + row + 1); tris.Add(v + row);
            }
            var mesh = new Mesh { name = "SasukeEntonStake" };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uv);
            var colors = new Color[verts.Count];
            for (int i = 0; i < colors.Length; i++) colors[i] = Color.white;
            mesh.colors = colors;
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        internal static GameObject Shape(string name)
        {
            // Made with no parent; callers parent or destroy it themselves.
            return BossVfx.MeshObject(name, null, Cone, StakeMaterial);
        }

        internal static GameObject Flames(Vector3 at, float size, float rate = 1f)
        {
            var prefab = Bonds.TakaKizuna.blackFlamesPrefab;
            // Returns null when the flame prefab isn't loaded; every caller and Douse accept null.
            if (!prefab) return null;
            var f = Object.Instantiate(prefab, at, Quaternion.identity);
            f.transform.localScale = Vector3.one * size;
            // Rate scales each child particle system's emission, so 3 triples it; the default 1
            // skips the loop.
            if (rate != 1f) foreach (var thin in f.GetComponentsInChildren<ParticleSystem>(true))
            {
                var emission = thin.emission;
                emission.rateOverTimeMultiplier *= rate;
            }
            // Activated explicitly so the instance runs even if the prefab is stored inactive.
            f.SetActive(true);
            return f;
        }

        internal static Material TrailMaterial
        {
            get
            {
                if (!trailMaterial)
                    trailMaterial = BossVfx.Chakra(new Color(0.5f, 0.02f, 0.04f), 0.9f, false);
                return trailMaterial;
            }
        }

        internal static void Douse(GameObject flames, float after = 1f)
        {
            if (!flames) return;
            // Stopping emission lets particles already emitted finish before the object is
            // destroyed after the delay.
            foreach (var f in flames.GetComponentsInChildren<ParticleSystem>())
                f.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Object.Destroy(flames, after);
        }
    }

    // One blade being thrown. Runs on every machine.
    public class EntonArrow : MonoBehaviour
    {
        private const float length = 3f;
        private const float width = 0.45f;

        private Vector3 from;
        private Vector3 to;
        private Transform enemy;
        private float time;
        private float age;
        private GameObject shape;
        private GameObject flames;
        private TrailRenderer trail;
        private bool landed;
        private bool surface;

        /// <summary>
        /// Reads start, end, flight time and an optional homing target from the effect data, then
        /// builds the blade, flames, trail and light under this object.
        /// </summary>
        private void Start()
        {
            var data = GetComponent<EffectComponent>().effectData;
            if (data == null) { Destroy(gameObject); return; }
            from = data.start;
            to = data.origin;
            // Flight time is at least 0.05 s so age / time stays finite; a time beyond the
            // prefab's 3-second timer is cut short by that timer.
            time = Mathf.Max(0.05f, data.genericFloat);
            var target = data.rootObject ? data.rootObject.GetComponent<CharacterBody>() : null;
            enemy = target ? target.coreTransform : null;
            // Only a blade without a target can burn into the surface on landing.
            surface = !data.rootObject && data.genericUInt == EntonVisuals.intoSurface;
            transform.position = from;

            shape = EntonVisuals.Shape("Arrow");
            shape.transform.SetParent(transform, false);
            // The unit cone scaled to length 3 spans local z from -1.8 to 1.2, so the point leads
            // this object by 1.2 units.
            shape.transform.localPosition = Vector3.back * length * 0.6f;
            shape.transform.localScale = new Vector3(width, width, length);

            flames = EntonVisuals.Flames(from, 0.9f, 3f);
            // Keeping world position leaves the flames at the blade start while making them follow
            // it.
            if (flames) flames.transform.SetParent(transform, true);

            var material = EntonVisuals.TrailMaterial ? EntonVisuals.TrailMaterial : SasukeAssets.bladeTrailDarkMaterial;
            if (material)
            {
                trail = gameObject.AddComponent<TrailRenderer>();
                trail.sharedMaterial = material;
                trail.time = 0.3f;
                trail.minVertexDistance = 0.1f;
                trail.widthMultiplier = 0.9f;
                trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // Clearing drops anything recorded before the object was moved to its start.
                trail.Clear();
            }

            var lightObject = new GameObject("Light");
            var light = lightObject.AddComponent<Light>();
            lightObject.transform.SetParent(transform, false);
            light.type = LightType.Point;
            light.color = new Color(1f, 0.12f, 0.1f);
            light.range = 7f;
            light.intensity = 3f;
            light.shadows = LightShadows.None;

            Point();
        }

        private void Point()
        {
            var direction = to - from;
            if (direction.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(direction.normalized);
        }

        private void Update()
        {
            if (landed || !shape) return;
            age += Time.deltaTime;
            // A homing blade re-aims every frame, yet the lerp from the fixed start still makes it
            // arrive exactly when t reaches 1.
            if (enemy) to = enemy.position;

            float t = Mathf.Clamp01(age / time);
            transform.position = Vector3.Lerp(from, to, t);
            Point();
            if (t < 1f) return;

            // On landing the blade and light go at once, the flames are left at the landing point
            // to die out, and the trail stops emitting so what it drew fades.
            landed = true;
            Destroy(shape);
            foreach (var light in GetComponentsInChildren<Light>()) Destroy(light.gameObject);
            if (flames)
            {
                flames.transform.SetParent(null, true);
                EntonVisuals.Douse(flames, 0.8f);
            }
            if (trail) trail.emitting = false;
            // Spawned locally with transmit off, since this code already runs on each machine.
            if (surface && SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                {
                    origin = to,
                    scale = 0.8f
                }, false);
        }
    }

    /// <summary>
    /// Draws a stake through the body named in the effect data: it grows in, holds, then thins away
    /// while following the body's position and facing; without a body it removes itself at once.
    /// </summary>
    public class EntonStake : MonoBehaviour
    {
        private const float burnAway = 0.3f;

        private CharacterBody body;
        private Transform shape;
        private GameObject flames;
        private Vector3 way;
        private Vector3 core;
        private float length;
        private float age;
        private bool doused;
        /// <summary>
        /// Seconds until the flames are doused and the stake starts burning away; it is gone at Out
        /// + burnAway, 0.67 s.
        /// </summary>
        private float Out { get { return 0.37f; } }

        private void Start()
        {
            var data = GetComponent<EffectComponent>().effectData;
            body = data != null && data.rootObject ? data.rootObject.GetComponent<CharacterBody>() : null;
            if (!body) { Destroy(gameObject); return; }
            // A body with bestFitRadius 1 gets a 5-unit stake; very small or large bodies are held
            // to 3 and 18.
            length = Mathf.Clamp(body.bestFitRadius * 5f, 3f, 18f);

            var facing = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            // Tilted 28 to 42 degrees off vertical with a random yaw, and kept relative to the
            // body so it turns with it.
            way = facing * (Quaternion.Euler(UnityEngine.Random.Range(28f, 42f), 0f, 0f) * Vector3.up);

            // Follow must run first so core is set for the flames and ignite effect below.
            Follow();
            shape = EntonVisuals.Shape("SasukeEntonStake").transform;

            float size = Mathf.Clamp(length * 0.07f, 0.35f, 0.9f);
            flames = EntonVisuals.Flames(core, size, 0.5f);
            // The ignite flash sits 0.3 of the length back along the stake, on the mouth side,
            // opposite the flames.
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                {
                    origin = core - turn * way * length * burnAway,
                    scale = size * 1.4f
                }, false);
            Place();
        }

        /// <summary>
        /// The body's horizontal facing; it keeps its last value while the facing is nearly
        /// vertical.
        /// </summary>
        private Quaternion turn = Quaternion.identity;

        private void Follow()
        {
            if (!body) return;
            core = body.corePosition;

            var model = body.modelLocator ? body.modelLocator.modelTransform : null;
            var ahead = model ? model.forward : body.transform.forward;
            ahead.y = 0f;
            if (ahead.sqrMagnitude > 0.001f) turn = Quaternion.LookRotation(ahead.normalized);
        }

        private void Update()
        {
            if (!shape) return;
            age += Time.deltaTime;
            Follow();

            if (!doused && age >= Out)
            {
                doused = true;
                EntonVisuals.Douse(flames, 0.6f);
                flames = null;
            }
            Place();

            if (age >= Out + burnAway) Destroy(gameObject);
        }

        private void Place()
        {
            if (!shape) return;
            var down = turn * way;

            // Length seats in over 0.12 s; after Out, burnt falls from 1 to 0 over burnAway.
            float seat = Mathf.SmoothStep(0f, 1f, age / 0.12f);
            float burnt = 1f - Mathf.Clamp01((age - Out) / burnAway);
            // The extra factor keeps the stake thicker while it shrinks: at burnt 0.5 the radius
            // is 0.1 × 0.5 × 1.3 = 0.065 of the length, against 0.1 at full.
            float radius = Mathf.Max(0.001f, length * 0.1f * burnt * (1f + 0.6f * (1f - burnt)));

            // The cone's mouth sits 0.4 of the length behind the core along down and its point 0.6
            // beyond it.
            shape.SetPositionAndRotation(core - down * length * 0.4f, Quaternion.LookRotation(down, Vector3.up));
            shape.localScale = new Vector3(radius, radius, Mathf.Max(0.01f, length * seat));
            if (flames) flames.transform.position = core + down * length * 0.35f;
        }

        private void OnDestroy()
        {
            if (shape) Destroy(shape.gameObject);
            // Flames are null once doused in Update, so this only catches a stake removed before
            // Out.
            EntonVisuals.Douse(flames, 0.6f);
        }
    }

    /// <summary>
    /// Plays a burst at the effect origin: spikes stab out from the center, a dome and ground ring
    /// swell and fade, and short flames burn at the center.
    /// </summary>
    public class EntonBurst : MonoBehaviour
    {
        private const int spikeCount = 14;

        /// <summary>
        /// Spikes open over stab, hold, then burn away, gone at 0.53 s; the dome swells over swell
        /// and fades over fade, done at 0.46 s.
        /// </summary>
        private const float stab = 0.07f;
        private const float hold  = 0.16f;
        private const float burnAway = 0.3f;
        private const float swell = 0.18f;
        private const float fade = 0.28f;
        private const float flamesFor = 0.3f;

        private static Mesh ringMesh;

        private readonly List<Spike> spikes = new List<Spike>();
        private Vector3 center;
        private float radius;
        private float age;
        private Transform dome;
        private Transform ring;
        private Material domeMaterial;
        private Material ringMaterial;
        private GameObject flames;

        private void Start()
        {
            var data = GetComponent<EffectComponent>().effectData;
            if (data == null) { Destroy(gameObject); return; }
            center = data.origin;
            // Radius is at least 1, so a zero or missing scale still shows a burst.
            radius = Mathf.Max(1f, data.scale);
            transform.position = center;

            // Fibonacci sphere for the directions, then jittered and tilted upward.
            for (int i = 0; i < spikeCount; i++)
            {
                // y steps evenly from 13/14 down to -13/14; 2.39996 rad is the golden angle, plus
                // up to 0.3 rad of jitter.
                float y = 1f - (2f * (i + 0.5f)) / spikeCount;
                float ring = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
                float a = i * 2.39996f + UnityEngine.Random.Range(-0.3f, 0.3f);
                // Scaling y by 0.8 and adding 0.2 before normalising bends each direction upward.
                var way = new Vector3(Mathf.Cos(a) * ring, y * 0.8f + 0.2f, Mathf.Sin(a) * ring).normalized;

                var shape = EntonVisuals.Shape("SasukeEntonSpike");
                shape.transform.SetParent(transform, false);
                spikes.Add(new Spike
                {
                    shape = shape.transform,
                    way = way,
                    length = radius * UnityEngine.Random.Range(0.75f, 1.1f)
                });
            }

            // Dome and ring materials are made per burst and destroyed in OnDestroy; only the ring
            // mesh is shared.
            domeMaterial = BossVfx.Shell(new Color(0.03f, 0.004f, 0.01f), new Color(1.4f, 0.05f, 0.07f), 0.5f, 1f, false);
            if (domeMaterial)
            {
                domeMaterial.SetFloat("_RimPower", 5f);
                domeMaterial.SetFloat("_NoiseAmount", 0.45f);
                // Five below the transparent queue, so the dome draws before other transparent
                // objects.
                domeMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent - 5;
                dome = BossVfx.MeshObject("Dome", transform, BossVfx.sphereMesh, domeMaterial).transform;
            }

            ringMaterial = BossVfx.FromAbove(BossVfx.Chakra(new Color(0.75f, 0.03f, 0.05f), 1f, false, 0.3f));
            if (ringMaterial)
            {
                if (!ringMesh) ringMesh = BossVfx.Annulus(0.78f, 1f, 72, Color.white, Color.white);
                ring = BossVfx.MeshObject("Ring", transform, ringMesh, ringMaterial).transform;
                ring.position = BossVfx.Ground(center) + Vector3.up * 0.1f;
            }

            flames = EntonVisuals.Flames(center, radius * 0.3f, 4f);
            Place();
        }

        private void Update()
        {
            age += Time.deltaTime;

            // Flames are doused at 0.3 s, before the spikes finish burning away.
            if (flames && age >= flamesFor)
            {
                EntonVisuals.Douse(flames);
                flames = null;
            }

            Place();
            // Removed only once both the spike timeline and the dome timeline have ended.
            if (age >= stab + hold + burnAway && age >= swell + fade) Destroy(gameObject);
        }

        private void Place()
        {
            float opening = Mathf.SmoothStep(0f, 1f, age / stab);
            float burnt = 1f - Mathf.Clamp01((age - stab - hold) / burnAway);

            foreach (var spike in spikes)
            {
                if (!spike.shape) continue;
                float r = Mathf.Max(0.001f, spike.length * 0.13f * burnt * (1f + 0.5f * (1f - burnt)));
                spike.shape.SetPositionAndRotation(center, Quaternion.LookRotation(spike.way, Vector3.up));
                spike.shape.localScale = new Vector3(r, r, Mathf.Max(0.01f, spike.length * opening));
            }

            // Cubic ease-out covers most of the swell early, so age 0.09 gives 1 − 0.5³ = 0.875.
            float swelled = 1f - Mathf.Pow(1f - Mathf.Clamp01(age / swell), 3f);
            float gone = Mathf.Clamp01((age - swell) / fade);
            // The dome grows from a quarter of the radius to the full radius, then drifts to 1.08
            // times it while fading.
            float grow = radius * (Mathf.Lerp(0.25f, 1f, swelled) + 0.08f * gone);

            // The dome gets twice the ring's scale, on all three axes.
            if (dome) dome.localScale = Vector3.one * grow * 2f;
            if (domeMaterial) domeMaterial.SetFloat("_Intensity", 1f - gone);
            if (ring) ring.localScale = new Vector3(grow, 1f, grow);
            if (ringMaterial) ringMaterial.SetFloat("_Intensity", 1f - gone);
        }

        private void OnDestroy()
        {
            foreach (var spike in spikes)
                if (spike.shape) Destroy(spike.shape.gameObject);
            spikes.Clear();
            if (domeMaterial) Destroy(domeMaterial);
            if (ringMaterial) Destroy(ringMaterial);
            EntonVisuals.Douse(flames);
        }

        private class Spike
        {
            public Transform shape;
            public Vector3 way;
            public float length;
        }
    }
}
