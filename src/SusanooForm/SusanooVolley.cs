/*
 * Plays Susanoo's Volley over 1.35 s: a flame follows the arrow tip until the arrow is loosed at 1
 * s. The sound, the flame and the arrow hiding run on every copy of the state. Only the server
 * picks up to six targets, sends the arrow to a point 30 m above them and hands the rain to
 * SusanooArrows. Only the authority ends the state.
 */
using System.Linq;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;
using EntonVisuals = SasukeMangekyouMod.Survivors.SasukeMangekyou.Components.EntonVisuals;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // Susanoo's Volley. The bow lifts and the black fire burns at the arrow's tip like a
    // torch. The arrow is loosed into the sky above the enemies in sight; the arrows come
    // down on them (SusanooArrows).
    public class SusanooVolley : BaseSkillState, IFormState
    {
        /// <summary>
        /// Guards the single release; once it is set, any state may interrupt this one.
        /// </summary>
        private bool loosed;
        private Transform arrowTip;
        private GameObject arrowFlames;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "SusVolley", "Roll.playbackRate", 1.3f, 0.05f);
            Util.PlaySound(SusanooSounds.bowDraw, gameObject);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.SusanooJutsu, 1f, true);
            SharinganEyes.Mangekyou(gameObject, 1.5f);
            StartAimMode(SusanooStaticValues.volleyDuration + 0.5f);
            if (NetworkServer.active) characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, SusanooStaticValues.volleyDuration);
            arrowTip = FindModelChild("SusanooArrowTip");
            // The flame is spawned at the tip once and moved with it in Update. With no
            // SusanooArrowTip child there is no flame.
            if (arrowTip) arrowFlames = EntonVisuals.Flames(arrowTip.position, 1.287f, 2.5f);    // the bow's fire.
        }

        public override void Update()
        {
            base.Update();
            if (arrowFlames && arrowTip) arrowFlames.transform.position = arrowTip.position;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Aim mode is renewed every tick, so the body stays turned to the aim through the
            // whole draw.
            StartAimMode(0.5f);
            // There is no authority check here, so each copy looses at 1 s, plays the sound and
            // douses its own flame.
            if (!loosed && fixedAge >= SusanooStaticValues.volleyReleaseTime)
            {
                loosed = true;
                Loose();
            }
            if (isAuthority && fixedAge >= SusanooStaticValues.volleyDuration) outer.SetNextStateToMain();
        }

        private void Loose()
        {
            Util.PlaySound(SusanooSounds.arrow, gameObject);
            EntonVisuals.Douse(arrowFlames, 0.3f);
            // Cleared so that OnExit does not douse the flame a second time.
            arrowFlames = null;
            var aim = GetAimRay();
            var point = SusanooLook.ArrowPoint(characterBody, aim.direction);
            var look = SusanooLook.Of(characterBody);
            if (look) look.HideArrow(0.55f);
            if (!NetworkServer.active) return;

            var enemies = SusanooTargets.Volley(characterBody, aim, SusanooStaticValues.volleyRange, SusanooStaticValues.volleyMaxTargets);
            // Uses the wall distance when the ray meets one within the 60 m volley range, and 30 m
            // otherwise.
            float reach = 30f;
            if (Physics.Raycast(aim, out var hit, SusanooStaticValues.volleyRange, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                reach = hit.distance;
            Vector3 far = aim.origin + aim.direction * reach;
            // The sky point is the mean of the targets' core positions, or the far point when
            // there are no targets, lifted 30 m. Targets at (0,0,10) and (4,0,10) give (2,30,10).
            Vector3 center = (enemies.Count > 0
                ? enemies.Aggregate(Vector3.zero, (sum, hurtBox) => sum + hurtBox.healthComponent.body.corePosition) / enemies.Count
                : far) + Vector3.up * SusanooStaticValues.volleySkyHeight;

            // the arrow goes up into the sky above the targets, not along the bow's line.
            SusanooArrowVisuals.Fly(point, center, SusanooStaticValues.volleySkyTime, 1.3f, true, false);

            var arrows = SusanooArrows.Of(characterBody);
            if (arrows) arrows.Rain(enemies, center, far, damageStat, RollCrit());
        }

        public override void OnExit()
        {
            // cancelled: the flames go out.
            EntonVisuals.Douse(arrowFlames, 0.3f);
            // If the state ends before 1.35 s, the full-body animation is blended out to
            // BufferEmpty.
            if (fixedAge < SusanooStaticValues.volleyDuration) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => loosed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
    }
}
