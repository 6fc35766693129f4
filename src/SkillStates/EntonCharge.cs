using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // Amaterasu special. Hold to charge, release (or hold past 1.5s) to throw. A release past
    // holdTime while the flames are up detonates them; otherwise the throw latches onto what
    // the crosshair rests on, or the nearest marked body in sight. The aim is resolved here and
    // carried to EntonRelease over the network.
    public class EntonCharge : BaseSkillState
    {
        /// <summary>
        /// 0.5s at attack speed 1, and 0.25s at attack speed 2.
        /// </summary>
        private float holdTime { get { return 0.5f / attackSpeedStat; } }
        private float tapTime { get { return 0.08f / attackSpeedStat; } }                    // a tap is not a charge

        private bool holding;
        private bool ready;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Gesture, Override", "Amaterasu", "ThrowBomb.playbackRate", 0.65f, 0);
            SharinganEyes.Mangekyou(gameObject, 1.5f);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            StartAimMode(2f);
            EyeFlash(gameObject, FindModelChild("EyePoint"));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f);

            // The 0.52s handoff to the hold clip is not scaled by attack speed, unlike holdTime
            // and tapTime.
            if (!holding && fixedAge >= 0.52f)
            {
                holding = true;
                // handoff: gather while loosely holding
                PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.1f);
            }
            // Cues readiness only once the hold time has passed and the flames buff is present. A
            // buff gained later in the hold still triggers it.
            if (!ready && fixedAge >= holdTime
                && characterBody.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff) > 0)
            {
                ready = true;
                Util.PlaySound(SasukeSounds.chidoriBladeReady, gameObject);
                EyeFlash(gameObject, FindModelChild("EyePoint"));
            }

            if (!isAuthority || fixedAge < tapTime) return;

            if (!IsKeyDownAuthority() || fixedAge >= 1.5f) Release();
        }

        private void Release()
        {
            // Detonate the standing flames instead of throwing new ones.
            bool ignite = fixedAge >= holdTime
                && characterBody.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff) > 0;
            // Crit is rolled once here and carried in the state, so every peer uses the same roll.
            var next = new EntonRelease { detonate = ignite, crit = RollCrit() };

            if (!ignite)
            {
                Ray ray = GetAimRay();
                TeamIndex team = GetTeam();
                bool surf;
                Vector3 point;
                // Fall back to a marked body in sight when the crosshair holds nothing.
                HurtBox hit = AmaterasuAim.AtCrosshair(ray, team, healthComponent, 60f, out surf, out point);
                if (!hit)
                {
                    var marked = AmaterasuAim.MarkedInSight(ray, team, 40f, 30f, false, null);
                    // Only the first body in the returned list is used.
                    if (marked.Count > 0) hit = marked[0].mainHurtBox;
                }
                if (hit)
                {
                    next.hasTarget = true;
                    next.target = HurtBoxReference.FromHurtBox(hit);
                }
                next.point = point;
                next.surface = surf;
            }
            outer.SetNextState(next);
        }

        internal static void EyeFlash(GameObject body, Transform eye)
        {
            if (!eye || !SasukeAssets.mangekyouFlashPrefab) return;
            // The flash is parented to the eye so it follows the head, and it is destroyed after
            // 1s.
            UnityEngine.Object.Destroy(
                UnityEngine.Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }
}
