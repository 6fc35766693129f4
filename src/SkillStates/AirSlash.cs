/*
 * Runs one airborne sword swing as a DoubleBlow melee state. OnEnter picks the slash (0 or 1),
 * fills each attack field from the parallel tables below, and only then calls base.OnEnter, which
 * builds the optional second hit from those fields. On the authority, FixedUpdate spreads a lunge
 * vector over the first 30% of the swing and limits falling, and each enemy hit is reported to the
 * shared AirChain component. The slash index is serialized so every copy reads the same table row.
 */
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class AirSlash : DoubleBlow
    {
        /// <summary>
        /// Rows are indexed by slash. A second-hit start of -1 (slash 1) turns off DoubleBlow's
        /// second attack, while slash 0 gets a second window from 0.66 to 0.90 of the duration.
        /// </summary>
        private static readonly string[] states = { "AirSlash1", "AirSlash2" };
        private static readonly float[] hitStarts = { 0.04f, 0.33f };
        private static readonly float[] hitEnds = { 0.28f, 0.60f };
        private static readonly float[] secondStarts = { 0.66f, -1f };
        private static readonly float[] secondEnds = { 0.90f, -1f };
        private static readonly float[] earlyExits = { 0.7f, 0.65f };

        public int slash;

        private Vector3 lunge;
        private AirChain chain;

        public override void OnEnter()
        {
            // Clamping stops an out-of-range value from the caller or the network from indexing
            // past the two-entry tables.
            slash = Mathf.Clamp(slash, 0, 1);
            if (isAuthority)
            {
                // Only the authority computes lunge and chain. Elsewhere lunge stays zero and
                // chain stays null, so the movement code and the Struck call do nothing there.
                lunge = AirFollow.Lunge(characterBody, GetAimRay(), GetTeam(), 10f, 25f, 2f, 5f);
                chain = AirChain.Get(gameObject);
            }
            hitboxGroupName = "KusanagiWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = slash == 0 ? 0.75f : 1.5f;
            secondDamageCoefficient = 0.75f;
            procCoefficient = 1f;
            pushForce = 250f;
            bonusForce = Vector3.zero;
            baseDuration = SasukeStaticValues.airSlashDurations[slash];
            attackStartPercentTime = hitStarts[slash];
            attackEndPercentTime = hitEnds[slash];
            secondStartPercentTime = secondStarts[slash];
            secondEndPercentTime = secondEnds[slash];
            earlyExitPercentTime = earlyExits[slash];
            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 6f;
            swingSoundString = SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SasukeAssets.hitSparkEffect;
            impactSound = SasukeAssets.kusanagiHitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";
            // Must come after the field setup above, because DoubleBlow.OnEnter copies damageType,
            // the hitbox group, the forces and the coefficients into its second attack.
            base.OnEnter();
            TrailBlade(false);
            Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 0.25f, false);
        }

        protected override void PlayAttackAnimation()
        {
            string state = SasukeAnimator.Resolve(animator, "FullBody, Override", states[slash], "BufferEmpty");
            PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || characterMotor.isGrounded || inHitPause) return;

            float window = duration * 0.3f;
            // Lunge is added in equal slices of lunge × fixedDeltaTime / window, so the slices
            // over the window add up to the whole vector. For example, a 0.5 s swing lunges across
            // its first 0.15 s.
            bool lunging = lunge != Vector3.zero && stopwatch < window;
            if (lunging)
            {
                characterMotor.rootMotion += lunge * (Time.fixedDeltaTime / window);
            }
            else if (!chain || !chain.Striking(0.6f))
            {
                return;
            }
            Vector3 velocity = characterMotor.velocity;
            // While lunging, downward speed is removed completely (floor 0). Afterwards the
            // character may sink at up to 2 units per second.
            velocity.y = Mathf.Max(velocity.y, lunging ? 0f : -2f);
            characterMotor.velocity = velocity;
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            if (chain) chain.Struck();
        }

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(slash);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            slash = reader.ReadInt32();
        }
    }
}
