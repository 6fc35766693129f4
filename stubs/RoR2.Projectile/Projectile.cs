// Stand-in for the game's projectiles (RoR2.Projectile): a projectile flies straight for its lifetime and blasts or hits what it reaches.
using UnityEngine;

namespace RoR2.Projectile
{
    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 40f, lifetime = 5f;
        float age;
        /// <summary>
        /// Unlike the game, which moves the projectile by its rigidbody and detonates it on
        /// collider impacts, this stub moves the transform each fixed step and ends the projectile
        /// only at y = 0 or at its lifetime.
        /// </summary>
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
