using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // Hold the button to gather. Releasing the button, or holding past 2s, launches the dash;
    // a charge held past bladeTime launches the blade variant.
    public class ChidoriCharge : BaseSkillState, IChidoriState
    {
        /// <summary>
        /// The form clip plays at 1.5x and scales with attack speed. For example, a 0.9s clip at
        /// attack speed 1 lasts 0.6s, and 0.3s at attack speed 2.
        /// </summary>
        private float formTime { get { return SasukeAnimator.ClipLength("ChidoriForm") / 1.5f / attackSpeedStat; } }
        private float tapTime { get { return 0.08f / attackSpeedStat; } }                                                // a tap is not a charge
        private float bladeTime { get { return 0.5f / attackSpeedStat; } }

        private bool holding;
        private bool bladeReady;
        public Vector3 wallInto;              // the face being held, or zero
        private bool holdingWall;

        public override void OnEnter()
        {
            base.OnEnter();
            var cast = SasukeCast.Get(gameObject);
            if (isAuthority)
            {
                // The wall is taken from the cast and cleared there, so a later charge does not
                // grab the same face again.
                wallInto = cast.wallInto;
                cast.wallInto = Vector3.zero;
                SkillCancel.CancelCombo(gameObject);
                holdingWall = WallHold.Grab(characterMotor, wallInto);
            }
            // The form stance plays first, then settles into the hold in FixedUpdate.
            PlayCrossfade("FullBody, Override", "ChidoriForm", "Roll.playbackRate", formTime, 0.05f);
            cast.Light(GetModelChildLocator(), SasukeAssets.chidoriOrbPrefab, "ChidoriPoint", false);
            cast.Chirp(Util.PlaySound(SasukeSounds.chidoriGather, gameObject));
            StartAimMode(2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f);
            if (characterDirection)
                characterDirection.moveVector = GetAimRay().direction;     // the charge reads where it will go

            if (!holding && fixedAge >= formTime)
            {
                holding = true;
                PlayCrossfade("FullBody, Override", "ChidoriCharge", 0.1f);
            }
            if (!bladeReady && fixedAge >= bladeTime)
            {
                bladeReady = true;
                Util.PlaySound(SasukeSounds.chidoriBladeReady, gameObject);
                Transform pt = FindModelChild("ChidoriPoint");
                if (pt && SasukeAssets.lightningBurstEffect)
                    EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect,
                        new EffectData { origin = pt.position, scale = 0.7f }, false);
            }

            if (!isAuthority) return;

            if (holdingWall)
            {
                WallHold.Hold(characterMotor, wallInto);
            }
            else if (characterMotor)
            {
                // Gathers at a reduced walking speed.
                characterMotor.moveDirection = inputBank ? inputBank.moveVector * 0.4f : Vector3.zero;
                if (!characterMotor.isGrounded)
                {
                    // A gentle sink instead of the full fall.
                    Vector3 v = characterMotor.velocity;
                    // This caps only the falling speed, at 3 per second. Upward velocity passes
                    // through untouched.
                    v.y = Mathf.Max(v.y, -3f);
                    characterMotor.velocity = v;
                }
            }
            // Before tapTime the release check is skipped, so even a bare tap stays in the state
            // for 0.08s (at attack speed 1) and then dashes as a rail.
            if (fixedAge < tapTime) return;

            if (!IsKeyDownAuthority() || fixedAge >= 2f)
            {
                // The 2s cap is not scaled by attack speed, but bladeTime is. A forced release is
                // a blade whenever bladeTime is 2s or less, which means attack speed of at least
                // 0.25.
                bool blade = fixedAge >= bladeTime;
                outer.SetNextState(new ChidoriDash { blade = blade, wallInto = holdingWall ? wallInto : Vector3.zero });
            }
        }

        public override void OnExit()
        {
            if (characterMotor && isAuthority) characterMotor.moveDirection = Vector3.zero;   // the hold speed would outlive the state otherwise
            // Released only when Grab succeeded, so it always pairs with that grab.
            if (holdingWall) WallHold.Release(characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }
}
