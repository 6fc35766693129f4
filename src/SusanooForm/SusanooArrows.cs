/*
 * Schedules and runs a server-side volley of ten falling arrows. Rain builds the Arrow records
 * with their fall, land and burst times and aim points. FixedUpdate then walks each record through
 * fall, landing and burst, in that order. Landing fires a small blast, and the burst fires a
 * larger one and sets each body it hits burning through SusanooContent.Blaze. A locked arrow
 * follows its target's core until the target dies, then keeps the last point it saw.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    /// <summary>
    /// The ten arrows of Susanoo. Each one falls from the sky, strikes a small blast where it lands, and bursts
    /// in a larger blast a moment later, setting every body the burst hits ablaze.
    /// </summary>
    public class SusanooArrows : MonoBehaviour
    {
        private CharacterBody body;

        public static SusanooArrows Of(CharacterBody body)
        {
            // Null when the body is missing or carries no SusanooArrows.
            return body ? body.GetComponent<SusanooArrows>() : null;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// Rains the arrows on the living targets, cycled when there are more arrows than targets; with no target
        /// alive, they scatter around the aim point.
        /// </summary>
        public void Rain(List<HurtBox> targets, Vector3 sky, Vector3 aimPoint, float damageStat, bool crit)
        {
            // Clients schedule nothing; the arrows, blasts and burns are made only on the server.
            if (!NetworkServer.active) { return; }

            float now = Time.fixedTime;
            float falls = now + 0.45f;
            // 0.63 is 9 × 0.07, so this is the time the tenth arrow lands. For example, with now =
            // 10 the arrows fall from 10.45 to 11.08 and have all landed by 11.38.
            float landAt = falls + 0.63f + 0.3f;
            List<HurtBox> alive = targets.Where(hurtBox => hurtBox &&
                                                           hurtBox.healthComponent &&
                                                           hurtBox.healthComponent.alive).ToList();

            for (int i = 0; i < 10; i++)
            {
                Arrow arrow = new Arrow
                {
                    fallAt = falls + i * 0.07f,
                    damage = 1.2f * damageStat,
                    burstDamage = 1.6f * damageStat,
                    crit = crit,
                    sky = sky + UnityEngine.Random.insideUnitSphere * 4f
                };
                arrow.landAt = arrow.fallAt + 0.3f;
                // Bursts start 0.6s after the last landing and follow each other 0.04s apart: with
                // now = 10, arrow 0 bursts at 11.98 and arrow 9 at 12.34.
                arrow.burstAt = landAt + 0.6f + i * 0.04f;

                if (alive.Count > 0)
                {
                    // The first arrows each lock onto one body; the rest land on the ground around the bodies.
                    CharacterBody enemy = alive[i % alive.Count].healthComponent.body;
                    // With three living targets, arrows 0 to 2 lock onto them. Arrows 3 to 9 fall
                    // around targets 0, 1, 2, 0 and so on by i % 3, at 0.8 to 1 times (2.2 + body
                    // radius) from the feet.
                    if (i < alive.Count)
                    {
                        arrow.target = enemy;
                        arrow.point = enemy.corePosition;
                    }
                    else
                    {
                        Vector2 drift = UnityEngine.Random.insideUnitCircle.normalized
                                        * UnityEngine.Random.Range(0.8f, 1f)
                                        * (2.2f + enemy.radius);
                        arrow.point = BossVfx.Ground(enemy.footPosition + new Vector3(drift.x, 0f, drift.y),
                                                     6f, 20f);
                    }
                }
                else
                {
                    // Up to 6 units from the aim point in a random direction.
                    Vector2 drift = UnityEngine.Random.insideUnitCircle * 6f;
                    arrow.point = BossVfx.Ground(aimPoint + new Vector3(drift.x, 0f, drift.y),
                                                 8f, 30f);
                }

                arrows.Add(arrow);
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || arrows.Count == 0) { return; }

            float now = Time.fixedTime;
            // Walked backwards so that RemoveAt does not skip the next arrow.
            for (int i = arrows.Count - 1; i >= 0; i--)
            {
                Arrow arrow = arrows[i];

                // The three checks are not exclusive: an arrow whose times have all passed can
                // fall, land and burst in the same tick.
                if (!arrow.fell && now >= arrow.fallAt)
                {
                    arrow.fell = true;
                    if (!Alive(arrow.target))
                    {
                        // The target died while the arrow was still up: released.
                        arrow.target = null;
                    }
                    else
                    {
                        // Locked while falling: the arrow aims at the body's core.
                        arrow.point = arrow.target.corePosition;
                    }
                    // 0.3 is the same fall time as landAt - fallAt in Rain, so the visual reaches
                    // the point as Land fires.
                    SusanooArrowVisuals.Fall(arrow.sky, arrow.point, arrow.target, 0.3f,
                                             arrow.burstAt - arrow.landAt,
                                             1f);
                }

                if (arrow.fell && !arrow.landed && now >= arrow.landAt)
                {
                    arrow.landed = true;
                    Land(arrow);
                }

                if (arrow.landed && now >= arrow.burstAt)
                {
                    // Removed before bursting so the arrow is never processed again.
                    arrows.RemoveAt(i);
                    Burst(arrow);
                }
            }
        }

        private static bool Alive(CharacterBody enemy)
        {
            return enemy && enemy.healthComponent && enemy.healthComponent.alive;
        }

        /// <summary>
        /// Where the arrow is now: the target's live core while it stands, the last known point when it does not.
        /// </summary>
        private static Vector3 Where(Arrow arrow)
        {
            if (Alive(arrow.target))
            {
                // Land stores the point it used, so a burst after the target dies happens where
                // the landing tracked it.
                arrow.point = arrow.target.corePosition;
            }
            return arrow.point;
        }

        private BlastAttack Blast(Vector3 at, float radius, float damage, bool crit, float force)
        {
            return new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damage,
                baseForce = force,
                crit = crit,
                damageType = DamageTypeCombo.GenericSpecial,
                procCoefficient = 1f
            };
        }

        private void Land(Arrow arrow)
        {
            // With the body gone the arrow still runs its schedule but deals nothing.
            if (!body) { return; }

            Vector3 at = Where(arrow);
            EffectManager.SimpleSoundEffect(SusanooContent.arrowHitSoundEvent.index, at, true);
            // Radius 2.5 at 1.2 × the damage stat. The burst is larger, with radius 4 at 1.6 ×.
            Blast(at, 2.5f, arrow.damage, arrow.crit, 300f).Fire();
        }

        private void Burst(Arrow arrow)
        {
            if (!body) { return; }

            Vector3 at = Where(arrow);
            EntonVisuals.Burst(at, 4f);
            if (SasukeAssets.amaterasuIgniteSoundEvent != null)
            {
                EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, at, true);
            }

            BlastAttack.Result result = Blast(at, 4f, arrow.burstDamage, arrow.crit, 500f).Fire();
            // Nothing to ignite when the blast reports no hit points.
            if (result.hitPoints == null) { return; }

            // One blaze per body, however many of its hurtboxes the burst hit.
            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
            {
                HealthComponent enemy = hitPoint.hurtBox ? hitPoint.hurtBox.healthComponent : null;
                if (enemy && hit.Add(enemy))
                {
                    SusanooContent.Blaze(gameObject, enemy, arrow.crit, 6f);
                }
            }
        }

        /// <summary>
        /// One scheduled arrow; fell and landed record which stages have already run.
        /// </summary>
        private class Arrow
        {
            public float fallAt, landAt, burstAt;
            public Vector3 sky, point;
            public CharacterBody target;
            public float damage, burstDamage;
            public bool crit;
            public bool fell, landed;
        }

        private readonly List<Arrow> arrows = new List<Arrow>();
    }
}
