using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    /// <summary>
    /// Holding on to a wall: gravity off on grab, a steady push into the wall while held,
    /// gravity back on release.
    /// </summary>
    internal static class WallHold
    {
        /// <summary>Begins a hold against a wall with the given inward direction; false
        /// without a motor or a direction.</summary>
        public static bool Grab(CharacterMotor motor, Vector3 into)
        {
            // Rejects a near-zero direction before gravity is touched, so a failed grab needs no
            // Release.
            if (!motor || into.sqrMagnitude < 0.01f) return false;
            SetGravity(motor, false);
            return true;
        }

        /// <summary>Per fixed update while holding: no steering, a slow push into the
        /// wall.</summary>
        public static void Hold(CharacterMotor motor, Vector3 into)
        {
            motor.moveDirection = Vector3.zero;
            // Overwrites all velocity each update, so a held body neither falls nor drifts, only
            // presses into the wall at the shared stick speed.
            motor.velocity = into * SasukeMain.stickSpeed;
        }

        /// <summary>On release: gravity back on.</summary>
        public static void Release(CharacterMotor motor)
        {
            // Release must pair with one successful Grab: each call changes the shared
            // anti-gravity count by one, with no guard against repeats.
            if (!motor) return;
            SetGravity(motor, true);
        }

        private static void SetGravity(CharacterMotor motor, bool on)
        {
            var gravity = motor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
            motor.gravityParameters = gravity;
        }
    }
}
