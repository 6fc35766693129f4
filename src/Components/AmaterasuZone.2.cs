/*
 * Makes a ground hazard that lives 4 seconds or until the attacker is gone. Every 0.25 s it
 * overlaps a 6-unit sphere against precise entity hurtboxes. It ignites enemies that are not
 * already burning, with no opening hit and without putting out older flames, so it only ignites
 * while the attacker has room.
 */
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

// burning ground: enemies standing in it are set on fire
public class AmaterasuZone : MonoBehaviour
{
    public GameObject attacker;
    public bool crit;

    const float checkInterval = 0.25f;
    float age;
    /// <summary>
    /// Starting at the interval makes the first check happen on the first physics step.
    /// </summary>
    float sinceCheck = checkInterval;

    void FixedUpdate()
    {
        age += Time.fixedDeltaTime;
        if (age > 4f || !attacker)
        {
            Destroy(gameObject);
            return;
        }

        sinceCheck += Time.fixedDeltaTime;
        if (sinceCheck < checkInterval) return;
        sinceCheck = 0f;

        CharacterBody attackerBody = attacker.GetComponent<CharacterBody>();
        // If the attacker's team cannot be read, the Player team is assumed.
        TeamIndex team = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;

        // a target may own several colliders: handle each one once
        System.Collections.Generic.HashSet<HealthComponent> touched = new();
        foreach (Collider collider in Physics.OverlapSphere(
                     transform.position, 6f,
                     LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
        {
            HurtBox hit = collider.GetComponent<HurtBox>();
            HealthComponent health = hit ? hit.healthComponent : null;
            if (!health || !health.alive || !health.body || !touched.Add(health)) continue;

            // Targets with a timed burn are skipped as well as those with an eternal one.
            if (AmaterasuBurn.Burning(health.body)) continue;
            if (health.body.teamComponent && TeamManager.IsTeamEnemy(team, health.body.teamComponent.teamIndex))
                AmaterasuFlames.Ignite(attacker, health, crit, false, false);
        }
    }
}
