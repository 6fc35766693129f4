/*
 * Plays a spawn intro as an entity state. The body starts hidden and motionless, and on the server
 * invincible, while the state waits up to maxWait seconds for the screen to clear. Once the show
 * starts, FixedUpdate fires each timed beat once on the show clock, each guarded by its own flag:
 * a ring of flames, a ground effect, the arrival that reveals the model, the eye flare, then
 * Susanoo. Update feeds the same clock to IntroCamera every rendered frame. OnExit undoes the
 * hiding, the aim freeze, the camera, the buff and the guard.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    /// <summary>
    /// Spawn intro: a ring of flames, the arrival, the mangekyou flare and Susanoo, filmed
    /// by its own camera shots and skippable once the arrival has played.
    /// </summary>
    public class SasukeIntro : BaseState
    {
        /// <summary>
        /// Beat times are seconds on the show clock, which starts when showing begins, not when the
        /// state is entered.
        /// </summary>
        private const float maxWait = 6f, ringInterval = 0.055f, ringFlames = 1.1f;
        private const int ringCount = 8;
        private const float ringRadius = 3.2f, groundAt = 0.30f, groundRadius = 3f;
        private const float arriveAt = 0.7f, clipDuration = 1.1f, eyeAt = 1.0f;
        private const float susanooAt = 1.85f, susanooFor = 1.15f, blastRadius = 3.6f;
        private const float duration = 3.2f, skippableAfter = 0.95f;

        private Transform model;
        private CharacterModel characterModel;
        private AimAnimator aimAnimator;
        private IntroCamera introCamera;
        /// <summary>
        /// Captured once on entry so every effect and the camera share one anchor.
        /// </summary>
        private Vector3 feet, forward;
        /// <summary>
        /// hidden records that this state holds one invisibility count, so Reveal gives it back
        /// exactly once.
        /// </summary>
        private bool hidden, showing, susanoo;
        private float showStart;
        private int ringLit;
        private bool ground, arrived, eyeFlared;

        /// <summary>
        /// Fixed-step time since the show began; meaningful only once showing is true.
        /// </summary>
        private float showTime => fixedAge - showStart;

        public override void OnEnter()
        {
            base.OnEnter();
            model = GetModelTransform();
            feet = characterBody.footPosition;
            forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            // Falls back to world forward when the facing flattened to almost nothing.
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            if (characterModel)
            {
                // invisibilityCount is a counter, so this adds to any other hiding rather than
                // overriding it.
                characterModel.invisibilityCount++;
                hidden = true;
            }
            aimAnimator = GetAimAnimator();
            if (aimAnimator) aimAnimator.enabled = false;
            introCamera = new IntroCamera(gameObject, feet, forward, new[]
            {
                new IntroCamera.Shot(0f, 35f, 7.5f, 0.5f, 0.6f, 62f),
                new IntroCamera.Shot(arriveAt, 18f, 6.5f, 0.8f, 0.9f, 58f),
                new IntroCamera.Shot(susanooFor, -8f, 1.7f, 1.55f, 1.5f, 34f),
                new IntroCamera.Shot(1.75f, -4f, 1.6f, 1.55f, 1.5f, 32f),
                new IntroCamera.Shot(2.2f, -20f, 5.5f, 0.35f, 1.4f, 62f),
                new IntroCamera.Shot(duration, -28f, 5.8f, 0.45f, 1.35f, 60f)
            });
            // Added only on the server and removed in OnExit under the same condition, keeping the
            // buff count balanced.
            if (NetworkServer.active) characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            if (isAuthority && characterMotor) characterMotor.velocity = Vector3.zero;
        }

        public override void Update()
        {
            base.Update();
            // Uses the per-frame age so the camera moves smoothly between fixed ticks; it holds at
            // time zero until the show starts.
            introCamera.Update(showing ? age - showStart : 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor)
            {
                // Clears steering each tick and keeps only downward speed, so the body can still
                // settle: y = 3 becomes 0, y = -5 stays -5.
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = new Vector3(0f,
                    Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }
            if (!showing)
            {
                // The show starts when IntroCamera reports a clear screen, or after maxWait
                // seconds regardless.
                if (!IntroCamera.ScreenClear() && fixedAge < maxWait) return;
                showing = true;
                showStart = fixedAge;
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
                ShakeEmitter.CreateSimpleShakeEmitter(feet,
                    new Wave { amplitude = 0.6f, frequency = 12f, cycleOffset = 0f },
                    0.6f, 25f, true);
            }

            var t = showTime;
            // The loop catches up on every flame due, so a long tick cannot skip one. Flame i is
            // due at i × 0.055 s, so the eighth comes at 0.385 s.
            while (ringLit < ringCount && t >= ringLit * ringInterval)
                RingFlame(ringLit++);
            if (!ground && t >= groundAt)
            {
                ground = true;
                if (SasukeAssets.amaterasuGroundEffect)
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData
                    {
                        origin = feet,
                        rotation = Quaternion.identity,
                        scale = groundRadius
                    }, false);
            }
            if (!arrived && t >= arriveAt)
            {
                arrived = true;
                Arrive();
            }
            if (!eyeFlared && t >= eyeAt)
            {
                eyeFlared = true;
                EyeFlare();
            }
            if (!susanoo && t >= susanooAt)
            {
                susanoo = true;
                Susanoo();
            }
            // Beats play on every instance; only the authority decides when the state ends.
            if (!isAuthority) return;
            // Ends at duration, or from skippableAfter onward as soon as the player gives input.
            if (t >= duration || t >= skippableAfter && WantsToGo())
                outer.SetNextStateToMain();
        }

        private void RingFlame(int index)
        {
            // Pairs flames left and right of the back: indices 0–7 give 180°, 135°, 225°, 90°,
            // 270°, 45°, 315°, 0° from forward, closing the ring at the front.
            var pair = (index + 1) / 2;
            var side = (index % 2 == 0) ? 1f : -1f;
            var position = feet + Quaternion.AngleAxis(180f + side * pair * 45f, Vector3.up)
                                  * forward * ringRadius;
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                {
                    origin = position,
                    scale = ringFlames
                }, false);
            // A sound plays only for flames 0, 3 and 6.
            if (index % 3 == 0) Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        private void Arrive()
        {
            // The model is unhidden before the arrival pose plays.
            Reveal();
            PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", 1.1f, 0.02f);
            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect, new EffectData
                {
                    origin = characterBody.corePosition,
                    rotation = Quaternion.LookRotation(Vector3.down)
                }, false);
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                {
                    origin = feet,
                    scale = 1.8f
                }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        private void EyeFlare()
        {
            SharinganEyes.Mangekyou(gameObject, 2.6000001f);
            var point = FindModelChild("EyePoint");
            if (point && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab,
                    point.position, point.rotation, point), 1f);
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Intro, 1f, true);
        }

        private void Susanoo()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", groundAt);
            // Shown for susanooFor seconds; OnExit hides it early with a zero duration if the
            // state ends first.
            SusanooGuard.Show(gameObject, susanooFor);
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                {
                    origin = feet,
                    scale = blastRadius
                }, false);
            Util.PlaySound(SasukeSounds.susanooForm, gameObject);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(feet,
                new Wave { amplitude = 3.5f, frequency = 20f, cycleOffset = 0f }, 0.45f, 25f, true);
        }

        private void Reveal()
        {
            // Arrive and OnExit both call this, so the guard keeps the count from being
            // decremented twice.
            if (!hidden) return;
            hidden = false;
            if (characterModel) characterModel.invisibilityCount--;
        }

        private bool WantsToGo()
        {
            if (!inputBank) return false;
            // A move vector with squared magnitude over 0.04 means a stick deflection over 0.2.
            return inputBank.moveVector.sqrMagnitude > 0.04f || inputBank.jump.down ||
                   inputBank.sprint.down || inputBank.skill1.down || inputBank.skill2.down ||
                   inputBank.skill3.down || inputBank.skill4.down;
        }

        public override void OnExit()
        {
            Reveal();
            // Hides the guard only if this state showed it.
            if (susanoo) SusanooGuard.Show(gameObject, 0f);
            if (aimAnimator) aimAnimator.enabled = true;
            introCamera.Release(0.6f);
            if (NetworkServer.active) characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            // Susanoo already crossfaded the layer to empty, so this runs only when the show ended
            // before that beat.
            if (!susanoo) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only death interrupts the intro until it becomes skippable; after that, skills can
            // too.
            return showing && showTime >= skippableAfter
                ? InterruptPriority.Skill : InterruptPriority.Death;
        }
    }
}
