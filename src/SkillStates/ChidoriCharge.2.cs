/*
 * Holds the Chidori charge before handing off to ChidoriDash. All timings shrink with attack
 * speed. The animation switch and the blade-ready flash run on every copy, while movement, wall
 * hold and the release check run only on the authority. When the key is released after a short tap
 * window, or at 2 seconds, it starts ChidoriDash. It passes whether the charge reached bladeTime,
 * and the wall direction if a wall was held.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class ChidoriCharge : BaseSkillState, SasukeMangekyouMod.Survivors.SasukeMangekyou.Components.IChidoriState
    {
        public Vector3 wallInto;

        private bool holdingWall;
        private bool holding;
        private bool bladeReady;

        /// <summary>
        /// All three thresholds divide by attackSpeedStat. At attack speed 2, tapTime is 0.04 s and
        /// bladeTime is 0.25 s, while the 2 s cap in FixedUpdate does not scale.
        /// </summary>
        private float formTime { get { return SasukeAnimator.ClipLength("ChidoriForm") / 1.5f / attackSpeedStat; } }
        private float tapTime { get { return 0.08f / attackSpeedStat; } }
        private float bladeTime { get { return 0.5f / attackSpeedStat; } }

        public override void OnEnter()
        {
            base.OnEnter();
            SasukeCast cast = SasukeCast.Get(gameObject);
            if (isAuthority)
            {
                // Takes the wall direction stored on SasukeCast and zeroes it there, so only this
                // charge uses it.
                wallInto = cast.wallInto;
                cast.wallInto = Vector3.zero;
                SkillCancel.CancelCombo(gameObject);
                // holdingWall is only set on the authority, so WallHold.Hold and WallHold.Release
                // are only reached there.
                holdingWall = WallHold.Grab(characterMotor, wallInto);
            }

            PlayCrossfade("FullBody, Override", "ChidoriForm", "Roll.playbackRate", formTime, 0.05f);
            cast.Light(GetModelChildLocator(), SasukeAssets.chidoriOrbPrefab, "ChidoriPoint", false);
            cast.Chirp(Util.PlaySound(SasukeSounds.chidoriGather, gameObject));

            StartAimMode(2f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f, false);
            if (characterDirection)
            {
                characterDirection.moveVector = GetAimRay().direction;
            }

            if (!holding && fixedAge >= formTime)
            {
                holding = true;
                // Switches once from the form clip to the charge loop after formTime has passed.
                PlayCrossfade("FullBody, Override", "ChidoriCharge", 0.1f);
            }

            if (!bladeReady && fixedAge >= bladeTime)
            {
                bladeReady = true;
                Util.PlaySound(SasukeSounds.chidoriBladeReady, gameObject);
                Transform point = FindModelChild("ChidoriPoint");
                if (point && SasukeAssets.lightningBurstEffect)
                {
                    // Spawned with transmit false; each copy spawns its own flash from its own
                    // bladeReady check.
                    EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData
                    {
                        origin = point.position,
                        scale = 0.7f
                    }, false);
                }
            }

            if (!isAuthority) return;

            if (holdingWall)
            {
                WallHold.Hold(characterMotor, wallInto);
            }
            else if (characterMotor)
            {
                // Away from a wall, input moves at 40% strength and airborne falling is capped at
                // 3 units per second downward.
                characterMotor.moveDirection = inputBank ? inputBank.moveVector * 0.4f : Vector3.zero;
                if (!characterMotor.isGrounded)
                {
                    Vector3 velocity = characterMotor.velocity;
                    velocity.y = Mathf.Max(velocity.y, -3f);
                    characterMotor.velocity = velocity;
                }
            }

            // The tap window keeps a release in the first moments from ending the charge before it
            // has begun.
            if (fixedAge < tapTime) return;

            if (!IsKeyDownAuthority() || fixedAge >= 2f)
            {
                // blade is decided from the time elapsed at release. For example, releasing at 0.3
                // s with attack speed 1 (bladeTime 0.5 s) gives the orb dash.
                bool blade = fixedAge >= bladeTime;
                outer.SetNextState(new ChidoriDash
                {
                    blade = blade,
                    wallInto = holdingWall ? wallInto : Vector3.zero
                });
            }
        }

        public override void OnExit()
        {
            if (characterMotor && isAuthority) characterMotor.moveDirection = Vector3.zero;
            if (holdingWall) WallHold.Release(characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
