/*
 * Runs the charge phase of the Susanoo bow shot, from nocking the arrow to handing off to
 * SusanooArrowShoot. On entry it sets a nock window and a charge window from attack speed, then
 * keeps the body aiming and slowed on every physics tick. When the charge completes it plays the
 * ignite sound and effect and spawns two flames, which Update keeps pinned to the arrow each
 * frame. Once the nock window has passed, the authority instance watches the secondary button:
 * releasing before full charge fires an uncharged shot, and releasing after it, or holding 2
 * seconds past it, fires a charged one.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    public class SusanooArrowDraw : BaseSkillState, SasukeMangekyouMod.Forms.IFormState
    {
        private float nock;
        private float chargeTime;
        /// <summary>
        /// Absolute fixedAge at which the charge completes; at attack speed 2 this is 0.125 + 0.5 =
        /// 0.625 s.
        /// </summary>
        private float ChargedAt => nock + chargeTime;

        private bool charged;
        private Transform arrowBase;
        private Transform arrowTip;
        /// <summary>
        /// Filled by Ignite, moved each frame by Update, then doused and emptied in OnExit.
        /// </summary>
        private readonly List<GameObject> chargeFlames = new List<GameObject>();

        public override void OnEnter()
        {
            base.OnEnter();

            // Both windows shrink as attack speed rises; at attack speed 1 the nock lasts 0.25 s
            // and full charge arrives at 1.25 s.
            nock = 0.25f / attackSpeedStat;
            chargeTime = 1f / attackSpeedStat;

            // The crossfade uses the nock time, so the raise animation ends together with the nock
            // window.
            PlayCrossfade("FullBody, Override", "SusBowRaise", "Roll.playbackRate", nock, 0.05f);
            Util.PlaySound(SusanooSounds.bowDraw, gameObject);

            arrowBase = FindModelChild("SusanooArrowBase");
            arrowTip = FindModelChild("SusanooArrowTip");

            StartAimMode(2f, false);
            Slow();
        }

        private void Slow()
        {
            // Only the server adds the buff; its 0.3 s length is renewed every tick, so the slow
            // lasts as long as the state and ends shortly after it.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, 0.3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            StartAimMode(0.5f, false);
            Slow();

            // The flag limits Ignite to one call, and no authority check guards it, so each
            // instance spawns its own local flames.
            if (!charged && fixedAge >= ChargedAt)
            {
                charged = true;
                Ignite();
            }

            SusanooLook look = SusanooLook.Of(characterBody);
            if (look)
            {
                // During the nock the pose holds at 0.15; afterwards it follows charge progress
                // with a floor of 0.15. At attack speed 1 and fixedAge 0.75 the value is (0.75 -
                // 0.25) / 1 = 0.5.
                look.Nock(fixedAge < nock ? 0.15f : Mathf.Max(0.15f, Mathf.Clamp01((fixedAge - nock) / Mathf.Max(0.05f, chargeTime))));
            }

            // Only the authority changes state, and input is not read during the nock, so even a
            // quick tap lasts the full nock.
            if (!isAuthority || fixedAge < nock)
                return;

            bool heldEnough = inputBank && inputBank.skill2.down;
            if (!charged)
            {
                if (!heldEnough)
                    outer.SetNextState(new SusanooArrowShoot { charged = false });
                return;
            }

            // After the charge, either a release or 2 s of extra holding fires the charged shot.
            if (!heldEnough || fixedAge - ChargedAt >= 2f)
                outer.SetNextState(new SusanooArrowShoot { charged = true });
        }

        private void Ignite()
        {
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);

            // If the model has no tip child, the flash falls back to the computed arrow point.
            Vector3 tip = arrowTip ? arrowTip.position : SusanooLook.ArrowPoint(characterBody, GetAimRay().direction);
            if (SasukeAssets.amaterasuIgniteEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                {
                    origin = tip,
                    scale = 1.2f,
                }, false);
            }

            // Index 0 sits at the tip at size 0.936 and index 1 at mid-arrow at size 0.702.
            for (int i = 0; i < 2; i++)
            {
                GameObject flame = EntonVisuals.Flames(FlamePoint(i, tip), (i == 0 ? 0.8f : 0.6f) * 1.17f, 2f);
                // A flame that fails to spawn is skipped, so the flames that follow shift down one
                // index and take the earlier positions.
                if (flame)
                    chargeFlames.Add(flame);
            }
        }

        private Vector3 FlamePoint(int i, Vector3 tip)
        {
            // Without an arrow base, every flame sits at the tip.
            if (i == 0 || !arrowBase)
                return tip;
            return Vector3.Lerp(arrowBase.position, tip, 0.5f);
        }

        public override void Update()
        {
            base.Update();

            if (chargeFlames.Count == 0 || !arrowTip)
                return;
            for (int i = 0; i < chargeFlames.Count; i++)
            {
                if (chargeFlames[i])
                    chargeFlames[i].transform.position = FlamePoint(i, arrowTip.position);
            }
        }

        public override void OnExit()
        {
            // Flames fade over 0.15 s and the list is cleared, so no stale references remain.
            foreach (GameObject flame in chargeFlames)
                EntonVisuals.Douse(flame, 0.15f);
            chargeFlames.Clear();

            SusanooLook look = SusanooLook.Of(characterBody);
            // Resets the nock pose to zero when the draw ends, however it ends.
            if (look)
                look.Nock(0f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
