/*
 * Runs the boss's charge in three phases, tracked by the charging and ended flags. The first is a
 * 0.8 second windup that calls Hold each tick. The second is a run that moves the feet along a
 * fixed heading on every physics tick. The third is a rest after the slam, which ends in the main
 * state. OnEnter sets the start point, heading and run length once. FixedUpdate then moves run
 * toward length and calls End a single time when it gets there. Damage, the burst effect and the
 * shake happen only on the server. Animation, sound and foot placement run wherever the state
 * runs.
 */
using System.Collections.Generic;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

// The charge. The Susanoo rises and drives at the target, kept level over
// the ground the whole way. Whoever is in its path is dragged along, and it
// slams where the run ends.

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss {
    public class BossEmsCharge : BossState {

        /// <summary>
        /// Bodies struck by the drag. The set lives for the whole charge and is handed to every
        /// drag hit, so it is shared across ticks and never cleared between them.
        /// </summary>
        readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        bool charging, ended;
        /// <summary>
        /// from is the foot position at entry and way is the heading chosen there. Neither changes
        /// afterwards, so the path is a straight line out from from.
        /// </summary>
        Vector3 from, way;
        /// <summary>
        /// run is the distance covered so far and length is its cap. endAt is the fixedAge at which
        /// End ran, and the rest is timed from it.
        /// </summary>
        float run, length, endAt;

        public override void OnEnter() {
            base.OnEnter();
            CharacterBody body = TargetBody;
            from = characterBody.footPosition;
            Vector3 flat = body ? BossStrike.Flat(body.footPosition - from) : Forward;
            // A flat offset shorter than 0.5 (squared length 0.25) falls back to Forward. For
            // example, a target standing almost straight below the boss gives the boss's own
            // facing instead of a near-zero heading.
            way = flat.sqrMagnitude > 0.25f ? flat.normalized : Forward;
            Face(from + way);
            TakaBossArmor armor = GetComponent<TakaBossArmor>();
            // Reach is 35 when the armor's lastKept is at least 4, and 25 otherwise, which
            // includes having no TakaBossArmor at all. BossStrike.Reach turns the chosen reach
            // into length.
            float reach = armor && armor.lastKept >= 4f ? 35f : 25f;
            length = BossStrike.Reach(from, way, reach);
            Play("EmsChargeStart", 1.2f, 0.05f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.chargeRise, gameObject);
            Say(SasukeVoiceLines.EmsCharge, false);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (!charging && !ended) {
                Hold();
                // The windup lasts 0.8s. On the tick it passes, the run starts and the charge
                // animation plays once, because charging blocks this branch afterwards.
                if (fixedAge >= 0.8f) {
                    charging = true;
                    Play("EmsCharge", 1f, 0.05f, "BufferEmpty");
                    if (isAuthority && characterMotor) {
                        characterMotor.Motor.ForceUnground();
                    }
                }
                return;
            }
            if (charging) {
                // Advance per tick. At speed 30 and a 0.02s fixed step, that is 0.6 per tick. Min
                // clamps the last step so that run lands exactly on length, which is the condition
                // that ends the run below.
                float step = TakaBossSusanooValues.chargeSpeed * Time.fixedDeltaTime;
                Vector3 before = from + way * run;
                run = Mathf.Min(length, run + step);
                Vector3 footAt = BossStrike.Ground(from + way * run, 4f, 10f);
                PlaceFeet(footAt);
                if (NetworkServer.active) {
                    // The strip test is measured from where this tick began, using a length of
                    // step + 2 and the shared half-width. The force pushes struck bodies along the
                    // heading at 1800 and upward at 500, which carries them with the charge.
                    Vector3 start = before, line = way;
                    BossStrike.Hit(characterBody,
                        body => BossStrike.InStrip(start, line, step + 2f, TakaBossSusanooValues.chargeHalfWidth,
                                                   body, 6f), TakaBossSusanooValues.chargeDragDamage,
                        body => line * 1800f + Vector3.up * 500f,
                        DamageTypeCombo.GenericUtility, 0.5f, struck);
                }
                // If length is zero, the first charging tick already meets this and the slam
                // happens in place.
                if (run >= length) {
                    End(footAt);
                }
                return;
            }
            Hold();
            // The rest is counted from endAt rather than from entry, so the time the state runs in
            // total depends on how long the run took.
            if (isAuthority && fixedAge - endAt >= TakaBossSusanooValues.chargeRest) {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Moves the state into the rest phase and plays the slam animation and sound everywhere.
        /// The stunning hit is centred 3 past the landing point along the heading.
        /// </summary>
        void End(Vector3 at) {
            charging = false;
            ended = true;
            endAt = fixedAge;
            Play("EmsBash", 0.8f, 0.05f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.chargeSlam, gameObject);
            if (!NetworkServer.active) {
                return;
            }
            var type = DamageTypeCombo.GenericUtility;
            // The one-second stun is added only to the slam's damage type; the drag hits use plain
            // GenericUtility.
            type.damageType |= DamageType.Stun1s;
            Vector3 front = at + way * 3f;
            BossStrike.Hit(characterBody, body => BossStrike.InCircle(front, TakaBossSusanooValues.chargeEndRadius,
                                                                      body, TakaBossSusanooValues.chargeEndRadius, 4f),
                TakaBossSusanooValues.chargeEndDamage, BossStrike.Away(front, TakaBossSusanooValues.chargeForce, 800f), type);
            if (SusanooContent.burstEffect) {
                EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData { origin = front, scale = TakaBossSusanooValues.chargeEndRadius }, true);
            }
            BossStrike.Shake(front, 3f, 0.4f, 60f);
        }

        public override void OnExit() {
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Only an interrupt at Death priority can replace the charge.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
            return EntityStates.InterruptPriority.Death;
        }
    }
}
