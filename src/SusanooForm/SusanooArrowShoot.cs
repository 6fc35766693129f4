/*
 * Fires one Susanoo arrow; the draw state has already decided whether the shot is charged, and
 * serialization carries that choice to other instances. On entry it sets timings from attack
 * speed, plays animation, sound, voice and recoil, and hides the drawn arrow. On the authority
 * instance, a charged shot takes an extra secondary stock, then Fire clips an 80 m aim ray at
 * world geometry. Fire hands the damage to the body's SusanooArrowShots sweep and starts a visual
 * that matches the travel time. FixedUpdate lets a fresh press after the refire window recast the
 * secondary; otherwise the state returns to main once the duration has passed.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    public class SusanooArrowShoot : BaseSkillState, SasukeMangekyouMod.Forms.IFormState
    {
        /// <summary>
        /// The draw state sets this before entry, and it is serialized so that remote instances
        /// play the charged sounds and recoil.
        /// </summary>
        public bool charged;

        private float duration;
        private float refire;
        private bool wasDown;
        private bool again;

        public override void OnEnter()
        {
            base.OnEnter();

            // At attack speed 1 the state lasts 0.6 s charged or 0.5 s uncharged, and a follow-up
            // shot is allowed after 0.3 s.
            duration = (charged ? 0.6f : 0.5f) / attackSpeedStat;
            refire = 0.3f / attackSpeedStat;
            // Used only as the start point of the visual; damage travels from the aim ray origin.
            Vector3 origin = SusanooLook.ArrowPoint(characterBody, GetAimRay().direction);

            PlayCrossfade("FullBody, Override", "SusBowShoot", "Roll.playbackRate", duration, 0.03f);
            Util.PlaySound(SusanooSounds.arrow, gameObject);

            if (charged)
            {
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
                StormVoice.SayInTurn(gameObject, SasukeVoiceLines.SusanooJutsu, "arrow", true);
                AddRecoil(-4f, -6f, -0.8f, 0.8f);
            }
            else
            {
                StormVoice.Say(gameObject, SasukeVoiceLines.SusanooGrunt, 0.12f, false);
                AddRecoil(-1f, -1.5f, -0.3f, 0.3f);
            }

            SusanooLook look = SusanooLook.Of(characterBody);
            if (look)
                look.HideArrow(charged ? duration : refire + 0.05f);
            // Seeded with the current button state, so a button still held from the draw is not
            // counted as a new press.
            wasDown = inputBank && inputBank.skill2.down;

            if (!isAuthority)
                return;

            // A charged shot takes one more stock on top of the one spent to cast the skill.
            if (charged && skillLocator && skillLocator.secondary)
                skillLocator.secondary.DeductStock(1);

            Fire(origin);
        }

        private void Fire(Vector3 from)
        {
            Ray aim = GetAimRay();
            float reach = 80f;
            // Only world geometry is tested and triggers are ignored; on a hit the reach shrinks
            // to the wall, so both the damage sweep and the visual stop there.
            bool wall = Physics.Raycast(aim, out RaycastHit hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (wall)
                reach = hit.distance;
            Vector3 end = aim.origin + aim.direction * reach;

            // Travel speed in units per second; charged arrows move slower.
            float travel = charged ? 90f : 110f;
            DamageTypeCombo damage = DamageTypeCombo.GenericSecondary;
            if (charged)
                damage.damageType |= DamageType.BleedOnHit;

            // A charged arrow deals 12x damage with radius 1.6 and force 1800, against 1.6x, 1.2
            // and 400 for an uncharged one, and it also causes bleed.
            SusanooArrowShots.Of(characterBody).Loose(aim.origin, aim.direction, reach, travel,
                (charged ? 12f : 1.6f) * damageStat,
                charged ? 1.6f : 1.2f,
                charged ? 1800f : 400f,
                RollCrit(),
                damage);
            // Flight time is distance divided by speed, with a floor of 0.06 s; a 45 unit charged
            // flight takes 45 / 90 = 0.5 s.
            SusanooArrowVisuals.Fly(from, end, Mathf.Max(0.06f, (end - from).magnitude / travel), charged ? 1.2f : 1.1f, charged, wall);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            StartAimMode(0.3f, false);
            if (NetworkServer.active && fixedAge < refire)
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, 0.3f);

            if (!isAuthority)
                return;

            bool down = inputBank && inputBank.skill2.down;
            // Registers only a rising edge, so holding the button does not count as a repeat.
            if (down && !wasDown)
                again = true;
            wasDown = down;

            // If the recast succeeds, the state machine has already moved on. If it is not ready,
            // the queued press stays and is retried each tick until the duration ends.
            if (again && fixedAge >= refire && skillLocator && skillLocator.secondary && skillLocator.secondary.ExecuteIfReady())
                return;
            if (fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Leaving early cuts the bow animation.
            if (fixedAge < duration)
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // After the refire window, any interrupt may end the state.
            return fixedAge < refire ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charged);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charged = reader.ReadBoolean();
        }
    }
}
