// The Susanoo the boss summons mid-fight.

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss {
    /// <summary>
    /// Tuning for the boss's Susanoo. BossEmsCharge reads chargeSpeed, chargeHalfWidth,
    /// chargeDragDamage, chargeEndDamage, chargeEndRadius, chargeForce and chargeRest.
    /// BossEmsKagutsuchi reads kagutsuchiScale and kagutsuchiRest.
    /// </summary>
    public static class TakaBossSusanooValues {

        // The coin flip: a half chance when it comes up.
        public const float susanooChance = 0.5f;

        // The Susanoo's stats.
        public const float susHealth = 0.6f;
        /// <summary>
        /// Each ems value is above its sus pair for health, armor and damage. Both move-speed
        /// values are negative, and the ems one is the more negative.
        /// </summary>
        public const float emsHealth = 0.8f;
        public const float susArmor = 10f;
        public const float emsArmor = 20f;
        public const float susDamage = 0.15f;
        public const float emsDamage = 0.25f;
        public const float susMoveSpeed = -0.31f;
        public const float emsMoveSpeed = -0.38f;

        // The gap between the jutsu.
        public const float gapMin = 7f;
        /// <summary>
        /// Same 7 to 10 span as gapMin2 and gapMax2 in TakaBossValues.
        /// </summary>
        public const float gapMax = 10f;

        // Its slashing.
        public const float basicRest = 1.5f;
        public const float basicReach = 13f;

        public const float hurtboxScale = 1.9f;
        public const float opacityBoost = 1.6f;

        // Forming the Susanoo.
        public const float formTime = 1.4f;
        public const float formRadius = 8f;
        public const float formDamage = 2.5f;
        public const float formForce = 2600f;
        public const float bodyShare = 0.35f;
        public const float crackShare = 0.2f;

        // Broken into pieces.
        public const float brokenTime = 5f;
        public const float brokenTaken = 0.25f;
        public const float mendTime = 1.5f;
        public const float weakRadius = 0.75f;
        public const float sparkEvery = 0.12f;

        // A four-cut combo.
        public const float comboWindup = 0.6f;
        public const float comboRadius = 12f;
        public const float comboHalfAngle = 70f;
        public const float comboTurn = 30f;
        public const float comboRecover = 1f;
        public const float comboForce = 900f;
        public const float comboLastForce = 2000f;
        public const float finisherBurstRadius = 5f;
        public const float finisherBurstDamage = 2f;
        // The burn: 4s, 0.4/s.
        public const float burnTime = 4f;
        /// <summary>
        /// Over burnTime this totals 4 × 0.4 = 1.6.
        /// </summary>
        public const float burnPerSecond = 0.4f;

        // Yumi to ya.
        public const float arrowCooldown = 14f;
        public const float arrowDraw = 1.2f;
        public const float arrowNextDraw = 0.8f;
        public const float arrowLowBelow = 0.5f;
        public const float arrowLength = 70f;
        public const float arrowHalfWidth = 1.8f;
        public const float arrowDamage = 7f;
        public const float arrowForce = 2200f;
        public const float arrowFlight = 0.25f;

        // The hand. A telegraphed sweep along the forearm, then a slam.
        public const float handCooldown = 16f;
        public const float handWarning = 0.8f;
        public const float handTrail = 0.5f;
        public const float handReach = 26f;
        public const float handHalfWidth = 3f;
        public const float handDamage = 4f;
        public const float handLift = 0.9f;
        public const float handFreeShare = 0.02f;
        public const float slamRadius = 5f;
        public const float slamDamage = 2f;
        public const float slamForce = 2400f;
        public const float handRest = 1.2f;

        // Arrow rain, and the burst after it.
        public const float rainCooldown = 26f;
        public const int rainArrows = 10;
        public const float rainShoot = 1f;
        public const float rainEvery = 0.22f;
        public const float rainWarning = 0.8f;
        public const float rainSpread = 5f;
        public const float rainRadius = 1.6f;
        public const float rainDamage = 1.2f;
        public const float rainBurstAfter = 0.6f;
        public const float rainBurstEvery = 0.08f;
        public const float rainBurstRadius = 4f;
        public const float rainBurstDamage = 1.6f;

        // The Ems slashes with the Susanoo up.
        public const float emsChange = 3.5f;
        public const float emsBurstRadius = 10f;
        public const float emsBurstDamage = 3f;
        public const float emsBurstForce = 3000f;
        public const float emsWindup = 0.6f;
        public const float emsRadius = 14f;
        public const float emsHalfAngle = 80f;
        public const float waveSpeed = 22f;
        public const float waveReach = 40f;
        public const float waveHalfWidth = 2.5f;
        public const float waveDamage = 3f;

        // The shield.
        public const float shieldCooldown = 14f;
        public const float shieldTime = 4f;
        public const float shieldHalfAngle = 60f;

        // The bash.
        public const float bashRadius = 12f;
        public const float bashHalfAngle = 60f;
        public const float bashDamage = 3f;
        public const float bashStoredCap = 5f;
        public const float bashForce = 2600f;

        // Breaking the guard.
        public const float guardBreak = 0.03f;
        public const float guardStun = 2f;

        // The charge.
        public const float chargeCooldown = 18f;
        /// <summary>
        /// Equals the 0.8s windup in BossEmsCharge. That state writes its own 0.8 literal, so
        /// changing this value alone leaves the windup as it is.
        /// </summary>
        public const float chargeWarning = 0.8f;
        /// <summary>
        /// Distance per second, multiplied by the fixed step on each tick. A 25 run takes about
        /// 0.83s and a 35 run about 1.17s, unless BossStrike.Reach returns less.
        /// </summary>
        public const float chargeSpeed = 30f;
        public const float chargeRun = 25f;
        /// <summary>
        /// chargeRun, chargeLongRun and chargeLongStored match the 25, 35 and 4 that BossEmsCharge
        /// writes as literals when it picks its reach from the armor's lastKept. Those literals
        /// must be changed together with these values.
        /// </summary>
        public const float chargeLongRun = 35f;
        public const float chargeLongStored = 4f;
        /// <summary>
        /// Passed to the strip test as a half-width, so the drag covers a band 7 wide.
        /// </summary>
        public const float chargeHalfWidth = 3.5f;
        /// <summary>
        /// Dealt by every drag hit, together with the shared struck set and a 0.5 value.
        /// </summary>
        public const float chargeDragDamage = 2f;
        public const float chargeEndDamage = 4f;
        /// <summary>
        /// Passed twice to the end circle test and used again as the scale of the burst effect.
        /// </summary>
        public const float chargeEndRadius = 6f;
        /// <summary>
        /// The slam's push away from its centre, which is 3 past the landing point, with 800 passed
        /// alongside it.
        /// </summary>
        public const float chargeForce = 2600f;
        /// <summary>
        /// Counted from the slam rather than from entry.
        /// </summary>
        public const float chargeRest = 1.2f;

        // Kagutsuchi no kotsuzui: the blade into the earth, the field.
        public const float kagutsuchiCooldown = 22f;
        /// <summary>
        /// Equals the 1.2s that BossEmsKagutsuchi waits before planting. That state also writes 1.2
        /// as its own literal, both for the plant and for its exit time.
        /// </summary>
        public const float kagutsuchiPlant = 1.2f;
        /// <summary>
        /// Multiplies the boss's body damage for the field, so at 1 the field gets exactly the
        /// body's damage.
        /// </summary>
        public const float kagutsuchiScale = 1f;
        /// <summary>
        /// Added to the 1.2s plant time, so the plant state exits at 2.7s.
        /// </summary>
        public const float kagutsuchiRest = 1.5f;

        public const float deathFade = 1.2f;

        /// <summary>
        /// Both slash sets hold four state names with four durations, hit times and damages each,
        /// so all eight arrays have four entries.
        /// </summary>
        public static readonly string[] comboStates = {
            "SusSlash1", "SusSlash2", "SusSlash3", "SusSlash4"
        };
        /// <summary>
        /// Every hit time is below its duration; for example, the fourth cut hits at 0.45 of 1.1.
        /// </summary>
        public static readonly float[] comboDurations = { 0.8f, 0.8f, 0.85f, 1.1f };
        public static readonly float[] comboHits = { 0.4f, 0.4f, 0.4f, 0.45f };
        public static readonly float[] comboDamages = { 2f, 2f, 2f, 2f };

        public static readonly string[] emsStates = {
            "EmsSlash1", "EmsSlash2", "EmsSlash3", "EmsSlash4"
        };
        public static readonly float[] emsDurations = { 0.85f, 0.85f, 0.9f, 1.2f };
        public static readonly float[] emsHits = { 0.4f, 0.4f, 0.4f, 0.45f };
        /// <summary>
        /// Each Ems cut deals 2.4 against 2 for the plain cuts, and runs 0.05 to 0.1 longer.
        /// </summary>
        public static readonly float[] emsDamages = { 2.4f, 2.4f, 2.4f, 2.4f };
    }
}
