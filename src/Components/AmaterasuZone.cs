/*
 * Spreads flames for up to 4 seconds. Every 0.25 s it lights each living enemy of the attacker's
 * team within 6 units that isn't already burning. The zone destroys its own object once it is 4
 * seconds old or the attacker is gone.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    public class AmaterasuZone : MonoBehaviour
    {
        public GameObject attacker;
        public bool crit;

        float age;
        /// <summary>
        /// Starting at the interval makes the first check run on the first physics step.
        /// </summary>
        float sinceCheck = 0.25f;
        const float checkInterval = 0.25f;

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
            // Without a team component the attacker counts as the player team.
            TeamIndex team = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            // A body with several hurtboxes in range is checked once per pass, because Add fails
            // on the second hurtbox.
            HashSet<HealthComponent> seen = new HashSet<HealthComponent>();
            foreach (Collider collider in Physics.OverlapSphere(transform.position, 6f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || !health.alive || !health.body || !seen.Add(health) || AmaterasuBurn.Burning(health.body) || !health.body.teamComponent || !TeamManager.IsTeamEnemy(team, health.body.teamComponent.teamIndex))
                {
                    continue;
                }
                AmaterasuFlames.Ignite(attacker, health, crit, false, false, null, 0f);
            }
        }
    }
}
