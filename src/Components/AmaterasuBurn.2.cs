/*
 * Runs a server-side damage-over-time burn attached to a victim. Light sets the burn up and shows
 * the amaterasu buff. FixedUpdate counts down a timed burn and deals ticks at a rate scaled by the
 * attacker's attack speed. Feed and Inherit raise the intensity, which scales each tick's damage.
 * Extinguish clears the buff, removes the burn from AmaterasuFlames and destroys the component.
 * The static currentTick lets hit handlers recognise the burn's own damage.
 */
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

public class AmaterasuBurn : MonoBehaviour
{
    const int maxTicksPerStep = 4;

    public GameObject attacker;
    public HealthComponent health;
    public bool extinguished;

    CharacterBody attackerBody;
    CharacterBody body;
    float multiplier;
    public float intensity;

    // set while a burn tick is being dealt
    static DamageInfo currentTick;
    /// <summary>
    /// Compares by reference with the DamageInfo that Tick is dealing, so it is true only inside
    /// that tick's TakeDamage, OnHitEnemy and OnHitAll calls.
    /// </summary>
    public static bool IsTick(DamageInfo damageInfo) => damageInfo != null && damageInfo == currentTick;

    bool eternal;
    float timeLeft;
    float sinceTick;

    public static void Feed(GameObject attacker, CharacterBody victim, float procCoefficient)
    {
        AmaterasuBurn burn = victim ? victim.GetComponent<AmaterasuBurn>() : null;
        if (!NetworkServer.active || !burn || burn.extinguished || burn.attacker != attacker)
            return;
        // With a proc coefficient of 1 this adds 0.03, so each later tick deals 3 percent more,
        // because TickDamage multiplies by 1 + intensity.
        burn.intensity += 0.03f * procCoefficient;
    }

    public void Inherit(float inherited) => intensity = Mathf.Max(intensity, inherited);

    public static bool Burning(CharacterBody body)
    {
        AmaterasuBurn burn = body ? body.GetComponent<AmaterasuBurn>() : null;
        return burn && !burn.extinguished;
    }

    public void Light(GameObject attacker, CharacterBody attackerBody, HealthComponent health,
        float multiplier, bool eternal, float duration = -1f)
    {
        this.attacker = attacker;
        this.attackerBody = attackerBody;
        this.health = health;
        this.multiplier = multiplier;
        this.eternal = eternal;
        body = health.body;
        // A duration of zero or less becomes 10 seconds. Eternal burns never count timeLeft down.
        timeLeft = duration > 0f ? duration : 10f;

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

        if (!eternal)
        {
            timeLeft -= Time.fixedDeltaTime;
            if (timeLeft <= 0f)
            {
                Extinguish();
                return;
            }
        }

        sinceTick += Time.fixedDeltaTime;
        // At attack speed 1 the interval is 0.25 s, and at 2 it is 0.125 s. The 0.1 floor caps the
        // interval at 2.5 s.
        float interval = 0.25f / Mathf.Max(0.1f, attackerBody.attackSpeed);

        // catching up after a long hitch must not rain the missed ticks at once
        for (int ticks = 0; ticks < maxTicksPerStep && sinceTick >= interval && health && health.alive; ticks++)
        {
            sinceTick -= interval;
            Tick(interval);
        }
        // Drops any backlog beyond one pending tick. For example, sinceTick 2.0 with interval 0.25
        // deals 4 ticks, leaves 1.0, is clamped to 0.25, and so deals only one tick next step.
        sinceTick = Mathf.Min(sinceTick, interval);
    }

    void Tick(float interval)
    {
        // The buff stack count shows intensity as a percentage: 0.15 gives 15 stacks. The floor of
        // 1 keeps the buff visible at zero intensity.
        int rounded = Mathf.Clamp(Mathf.RoundToInt(intensity * 100f), 1, 9999);
        if (body && body.GetBuffCount(SasukeBuffs.amaterasuBuff) != rounded)
            body.SetBuffCount(SasukeBuffs.amaterasuBuff.buffIndex, rounded);

        DamageInfo damage = new()
        {
            attacker = attacker,
            inflictor = attacker,
            damage = TickDamage(interval),
            crit = attackerBody.RollCrit(),
            position = body ? body.corePosition : transform.position,
            force = Vector3.zero,
            procCoefficient = 0.2f,
            damageType = DamageType.DoT,
            damageColorIndex = DamageColorIndex.SuperBleed,
            dotIndex = DotController.DotIndex.None,
            inflictedHurtbox = body ? body.mainHurtBox : null
        };

        // Set before dealing and cleared in finally, so IsTick cannot stay true after an
        // exception.
        currentTick = damage;
        try
        {
            health.TakeDamage(damage);
            GlobalEventManager.instance.OnHitEnemy(damage, health.gameObject);
            GlobalEventManager.instance.OnHitAll(damage, health.gameObject);
        }
        finally
        {
            currentTick = null;
        }
    }

    float TickDamage(float interval)
    {
        // For example, attacker damage 12 and multiplier 1.2 give 12 × 1.9 × 0.25 × 1.2 = 6.84 per
        // tick. With intensity 0.5 the tick deals 10.26.
        float plain = attackerBody.damage * 1.9f
                      * 0.25f
                      * multiplier;

        // the grown intensity adds on top of the plain burn
        AmaterasuStats.Tick(plain, intensity);
        return plain * (1f + intensity);
    }

    public void Extinguish()
    {
        // Makes repeated calls harmless, since Trim, MakeRoom, the death handler and FixedUpdate
        // may each reach the same burn.
        if (extinguished) return;
        extinguished = true;

        if (body && NetworkServer.active)
            body.SetBuffCount(SasukeBuffs.amaterasuBuff.buffIndex, 0);

        AmaterasuFlames.Forget(this);

        Destroy(this);
    }

    /// <summary>
    /// Also removes the burn from the registry when it is destroyed without Extinguish.
    /// </summary>
    void OnDestroy() => AmaterasuFlames.Forget(this);
}
