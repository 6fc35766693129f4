/*
 * Grabs a target, carries it along a hand path and slams it down, over a fixed 1.35 s. The
 * authority instance picks the target and serializes a reference that other instances resolve on
 * entry. The body stays locked facing the target. At 0.1 s Catch plays the grab effect and stuns,
 * and then, until the slam, the server pulls a non-heavy target toward a keyframed hand point each
 * tick. At 0.84375 s Slam teleports the target to the ground, deals direct damage and fires a
 * blast. Frame maps time onto animation frames 0 to 48.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    public class SusanooHandGrab : BaseSkillState, SasukeMangekyouMod.Forms.IFormState
    {
        /// <summary>
        /// This reference is what gets serialized, and remote instances rebuild target from it.
        /// </summary>
        private HurtBoxReference targetReference;
        private HurtBox target;
        private bool caught;
        private bool struck;
        private Vector3 facing;
        private Vector3 origin;

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                SkillCancel.CancelCombo(gameObject);
                target = SusanooTargets.Grab(characterBody, GetAimRay(), 15f, 40f);
                targetReference = HurtBoxReference.FromHurtBox(target);
            }
            else
            {
                // Non-authority instances rely on the reference read in OnDeserialize.
                target = targetReference.ResolveHurtBox();
            }

            // Bearing points toward the target's core, or along the aim when there is no target;
            // it is flattened, and transform.forward is the fallback when it is near zero.
            Vector3 bearing = target && target.healthComponent && target.healthComponent.body ? target.healthComponent.body.corePosition - transform.position : GetAimRay().direction;
            bearing.y = 0f;
            facing = bearing.sqrMagnitude > 0.01f ? bearing.normalized : transform.forward;
            // The hand path is measured from the feet position captured at entry.
            origin = characterBody.footPosition;
            Face();

            PlayCrossfade("FullBody, Override", "SusGrab", "Roll.playbackRate", 1.35f, 0.05f);
            Util.PlaySound(SusanooSounds.claw, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.SusanooGrab, 0.8f, true);
        }

        private void Face()
        {
            if (!characterDirection)
                return;
            characterDirection.moveVector = facing;
            characterDirection.forward = facing;
        }

        public override void Update()
        {
            base.Update();
            Face();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            Face();
            if (isAuthority && characterMotor)
            {
                // On the authority instance, horizontal motion is removed and falling is capped at
                // 4.
                characterMotor.moveDirection = Vector3.zero;
                Vector3 velocity = characterMotor.velocity;
                characterMotor.velocity = new Vector3(0f, Mathf.Max(velocity.y, -4f), 0f);
            }

            if (!caught && fixedAge >= 0.1f)
            {
                caught = true;
                Catch();
            }

            // The server carries the target on every tick between catch and slam.
            if (caught && !struck && NetworkServer.active)
                Carry();

            // 0.84375 s is frame 30 of 48 (0.84375 / 1.35 x 48), the same frame that Slam reads
            // from the hand path.
            if (!struck && fixedAge >= 0.84375f)
            {
                struck = true;
                Slam();
            }

            if (isAuthority && fixedAge >= 1.35f)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Returns null when the target is missing or dead, so every later step can skip it.
        /// </summary>
        private CharacterBody Victim
        {
            get
            {
                if (!target || !target.healthComponent || !target.healthComponent.alive)
                    return null;
                return target.healthComponent.body;
            }
        }

        /// <summary>
        /// Champions and bosses are never carried or teleported; the slam lands at their feet.
        /// </summary>
        private static bool Heavy(CharacterBody body)
        {
            return body && (body.isChampion || body.isBoss);
        }

        /// <summary>
        /// Interpolates linearly between keyframes. Frames past the last keyframe use the final
        /// point, and frames before the first keyframe clamp to the first point.
        /// </summary>
        private Vector3 HandPoint(float frame)
        {
            int last = SusanooStaticValues.handPathFrames.Length - 1;
            Vector3 sway = SusanooStaticValues.handPath[last];
            for (int i = 0; i < last; i++)
            {
                if (frame <= SusanooStaticValues.handPathFrames[i + 1])
                {
                    sway = Vector3.Lerp(SusanooStaticValues.handPath[i], SusanooStaticValues.handPath[i + 1], Mathf.InverseLerp(SusanooStaticValues.handPathFrames[i], SusanooStaticValues.handPathFrames[i + 1], frame));
                    break;
                }
            }

            Vector3 side = Vector3.Cross(Vector3.up, facing);
            float scale = 1.17f;
            // sway.x is forward, y is up and z is to the right of the facing, all scaled by 1.17.
            return origin + (facing * sway.x + Vector3.up * sway.y + side * sway.z) * scale;
        }

        private static float Frame(float time)
        {
            // Example: at 0.675 s this gives frame 24.
            return Mathf.Clamp(time / 1.35f * 48f, 0f, 48f);
        }

        private void Catch()
        {
            CharacterBody body = Victim;
            Util.PlaySound(SusanooSounds.grab, gameObject);

            // With no living victim, the grab sound still plays.
            if (!body)
                return;
            if (SusanooContent.catchEffect)
            {
                EffectManager.SpawnEffect(SusanooContent.catchEffect, new EffectData
                {
                    origin = body.corePosition,
                    scale = Mathf.Clamp(body.radius, 1f, 3f),
                }, false);
            }

            if (!NetworkServer.active)
                return;

            SetStateOnHurt pose = body.GetComponent<SetStateOnHurt>();
            // Only the server applies the stun, and only to bodies that can be stunned.
            if (pose && pose.canBeStunned)
                pose.SetStun(1.04375f);
        }

        private void Carry()
        {
            CharacterBody body = Victim;
            if (!body || Heavy(body))
                return;

            // Velocity is chosen to reach the next tick's hand point in a single tick, then capped
            // at 90.
            Vector3 velocity = (HandPoint(Frame(fixedAge + Time.fixedDeltaTime)) - body.corePosition) / Time.fixedDeltaTime;
            if (velocity.magnitude > 90f)
                velocity = velocity.normalized * 90f;

            if (body.characterMotor)
            {
                body.characterMotor.velocity = velocity;
                if (body.characterMotor.Motor)
                    body.characterMotor.Motor.ForceUnground(0.1f);
            }
            else if (body.rigidbody)
            {
                body.rigidbody.velocity = velocity;
            }
        }

        private void Slam()
        {
            Util.PlaySound(SusanooSounds.slam, gameObject);

            CharacterBody body = Victim;
            bool heavy = Heavy(body);
            Vector3 point = BossVfx.Ground(HandPoint(30f), 4f, 12f);
            // A heavy victim is not moved, so the impact is centred on its feet instead.
            Vector3 landing = heavy ? body.footPosition : point;
            // The camera shake runs on every instance; everything after it runs on the server
            // only.
            ShakeEmitter.CreateSimpleShakeEmitter(landing, new Wave
            {
                amplitude = 3f,
                frequency = 20f,
                cycleOffset = 0f,
            }, 0.3f, 30f, true);

            if (!NetworkServer.active)
                return;

            if (body && !heavy)
            {
                // A non-heavy victim is placed at the slam point and its velocity zeroed, so the
                // carry speed does not carry on after the slam.
                TeleportHelper.TeleportBody(body, point);
                if (body.characterMotor)
                    body.characterMotor.velocity = Vector3.zero;
                else if (body.rigidbody)
                    body.rigidbody.velocity = Vector3.zero;
            }

            if (SusanooContent.burstEffect)
            {
                EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData
                {
                    origin = landing,
                    scale = 5f,
                }, true);
            }

            // One crit roll is shared by the direct hit and the blast.
            bool crit = RollCrit();
            if (body)
            {
                DamageInfo hit = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = 4f * damageStat,
                    crit = crit,
                    procCoefficient = 1f,
                    position = body.corePosition,
                    force = Vector3.down * 800f,
                    damageType = DamageTypeCombo.GenericUtility,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = body.mainHurtBox,
                };
                HealthComponent health = body.healthComponent;
                // Direct 4x damage is applied by hand, then on-hit and on-hit-all events are
                // raised so item effects still trigger.
                health.TakeDamage(hit);
                GlobalEventManager.instance.OnHitEnemy(hit, health.gameObject);
                GlobalEventManager.instance.OnHitAll(hit, health.gameObject);

                if (health.alive)
                {
                    SetStateOnHurt combo = body.GetComponent<SetStateOnHurt>();
                    // A victim that survives is stunned for 2 s.
                    if (combo && combo.canBeStunned)
                        combo.SetStun(2f);
                }
            }

            // A 5 radius blast at the landing point for 2x damage; the grabbed body is not
            // excluded from it.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = landing + Vector3.up * 0.5f,
                radius = 5f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 2f * damageStat,
                baseForce = 600f,
                bonusForce = Vector3.up * 300f,
                crit = crit,
                damageType = DamageTypeCombo.GenericUtility,
                procCoefficient = 1f,
            }.Fire();
        }

        public override void OnExit()
        {
            // Leaving before 1.35 s cuts the grab animation.
            if (fixedAge < 1.35f)
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the slam, only Death can interrupt; after it, Skill priority can.
            return fixedAge < 0.84375f ? InterruptPriority.Death : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            targetReference.Write(writer);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // Cleared before Read, so no earlier value carries over.
            targetReference = default(HurtBoxReference);
            targetReference.Read(reader);
        }
    }
}
