/*
 * Collects the survivor's tuning numbers in one place: cooldowns, charge counts, durations, damage
 * and proc coefficients, radii, speeds and distances, grouped by the skill whose name prefixes
 * them. Scalars are compile-time constants. The three arrays at the end hold per-step values for
 * the multi-hit primary and the air slash.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou {
    public static class SasukeStaticValues {
        public const float modelScale = 1.17f;

        public const float susanooHealthThreshold = 0.3f;

        public const float susanooDuration = 2f;

        public const float susanooCooldown = 45f;

        public const float markDuration = 6f;

        public const float markedJutsuDamageBonus = 0.2f;

        public const float climbSpeedCoefficient = 1.25f;

        public const float climbWallDistance = 0.6f;

        public const float climbLedgeBoost = 9f;

        /// <summary>
        /// The jab's 1.6 exceeds the base kusanagi coefficient of 1, and the finisher's 3.5 exceeds
        /// both. The finisher's kill force of 2000 is 2.5 times its normal force of 800.
        /// </summary>
        public const float kusanagiJabDamageCoefficient = 1.6f;

        public const float kusanagiDamageCoefficient = 1f;

        public const float kusanagiFinisherDamageCoefficient = 3.5f;

        public const float kusanagiFinisherForce = 800f;

        public const float kusanagiFinisherKillForce = 2000f;

        public const float kusanagiFinisherStunChance = 30f;

        public const float kusanagiFinisherBoltReach = 3.8f;

        public const float kusanagiMoveSlow = 0.18f;

        public const float kusanagiReachBonus = 0.4f;

        public const float airSlashDamageCoefficient = 0.75f;

        public const float airSlashFinalDamageCoefficient = 1.5f;

        public const float airSlashFallSpeed = 2f;

        public const float airSlashHoldTime = 0.6f;

        public const float airFollowRange = 10f;

        public const float airFollowAngle = 25f;

        public const float airFollowStop = 2f;

        public const float airFollowMax = 5f;

        public const float airFollowPercentTime = 0.3f;

        public const float airDiveAimAngle = 35f;

        public const float diveDamageCoefficient = 3f;

        public const float diveRadius = 5f;

        public const float diveSpeed = 38f;

        public const float diveMaxDuration = 2.5f;

        public const float chidoriCooldown = 6f;

        public const float chidoriTapDuration = 0.08f;

        public const float chidoriBladeChargeTime = 0.5f;

        public const float chidoriMaxHold = 2f;

        public const float chargingMoveSpeed = 0.4f;

        public const float chidoriDamageCoefficient = 5f;

        public const float chidoriRadius = 3.5f;

        /// <summary>
        /// Distance over speed gives each dash's travel time: 14 / 45 ≈ 0.31 for this dash, and 20
        /// / 50 = 0.4 for the blade version below.
        /// </summary>
        public const float chidoriDashDistance = 14f;

        public const float chidoriDashSpeed = 45f;

        public const float chidoriBladeDamageCoefficient = 8f;

        public const float chidoriBladeDashDistance = 20f;

        public const float chidoriBladeDashSpeed = 50f;

        public const float chidoriBladeEndDamageCoefficient = 3f;

        public const float chidoriBladeEndRadius = 5f;

        public const float shunshinCooldown = 5f;

        public const int shunshinCharges = 2;

        public const float shunshinDistance = 10f;

        public const float shunshinDuration = 0.25f;

        /// <summary>
        /// At 0.5, the invulnerability is twice the 0.25 shunshin duration, so if both start
        /// together it outlasts the blink by 0.25.
        /// </summary>
        public const float shunshinInvulnerability = 0.5f;

        public const float counterDuration = 2f;

        public const float amaterasuCooldown = 12f;

        public const float amaterasuCastTime = 0.25f;

        public const float amaterasuDuration = 0.45f;

        public const float amaterasuGestureDuration = 0.65f;

        public const float amaterasuRange = 60f;

        public const float amaterasuAimRadius = 1f;

        public const float amaterasuAssistAngle = 7f;

        /// <summary>
        /// Marking reaches only 40 of the 60 amaterasuRange, so a target between the two distances
        /// is in aim range but beyond mark range.
        /// </summary>
        public const float amaterasuMarkRange = 40f;

        public const float amaterasuHitDamageCoefficient = 1f;

        public const float amaterasuBurnDamageCoefficient = 1.9f;

        public const float amaterasuBossBurnDuration = 10f;

        /// <summary>
        /// With a tick every 0.25, one second of burning gives four ticks. If ticks run for the
        /// whole 10 boss burn, that gives 40, each at the 0.2 proc coefficient below.
        /// </summary>
        public const float amaterasuTickInterval = 0.25f;

        public const float amaterasuTickProcCoefficient = 0.2f;

        public const float amaterasuIntensityPerHit = 0.03f;

        public const int amaterasuMaxFlames = 5;

        public const int amaterasuSpreadCount = 3;

        public const float amaterasuSpreadRadius = 16.5f;

        public const float amaterasuSpreadTravelTime = 0.3f;

        public const float amaterasuGroundRadius = 6f;

        public const float amaterasuGroundDuration = 4f;

        public const float entonCooldown = 4f;

        public const int entonStocks = 2;

        /// <summary>
        /// Same 0.08 tap threshold as chidoriTapDuration; the 0.5 hold time sits inside the 1.5
        /// maximum hold.
        /// </summary>
        public const float entonTapDuration = 0.08f;

        public const float entonHoldTime = 0.5f;

        public const float entonMaxHold = 1.5f;

        public const float entonArrowDamageCoefficient = 3f;

        public const float entonArrowProcCoefficient = 1f;

        public const float entonArrowSpeed = 110f;

        public const float entonArrowMinTime = 0.12f;

        public const float entonAssistCone = 30f;

        public const float entonStakeDamageCoefficient = 3f;

        public const float entonStakeProcCoefficient = 1f;

        public const float entonStakeGrowTime = 0.12f;

        public const float entonStakeHoldTime = 0.25f;

        public const float entonDetonateBurnTime = 4f;

        public const float entonDetonateRadius = 6f;

        public const float entonDetonateProcCoefficient = 0.5f;

        public const float nagashiCooldown = 9f;

        public const float nagashiDuration = 2f;

        public const float nagashiDamageReduction = 0.35f;

        /// <summary>
        /// The 2 nagashi duration fits five full 0.4 shock intervals, since 2 / 0.4 = 5.
        /// </summary>
        public const float nagashiShockInterval = 0.4f;

        public const float nagashiShockRadius = 6f;

        public const float nagashiShockDamageCoefficient = 1f;

        public const float nagashiShockProcCoefficient = 0.2f;

        public const float nagashiPulseDamageCoefficient = 3f;

        public const float nagashiPulseRadius = 8f;

        public const float nagashiPulseProcCoefficient = 1f;

        public const float nagashiMaxStored = 15f;

        public const float nagashiStunTime = 1.5f;

        public const float nagashiStunLock = 5f;

        public const float nagashiBossSlowTime = 2f;

        /// <summary>
        /// Indexed per combo step. This array and kusanagiSteps each hold four entries, and a full
        /// string of four swings takes 0.35 + 0.55 + 0.6 + 0.65 = 2.15 by these durations.
        /// </summary>
        public static readonly float[] kusanagiDurations = new[] { 0.35f, 0.55f, 0.6f, 0.65f };

        public static readonly float[] kusanagiSteps = new[] { 0.5f, 0.8f, 0.8f, 1.2f };

        /// <summary>
        /// Two air slash steps of 0.45 each, 0.9 together.
        /// </summary>
        public static readonly float[] airSlashDurations = new[] { 0.45f, 0.45f };
    }
}
