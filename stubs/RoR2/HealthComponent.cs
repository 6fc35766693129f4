// Stand-in for the game (RoR2): health, the damage process (hooked by On.RoR2.HealthComponent.TakeDamageProcess), healing and death.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public interface IOnIncomingDamageServerReceiver { void OnIncomingDamageServer(DamageInfo damageInfo); }
    public interface IOnTakeDamageServerReceiver { void OnTakeDamageServer(DamageReport damageReport); }

    public partial class HealthComponent : NetworkBehaviour
    {
        public float health, shield, barrier;
        public bool godMode, alive = true;
        public GameObject lastHitAttacker;
        public float lastHitTime = float.NegativeInfinity;
        float lastFullHealth, lastFullShield;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullBarrier => fullHealth + fullShield;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;

        void Start()
        {
            if (health <= 0f && alive) { health = fullHealth; shield = fullShield; }
            lastFullHealth = fullHealth; lastFullShield = fullShield;
        }

        // Called by CharacterBody.RecalculateStats: a raised maximum raises the current value by as much.
        internal void OnStatsChanged()
        {
            if (!alive) return;
            if (fullHealth > lastFullHealth && lastFullHealth > 0) health += fullHealth - lastFullHealth;
            if (fullShield > lastFullShield) shield += fullShield - lastFullShield;
            health = Mathf.Min(health, fullHealth); shield = Mathf.Min(shield, fullShield);
            lastFullHealth = fullHealth; lastFullShield = fullShield;
        }

        void FixedUpdate()
        {
            if (!alive) return;
            if (barrier > 0f) barrier = Mathf.Max(0f, barrier - fullBarrier / 30f * Time.fixedDeltaTime);
            if (body && body.regen > 0f && health < fullHealth) health = Mathf.Min(fullHealth, health + body.regen * Time.fixedDeltaTime);
            if (body && body.outOfDanger && shield < fullShield) shield = Mathf.Min(fullShield, shield + fullShield * 0.5f * Time.fixedDeltaTime);
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || !NetworkServer.active) return;
            On.RoR2.HealthComponent.CallTakeDamageProcess(this, damageInfo, (s, d) => s.TakeDamageProcess(d));
        }

        // The game's own process: rejected hits do nothing; armour reduces the damage; barrier, shield, then health fall; death at 0.
        void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (!alive || godMode) return;
            var b = body;
            bool bypassBlock = (damageInfo.damageType.damageType & DamageType.BypassBlock) != 0;
            if (b && !bypassBlock && (b.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || b.HasBuff(RoR2Content.Buffs.Immune))) damageInfo.rejected = true;
            foreach (var r in GetComponents<IOnIncomingDamageServerReceiver>()) r.OnIncomingDamageServer(damageInfo);
            if (damageInfo.rejected) return;

            var attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            float damage = damageInfo.damage;
            if (damageInfo.crit) damage *= attackerBody ? attackerBody.critMultiplier : 2f;
            if (b && (damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                float armor = b.armor;
                damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            // No one-shot protection is applied here, so the BypassOneShotProtection flag that
            // Suicide sets has no effect. In the game, protected bodies cannot be taken from high
            // health to death by one hit.
            damage = Mathf.Max(0f, damage);
            float before = combinedHealth, left = damage;
            if (barrier > 0f) { float t = Mathf.Min(barrier, left); barrier -= t; left -= t; }
            if (shield > 0f && left > 0f) { float t = Mathf.Min(shield, left); shield -= t; left -= t; }
            health -= left;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 && health < 1f) health = Mathf.Min(1f, before);
            if (health < 0f) health = 0f;

            lastHitAttacker = damageInfo.attacker; lastHitTime = Time.fixedTime;
            if (b) { b.lastDamaged = b.lastDamagedOrAttacked = Time.fixedTime; }
            if (attackerBody) attackerBody.lastDamagedOrAttacked = Time.fixedTime;
            TakeDamageForce(damageInfo);

            var report = new DamageReport(damageInfo, this, damage, before);
            bool died = health <= 0f && alive;
            if (died) alive = false;   // as in the game, the hit's receivers already see the victim dead
            foreach (var r in GetComponents<IOnTakeDamageServerReceiver>()) r.OnTakeDamageServer(report);
            GlobalEventManager.ServerDamageDealt(report);
            if (died)
            {
                if (b && b.master) b.master.OnBodyDeath(b);
                var death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
                GlobalEventManager.instance.OnCharacterDeath(report);
            }
        }

        public void TakeDamageForce(DamageInfo damageInfo, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (damageInfo.canRejectForce && !alwaysApply && body && (body.bodyFlags & CharacterBody.BodyFlags.IgnoreKnockback) != 0) return;
            TakeDamageForce(damageInfo.force, alwaysApply, disableAirControlUntilCollision);
        }
        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (force == Vector3.zero) return;
            var m = GetComponent<CharacterMotor>();
            if (m) m.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
            else { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity += force / Mathf.Max(rb.mass, 1f); }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }
        public void AddBarrier(float value) { if (alive) barrier = Mathf.Min(fullBarrier, barrier + value); }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive || !NetworkServer.active) return;
            TakeDamage(new DamageInfo
            {
                damage = combinedHealth + 1f, attacker = killerOverride, inflictor = inflictorOverride, position = transform.position,
                damageType = damageType | DamageType.BypassArmor | DamageType.BypassBlock | DamageType.BypassOneShotProtection, procCoefficient = 0f
            });
        }
    }
}
