namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    /// <summary>
    /// Tuning values. Time is in seconds, distance in metres, and damage coefficients are multiples
    /// of base damage (1.0 = 100%).
    /// </summary>
    public static class SasukeStaticValues
    {
        /// <summary>
        /// Example: at 1000 max health, a hit that would drop you below 300 is blocked.
        /// </summary>
        public const float susanooHealthThreshold = 0.3f; // A hit that would leave you under this fraction of your maximum health is blocked.
        public const float susanooDuration = 2f;
        public const float susanooCooldown = 45f;
        public const float markDuration = 6f;
        /// <summary>
        /// A fraction, so 0.20 adds 20% damage against marked targets.
        /// </summary>
        public const float markedJutsuDamageBonus = 0.20f;
        public const float climbSpeedCoefficient = 1.25f;
        public const float climbWallDistance = 0.6f;
        public const float climbLedgeBoost = 9f;

        // KUSANAGI: a jab, then cuts and kicks, then the Chidori into the last one.
        public const float kusanagiJabDamageCoefficient = 1.6f;
        public const float kusanagiDamageCoefficient = 1.0f;
        public const float kusanagiFinisherDamageCoefficient = 3.5f;
        public const float kusanagiFinisherForce = 800f;
        public const float kusanagiFinisherKillForce = 2000f;
        /// <summary>
        /// A percent chance on a 0–100 scale, not a fraction.
        /// </summary>
        public const float kusanagiFinisherStunChance = 30f;
        public const float kusanagiFinisherBoltReach = 3.8f;
        public const float kusanagiMoveSlow = 0.18f;
        public const float kusanagiReachBonus = 0.4f;
        /// <summary>
        /// One entry per combo step; the two arrays must keep the same length and order as the
        /// combo.
        /// </summary>
        public static readonly float[] kusanagiDurations = { 0.35f, 0.55f, 0.6f, 0.65f };
        public static readonly float[] kusanagiSteps = { 0.5f, 0.8f, 0.8f, 1.2f };

        public const float airSlashDamageCoefficient = 0.75f;
        public const float airSlashFinalDamageCoefficient = 1.5f;
        public const float airSlashFallSpeed = 2f;
        /// <summary>
        /// One entry per air slash.
        /// </summary>
        public static readonly float[] airSlashDurations = { 0.45f, 0.45f };
        public const float airSlashHoldTime = 0.6f;
        public const float airFollowRange = 10f;
        public const float airFollowAngle = 25f;
        public const float airFollowStop = 2f;
        public const float airFollowMax = 5f;
        public const float airFollowPercentTime = 0.3f;

        // LIGHTNING DIVE: in the air, looking down, the fall becomes a lightning dive.
        public const float airDiveAimAngle = 35f;
        public const float diveDamageCoefficient = 3f;
        public const float diveRadius = 5f;
        public const float diveSpeed = 38f;
        public const float diveMaxDuration = 2.5f;

        // CHIDORI: a tap charges ahead, a hold past the threshold draws a blade of lightning that cuts through every enemy.
        public const float chidoriCooldown = 6f;
        public const float chidoriTapDuration = 0.08f;
        /// <summary>
        /// A hold shorter than this gives the tap charge; one longer draws the blade.
        /// </summary>
        public const float chidoriBladeChargeTime = 0.5f;
        public const float chidoriMaxHold = 2f;
        public const float chargingMoveSpeed = 0.4f;
        public const float chidoriDamageCoefficient = 5f;
        public const float chidoriRadius = 3.5f;
        public const float chidoriDashDistance = 14f;
        public const float chidoriDashSpeed = 45f;
        public const float chidoriBladeDamageCoefficient = 8f;
        public const float chidoriBladeDashDistance = 20f;
        public const float chidoriBladeDashSpeed = 50f;
        public const float chidoriBladeEndDamageCoefficient = 3f;
        public const float chidoriBladeEndRadius = 5f;

        // SHUNSHIN (FLASHSTEP): a short invulnerable step. Dodging an attack that would have hit you gives the charge back
        // and loads the next hit as a crit.
        public const float shunshinCooldown = 5f;
        /// <summary>
        /// An int, because it is a whole charge count shown as written in the description.
        /// </summary>
        public const int shunshinCharges = 2;
        public const float shunshinDistance = 10f;
        public const float shunshinDuration = 0.25f;
        public const float shunshinInvulnerability = 0.3f;
        public const float counterDuration = 2f;

        // AMATERASU.
        public const float amaterasuCooldown = 12f;
        public const float amaterasuCastTime = 0.25f;
        public const float amaterasuDuration = 0.45f;
        public const float amaterasuGestureDuration = 0.65f;
        public const float amaterasuRange = 60f;
        public const float amaterasuAimRadius = 1f;
        public const float amaterasuMarkRange = 40f;
        public const float amaterasuHitDamageCoefficient = 1f;
        /// <summary>
        /// Example: at 1.9 with ticks every 0.25s, each tick deals 0.475 times base damage.
        /// </summary>
        public const float amaterasuBurnDamageCoefficient = 1.9f; // Per second.
        public const float amaterasuBossBurnDuration = 10f;
        public const float amaterasuTickInterval = 0.25f;
        public const float amaterasuTickProcCoefficient = 0.2f;
        /// <summary>
        /// Added to the burn per hit; the text shows it as "+3%".
        /// </summary>
        public const float amaterasuIntensityPerHit = 0.03f;
        public const int amaterasuMaxFlames = 5;
        public const int amaterasuSpreadCount = 3;
        public const float amaterasuSpreadRadius = 15f;
        public const float amaterasuSpreadTravelTime = 0.3f;

        public const float amaterasuGroundRadius = 6f;
        public const float amaterasuGroundDuration = 4f;
    }
}
