/*
 * Holds the moveset's tuning numbers as constants and static arrays that the form's states read
 * directly. Times compared with fixedAge are seconds, and the coefficients are multiplied by
 * damageStat. The per-swing arrays are indexed by the combo step 0 to 3, so each must keep four
 * entries.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // one place for the moveset numbers, the states read these.
    public static class EmsStaticValues
    {
        public const int emsLevel = 20;

        public const float armorBonus = 100f;

        // 10% slower while up
        public const float moveSlow = 0.1f;

        public const float hurtboxScale = 1.9f;

        public const float cameraDistance = 21f;

        public const float cameraHeight = 1.8f;

        public const float cameraPivot = 5.2f;

        public const float lookHeight = 6.6f;

        public const float aimMaxUp = 60f;
        public const float aimMaxDown = 30f;

        // the shoulder line a swing turns its hitbox about, above the model origin, see EmsBlow
        public const float aimPivotHeight = 2.4f;

        public const float aimArmShare = 0.85f;

        public const float slashBurnSeconds = 3f;
        public const float finisherForce = 1800f;

        // the finisher's ground wave, see EmsBlow
        public const int waveBursts = 4;
        /// <summary>
        /// bursts land 4, 7.5, 11 and 14.5 units ahead of where the finisher struck, one every
        /// 0.08s, so all four are down within 0.24s
        /// </summary>
        public const float waveStart = 4f;
        public const float waveSpacing = 3.5f;
        public const float waveDelay = 0.08f;
        public const float waveRadius = 4f;
        public const float waveDamageCoefficient = 2f;
        public const float waveBurnSeconds = 4f;

        // each swing's damage, the final swing is the heaviest
        public static readonly float[] blowDamageCoefficients = { 2.4f, 2.4f, 2.4f, 3.2f };
        /// <summary>
        /// each swing's baseDuration in EmsBlow; the hit windows and early exits there are
        /// fractions of it
        /// </summary>
        public static readonly float[] blowDurations = { 0.8f, 0.8f, 0.85f, 1f };

        // how far each swing steps forward on the ground
        public static readonly float[] blowSteps = { 0.5f, 0.6f, 0.6f, 1f };

        public const int bladeFlames = 4;
        public const float bladeFlameSize = 1.1f;

        /// <summary>
        /// in midair EmsBlow holds falling to at most 3 units per second once the lunge has closed,
        /// and to none while closing
        /// </summary>
        public const float airFallSpeed = 3f;

        // guard and bash, see EmsGuard and EmsBash
        public const float shieldCooldown = 6f;

        public const float guardAngle = 90f;

        public const float guardMinTime = 0.25f;

        public const float guardSlow = 1.2f;

        /// <summary>
        /// EmsBash strikes at 0.15s, returns to main at 0.55s, and opens the link window for 2 +
        /// 0.55 = 2.55s
        /// </summary>
        public const float bashDuration = 0.55f;
        public const float bashTime = 0.15f;
        public const float bashReach = 4.5f;
        public const float bashRadius = 5.5f;
        public const float bashDamageCoefficient = 3f;
        /// <summary>
        /// stopped damage is added one to one, capped at 30 × damageStat, so with damageStat 12
        /// anything past 360 is dropped
        /// </summary>
        public const float reflectShare = 1f;
        public const float reflectCap = 30f;
        public const float bashForce = 3500f;
        public const float bashBurnSeconds = 4f;

        // the charge, see EmsCharge
        public const float chargeCooldown = 7f;
        public const float chargeDistance = 20f;
        public const float chargeDuration = 0.65f;
        /// <summary>
        /// the charge timeline: wind-up to 0.12s, dash to 0.77s, slam there, then recovery to 1.07s
        /// </summary>
        public const float chargeStartTime = 0.12f;
        public const float chargeCatchRadius = 4.5f;
        public const float chargeAhead = 2.5f;
        public const float chargeDamageCoefficient = 2f;
        public const float chargeEndDamageCoefficient = 4f;
        public const float chargeEndRadius = 6f;
        public const float chargeStun = 1.5f;
        public const float chargeEndTime = 0.3f;
        public const float chargeLinkWindow = 2f;
        /// <summary>
        /// linked, the dash covers 30 units instead of 20, and its hit and slam coefficients are
        /// multiplied by 1.75
        /// </summary>
        public const float chargeLinkDistance = 30f;
        public const float chargeLinkMultiplier = 1.75f;
        public const float chargeTrailSpacing = 5f;
        public const float chargeTrailRadius = 3.5f;
        public const float chargeTrailDamageCoefficient = 1.5f;

        // the planted sword and its pillars, see EmsKagutsuchi
        public const float specialCooldown = 10f;
        /// <summary>
        /// EmsKagutsuchi plants at 0.75s and returns to main at 1.6s
        /// </summary>
        public const float specialDuration = 1.6f;
        public const float plantTime = 0.75f;
        public const int linePillars = 10;
        public const float lineStart = 4f;
        public const float lineSpacing = 3.6f;
        public const float lineGrowth = 0.06f;
        public const int ringPillars = 8;
        public const float ringRadius = 7f;
        public const int outerRingPillars = 12;
        public const float outerRingRadius = 13f;
        public const float pillarDelay = 0.05f;
        public const float pillarRadius = 3.2f;
        public const float pillarDamageCoefficient = 3.5f;
        public const float pillarBurnSeconds = 6f;
        public const float pillarForce = 800f;
        public const float burnTime = 2.2f;
        public const float burnTick = 0.5f;
        public const float burnTickDamageCoefficient = 0.8f;
        public const float detonateRadius = 4.2f;
        public const float detonateDamageCoefficient = 4f;
        public const float detonateForce = 1600f;
    }
}
