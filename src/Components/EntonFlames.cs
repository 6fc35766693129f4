/*
 * Works on the attacker's flames from AmaterasuFlames.Own: counting live ones, loosing arrows,
 * staking and detonating. Arrow schedules an EntonHit that lands after the flight time. If the
 * target already burns with the same attacker's flame, the hit stakes it with a further blow that
 * grows with intensity; otherwise it lights a new flame. Detonate puts out every live flame and
 * then fires one blast where each one burned.
 */
using RoR2;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Enton on the attacker's own flames: an arrow that stakes a flame already burning on its target
    // or lights a new one, and a detonation that puts out every flame in a blast.
    public static class EntonFlames
    {
        public static int FlameCount(GameObject attacker) =>
            AmaterasuFlames.Own(attacker).Count((AmaterasuBurn burn) => burn && !burn.extinguished && burn.health && burn.health.alive);

        // An arrow to the target: the visuals, the flight, then the hit when it arrives.
        public static void Arrow(GameObject attacker, Vector3 from, HealthComponent target, bool crit)
        {
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (!NetworkServer.active || !body || !target || !target.alive || !target.body) return;
            // Flight takes distance / 110 seconds, at least 0.12: 22 units gives 0.2 s, and 5
            // units is raised to 0.12 s.
            float flight = Mathf.Max(0.12f, Vector3.Distance(from, target.body.corePosition) / 110f);
            EntonVisuals.Arrow(from, target.body, flight);
            EntonHit.Arrow(attacker, target, flight, body.damage * 3f, crit);
        }

        public static void Loose(Vector3 from, Vector3 to, bool surface)
        {
            if (!NetworkServer.active) return;
            float flight = Mathf.Max(0.12f, Vector3.Distance(from, to) / 110f);
            EntonVisuals.Loose(from, to, flight, surface);
        }

        public static void Stake(GameObject attacker, HealthComponent target, float growth, bool crit)
        {
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (!body || !target || !target.alive || !target.body) return;
            EntonVisuals.Stake(target.body);
            EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, target.body.corePosition, true);
            // The stake blow lands 0.12 s later for 3 × damage × (1 + growth): damage 12 and
            // growth 0.5 give 54.
            EntonHit.Blow(attacker, target, 0.12f, body.damage * 3f * (1f + growth), 1f, crit);
        }

        public static int Detonate(GameObject attacker, bool crit)
        {
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (!NetworkServer.active || !body) return 0;
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Vector3, float>> hits = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Vector3, float>>();
            // Positions and intensities are recorded and each flame is put out before any blast
            // fires, so the blasts can't Feed these flames.
            foreach (AmaterasuBurn burn in AmaterasuFlames.Own(attacker))
            {
                if (!burn || burn.extinguished || !burn.health || !burn.health.alive || !burn.health.body) continue;
                hits.Add(new System.Collections.Generic.KeyValuePair<Vector3, float>(burn.health.body.corePosition, burn.intensity));
                burn.Extinguish();
            }
            // Each blast deals 1.9 × 4 × (1 + intensity) × damage with no falloff: damage 12 and
            // intensity 1 give 182.4.
            float baseDamage = body.damage * 1.9f;
            foreach (System.Collections.Generic.KeyValuePair<Vector3, float> hit in hits)
            {
                new BlastAttack
                {
                    attacker = attacker, inflictor = attacker, teamIndex = team, attackerFiltering = AttackerFiltering.NeverHitSelf,
                    position = hit.Key, radius = 6f, falloffModel = BlastAttack.FalloffModel.None, baseDamage = baseDamage * 4f * (1f + hit.Value),
                    baseForce = 0f, crit = crit, damageType = DamageTypeCombo.GenericSecondary, damageColorIndex = DamageColorIndex.Void, procCoefficient = 0.5f
                }.Fire();
                EntonVisuals.Burst(hit.Key, 6f);
                EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, hit.Key, true);
                EffectManager.SimpleSoundEffect(SasukeAssets.chidoriBlastSoundEvent.index, hit.Key, true);
            }
            // The number of flames detonated, which is 0 when none were live.
            return hits.Count;
        }
    }

    // A delayed hit: an arrow, which after its damage stakes the attacker's own flame on the target
    // or lights a new one, or a plain blow.
    public class EntonHit : MonoBehaviour
    {
        GameObject attacker;
        HealthComponent target;
        float delay;
        float damage;
        float procCoefficient;
        bool crit;
        bool arrow;

        public static void Arrow(GameObject attacker, HealthComponent target, float delay, float damage, bool crit) =>
            Schedule(attacker, target, delay, damage, 1f, crit, true);

        public static void Blow(GameObject attacker, HealthComponent target, float delay, float damage, float procCoefficient, bool crit) =>
            Schedule(attacker, target, delay, damage, procCoefficient, crit, false);

        static void Schedule(GameObject attacker, HealthComponent target, float delay, float damage, float procCoefficient, bool crit, bool arrow)
        {
            // Each hit is its own object. It counts down in FixedUpdate and is destroyed after
            // Arrive, even when Arrive returns early because the target is gone.
            EntonHit hit = new GameObject("SasukeEntonHit").AddComponent<EntonHit>();
            hit.attacker = attacker;
            hit.target = target;
            hit.delay = delay;
            hit.damage = damage;
            hit.procCoefficient = procCoefficient;
            hit.crit = crit;
            hit.arrow = arrow;
        }

        void FixedUpdate()
        {
            delay -= Time.fixedDeltaTime;
            if (delay > 0f) return;
            Arrive();
            Destroy(gameObject);
        }

        void Arrive()
        {
            if (!attacker || !target || !target.alive || !target.body) return;
            CharacterBody body = target.body;
            // Intensity is read before the damage lands, so the stake grows with the value the
            // flame had when the arrow arrived.
            AmaterasuBurn burn = arrow ? body.GetComponent<AmaterasuBurn>() : null;
            bool grown = burn && !burn.extinguished && burn.attacker == attacker;
            float stacked = grown ? burn.intensity : 0f;
            DamageInfo damageInfo = new DamageInfo
            {
                attacker = attacker, inflictor = attacker, damage = damage, crit = crit, position = body.corePosition,
                force = Vector3.zero, procCoefficient = procCoefficient, damageType = DamageTypeCombo.GenericSecondary,
                damageColorIndex = DamageColorIndex.Void, inflictedHurtbox = body.mainHurtBox
            };
            target.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, target.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, target.gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(body.corePosition, new Wave { amplitude = 1.2f, frequency = 20f, cycleOffset = 0f }, 0.2f, 15f, true);
            // A blow stops here, and an arrow that kills adds no flame or stake.
            if (!arrow || !target.alive) return;
            if (grown) EntonFlames.Stake(attacker, target, stacked, crit);
            else AmaterasuFlames.Ignite(attacker, target, crit, false, true, null, 0f);
        }
    }
}
