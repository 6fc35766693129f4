/*
 * Burns one victim on the server. Light sets the attacker, multiplier and duration and shows the
 * buff. FixedUpdate counts down flames that aren't eternal and fires damage ticks at a fixed 0.25
 * s. Each tick's damage grows with intensity, which Feed and Inherit raise. Extinguish zeroes the
 * buff and removes the component. The static currentTick lets other code use IsTick to recognise
 * this flame's damage while a tick's damage and hit events run.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    public class AmaterasuBurn : MonoBehaviour
    {
        public GameObject attacker;
        public HealthComponent health;
        public bool extinguished;

        CharacterBody attackerBody;
        CharacterBody body;
        float multiplier;
        public float intensity;
        static DamageInfo currentTick;
        bool eternal;
        bool grownReported;
        float timeLeft;
        float sinceTick;

        const int maxTicksPerStep = 4;

        /// <summary>
        /// True only inside Tick's TakeDamage and OnHit calls, because the finally block resets
        /// currentTick right after them.
        /// </summary>
        public static bool IsTick(DamageInfo damageInfo) => damageInfo != null && damageInfo == currentTick;

        public static void Feed(GameObject attacker, CharacterBody victim, float procCoefficient)
        {
            AmaterasuBurn burn = victim ? victim.GetComponent<AmaterasuBurn>() : null;
            // Only a live flame from the same attacker grows: proc 1 adds 0.03, so about 167 such
            // hits take intensity from 0 to 5.
            if (!NetworkServer.active || !burn || burn.extinguished || burn.attacker != attacker) return;
            burn.intensity += 0.03f * procCoefficient;
        }

        /// <summary>
        /// Never lowers intensity, so a flame keeps the higher of its own value and the inherited
        /// one.
        /// </summary>
        public void Inherit(float inherited) => intensity = Mathf.Max(intensity, inherited);

        public static bool Burning(CharacterBody body)
        {
            AmaterasuBurn burn = body ? body.GetComponent<AmaterasuBurn>() : null;
            return burn && !burn.extinguished;
        }

        public void Light(GameObject attacker, CharacterBody attackerBody, HealthComponent health, float multiplier, bool eternal, float duration = -1f)
        {
            this.attacker = attacker;
            this.attackerBody = attackerBody;
            this.health = health;
            this.multiplier = multiplier;
            this.eternal = eternal;
            body = health.body;
            // A zero or negative duration, including the default -1, falls back to 10 seconds.
            timeLeft = duration > 0f ? duration : 10f;
            // Sets 1 only when the buff is absent, so a relight doesn't overwrite a count a tick
            // already set.
            if (body && body.GetBuffCount(SasukeBuffs.amaterasuBuff) == 0)
                body.SetBuffCount(SasukeBuffs.amaterasuBuff.buffIndex, 1);
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || extinguished) return;
            if (!attacker || !attackerBody || !health || !health.alive)
            {
                Extinguish();
                return;
            }
            // Reported at most once per burn, on the first step that intensity reaches 5.
            if (!grownReported && intensity >= 5f)
            {
                grownReported = true;
                TakaSkillUnlocks.FlameGrown(attackerBody, intensity);
            }
            if (!eternal)
            {
                timeLeft -= Time.fixedDeltaTime;
                if (timeLeft <= 0f)
                {
                    Extinguish();
                    return;
                }
            }
            // Damage and its proc chain run at a fixed tick rate no matter the framerate:
            // the flame hits 4 times a second.
            sinceTick += Time.fixedDeltaTime;
            float tickInterval = 0.25f;
            for (int i = 0; i < maxTicksPerStep && sinceTick >= tickInterval && health && health.alive; i++)
            {
                sinceTick -= tickInterval;
                Tick(tickInterval);
            }
            sinceTick = Mathf.Min(sinceTick, tickInterval);
        }

        void Tick(float interval)
        {
            // The buff count shows intensity in hundredths, kept within 1..9999: 0.37 shows 37,
            // and 0 shows 1.
            int buffCount = Mathf.Clamp(Mathf.RoundToInt(intensity * 100f), 1, 9999);
            if (body && body.GetBuffCount(SasukeBuffs.amaterasuBuff) != buffCount)
                body.SetBuffCount(SasukeBuffs.amaterasuBuff.buffIndex, buffCount);
            DamageInfo damageInfo = new DamageInfo
            {
                attacker = attacker, inflictor = attacker,
                damage = TickDamage(interval),
                crit = attackerBody.RollCrit(),
                position = body ? body.corePosition : transform.position,
                force = Vector3.zero,
                procCoefficient = 0.2f,
                damageType = DamageType.DoT,
                damageColorIndex = DamageColorIndex.Void,
                dotIndex = DotController.DotIndex.None,
                inflictedHurtbox = body ? body.mainHurtBox : null
            };
            // Must be set before TakeDamage so handlers reached through it and the OnHit events
            // see IsTick as true.
            currentTick = damageInfo;
            try
            {
                health.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
            }
            finally
            {
                currentTick = null;
            }
        }

        float TickDamage(float interval)
        {
            // For attacker damage 12, multiplier 1 and intensity 0.5, the base is 12 × 1.9 × 0.25
            // = 5.7 and the tick deals 5.7 × 1.5 = 8.55. AmaterasuStats receives the unscaled
            // base.
            float damage = attackerBody.damage * 1.9f * 0.25f * multiplier;
            AmaterasuStats.Tick(damage, intensity);
            return damage * (1f + intensity);
        }

        public void Extinguish()
        {
            // The guard makes repeat calls harmless, since OnDestroy also calls Forget after
            // Destroy runs.
            if (extinguished) return;
            extinguished = true;
            if (body && NetworkServer.active) body.SetBuffCount(SasukeBuffs.amaterasuBuff.buffIndex, 0);
            AmaterasuFlames.Forget(this);
            Destroy(this);
        }

        void OnDestroy() => AmaterasuFlames.Forget(this);
    }
}
