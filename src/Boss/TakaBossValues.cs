// The boss's tuning numbers.

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss {
    /// <summary>
    /// Tuning for the boss itself. Neither the charge state nor the plant state reads any of these;
    /// their numbers come from TakaBossSusanooValues.
    /// </summary>
    public static class TakaBossValues {
        public const float scale = 2.5f;
        public const float maxHealth = 3300f;
        /// <summary>
        /// levelHealth is 30% of maxHealth (990 of 3300), and levelDamage below is 20% of damage
        /// (3.6 of 18).
        /// </summary>
        public const float levelHealth = 990f;
        public const float armor = 20f;
        public const float damage = 18f;
        public const float levelDamage = 3.6f;
        public const float moveSpeed = 13f;

        // Awakening.
        public const float mangekyouArmor = 5f;
        public const float mangekyouDamage = 0.05f;
        public const float mangekyouMoveSpeed = 0.08f;
        public const float mass = 3000f;

        // Reading and countering: the move that hurt him most is marked for 6s.
        public const float markDuration = 6f;
        public const float readShare = 0.02f;
        /// <summary>
        /// Every value with the suffix 2 is lower than its suffix 1 pair. Here that is 8 against
        /// 12; the gaps are 7 to 10 against 8 to 11, chaseDelay is 0.8 against 1.2, and basicRest
        /// is 1.3 against 1.6.
        /// </summary>
        public const float readCooldown1 = 12f;
        public const float readCooldown2 = 8f;
        public const float counterBehind = 4f;
        public const float counterVanish = 0.25f;
        public const float counterWarning = 0.5f;
        public const float counterDamage = 3f;
        public const float counterRadius = 8f;
        public const float counterHalfAngle = 60f;
        public const float counterForce = 1600f;
        public const float counterRecover = 0.7f;

        // Below half health, the ribcage for six seconds.
        public const float ribcageBelow = 0.5f;
        /// <summary>
        /// Same 0.5 as arrowsFirst below.
        /// </summary>
        public const float ribcageTime = 6f;
        public const float ribGuard = 0.06f;
        public const float ribStagger = 2f;
        public const float ribTaken = 0.5f;
        public const float ribWindowPace = 2.5f;

        // The gaps between techniques, and targeting.
        public const float gapMin1 = 8f;
        public const float gapMax1 = 11f;
        public const float gapMin2 = 7f;
        public const float gapMax2 = 10f;
        public const float damageMemory = 10f;
        public const float targetHold = 4f;
        public const float targetSwitchShare = 0.6f;

        // The basic swing.
        public const float basicReach = 11f;
        public const float basicRest1 = 1.6f;
        public const float basicRest2 = 1.3f;

        // Every technique ends in this pause.
        public const float patternRest = 1.5f;

        // Chasing: only for a height gap or standing still three seconds.
        public const float levelHeight = 6f;
        public const float chaseDistance = 30f;
        public const float stuckTime = 3f;
        public const float chaseDelay1 = 1.2f;
        public const float chaseDelay2 = 0.8f;
        public const float chaseCooldown = 4f;

        public const float airSettle = 3f;

        // Phases.
        public const float bladeBelow = 0.66f;
        public const float entonBelow = 0.33f;

        // Arrows fall twice: once at each threshold.
        public const float arrowsFirst = 0.5f;
        /// <summary>
        /// The second threshold, at 0.2, sits below entonBelow's 0.33. The first, at 0.5, sits
        /// between bladeBelow and entonBelow.
        /// </summary>
        public const float arrowsSecond = 0.2f;
        public const float secondBreather = 5f;

        // Entrance.
        public const int entranceFlames = 12;
        public const float entranceRingRadius = 8f;
        public const float entranceFlameInterval = 0.05f;
        public const float entranceArrive = 0.7f;
        public const float entranceEye = 1f;
        /// <summary>
        /// The entrance times rise as 0.7, 1 and 1.85. entranceSusanoo plus entranceSusanooFor is
        /// 3.0, which is 0.2 short of entranceEnd.
        /// </summary>
        public const float entranceSusanoo = 1.85f;
        public const float entranceSusanooFor = 1.15f;
        public const float entranceEnd = 3.2f;
        public const float entranceRadius = 8f;
        public const float entranceDamage = 1.5f;
        public const float entranceForce = 2500f;

        // Basic combo.
        public const float comboWindup = 0.65f;
        public const float comboTurn = 30f;
        public const float comboRecover = 0.9f;
        public const float comboRadius = 8.5f;
        public const float comboHalfAngle = 60f;
        public const float comboForce = 600f;
        /// <summary>
        /// All four combo arrays hold four entries each. Every hit time falls well inside its
        /// duration; for example, the third swing hits at 0.32 of 0.95.
        /// </summary>
        public static readonly float[] comboDurations = { 0.6f, 0.85f, 0.95f, 1.05f };
        public static readonly float[] comboHits = { 0.15f, 0.16f, 0.32f, 0.3f };
        /// <summary>
        /// The fourth swing deals 3.5, against 1.5 for each of the first three.
        /// </summary>
        public static readonly float[] comboDamages = { 1.5f, 1.5f, 1.5f, 3.5f };
        /// <summary>
        /// Steps grow from 1.25 to 3 across the four swings, and the last is the longest.
        /// </summary>
        public static readonly float[] comboSteps = { 1.25f, 2f, 2f, 3f };

        // Chidori senbon. The close card.
        public const float chidoriCutRadius = 10f;
        public const float chidoriCutHalfAngle = 75f;
        public const float chidoriCutForce = 3200f;
        public const float chidoriCutLift = 600f;
        public const float shunshinVanish = 0.3f;
        public const float shunshinWarning = 0.55f;
        public const float shunshinRecover = 0.5f;

        // Amaterasu.
        public const float amaterasuCooldown = 14f;
        public const float amaterasuWarning = 1.6f;
        /// <summary>
        /// Half of amaterasuWarning, and the same 0.8 as arrowsLock below.
        /// </summary>
        public const float amaterasuLock = 0.8f;
        public const float amaterasuRadius = 6f;
        public const float amaterasuDamage = 3f;
        public const float burnTime = 4f;
        /// <summary>
        /// Over burnTime this totals 4 × 0.6 = 2.4.
        /// </summary>
        public const float burnDamage = 0.6f;
        public const float amaterasuRest = 0.8f;

        // Black Flame Patch.
        public const int patchesMost = 6;
        public const float patchRadius = 5f;
        public const float patchDamage = 1f;
        public const float patchTick = 0.5f;

        // Chidori. Warning, then the glide, then the thrust and the blast
        // where it ends. Owns the middle and the far.
        public const float chidoriCooldown = 16f;
        public const float chidoriMinDistance = 8f;
        /// <summary>
        /// At chidoriSpeed 40, a glide across the full 30 takes 0.75, and one across the 8 minimum
        /// takes 0.2.
        /// </summary>
        public const float chidoriMaxDistance = 30f;
        public const float chidoriWarning = 1.1f;
        public const float chidoriForm = 0.4f;
        public const float chidoriSpeed = 40f;
        public const float chidoriWidth = 5f;
        public const float chidoriDamage = 4f;
        public const float chidoriForce = 2400f;
        public const float chidoriBlastRadius = 5f;
        public const float chidoriBlastDamage = 3f;
        public const float chidoriRest = 1f;

        // The blade.
        public const float bladeCooldown = 22f;
        public const float bladeWarning = 1.2f;
        /// <summary>
        /// bladeLength over bladeSpeed is 60 / 50 = 1.2, which equals bladeWarning.
        /// </summary>
        public const float bladeLength = 60f;
        public const float bladeWidth = 3.5f;
        public const float bladeSpeed = 50f;
        public const float bladeDamage = 5f;
        public const float bladeForce = 1500f;
        public const float bladeRest = 1.5f;

        // Shuriken.
        public const float shurikenCooldown = 12f;
        public const float shurikenMinDistance = 15f;
        public const float shurikenRise = 0.45f;
        public const float shurikenHeight = 8f;
        public const float shurikenWarning = 1f;
        /// <summary>
        /// Six shuriken at shurikenGap apart span 5 × 0.07 = 0.35, the same as shurikenFlight.
        /// </summary>
        public const int shurikenCount = 6;
        public const float shurikenLength = 24f;
        public const float shurikenWidth = 6f;
        public const float shurikenFlight = 0.35f;
        public const float shurikenGap = 0.07f;
        public const float shurikenRadius = 3f;
        public const float shurikenDamage = 1.2f;
        public const float shurikenRest = 1f;

        // Enton: Katon Goukakyuu.
        public const float entonCooldown = 25f;
        public const float entonWarning = 1.2f;
        public const float entonWidth = 3f;
        public const float entonDamage = 3.5f;
        public const float entonBurn = 3f;
        public const float entonTravel = 0.35f;
        public const float entonRest = 1f;

        // Enton: Kagutsuchi no kotsuzui. Three marks, fired along their facings.
        public const float kagutsuchiCooldown = 18f;
        public const float kagutsuchiMinDistance = 8f;
        public const float kagutsuchiWindup = 1f;
        /// <summary>
        /// Three marks at kagutsuchiGap apart span 2 × 0.45 = 0.9 from the first to the last.
        /// </summary>
        public const int kagutsuchiArrows = 3;
        public const float kagutsuchiGap = 0.45f;
        public const float kagutsuchiSpeed = 55f;
        public const float kagutsuchiRadius = 2.5f;
        public const float kagutsuchiDamage = 2.5f;
        public const float kagutsuchiBurn = 3f;
        public const float kagutsuchiRest = 1f;

        // Nagashi.
        public const float nagashiCooldown = 20f;
        public const float nagashiTrigger = 12f;
        public const float nagashiTime = 3f;
        /// <summary>
        /// Together with nagashiTime, nagashiTrigger and the shock and pulse values, this forms a
        /// separate set that none of the shown states reads.
        /// </summary>
        public const float nagashiReduction = 0.35f;
        public const float nagashiShockRadius = 10f;
        public const float nagashiShockInterval = 0.4f;
        public const float nagashiShockDamage = 0.4f;
        public const float nagashiPulseRadius = 14f;
        public const float nagashiPulseDamage = 4f;
        /// <summary>
        /// At 4, this equals chargeLongStored in TakaBossSusanooValues.
        /// </summary>
        public const float nagashiMaxStored = 4f;
        public const float nagashiRest = 1.4f;

        // Awakening.
        public const float awakenEye = 0.35f;
        public const float awakenVeil = 1f;
        /// <summary>
        /// veilIn, veilHold and veilOut add up to 2.35. Started at awakenVeil that reaches 3.35,
        /// which is under awakenEnd's 4.
        /// </summary>
        public const float veilIn = 0.45f;
        public const float veilHold = 1.1f;
        public const float veilOut = 0.8f;
        public const float awakenEnd = 4f;

        // Plateau spread: rings plus burning cells, capped.
        public const float plateauSpread = 14f;
        /// <summary>
        /// Same 30 as chaseDistance and sweepRadius.
        /// </summary>
        public const float ringRadius = 30f;
        public const float ringBand = 2.5f;
        public const float ringDamage = 1f;
        public const float ringTick = 0.5f;
        public const float cellSize = 4f;
        public const float cellBurn = 9f;
        public const float cellSpread = 1.5f;
        public const float cellSpreadChance = 0.22f;
        /// <summary>
        /// Capped at 30 cells of size 4, with a 0.22 spread chance.
        /// </summary>
        public const int cellsMost = 30;

        // The red land.
        public const float cellDamage = 0.2f;
        public const float cellTick = 0.5f;

        // The enraged versions.
        public const float awakenedRadius = 9f;
        public const float awakenedHalfAngle = 65f;
        public const float awakenedForce = 900f;
        /// <summary>
        /// Three state names with three durations, damages and steps. awakenedHits is jagged: the
        /// first entry holds two hit times and the others hold one each, and all of them fall below
        /// their durations.
        /// </summary>
        public static readonly string[] awakenedStates = { "Awakened1", "Awakened3", "Awakened5" };
        public static readonly float[] awakenedDurations = { 0.9f, 0.9f, 1.4f };
        public static readonly float[][] awakenedHits = {
            new[] { 0.1f, 0.4f }, new[] { 0.22f }, new[] { 0.26f }
        };
        public static readonly float[] awakenedDamages = { 1.5f, 3f, 1.5f };
        public static readonly float[] awakenedSteps = { 2f, 3f, 3f };
        public const float slashFan = 11f;
        public const float slashDamage = 1.5f;
        /// <summary>
        /// slashTimes and slashRolls hold three entries each, so a time pairs with a roll by
        /// position.
        /// </summary>
        public static readonly float[] slashTimes = { 0.45f, 0.55f, 0.65f };
        public static readonly float[] slashRolls = { 35f, -35f, 90f };

        // The gaze.
        public const float gazeCooldown = 18f;
        public const float gazeWarning = 1.2f;
        public const float gazeRange = 35f;
        public const float gazeAngle = 35f;
        public const float gazeHold = 2f;
        public const float gazeDamageBonus = 0.3f;
        public const float gazeRest = 0.8f;

        // Execution slash. The facing shows 0.6s before two cuts land.
        public const float executionCooldown = 15f;
        public const int executions = 2;
        public const float executionWarning = 0.6f;
        public const float executionDamage = 3f;
        public const float executionRadius = 8f;
        public const float executionHalfAngle = 60f;
        public const float executionForce = 1800f;
        public const float executionRest = 1.2f;

        // The sweep.
        public const float sweepCooldown = 20f;
        public const float sweepWarning = 1.2f;
        public const float sweepTime = 2.5f;
        public const float sweepHalfAngle = 60f;
        /// <summary>
        /// Same 30 as ringRadius and chaseDistance.
        /// </summary>
        public const float sweepRadius = 30f;
        public const float sweepWidth = 3f;
        public const float sweepDamage = 2.2f;
        public const float sweepRest = 1.2f;

        // The arm.
        public const float armCooldown = 16f;
        public const float armWarning = 1.2f;
        public const float armSweepRadius = 14f;
        public const float armSweepHalfAngle = 90f;
        public const float armSweepDamage = 3f;
        public const float armSweepForce = 2000f;
        public const float armSweepLift = 1800f;
        /// <summary>
        /// The strike's length of 25 equals chargeRun in TakaBossSusanooValues.
        /// </summary>
        public const float armStrikeLength = 25f;
        public const float armStrikeWidth = 5f;
        public const float armStrikeDamage = 3.8f;
        public const float armStrikeForce = 2600f;
        public const float armTime = 0.45f;
        public const float armRest = 1.2f;

        // The three arrows.
        public const int arrows = 3;
        /// <summary>
        /// Three arrows at arrowsGap apart span 2 × 0.5 = 1.0 from the first to the last.
        /// </summary>
        public const float arrowsDraw = 1.6f;
        public const float arrowsGap = 0.5f;
        public const float arrowsFlight = 0.8f;
        public const float arrowsLock = 0.8f;
        public const float arrowsRadius = 9f;
        public const float arrowsDamage = 4.5f;
        public const float arrowsForce = 2400f;

        // The kill.
        public const float deathKneel = 0.6f;
        public const float deathHold = 2f;
        public const float deathLeave = 0.6f;
    }
}
