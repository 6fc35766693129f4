using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // Susanoo's Sword, Susanoo's Arrow, Susanoo's Hand and Susanoo's Volley. Change them
    // here and the Mangekyou is changed everywhere.
    public static class SusanooStaticValues
    {
        // The gauge. The Mangekyou alone is not Susanoo; the fill is.
        public const float gaugeMax = 100f;
        /// <summary>
        /// A quarter of gaugeMax.
        /// </summary>
        public const float enterThreshold = 25f;
        /// <summary>
        /// With no gains, a full gauge lasts 100 / 5 = 20 s, and one at the threshold lasts 25 / 5
        /// = 5 s.
        /// </summary>
        public const float drainPerSecond = 5f;

        // the form's power, and the Eternal Mangekyou's.
        public const float formPower = 1.63f;
        public const float emsFormPower = 1.19f;

        public const float gaugePerBurningHit = 1f;
        public const float gaugePerKill = 3f;
        public const float gaugePerEliteKill = 10f;
        /// <summary>
        /// A single boss kill is worth exactly enterThreshold.
        /// </summary>
        public const float gaugePerBossKill = 25f;

        // the defence a broken form leaves behind.
        public const float leftoverGuardSeconds = 45f;

        // the form broken.
        public const float brokenDuration = 6f;
        public const float brokenSlow = 0.3f;
        // how long a broken form keeps the ribcage away.
        public const float brokenGuardLock = 20f;

        // entering: the body billows, and what stands within the blast's reach is scorched
        // and thrown away. What he hits this way burns.
        public const float enterDuration = 0.7f;
        // nothing hits him while the body billows.
        public const float enterInvulnerability = 0.7f;
        /// <summary>
        /// The blast lands halfway through enterDuration (0.35 of 0.7 s).
        /// </summary>
        public const float enterBlastTime = 0.35f;
        public const float enterBlastRadius = 8f;
        public const float enterBlastDamageCoefficient = 2.5f;
        public const int enterIgnites = 3;

        // leaving.
        public const float revertDuration = 0.45f;

        // while the form holds: what Susanoo takes.
        public const float armorBonus = 60f;

        // his body goes slower; his body is bigger.
        public const float moveSlow = 0.15f;
        /// <summary>
        /// The skill texts call this only "a bigger body"; they show no number for it.
        /// </summary>
        public const float hurtboxScale = 1.6f;

        // where the camera stands.
        public const float cameraDistance = 18f;
        public const float cameraHeight = 1.4f;
        public const float cameraPivot = 4.4f;

        // the finisher: a blast far enough out that the blow hits first, knockback. What it
        // hits stays aflame.
        public const float finisherBlastRadius = 6f;
        /// <summary>
        /// The reach is shorter than the radius (5.5 against 6 m).
        /// </summary>
        public const float finisherBlastReach = 5.5f;
        public const float finisherBlastDamageCoefficient = 1.5f;
        public const float finisherForce = 1500f;
        public const float finisherBurnSeconds = 4f;

        // the claws and the sword are the same fire.
        public const int bladeFlames = 4;
        public const float bladeFlameSize = 0.9f;

        // how much a swing slows him.
        public const float strikeSlow = 0.3f;

        // what he takes in the air: he comes down slower.
        public const float airFallSpeed = 3f;

        // Susanoo's Arrow: quick arrows at will, or held until charged.
        public const float arrowCooldown = 5f;
        public const float arrowChargeTime = 1f;
        public const float arrowHoldAtFull = 2f;
        public const float arrowDamageCoefficient = 1.6f;
        public const float arrowChargedDamageCoefficient = 12f;
        public const float arrowRange = 80f;
        public const float arrowRadius = 1.2f;
        public const float arrowChargedRadius = 1.6f;
        public const float arrowForce = 400f;
        public const float arrowChargedForce = 1800f;
        public const float arrowNockTime = 0.25f;
        public const float arrowShootTime = 0.5f;
        public const float arrowRefireTime = 0.3f;
        public const float arrowChargedShootTime = 0.6f;
        public const float arrowFlightSpeed = 110f;
        public const float arrowChargedFlightSpeed = 90f;
        public const float arrowSize = 1.1f;
        public const float arrowChargedSize = 1.2f;

        // Susanoo's Hand: catch, swing over the head, slam.
        public const float handCooldown = 6f;
        public const float handRange = 15f;
        public const float handAngle = 40f;
        public const float handDuration = 1.35f;
        public const float handCatchTime = 0.1f;
        /// <summary>
        /// The order must hold: catch at 0.1, hit at 0.84375, end at 1.35 s.
        /// </summary>
        public const float handHitTime = 0.84375f;
        public const float handDamageCoefficient = 4f;
        public const float handStunDuration = 2f;
        public const float handSlamRadius = 5f;
        public const float handSlamDamageCoefficient = 2f;
        public const float handCarrySpeed = 90f;

        // Susanoo's Volley: one arrow into the sky, a rain of arrows, then the burst.
        public const float volleyCooldown = 8f;
        /// <summary>
        /// The release (1 s) and the clip (1.3 s) both fall inside this duration.
        /// </summary>
        public const float volleyDuration = 1.35f;
        public const float volleyClipTime = 1.3f;
        /// <summary>
        /// fixedAge is checked against this, so the arrow leaves on the first fixed tick at or
        /// after 1 s.
        /// </summary>
        public const float volleyReleaseTime = 1f;
        public const int volleyArrows = 10;
        /// <summary>
        /// The Volley search returns at most this many, plus the aimed one if the cap is below one.
        /// </summary>
        public const int volleyMaxTargets = 6;
        public const float volleyRange = 60f;
        /// <summary>
        /// The height is added above the target centre in SusanooVolley.Loose.
        /// </summary>
        public const float volleySkyHeight = 30f;
        /// <summary>
        /// This is the flight time of the arrow up to the sky point.
        /// </summary>
        public const float volleySkyTime = 0.35f;
        public const float volleyRainDelay = 0.45f;
        public const float volleyInterval = 0.07f;
        public const float volleyFallTime = 0.3f;
        public const float volleyDamageCoefficient = 1.2f;
        public const float volleyBlastRadius = 2.5f;
        public const float volleySpread = 2.2f;
        public const float volleyAreaSpread = 6f;
        public const float volleyBurstDelay = 0.6f;
        public const float volleyBurstRipple = 0.04f;
        public const float volleyBurstRadius = 4f;
        public const float volleyBurstDamageCoefficient = 1.6f;
        public const float volleyBurnSeconds = 6f;
        public const float volleyArrowSize = 1f;

        // the four blows of the sword, one entry per blow.
        public static readonly float[] blowDurations = { 0.8f, 0.85f, 0.85f, 1.05f };
        /// <summary>
        /// In each blow, the start comes before its end, and the end before its early exit.
        /// </summary>
        public static readonly float[] blowSteps = { 0.4f, 0.6f, 0.6f, 0.9f };
        public static readonly float[] blowDamageCoefficients = { 2f, 2f, 2f, 2f };
        public static readonly float[] blowStarts = { 0.3f, 0.28f, 0.37f, 0.28f };
        public static readonly float[] blowEnds = { 0.48f, 0.46f, 0.56f, 0.38f };
        public static readonly float[] blowEarlyExits = { 0.62f, 0.6f, 0.66f, 0.62f };

        // the hand's path through the swing: the frames and where the hand is at each.
        public static readonly float[] handPathFrames = { 0f, 4f, 6f, 8f, 10f, 13f, 17f, 21f, 25f, 27f, 28f, 29f, 30f };
        public static readonly Vector3[] handPath =
        {
            new Vector3(2.03f, 1.33f, 1.49f),
            new Vector3(2.03f, 1.35f, 1.16f),
            new Vector3(1.5f, 1.14f, 1.64f),
            new Vector3(-0.09f, 1.07f, 2.22f),
            new Vector3(-1.49f, 1.57f, 2.07f),
            new Vector3(-2f, 2.09f, 1.93f),
            new Vector3(-2.12f, 2.62f, 1.72f),
            new Vector3(-2.08f, 3.06f, 1.43f),
            new Vector3(-1.8f, 3.52f, 1.05f),
            new Vector3(-1.04f, 3.97f, 1f),
            new Vector3(-0.56f, 4.11f, 0.83f),
            new Vector3(2.3f, 3.64f, 0.69f),
            new Vector3(3.68f, 0.3f, 0.25f)
        };
    }
}
