/*
 * OnEnter turns the received target back into a health component and points the hand at it, at a
 * point down the aim ray for a detonation, or at the stored point. On the server, FixedUpdate
 * fires once at thrustTime, and the authority leaves at duration. Before the throw frame only
 * PrioritySkill or higher can interrupt.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // Throws the flame at the target resolved in EntonCharge, or detonates the standing flames.
    public class EntonRelease : BaseSkillState
    {
        public bool detonate;             // detonate the standing flames instead of throwing
        public bool crit;
        public bool hasTarget;
        public HurtBoxReference target;   // the body the light latched on
        public Vector3 point;             // the aim point when there is no target
        /// <summary>
        /// This flag is passed with point to EntonFlames.Loose when there is no living victim.
        /// </summary>
        public bool surface;

        private const float duration = 0.4f;
        private const float thrustTime = 0.06f;   // throw frame
        /// <summary>
        /// This value sets how long EntonHand.Thrust holds the pose, and it also extends aim mode.
        /// </summary>
        private const float thrustHold = 0.3f;

        private bool thrown;
        private HealthComponent victim;   // resolved on entry, used when the throw frame lands

        public override void OnEnter()
        {
            base.OnEnter();

            if (hasTarget)
            {
                // If the object is gone, victim stays null, so the hand aims at point and the
                // throw falls back to the loose shot.
                HurtBox hb = target.ResolveGameObject() ? target.ResolveHurtBox() : null;
                victim = hb ? hb.healthComponent : null;
            }

            Ray ray = GetAimRay();
            // The aim point is chosen in this order: a resolved victim's core, then 30 units along
            // the aim ray for a detonation, and otherwise the received point.
            Vector3 to = victim && victim.body ? victim.body.corePosition
                : detonate ? ray.GetPoint(30) : point;
            EntonHand.Thrust(GetModelTransform(), to, thrustHold);
            EntonCharge.EyeFlash(gameObject, FindModelChild("EyePoint"));
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            if (detonate)
            {
                Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
                SharinganEyes.Mangekyou(gameObject, 1f);
            }
            // Aim mode runs 0.4 + 0.3 = 0.7s, longer than the state, so the body keeps facing the
            // aim while the hand pose lasts.
            StartAimMode(duration + thrustHold);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Every peer sets thrown, so the interrupt priority drops to Any everywhere. Fire runs
            // only on the server and only once.
            if (!thrown && fixedAge >= thrustTime)
            {
                thrown = true;
                if (NetworkServer.active) Fire();
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            if (detonate)
            {
                EntonFlames.Detonate(gameObject, crit);
                return;
            }
            Transform pt = FindModelChild("ChidoriPoint");
            Vector3 muzzle = pt ? pt.position : GetAimRay().origin;
            // A victim that died after entry gets the loose throw toward point instead.
            if (victim && victim.alive) EntonFlames.Arrow(gameObject, muzzle, victim, crit);
            else EntonFlames.Loose(muzzle, point, surface);
        }

        public override void OnExit()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return thrown ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(detonate);
            writer.Write(crit);
            writer.Write(hasTarget);
            // The target is written only when hasTarget is true, so OnDeserialize has to read that
            // flag before it decides whether to read a reference.
            if (hasTarget) target.Write(writer);
            writer.Write(point);
            writer.Write(surface);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            detonate = reader.ReadBoolean();
            crit = reader.ReadBoolean();
            hasTarget = reader.ReadBoolean();
            if (hasTarget)
            {
                // The field is reset before Read fills it from the stream.
                target = default(HurtBoxReference);
                target.Read(reader);
            }
            point = reader.ReadVector3();
            surface = reader.ReadBoolean();
        }
    }
}
