using System.Collections.Generic;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // F
    // the sword is planted into the ground and after a short wind-up a field of
    // flame pillars rises from where he stands, out along the aim.
    public class EmsKagutsuchi : BaseState, IFormState
    {
        private Vector3 way;
        private Vector3 from;
        private bool planted;

        // the flames along the blade for the cast, see EmsShared
        private readonly System.Collections.Generic.List<UnityEngine.GameObject> bladeFlames = new System.Collections.Generic.List<UnityEngine.GameObject>();
        private Transform swordBase;
        private Transform swordTip;

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                way = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
                // A near-vertical aim keeps the current facing. way is fixed here on the authority
                // and sent to the other peers.
                way = way.sqrMagnitude > 0.01f ? way.normalized : EmsShared.Forward(characterDirection, transform);
            }

            if (characterDirection)
            {
                characterDirection.forward = way;
            }

            PlayCrossfade("FullBody, Override", "EmsPlant", "Roll.playbackRate", EmsStaticValues.specialDuration, 0.05f);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.EmsJutsu, 1f, true);

            // lit with the cast and put out on exit
            swordBase = FindModelChild("EmsSwordBase");
            swordTip = FindModelChild("EmsSwordTip");
            EmsShared.LightBlade(swordBase, swordTip, bladeFlames);
        }

        public override void Update()
        {
            base.Update();

            EmsShared.FollowBlade(swordBase, swordTip, bladeFlames);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterDirection)
            {
                // The facing is reapplied every tick so the plant cannot turn.
                characterDirection.forward = way;
            }

            if (isAuthority && characterMotor)
            {
                // rooted, horizontal momentum bleeds off
                characterMotor.moveDirection = Vector3.zero;

                Vector3 v = characterMotor.velocity;
                // Halved every fixed tick, so sliding fades within a few ticks while vertical
                // speed is left alone.
                characterMotor.velocity = new Vector3(v.x * 0.5f, v.y, v.z * 0.5f);
            }

            // planted stays false until the plant, which makes this block run once at 0.75s on every
            // peer.
            if (fixedAge >= EmsStaticValues.plantTime && !planted)
            {
                planted = true;
                from = characterBody.footPosition;

                Util.PlaySound(SusanooSounds.slam, gameObject);
                ShakeEmitter.CreateSimpleShakeEmitter(from, new Wave { amplitude = 3f, frequency = 20f, cycleOffset = 0f }, 0.4f, 40f, true);

                // This runs on each peer, with isAuthority passed through.
                KagutsuchiField.Spawn(characterBody, from, way, isAuthority, damageStat, RollCrit());
            }

            if (isAuthority && fixedAge >= EmsStaticValues.specialDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            EmsShared.Douse(bladeFlames);

            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // For the first 0.85s, just past the plant at 0.75s, only higher-priority states cut
            // in.
            return fixedAge < 0.85f
                ? InterruptPriority.PrioritySkill
                : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);

            // Peers that did not cast read way from here, so the pillars go out along the caster's
            // aim.
            writer.Write(way);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            way = reader.ReadVector3();
        }
    }
}
