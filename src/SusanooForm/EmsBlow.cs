using System.Collections.Generic;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // R1 / R2 / R3 / R4
    // the four-hit sword combo. the 4th hit is the finisher: heavier damage, a real
    // launch, and a burning wave that runs forward along the ground. the swing's
    // hitboxes lean to follow the aim elevation.
    public class EmsBlow : BaseMeleeAttack, IFormState
    {
        /// <summary>
        /// One animator state per swing, indexed by step, so it must keep four entries like the
        /// arrays below and the ones in EmsStaticValues.
        /// </summary>
        private static readonly string[] states = { "EmsSlash1", "EmsSlash2", "EmsSlash3", "EmsSlash4" };

        /// <summary>
        /// These are fractions of the swing's duration. The first swing hits from 6/21 ≈ 0.29 to
        /// 13/28 ≈ 0.46 of 0.8s, so about 0.23s to 0.37s.
        /// </summary>
        private static readonly float[] hitStarts = { 6f / 21f, 11f / 34f, 5f / 24f, 0.5f };
        private static readonly float[] hitEnds = { 13f / 28f, 15f / 34f, 9f / 24f, 23f / 36f };
        private static readonly float[] earlyExits = { 0.62f, 0.6f, 0.55f, 0.8f };

        /// <summary>
        /// Swings past the fourth keep replaying the finisher instead of reading past the arrays.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 3);

        private bool finisher => step == 3;

        private float stepped;
        private Vector3 lunge;
        private bool inAir;

        // the finisher's ground wave, fired in bursts off its own clock
        private float waveAt = -1f;
        private int waved;
        private Vector3 waveFrom;
        private Vector3 waveWay;

        // the flames lit along the blade for the swing
        private readonly List<GameObject> bladeFlames = new List<GameObject>();
        private Transform swordBase;
        private Transform swordTip;

        // the elevation of the aim ray, the swing's hitboxes are turned to follow it
        // since the animation sweeps roughly level
        private float aimUp;

        // the turned hitboxes and their original local transforms, restored on exit
        private Transform[] turnedBoxes;
        private Vector3[] boxPositions;
        private Quaternion[] boxRotations;

        public override void OnEnter()
        {
            // face the aim direction before the swing starts
            Ray aimRay = GetAimRay();
            // Elevation in degrees, kept between 30 down and 60 up. A ray with y = 0.5 gives 30; a
            // straight-up ray gives 90 and is held at 60.
            aimUp = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(aimRay.direction.normalized.y, -1f, 1f)) * Mathf.Rad2Deg, -30f, 60f);

            if (isAuthority && characterDirection)
            {
                Vector3 flat = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
                // A near-vertical aim has a flat part under 0.1 long, so the old facing is kept
                // rather than normalizing a tiny vector.
                if (flat.sqrMagnitude > 0.01f)
                {
                    characterDirection.forward = flat.normalized;
                }
            }

            hitboxGroupName = "EmsSwordGroup";
            DamageTypeCombo combo = DamageTypeCombo.GenericPrimary;
            combo.damageType |= DamageType.IgniteOnHit;
            damageType = combo;
            damageCoefficient = EmsStaticValues.blowDamageCoefficients[step];
            procCoefficient = 1f;
            // The finisher's push comes only from the force vector set in ModifyOverlapAttack.
            pushForce = finisher ? 0f : 600f;
            bonusForce = Vector3.zero;
            baseDuration = EmsStaticValues.blowDurations[step];
            attackStartPercentTime = hitStarts[step];
            attackEndPercentTime = hitEnds[step];
            earlyExitPercentTime = earlyExits[step];
            hitStopDuration = finisher ? 0.08f : 0.05f;
            attackRecoil = finisher ? 1.6f : 0.9f;
            hitHopVelocity = 3f;
            swingSoundString = SusanooSounds.swordSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SusanooContent.impactEffect ? SusanooContent.impactEffect : SasukeAssets.hitSparkEffect;
            impactSound = SusanooContent.hitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";

            base.OnEnter();

            // midair, the strike commits to a short lunge toward the target
            inAir = characterMotor && !characterMotor.isGrounded;
            if (isAuthority && inAir)
            {
                lunge = AirFollow.Lunge(characterBody, GetAimRay(), GetTeam(), 10f, 25f, 2f, 5f);
            }

            // slowed for the swing
            if (NetworkServer.active)
            {
                // The slow lasts until the swing can be cancelled: 0.8 × 0.62 ≈ 0.5s on the first
                // swing.
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * earlyExitPercentTime);
            }

            // the blade burns through the swing
            swordBase = FindModelChild("EmsSwordBase");
            swordTip = FindModelChild("EmsSwordTip");
            EmsShared.LightBlade(swordBase, swordTip, bladeFlames);

            // and the body leans to the aim elevation
            EmsAim aim = EmsAim.Get(GetModelTransform());
            if (aim)
            {
                // The lean holds for a quarter of the swing past the hit window, but never longer
                // than the whole swing.
                aim.Aim(aimUp, duration * Mathf.Min(1f, attackEndPercentTime + 0.25f));
            }

            if (isAuthority)
            {
                TurnBox();
            }

            if (finisher)
            {
                StormVoice.Say(gameObject, SasukeVoiceLines.EmsFinisher, 0.7f, true);
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            }
            else
            {
                StormVoice.Say(gameObject, SasukeVoiceLines.SusanooGrunt, 0.3f, false);
            }
        }

        protected override void PlayAttackAnimation()
        {
            string node = SasukeAnimator.Resolve(animator, "FullBody, Override", states[step], "BufferEmpty");
            PlayCrossfade("FullBody, Override", node, "Roll.playbackRate", duration, 0.06f);
        }

        // the finisher launches forward and slightly up
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);

            if (finisher)
            {
                // Forward plus a quarter up is about 14 degrees above level, scaled to 1800 to
                // match finisherForce.
                attack.forceVector = (EmsShared.Forward(characterDirection, transform) + Vector3.up * 0.25f).normalized * 1800f;
            }
        }

        public override void Update()
        {
            base.Update();

            if (bladeFlames.Count == 0)
            {
                return;
            }

            // put out once the anchors are gone or the hit window has passed
            if (!swordBase || !swordTip || stopwatch > duration * (attackEndPercentTime + 0.2f))
            {
                EmsShared.Douse(bladeFlames);
            }
            else
            {
                EmsShared.FollowBlade(swordBase, swordTip, bladeFlames);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // During hit stop neither the wave nor the movement moves on.
            if (inHitPause)
            {
                return;
            }

            // the finisher's ground wave
            if (finisher && isAuthority)
            {
                Wave();
            }

            if (!isAuthority || !characterMotor)
            {
                return;
            }

            Vector3 forward = EmsShared.Forward(characterDirection, transform);

            if (!characterMotor.isGrounded)
            {
                // in the air: close the lunge, then fall slowly
                float reach = duration * Mathf.Max(0.1f, attackStartPercentTime);
                bool closing = lunge != Vector3.zero && stopwatch < reach;

                if (closing)
                {
                    // The lunge is spread evenly over reach, so by the end of reach the whole
                    // lunge vector has been added.
                    characterMotor.rootMotion += lunge * (Time.fixedDeltaTime / reach);
                }

                Vector3 fall = characterMotor.velocity;
                // While closing, the body cannot drop at all. Afterwards it falls no faster than
                // airFallSpeed, 3 per second.
                fall.y = Mathf.Max(fall.y, closing ? 0f : -EmsStaticValues.airFallSpeed);
                characterMotor.velocity = fall;

                return;
            }

            // on the ground: step forward over the first part of the swing
            float span = duration * Mathf.Max(0.1f, attackStartPercentTime + 0.1f);
            // Target grows from zero to the swing's step length over span. For the first swing
            // that is 0.5 over 0.8 × 0.39 ≈ 0.31s.
            float target = EmsStaticValues.blowSteps[step] * Mathf.Clamp01(stopwatch / span);

            // Only the growth since the last tick is added, so the total step never exceeds
            // blowSteps and nothing is added twice.
            if (target > stepped)
            {
                characterMotor.rootMotion += forward * (target - stepped);
                stepped = target;
            }
        }

        // bursts of flame stepping forward along the ground from where the finisher struck
        private void Wave()
        {
            if (waveAt < 0f)
            {
                // The wave starts with the hit window. Origin and heading are fixed then, so the
                // bursts keep their line if the body turns.
                if (stopwatch < duration * attackStartPercentTime)
                {
                    return;
                }

                waveAt = stopwatch;
                waveWay = EmsShared.Forward(characterDirection, transform);
                waveFrom = characterBody.footPosition;

                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            }

            // The loop catches up when one tick covers several burst times. Bursts land 4, 7.5, 11
            // and 14.5 ahead, 0.08s apart.
            while (waved < EmsStaticValues.waveBursts && stopwatch >= waveAt + waved * EmsStaticValues.waveDelay)
            {
                Vector3 at = EmsShared.Ground(waveFrom + waveWay * (EmsStaticValues.waveStart + waved * EmsStaticValues.waveSpacing), 6f, 12f) + Vector3.up * 0.8f;

                EmsShared.Amaterasu(this, gameObject, GetTeam(), at, EmsStaticValues.waveRadius, EmsStaticValues.waveDamageCoefficient * damageStat, RollCrit(), DamageSource.Primary, 600f);

                waved++;
            }
        }

        // turns each hitbox about the shoulder line to follow the aim elevation
        private void TurnBox()
        {
            // Aims within 2 degrees of level leave the boxes as authored. turnedBoxes then stays
            // null, so OnExit restores nothing.
            if (attack is null || !attack.hitBoxGroup || attack.hitBoxGroup.hitBoxes == null || Mathf.Abs(aimUp) < 2f)
            {
                return;
            }

            HitBox[] boxes = attack.hitBoxGroup.hitBoxes;
            turnedBoxes = new Transform[boxes.Length];
            boxPositions = new Vector3[boxes.Length];
            boxRotations = new Quaternion[boxes.Length];

            for (int i = 0; i < boxes.Length; i++)
            {
                Transform box = boxes[i] ? boxes[i].transform : null;

                // A box with no parent keeps a null slot, which OnExit skips.
                if (!box || !box.parent)
                {
                    continue;
                }

                turnedBoxes[i] = box;
                // The local pose is saved before turning, since OnExit writes these values back.
                boxPositions[i] = box.localPosition;
                boxRotations[i] = box.localRotation;

                // swung about the shoulder line
                Transform model = box.parent;
                Vector3 pivot = model.position + model.up * EmsStaticValues.aimPivotHeight;
                // A negative angle about the right axis lifts the forward end, so a positive aimUp
                // swings the boxes upward.
                Quaternion turn = Quaternion.AngleAxis(-aimUp, model.right);
                box.position = pivot + turn * (box.position - pivot);
                box.rotation = turn * box.rotation;
            }
        }

        public override void OnExit()
        {
            // The blade flames and the box poses are reset here even when the swing is cut short.
            EmsShared.Douse(bladeFlames);

            if (turnedBoxes != null)
            {
                for (int i = 0; i < turnedBoxes.Length; i++)
                {
                    if (turnedBoxes[i])
                    {
                        turnedBoxes[i].localPosition = boxPositions[i];
                        turnedBoxes[i].localRotation = boxRotations[i];
                    }
                }

                turnedBoxes = null;
            }

            base.OnExit();
        }
    }
}
