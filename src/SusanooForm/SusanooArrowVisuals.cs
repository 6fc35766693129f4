/*
 * Builds two network effect prefabs that draw the armed Susanoo's arrows, and spawns them. Fly
 * sends a straight violet or black arrow, and Fall drops a black arrow onto a body or point where
 * it stays stuck. Each spawn packs its parameters into EffectData fields, and SusanooArrowFlight
 * or SusanooSkyArrow reads them back in Start and animates itself frame by frame. Model, Length,
 * TrailMaterial and Trail are shared by both behaviours. Init has to run first: without the
 * prefabs Fly and Fall return at once, and without a model Model returns null.
 */
using R2API;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm {
    public static class SusanooArrowVisuals {
        /// <summary>
        /// Bits OR-ed into EffectData.genericUInt by Fly and tested in SusanooArrowFlight.Start;
        /// both may be set, e.g. a black arrow that marks a surface hit carries 0x3.
        /// </summary>
        internal const uint blackFlag = 0x1;
        internal const uint surfaceFlag = 0x2;

        public static GameObject violetModel;
        public static GameObject blackModel;
        public static GameObject flightEffect;
        public static GameObject skyArrowEffect;

        static Material violetTrail;
        static Material blackTrail;

        public static void Init(AssetBundle bundle) {
            violetModel = bundle.LoadAsset<GameObject>("SusanooArrowModel");
            blackModel = bundle.LoadAsset<GameObject>("SusanooBlackArrowModel");
            // A missing model is only logged: the effect prefabs are still made, and Model later
            // returns null, so the arrows show just their trails.
            if (!violetModel || !blackModel) {
                Log.Error("the armed Susanoo: its arrows' models aren't in the bundle (SusanooArrowModel, SusanooBlackArrowModel)");
            }
            flightEffect = Effect<SusanooArrowFlight>("SasukeSusanooArrowFlight", 4f);
            skyArrowEffect = Effect<SusanooSkyArrow>("SasukeSusanooSkyArrow", 8f);
        }

        static GameObject Effect<T>(string name, float lifetime) where T : MonoBehaviour {
            GameObject empty = new GameObject(name);
            // The clone becomes the prefab and the temporary scene object is destroyed straight
            // after; the false argument skips network registration of the clone.
            GameObject prefab = PrefabAPI.InstantiateClone(empty, name, false);
            Object.Destroy(empty);
            // Caps how long an instance can live whatever its own animation does: 4 s for a
            // flight, 8 s for a sky arrow.
            prefab.AddComponent<DestroyOnTimer>().duration = lifetime;
            prefab.AddComponent<NetworkIdentity>();
            VFXAttributes attributes = prefab.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.DoNotPool = true;
            EffectComponent component = prefab.AddComponent<EffectComponent>();
            // All three are off because the behaviour places itself from start and origin and
            // scales its own model.
            component.applyScale = false;
            component.parentToReferencedTransform = false;
            component.positionAtReferencedTransform = false;
            prefab.AddComponent<T>();
            Modules.Content.CreateAndAddEffectDef(prefab);
            return prefab;
        }

        /// <summary>A violet or black arrow flying from one point to another in the given time.
        /// EffectManager.SpawnEffect spawns locally as well.</summary>
        public static void Fly(Vector3 from, Vector3 to, float time, float size, bool black, bool surface) {
            if (!flightEffect) { return; }
            // start is the launch point and origin the target; the final true also sends the
            // effect to the other clients, so each client animates its own copy.
            EffectManager.SpawnEffect(flightEffect, new EffectData {
                start = from,
                origin = to,
                genericFloat = time,
                scale = size,
                genericUInt = (black ? blackFlag : 0u) | (surface ? surfaceFlag : 0u)
            }, true);
        }

        /// <summary>The black arrow falling onto a body (or a point) and staying stuck there for a
        /// while. Server only.</summary>
        public static void Fall(Vector3 from, Vector3 to, CharacterBody into, float fall, float stuck, float size) {
            // Only the server spawns it; clients get it through the transmitted EffectData.
            if (!skyArrowEffect || !NetworkServer.active) { return; }
            // The stuck time travels as whole milliseconds in genericUInt, because genericFloat
            // already carries the fall time. For example, 1.5 s becomes 1500 and a negative time
            // becomes 0; SusanooSkyArrow divides by 1000 to read it back.
            EffectManager.SpawnEffect(skyArrowEffect, new EffectData {
                start = from,
                origin = to,
                rootObject = into ? into.gameObject : null,
                genericFloat = fall,
                genericUInt = (uint)Mathf.Max(0, Mathf.RoundToInt(stuck * 1000f)),
                scale = size
            }, true);
        }

        /// <summary>An arrow model instantiated under the given parent, scaled by size x 1.17.</summary>
        internal static GameObject Model(bool black, Transform parent, float size) {
            GameObject model = black ? blackModel : violetModel;
            if (!model) { return null; }
            GameObject arrow = Object.Instantiate(model, parent, false);
            arrow.transform.localPosition = Vector3.zero;
            arrow.transform.localRotation = Quaternion.identity;
            // The 1.17 factor applies on top of size; both behaviours use the same factor for
            // trail widths, so trail and arrow stay in proportion.
            arrow.transform.localScale = Vector3.one * size * 1.17f;
            return arrow;
        }

        /// <summary>How far the arrow's renderers reach behind its pivot, at least 0.5.</summary>
        internal static float Length(GameObject arrow) {
            if (!arrow) { return 1f; }
            float length = 0.5f;
            Transform pivot = arrow.transform;
            // Walks all eight corners of each renderer's world-space bounding box and keeps the
            // largest distance behind the pivot along the pivot's forward axis.
            foreach (Renderer renderer in arrow.GetComponentsInChildren<Renderer>()) {
                Bounds box = renderer.bounds;
                for (int corner = 0; corner < 8; corner++) {
                    // The corner index picks a sign per axis from its bits: bit 0 for x, bit 1 for
                    // y, bit 2 for z. So corner 5 (binary 101) is +x, −y, +z.
                    Vector3 point = box.center + Vector3.Scale(box.extents,
                        new Vector3(corner % 2 == 0 ? -1 : 1, (corner / 2) % 2 == 0 ? -1 : 1, corner / 4 == 0 ? -1 : 1));
                    // Negating the dot product makes points behind the pivot positive; points
                    // ahead give negative values and never raise length above its 0.5 floor.
                    length = Mathf.Max(length, -Vector3.Dot(point - pivot.position, pivot.forward));
                }
            }
            return length;
        }

        /// <summary>One shared trail material per kind of arrow.</summary>
        internal static Material TrailMaterial(bool black) {
            if (black) {
                // Created on first use and cached in the static field, so every arrow of one kind
                // shares a material; a destroyed material tests false and is built again.
                return blackTrail ? blackTrail : blackTrail = BossVfx.Chakra(new Color(0.22f, 0.04f, 0.32f), 0.85f, false, 0.4f, 1f);
            }
            return violetTrail ? violetTrail : violetTrail = BossVfx.Chakra(new Color(0.8f, 0.4f, 1.3f), 0.7f, true, 0.3f, 1f);
        }

        /// <summary>A tapering trail without shadows.</summary>
        internal static TrailRenderer Trail(GameObject on, bool black, float width) {
            Material material = TrailMaterial(black);
            if (!material) { return null; }
            TrailRenderer trail = on.AddComponent<TrailRenderer>();
            trail.sharedMaterial = material;
            trail.time = black ? 0.3f : 0.22f;
            trail.minVertexDistance = 0.2f;
            trail.widthMultiplier = width;
            // Full width at the head, tapering to zero at the tail.
            trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            trail.shadowCastingMode = ShadowCastingMode.Off;
            // Starts the trail with no recorded points, so nothing is drawn before the arrow
            // moves.
            trail.Clear();
            return trail;
        }
    }

    /// <summary>An arrow moving in a straight line from its start to its target in the given time.</summary>
    public class SusanooArrowFlight : MonoBehaviour {
        Vector3 from;
        Vector3 to;
        float time;
        float age;
        bool surface;
        bool black;
        bool landed;
        GameObject arrow;
        TrailRenderer trail;

        void Start() {
            EffectData data = GetComponent<EffectComponent>().effectData;
            if (data == null) { Destroy(gameObject); return; }
            from = data.start;
            to = data.origin;
            // Floored at 0.03 s, so the progress division in Update never uses zero or a negative
            // time.
            time = Mathf.Max(0.03f, data.genericFloat);
            black = (data.genericUInt & SusanooArrowVisuals.blackFlag) != 0;
            surface = (data.genericUInt & SusanooArrowVisuals.surfaceFlag) != 0;
            transform.position = from;
            Vector3 way = to - from;
            // LookRotation needs a non-zero direction; when start and target are within 0.01 m of
            // each other, the spawned rotation is kept.
            if (way.sqrMagnitude > 1e-4f) {
                transform.rotation = Quaternion.LookRotation(way.normalized);
            }
            float size = Mathf.Max(0.1f, data.scale);
            arrow = SusanooArrowVisuals.Model(black, transform, size);
            // 0.35 × size × 1.17 follows the model's own scaling; size 2 gives a trail about 0.82
            // wide.
            trail = SusanooArrowVisuals.Trail(gameObject, black, 0.35f * size * 1.17f);
        }

        void Update() {
            if (landed) { return; }
            age += Time.deltaTime;
            // Progress runs from 0 to 1 over time seconds, so time 0.5 puts the arrow halfway
            // after 0.25 s. The clamp stops it exactly at the target.
            float progress = Mathf.Clamp01(age / time);
            transform.position = Vector3.Lerp(from, to, progress);
            if (progress < 1f) { return; }
            landed = true;
            // On arrival the model is removed and the trail stops emitting. The object lives 0.4 s
            // longer, more than either trail time, so the trail already drawn can fade out.
            if (arrow) { Destroy(arrow); }
            if (trail) { trail.emitting = false; }
            if (surface && SusanooContent.impactEffect) {
                // Spawned with false, so only this client shows it; each client reaches this point
                // in its own copy of the flight.
                EffectManager.SpawnEffect(SusanooContent.impactEffect, new EffectData { origin = to, scale = 2f }, false);
            }
            Destroy(gameObject, 0.4f);
        }
    }

    /// <summary>A black arrow that falls onto an enemy (or a point), stays stuck there burning,
    /// then burns away.</summary>
    public class SusanooSkyArrow : MonoBehaviour {
        /// <summary>
        /// Seconds the arrow takes to shrink away once its stuck time is over.
        /// </summary>
        const float burnAway = 0.25f;

        Vector3 from;
        Vector3 to;
        Vector3 offset;
        /// <summary>
        /// Core transform of the struck body, or null for a point. If that object is destroyed,
        /// Unity's null check fails and the arrow stays where it was.
        /// </summary>
        Transform enemy;
        float fall;
        float stuck;
        float age;
        float size;
        bool landed;
        bool burning;
        GameObject arrow;
        GameObject flames;
        TrailRenderer trail;
        Vector3 arrowScale;
        float length = 1f;

        void Start() {
            EffectData data = GetComponent<EffectComponent>().effectData;
            if (data == null) { Destroy(gameObject); return; }
            from = data.start;
            to = data.origin;
            // Floored at 0.05 s to keep the progress division in Update valid.
            fall = Mathf.Max(0.05f, data.genericFloat);
            stuck = data.genericUInt / 1000f;
            size = Mathf.Max(0.1f, data.scale);
            CharacterBody onto = data.rootObject ? data.rootObject.GetComponent<CharacterBody>() : null;
            enemy = onto ? onto.coreTransform : null;
            transform.position = from;
            Point(to - from);
            arrow = SusanooArrowVisuals.Model(true, transform, size);
            if (arrow) {
                arrowScale = arrow.transform.localScale;
                length = SusanooArrowVisuals.Length(arrow);
            }
            trail = SusanooArrowVisuals.Trail(gameObject, true, 0.3f * size * 1.17f);
        }

        void Point(Vector3 way) {
            if (way.sqrMagnitude > 1e-4f) {
                transform.rotation = Quaternion.LookRotation(way.normalized);
            }
        }

        void Update() {
            age += Time.deltaTime;
            if (!landed) {
                // While falling, the target is re-read every frame so the arrow homes in on a
                // moving enemy. It interpolates from the fixed start towards the current target
                // and keeps pointing along that line.
                Vector3 target = enemy ? enemy.position : to;
                float progress = Mathf.Clamp01(age / fall);
                transform.position = Vector3.Lerp(from, target, progress);
                Point(target - from);
                if (progress >= 1f) { Land(target); }
                return;
            }
            // Once stuck, it rides along with the enemy at the offset stored in Land.
            if (enemy) { transform.position = enemy.position + offset; }
            // For example, fall 0.5 and stuck 2 land the arrow at 0.5 s, douse the flames at 2.5 s
            // and destroy it at 2.75 s.
            if (!burning && age >= fall + stuck) {
                burning = true;
                // flames is cleared after dousing, so OnDestroy later passes null instead of the
                // same object.
                EntonVisuals.Douse(flames, 0.6f);
                flames = null;
            }
            if (burning && arrow) {
                // left falls from 1 to 0 across burnAway. Width and height shrink towards nothing
                // while length stops at 5 %; for example, 0.125 s into the burn, all three axes
                // are halved.
                float left = 1f - Mathf.Clamp01((age - fall - stuck) / burnAway);
                arrow.transform.localScale = new Vector3(
                    arrowScale.x * left, arrowScale.y * left, arrowScale.z * Mathf.Max(0.05f, left));
            }
            if (age >= fall + stuck + burnAway) { Destroy(gameObject); }
        }

        void Land(Vector3 at) {
            landed = true;
            // Pushes the arrow forward by 15 % of its length, at most 1.2 m, so its head sinks
            // into the target.
            transform.position = at + transform.forward * Mathf.Min(length * 0.15f, 1.2f);
            // The offset is taken after the push, so following the enemy keeps the same sunk
            // position.
            offset = enemy ? transform.position - enemy.position : Vector3.zero;
            if (trail) { trail.emitting = false; }
            if (SasukeAssets.amaterasuIgniteEffect) {
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,
                    new EffectData { origin = at, scale = 0.7f * size }, false);
            }
            // Flames start 45 % of the arrow's length back along the shaft. They are parented with
            // their world position kept, so they move with the arrow and the enemy.
            flames = EntonVisuals.Flames(transform.position - transform.forward * length * 0.45f, 0.45f * size, 0.6f);
            if (flames) { flames.transform.SetParent(transform, true); }
        }

        void OnDestroy() {
            // Douses flames still burning when the object goes before the burn stage, such as when
            // the DestroyOnTimer limit ends it.
            EntonVisuals.Douse(flames, 0.6f);
        }
    }
}
