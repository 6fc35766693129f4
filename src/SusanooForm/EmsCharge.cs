/*
 * Runs the dash as an entity state. The authority fixes the flat direction and whether the bash's
 * link window is open, and both reach other peers through serialization. While the dash is
 * running, each fixed step moves the body by root motion. The server sweeps a sphere ahead that
 * hits each enemy once and drags lighter ones along, and, when linked, the authority lays flame
 * bursts behind. When the dash ends the server slams once to stun, hitting directly or, linked,
 * spending the shield's stored damage in one burst. A short recovery follows before the state
 * ends.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // shift
    // a dash along the aim that hits and carries the enemies it meets, ending in a
    // slam that stuns. cast inside the bash's window it is linked: it goes further,
    // hits harder, leaves a burning trail and the slam releases what the shield stopped.
    public class EmsCharge : BaseState, IFormState
    {
        /// <summary>
        /// the flat unit direction of the dash, fixed on entry and reapplied as the facing every
        /// step
        /// </summary>
        private Vector3 way;
        /// <summary>
        /// set on the first step past the dash so the slam, its sound and its animation happen once
        /// </summary>
        private bool ended;

        // each enemy takes the dash hit once
        private readonly HashSet<HealthComponent> caught = new();

        // read on the authority from the link window, sent with the state
        public bool linked;

        // where the dash set off and how many trail bursts are down behind it
        private Vector3 trailFrom;
        /// <summary>
        /// the next burst goes at (trailed + 1) spacings from trailFrom
        /// </summary>
        private int trailed;

        /// <summary>
        /// 20 units unlinked, 30 linked; the root motion and Sweep both divide it by
        /// chargeDuration, so carried enemies keep pace with the body
        /// </summary>
        private float Distance => linked ? EmsStaticValues.chargeLinkDistance : EmsStaticValues.chargeDistance;
        /// <summary>
        /// scales the dash hit and the slam, 2 becomes 3.5 and 4 becomes 7 when linked
        /// </summary>
        private float Power => linked ? EmsStaticValues.chargeLinkMultiplier : 1f;

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();

                // Only the authority reads the window, and it does so before Close below spends
                // it, and only it aims the dash. Other peers get linked and way from OnDeserialize.
                linked = EmsLink.Get(characterBody).Linkable;

                way = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
                // if the horizontal part is shorter than 0.1, from aiming nearly straight up or
                // down, the current facing is used instead
                way = way.sqrMagnitude > 0.01f ? way.normalized : EmsShared.Forward(characterDirection, transform);
            }

            if (characterDirection)
            {
                characterDirection.forward = way;
            }

            // the cast spends the link window
            EmsLink.Get(characterBody).Close();

            // the start pose blends over 1.5 times the 0.12s wind-up, so it is still blending when
            // the dash pose takes over
            PlayCrossfade("FullBody, Override", "EmsChargeStart", "Roll.playbackRate", EmsStaticValues.chargeStartTime * 1.5f, 0.05f);

            Util.PlaySound(SusanooSounds.chargeRise, gameObject);

            if (linked)
            {
                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            }

            StormVoice.Say(gameObject, SasukeVoiceLines.EmsCharge, 0.8f, false);

            if (NetworkServer.active)
            {
                // lasts 0.85s from entry, just past the slam at 0.77s (0.12 wind-up plus 0.65
                // dash)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, EmsStaticValues.chargeDuration + 0.2f);
            }

            trailFrom = characterBody.footPosition;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterDirection)
            {
                characterDirection.forward = way;
            }

            // true from 0.12s up to 0.77s after entry
            bool inside = fixedAge >= EmsStaticValues.chargeStartTime && fixedAge < EmsStaticValues.chargeStartTime + EmsStaticValues.chargeDuration;

            // only the first step inside has a previous age, fixedAge minus one step, still below
            // the start
            if (inside && fixedAge - Time.fixedDeltaTime < EmsStaticValues.chargeStartTime)
            {
                PlayCrossfade("FullBody, Override", "EmsCharge", 0.05f);
            }

            if (isAuthority && characterMotor)
            {
                // cleared for the whole state so input can't steer the wind-up, the dash or the
                // recovery
                characterMotor.moveDirection = Vector3.zero;

                if (inside)
                {
                    // each step adds Distance × dt / 0.65, so the dash sums to Distance: 20 units
                    // at about 30.8 per second, or 30 at about 46.2 when linked
                    characterMotor.rootMotion += way * (Distance / EmsStaticValues.chargeDuration * Time.fixedDeltaTime);

                    // flat across the dash, only falling is kept
                    Vector3 v = characterMotor.velocity;
                    // horizontal velocity is zeroed so root motion alone sets the path, and upward
                    // speed is dropped while falling is kept
                    characterMotor.velocity = new Vector3(0f, Mathf.Min(v.y, 0f), 0f);
                }
            }

            if (NetworkServer.active && inside)
            {
                // hits and carrying are decided on the server only
                Sweep();
            }

            if (linked && isAuthority && inside)
            {
                Trail();
            }

            if (!ended && fixedAge >= EmsStaticValues.chargeStartTime + EmsStaticValues.chargeDuration)
            {
                ended = true;

                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
                Util.PlaySound(SusanooSounds.chargeSlam, gameObject);

                if (NetworkServer.active)
                {
                    End();
                }
            }

            // 0.3s of recovery after the slam, so the state ends at 1.07s
            if (isAuthority && fixedAge >= EmsStaticValues.chargeStartTime + EmsStaticValues.chargeDuration + EmsStaticValues.chargeEndTime)
            {
                outer.SetNextStateToMain();
            }
        }

        // one flame burst every spacing down the travelled path
        private void Trail()
        {
            Vector3 travelled = characterBody.footPosition - trailFrom;
            // only horizontal distance counts, so falling doesn't lay bursts
            travelled.y = 0f;

            // a loop rather than a single check, so a step that covers more than one spacing
            // places every burst it passed; bursts sit along way from the start at 5, 10, 15 units
            // and so on, not along the path actually taken
            while (travelled.magnitude >= (trailed + 1) * EmsStaticValues.chargeTrailSpacing)
            {
                trailed++;

                Vector3 at = EmsShared.Ground(trailFrom + way * (trailed * EmsStaticValues.chargeTrailSpacing), 6f, 12f) + Vector3.up * 0.8f;

                EmsShared.Amaterasu(this, gameObject, GetTeam(), at, EmsStaticValues.chargeTrailRadius, EmsStaticValues.chargeTrailDamageCoefficient * damageStat, RollCrit(), DamageSource.Utility, 300f);
            }
        }

        private void Sweep()
        {
            Vector3 at = characterBody.footPosition + way * EmsStaticValues.chargeAhead + Vector3.up * 1.5f;
            // the same rate as the root motion, so carried enemies move with the dash
            float speed = Distance / EmsStaticValues.chargeDuration;

            foreach (HurtBox hurtBox in SusanooTargets.Enemies(characterBody, at, EmsStaticValues.chargeCatchRadius))
            {
                HealthComponent health = hurtBox.healthComponent;
                CharacterBody body = health.body;

                // caught limits damage to one hit per HealthComponent per dash, while the carry
                // below applies on every step
                if (!caught.Contains(health))
                {
                    caught.Add(health);

                    Hit(hurtBox, EmsStaticValues.chargeDamageCoefficient * Power, way * 800f);
                }

                // carried along in front of the dash
                if (!body.isChampion && !body.isBoss)
                {
                    // the carry point sits one unit plus the body's own radius ahead of the sweep
                    // centre
                    Vector3 carry = at + way * (1f + body.radius);
                    // dash speed plus a pull of six times the offset: a body 2 units short of the
                    // carry point gets 12 more units per second toward it
                    Vector3 velocity = way * speed + (carry - body.corePosition) * 6f;

                    if (body.characterMotor)
                    {
                        // unground the motor so the set velocity isn't held to the floor
                        body.characterMotor.Motor.ForceUnground();
                        body.characterMotor.velocity = velocity;
                    }
                    else if (body.rigidbody)
                    {
                        body.rigidbody.velocity = velocity;
                    }
                }
            }
        }

        private void End()
        {
            Vector3 at = characterBody.footPosition + way * EmsStaticValues.chargeAhead + Vector3.up * 1.5f;

            foreach (HurtBox hurtBox in SusanooTargets.Enemies(characterBody, at, EmsStaticValues.chargeEndRadius))
            {
                // linked, the slam's damage comes from the burst below
                if (!linked)
                {
                    // unlinked, the slam is a plain 4× damageStat hit with a forward-and-up launch
                    Hit(hurtBox, EmsStaticValues.chargeEndDamageCoefficient, way * 1500f + Vector3.up * 900f);
                }

                // the stun applies in both cases, to each enemy found in the 6-unit radius
                SetStateOnHurt stun = hurtBox.healthComponent.GetComponent<SetStateOnHurt>();

                if (stun && stun.canBeStunned)
                {
                    stun.SetStun(EmsStaticValues.chargeStun);
                }
            }

            if (linked)
            {
                // what the shield stopped is spent on the slam, up to a cap
                float taken = EmsShield.Get(characterBody).Spend();

                // e.g. damageStat 12 with 500 stopped: 7 × 12 = 84, plus min(500, 360) = 360,
                // gives 444
                float end = EmsStaticValues.chargeEndDamageCoefficient * Power * damageStat + Mathf.Min(taken * EmsStaticValues.reflectShare, EmsStaticValues.reflectCap * damageStat);

                EmsShared.Amaterasu(this, gameObject, GetTeam(), at, EmsStaticValues.chargeEndRadius, end, RollCrit(), DamageSource.Utility, 0f, way * 1500f + Vector3.up * 900f);
            }

            if (SusanooContent.burstEffect)
            {
                // scale 0.7 × 6 = 4.2
                EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData { origin = at, scale = EmsStaticValues.chargeEndRadius * 0.7f }, true);
            }

            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = linked ? 4f : 3f, frequency = 20f, cycleOffset = 0f }, 0.3f, 30f, true);
        }

        private void Hit(HurtBox hurtBox, float coefficient, Vector3 force)
        {
            HealthComponent health = hurtBox.healthComponent;

            // missing or dead targets are skipped, so no damage or on-hit events fire for them
            if (!health || !health.alive)
            {
                return;
            }

            DamageInfo info = new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = coefficient * damageStat,
                crit = RollCrit(),
                procCoefficient = 1f,
                position = hurtBox.transform.position,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericUtility,
                force = force,
                inflictedHurtbox = hurtBox
            };

            health.TakeDamage(info);
            // the global hit events after TakeDamage let on-hit item effects proc from the dash
            // and the slam at full proc coefficient
            GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
            GlobalEventManager.instance.OnHitAll(info, health.gameObject);

            if (SusanooContent.impactEffect)
            {
                EffectManager.SpawnEffect(SusanooContent.impactEffect, new EffectData { origin = hurtBox.transform.position, scale = 2f }, true);
            }
        }

        public override void OnExit()
        {
            // also runs when the state is cut short, so the dash pose never lingers
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // until the slam at 0.77s only death can interrupt, and after it the recovery can be
            // cancelled by skills
            return fixedAge < EmsStaticValues.chargeStartTime + EmsStaticValues.chargeDuration
                ? InterruptPriority.Death
                : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);

            // the write order must match the read order in OnDeserialize
            writer.Write(way);
            writer.Write(linked);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            way = reader.ReadVector3();
            linked = reader.ReadBoolean();
        }
    }
}
