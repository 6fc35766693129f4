// Stand-in for the game (RoR2): attacks (BlastAttack by distance, OverlapAttack by hit boxes, BulletAttack by distance from the ray), target search (BullseyeSearch) and layers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => (LayerMask)(1 << intVal);
        /// <summary>
        /// This stub uses fixed layer numbers, while the game looks its layers up by name at
        /// startup.
        /// </summary>
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 },
            entityPrecise = new LayerIndex { intVal = 22 }, projectile = new LayerIndex { intVal = 15 };
    }

    // What the attacks share: the living bodies an attack of a team may hit, and a hurt box for each.
    static class Hits
    {
        internal static IEnumerable<CharacterBody> Targets(GameObject attacker, TeamIndex team, AttackerFiltering filtering)
        {
            foreach (var b in CharacterBody.readOnlyInstancesList.ToArray())
            {
                var hc = b ? b.healthComponent : null;
                if (!hc || !hc.alive) continue;
                bool self = attacker && b.gameObject == attacker;
                if (self) { if (filtering == AttackerFiltering.AlwaysHitSelf || filtering == AttackerFiltering.AlwaysHit) yield return b; continue; }
                if (filtering == AttackerFiltering.AlwaysHit || FriendlyFireManager.ShouldSplashHitProceed(hc, team)) yield return b;
            }
        }
        internal static HurtBox HurtBoxOf(CharacterBody b)
        {
            var h = b.mainHurtBox;
            if (h) return h;
            h = b.GetComponent<HurtBox>();
            if (!h) { h = b.gameObject.AddComponent<HurtBox>(); h.healthComponent = b.healthComponent; h.isBullseye = true; }
            return h;
        }
        internal static void Deal(HealthComponent hc, DamageInfo di)
        {
            hc.TakeDamage(di);
            GlobalEventManager.instance.OnHitEnemy(di, hc.gameObject);
            GlobalEventManager.instance.OnHitAll(di, hc.gameObject);
        }
        internal static TeamIndex TeamOf(GameObject go) => TeamComponent.GetObjectTeam(go);
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct HitPoint { public HurtBox hurtBox; public Vector3 hitPosition, hitNormal; public float distanceSqr; }
        public struct Result { public int hitCount; public HitPoint[] hitPoints; }
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public bool crit, canRejectForce = true;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public GameObject impactEffect;

        /// <summary>
        /// Unlike the game, which gathers hurt-box colliders with a physics overlap sphere, this
        /// stub takes each living body whose core lies within the radius plus that body's own
        /// radius, with one hurt box per body.
        /// </summary>
        public Result Fire()
        {
            var points = new List<HitPoint>();
            foreach (var b in Hits.Targets(attacker, teamIndex, attackerFiltering))
            {
                Vector3 core = b.corePosition;
                float dist = Mathf.Max(0f, Vector3.Distance(position, core) - b.radius);
                if (dist > radius) continue;
                Vector3 dir = core - position;
                Vector3 hitPos = dir.sqrMagnitude > 0f ? core - dir.normalized * Mathf.Min(b.radius, dir.magnitude) : core;
                points.Add(new HitPoint { hurtBox = Hits.HurtBoxOf(b), hitPosition = hitPos, hitNormal = dir.sqrMagnitude > 0f ? -dir.normalized : Vector3.up, distanceSqr = dist * dist });
            }
            foreach (var p in points)
            {
                var hc = p.hurtBox.healthComponent;
                if (!hc || !hc.alive) continue;
                float dist = Mathf.Sqrt(p.distanceSqr);
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(dist / Mathf.Max(radius, 0.0001f))
                    : falloffModel == FalloffModel.SweetSpot ? 1f - (dist > radius / 2f ? 0.75f : 0f) : 1f;
                Vector3 away = -p.hitNormal;
                Hits.Deal(hc, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, position = p.hitPosition, crit = crit, damage = baseDamage * falloff,
                    force = away * baseForce * falloff + bonusForce, procCoefficient = procCoefficient, damageType = damageType,
                    damageColorIndex = damageColorIndex, procChainMask = procChainMask, canRejectForce = canRejectForce, inflictedHurtbox = p.hurtBox
                });
                if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = p.hitPosition, rotation = Util.QuaternionSafeLookRotation(p.hitNormal) }, true);
            }
            return new Result { hitCount = points.Count, hitPoints = points.ToArray() };
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public Vector3 forceVector;
        public float pushAwayForce, damage = 1f, procCoefficient = 1f;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public HitBoxGroup hitBoxGroup;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        static bool InBox(HitBox box, Vector3 p, float pad)
        {
            var t = box.transform;
            Vector3 half = t.lossyScale * 0.5f;
            Vector3 local = Quaternion.Inverse(t.rotation) * (p - t.position);
            return Mathf.Abs(local.x) <= Mathf.Abs(half.x) + pad && Mathf.Abs(local.y) <= Mathf.Abs(half.y) + pad && Mathf.Abs(local.z) <= Mathf.Abs(half.z) + pad;
        }

        /// <summary>
        /// Unlike the game, which overlaps each hit box with hurt-box colliders through physics,
        /// this stub checks only whether a body's core lies inside an active hit box grown by that
        /// body's radius.
        /// </summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            bool any = false;
            Vector3 from = attacker ? attacker.transform.position : hitBoxGroup.transform.position;
            foreach (var b in Hits.Targets(attacker, teamIndex, attackerFiltering))
            {
                var hc = b.healthComponent;
                if (ignoredHealthComponentList.Contains(hc)) continue;
                HitBox box = hitBoxGroup.hitBoxes.FirstOrDefault(x => x && x.gameObject.activeInHierarchy && InBox(x, b.corePosition, b.radius));
                if (!box) continue;
                ignoredHealthComponentList.Add(hc);
                var hurt = Hits.HurtBoxOf(b);
                hitResults?.Add(hurt);
                any = true;
                Vector3 away = b.corePosition - from; away.y = 0f;
                Hits.Deal(hc, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, position = b.corePosition, crit = isCrit, damage = damage,
                    force = forceVector + (away.sqrMagnitude > 0f ? away.normalized : Vector3.zero) * pushAwayForce, procCoefficient = procCoefficient,
                    damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask, inflictedHurtbox = hurt
                });
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, b.corePosition, Vector3.up, true);
            }
            return any;
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }
        public struct BulletHit
        {
            public Vector3 direction, point, surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
            public HurtBox.DamageModifier damageModifier;
        }
        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate void ModifyOutgoingDamageCallback(BulletAttack bulletAttack, ref BulletHit hitInfo, DamageInfo damageInfo);
        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, maxDistance = 200f, radius, damage = 1f, force, procCoefficient = 1f;
        public uint bulletCount = 1;
        public bool isCrit, smartCollision;
        public LayerMask stopperMask = (LayerMask)(LayerIndex.world.mask.value | LayerIndex.entityPrecise.mask.value);
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public HitCallback hitCallback;
        public ModifyOutgoingDamageCallback modifyOutgoingDamageCallback;
        public static readonly HitCallback defaultHitCallback = DefaultHitCallbackImplementation;
        public BulletAttack() { hitCallback = defaultHitCallback; }

        public float CalcFalloffFactor(float distance) => falloffModel == FalloffModel.DefaultBullet ? 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, distance)) * 0.5f
            : falloffModel == FalloffModel.Buckshot ? 0.25f + Mathf.Clamp01(Mathf.InverseLerp(25f, 7f, distance)) * 0.75f : 1f;

        public static bool DefaultHitCallbackImplementation(BulletAttack a, ref BulletHit hit)
        {
            var hc = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : null;
            if (hc && hc.alive)
            {
                var di = new DamageInfo
                {
                    attacker = a.owner, inflictor = a.weapon, position = hit.point, crit = a.isCrit, damage = a.damage * a.CalcFalloffFactor(hit.distance),
                    force = hit.direction * a.force, procCoefficient = a.procCoefficient, damageType = a.damageType, damageColorIndex = a.damageColorIndex,
                    procChainMask = a.procChainMask, inflictedHurtbox = hit.hitHurtBox
                };
                a.modifyOutgoingDamageCallback?.Invoke(a, ref hit, di);
                Hits.Deal(hc, di);
            }
            if (a.hitEffectPrefab) EffectManager.SimpleImpactEffect(a.hitEffectPrefab, hit.point, hit.surfaceNormal, true);
            // A hurt box stops the bullet only when the stopper mask holds the hurt-box layer.
            return hit.hitHurtBox && (a.stopperMask.value & LayerIndex.entityPrecise.mask.value) == 0;
        }

        /// <summary>
        /// Unlike the game, which casts rays or spheres against colliders, this stub checks each
        /// body's distance from the ray and treats the plane y = 0 as the only ground, so no other
        /// world geometry stops a bullet.
        /// </summary>
        public void Fire()
        {
            TeamIndex team = Hits.TeamOf(owner);
            for (uint n = 0; n < bulletCount; n++)
            {
                Vector3 dir = aimVector.sqrMagnitude > 0f ? aimVector.normalized : Vector3.forward;
                if (maxSpread > 0f)
                {
                    float spread = Random.Range(minSpread, maxSpread), roll = Random.Range(0f, 360f);
                    dir = Quaternion.AngleAxis(roll, dir) * (Quaternion.AngleAxis(spread, Vector3.Cross(dir, Vector3.up).sqrMagnitude > 0f ? Vector3.Cross(dir, Vector3.up) : Vector3.right) * dir);
                }
                float reach = maxDistance;
                if (dir.y < 0f && origin.y >= 0f) reach = Mathf.Min(reach, origin.y / -dir.y);
                var hits = new List<BulletHit>();
                foreach (var b in Hits.Targets(owner, team, AttackerFiltering.NeverHitSelf))
                {
                    Vector3 c = b.corePosition;
                    float t = Vector3.Dot(c - origin, dir);
                    if (t < 0f || t > reach) continue;
                    Vector3 closest = origin + dir * t;
                    if (Vector3.Distance(closest, c) > radius + b.radius) continue;
                    var hb = Hits.HurtBoxOf(b);
                    hits.Add(new BulletHit { direction = dir, point = closest, surfaceNormal = -dir, distance = t, hitHurtBox = hb, entityObject = b.gameObject, collider = hb.collider, damageModifier = hb.damageModifier });
                }
                hits.Sort((x, y) => x.distance.CompareTo(y.distance));
                bool stopped = false;
                foreach (var h in hits) { var hit = h; if (!hitCallback(this, ref hit)) { stopped = true; break; } }
                if (!stopped && reach < maxDistance)
                {
                    var ground = new BulletHit { direction = dir, point = origin + dir * reach, surfaceNormal = Vector3.up, distance = reach };
                    hitCallback(this, ref ground);
                }
                if (tracerEffectPrefab) EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = origin + dir * reach, start = origin }, true);
            }
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public Vector3 searchOrigin, searchDirection;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, minAngleFilter, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public SortMode sortMode = SortMode.Distance;
        List<(HurtBox box, float dist, float angle)> candidates = new List<(HurtBox, float, float)>();

        public void RefreshCandidates()
        {
            candidates.Clear();
            foreach (var b in CharacterBody.readOnlyInstancesList)
            {
                if (!b || !b.healthComponent || !b.healthComponent.alive) continue;
                if (!teamMaskFilter.HasTeam(b.teamComponent ? b.teamComponent.teamIndex : TeamIndex.None)) continue;
                Vector3 to = b.corePosition - searchOrigin;
                float dist = to.magnitude;
                if (dist < minDistanceFilter || dist > maxDistanceFilter) continue;
                float angle = searchDirection.sqrMagnitude > 0f && dist > 0f ? Vector3.Angle(searchDirection, to) : 0f;
                if (angle < minAngleFilter || angle > maxAngleFilter) continue;
                // The game tests line of sight with a cast against world geometry, while this stub
                // drops only bodies whose core lies below y = 0.
                if (filterByLoS && b.corePosition.y < 0f) continue;
                candidates.Add((Hits.HurtBoxOf(b), dist, angle));
            }
            if (sortMode == SortMode.Distance) candidates.Sort((x, y) => x.dist.CompareTo(y.dist));
            else if (sortMode == SortMode.Angle) candidates.Sort((x, y) => x.angle.CompareTo(y.angle));
            else if (sortMode == SortMode.DistanceAndAngle) candidates.Sort((x, y) => (x.dist * x.angle).CompareTo(y.dist * y.angle));
        }
        public void FilterOutGameObject(GameObject go) => candidates.RemoveAll(c => c.box.healthComponent && c.box.healthComponent.gameObject == go);
        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.box).ToList();
    }
}
