/*
 * Tuning numbers for the Mangekyou form: gauge amounts out of gaugeMax, times in seconds, ranges
 * in metres, angles in degrees, and damage coefficients that are multiplied by the damage stat.
 * MangekyouBody reads the gaze and precognition values. MangekyouTokens builds the skill
 * descriptions from many of them, so editing a value here also changes the text players see.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    public static class MangekyouStaticValues
    {
        /// <summary>
        /// MangekyouBody divides the gauge buff count by gaugeMax to get a 0 to 1 fraction. With
        /// gaugeMax at 100, the descriptions can print gauge amounts directly as percentages.
        /// </summary>
        public const float gaugeMax = 100f;
        public const float enterThreshold = 25f;
        public const float drainPerSecond = 5f;
        public const float gaugePerHit = 0.5f;
        public const float gaugePerPerfectDodge = 10f;
        public const float gaugePerKill = 3f;
        public const float gaugePerEliteKill = 10f;
        public const float gaugePerBossKill = 25f;
        public const float leftoverIntensity = 1f;
        public const float blindDuration = 6f;

        public const float awakenDuration = 0.55f;
        public const float awakenInvulnerability = 0.5f;
        public const float awakenWaveTime = 0.22f;
        public const float awakenRadius = 25f;
        public const float awakenStunDuration = 0.6f;
        public const float revertDuration = 0.25f;

        public const float moveSpeedBonus = 0.15f;
        public const float attackSpeedBonus = 0.15f;

        /// <summary>
        /// Gaze marking in MangekyouBody: one sweep every 0.2 s, within 40 m and 12 degrees of the
        /// aim ray.
        /// </summary>
        public const float gazeMarkRange = 40f;
        public const float gazeMarkAngle = 12f;
        public const float gazeMarkInterval = 0.2f;
        public const float precognitionCooldown = 3f;
        /// <summary>
        /// Added once, sideways, to the motor's velocity each time the precognition dodge buff
        /// appears.
        /// </summary>
        public const float precognitionSlideSpeed = 14f;

        /// <summary>
        /// Each of these arrays has five entries. The inner arrays of blowDamageCoefficients hold
        /// 2, 3, 1, 2 and 1 values.
        /// </summary>
        public static readonly float[] blowDurations = { 0.40f, 0.50f, 0.38f, 0.45f, 0.80f };
        public static readonly float[] blowSteps = { 0.80f, 0.80f, 1.20f, 0.60f, 1.20f };
        public static readonly float[][] blowDamageCoefficients =
        {
            new [] { 1.1f, 1.1f }, new [] { 0.9f, 0.9f, 1.3f }, new [] { 3.0f }, new [] { 1.5f, 1.5f }, new [] { 2.0f }
        };
        public static readonly float[] airDurations = { 0.45f, 0.50f };

        public const int finisherSlashes = 3;
        public const float finisherSlashDamageCoefficient = 1.5f;
        public const float finisherSlashRadius = 4.5f;
        public const float finisherSlashReach = 2.5f;
        public const float finisherForce = 1200f;
        public const float risingForce = 1600f;

        public const float airDamageCoefficient = 1f;
        public const float diveDamageCoefficient = 4f;
        public const float diveRadius = 6f;

        public const float genjutsuCooldown = 6f;
        public const float genjutsuRange = 30f;
        /// <summary>
        /// Also caps how many enemies a single gaze sweep marks, not only the genjutsu target count
        /// shown in its description.
        /// </summary>
        public const int genjutsuMaxTargets = 6;
        public const float genjutsuDuration = 3f;
        public const float genjutsuDamageBonus = 0.3f;
        public const float genjutsuGaugeCost = 10f;
        public const float genjutsuCastTime = 0.12f;
        public const float genjutsuStateDuration = 0.3f;

        public const float executionCooldown = 4f;
        public const int executionCharges = 2;
        /// <summary>
        /// Shown in the utility description. ShunshinExecution's target search, exit time and
        /// invulnerability use their own literal numbers, which equal these values.
        /// </summary>
        public const float executionRange = 25f;
        public const float executionAngle = 20f;
        public const float executionDamageCoefficient = 4f;
        public const float executionTrappedMultiplier = 2f;
        public const float executionBlinkTime = 0.1f;
        public const float executionDuration = 0.45f;
        public const float executionInvulnerability = 0.35f;
        public const float executionBehind = 1.4f;
        public const float executionRadius = 3f;

        public const float stareCooldown = 8f;
        public const float stareCastTime = 0.25f;
        public const float stareMaxHold = 3f;
        public const float stareTickInterval = 0.3f;
        public const float stareConeAngle = 10f;
        /// <summary>
        /// AmaterasuStare takes 0.3 of this per tick, so 3 gauge for each 0.3 s tick. That matches
        /// 10 a second only while stareTickInterval stays 0.3.
        /// </summary>
        public const float stareGaugePerSecond = 10f;
        public const int formFlameLimit = 12;
    }
}
