/*
 * Delays an ignition on its own GameObject. Once the delay runs out it calls Ignite for an eternal
 * burn, or IgniteFor when burnFor is positive, and then destroys itself. An eternal leap holds a
 * slot in AmaterasuFlames while pending. Arrive releases that slot exactly once, whether the leap
 * fires or is destroyed first.
 */
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

public class AmaterasuLeap : MonoBehaviour
{
    GameObject attacker;
    HealthComponent victim;
    float delay;
    float burnFor;
    float inherited;
    bool arrived;

    public static void Schedule(GameObject attacker, HealthComponent victim, float delay, float burnFor = 0f, float inherited = 0f)
    {
        AmaterasuLeap leap = new GameObject("SasukeAmaterasuLeap").AddComponent<AmaterasuLeap>();
        leap.attacker = attacker;
        leap.victim = victim;
        leap.delay = delay;
        leap.burnFor = burnFor;
        leap.inherited = inherited;
        if (burnFor <= 0f) // timed burns do not count toward the limit
            AmaterasuFlames.Leaping(attacker, 1);
    }

    void FixedUpdate()
    {
        delay -= Time.fixedDeltaTime;
        // With a delay of 0.3 the leap fires on the first physics step after about 0.3 s.
        if (delay > 0f) return;

        Arrive();
        if (burnFor > 0f)
        {
            bool born = AmaterasuFlames.IgniteFor(attacker, victim, burnFor);
            // Intensity is inherited only when IgniteFor created a new burn, so a burn already on
            // the victim is left unchanged.
            AmaterasuBurn burn = born && inherited > 0f && victim ? victim.GetComponent<AmaterasuBurn>() : null;
            if (burn) burn.Inherit(inherited);
        }
        else AmaterasuFlames.Ignite(attacker, victim, false, false, false, null, inherited);
        Destroy(gameObject);
    }

    void Arrive()
    {
        if (arrived) return;
        arrived = true;
        if (burnFor <= 0f) AmaterasuFlames.Leaping(attacker, -1);
    }

    void OnDestroy() => Arrive(); // destroyed before arriving: the slot is freed anyway
}
