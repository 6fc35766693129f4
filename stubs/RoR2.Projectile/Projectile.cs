// Stand-in for the game's projectiles (RoR2.Projectile): FireProjectile spawns the prefab, which flies straight and blasts or hits what it reaches.
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride, fuseOverride;
        public bool crit, useSpeedOverride, useFuseOverride;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
    }

    public class ProjectileManager : MonoBehaviour
    {
        static ProjectileManager _instance;
        public static ProjectileManager instance { get { if (!_instance) _instance = new GameObject("ProjectileManager").AddComponent<ProjectileManager>(); return _instance; } }
        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            var go = Instantiate(info.projectilePrefab, info.position, info.rotation);
            var c = go.GetComponent<ProjectileController>();
            if (c) { c.owner = info.owner; c.procChainMask = info.procChainMask; }
            var t = go.GetComponent<TeamFilter>();
            if (t) t.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var d = go.GetComponent<ProjectileDamage>();
            if (d)
            {
                d.damage = info.damage; d.force = info.force; d.crit = info.crit; d.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) d.damageType = info.damageTypeOverride.Value;
            }
            var s = go.GetComponent<ProjectileSimple>();
            if (s && info.useSpeedOverride) s.desiredForwardSpeed = info.speedOverride;
        }
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
            => FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, position = position, rotation = rotation, owner = owner, damage = damage, force = force, crit = crit,
                damageColorIndex = damageColorIndex, target = target, speedOverride = speedOverride, useSpeedOverride = speedOverride >= 0f, damageTypeOverride = damageType });
    }

    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public bool allowPrediction = true;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 40f, lifetime = 5f;
        float age;
        void FixedUpdate()
        {
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            age += Time.fixedDeltaTime;
            var impact = GetComponent<ProjectileImpactExplosion>();
            if (transform.position.y <= 0f && impact) { impact.Detonate(); return; }
            if (age >= lifetime) { if (impact) impact.Detonate(); else Destroy(gameObject); }
        }
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius = 5f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject impactEffect;
        public void Detonate()
        {
            var c = GetComponent<ProjectileController>();
            var d = GetComponent<ProjectileDamage>();
            var t = GetComponent<TeamFilter>();
            new BlastAttack
            {
                attacker = c ? c.owner : null, inflictor = gameObject, teamIndex = t ? t.teamIndex : TeamIndex.None, position = transform.position, radius = blastRadius,
                baseDamage = (d ? d.damage : 0f) * blastDamageCoefficient, baseForce = d ? d.force : 0f, crit = d && d.crit, procCoefficient = blastProcCoefficient,
                damageType = d ? d.damageType : default, falloffModel = falloffModel
            }.Fire();
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position }, true);
            Destroy(gameObject);
        }
    }
}
