using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    // A launch: fall damage is ignored and air control lowered until the body lands after having left the ground,
    // or until maxDuration runs out.
    public class LaunchFlight : MonoBehaviour {
        public const float airControl = 0.1f;
        /// <summary>
        /// This is a safety limit, so a body that never touches the ground doesn't keep fall
        /// immunity forever.
        /// </summary>
        private const float maxDuration = 6f;
        /// <summary>
        /// This stops a launch that starts on the ground from ending in its first frames, before
        /// the motor reports the body as airborne.
        /// </summary>
        private const float minAirTime = 0.2f;

        private CharacterBody body;
        private CharacterMotor motor;
        private float normalAirControl;
        private float age;
        private bool airborne;

        // keepControl leaves the motor's air control as it is.
        public static void Begin(CharacterBody body, bool keepControl = false) {
            LaunchFlight flight = body.GetComponent<LaunchFlight>();
            // Reusing the existing component keeps normalAirControl as first captured in Awake, so
            // a second launch can't save the lowered value as the normal one.
            if (!flight) flight = body.gameObject.AddComponent<LaunchFlight>();
            flight.age = 0f;
            flight.airborne = false;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // On a fresh component the motor field is already set, because AddComponent runs Awake
            // before returning.
            if (flight.motor && !keepControl) flight.motor.airControl = airControl;
        }

        private void Awake() {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            if (motor) normalAirControl = motor.airControl;
        }

        private void FixedUpdate() {
            age += Time.fixedDeltaTime;
            // a landing only counts once the body has left the ground
            if (motor && !motor.isGrounded) airborne = true;
            // The body must have been airborne before a landing ends the launch. Otherwise a
            // launch fired while standing would end at once.
            if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration) Destroy(this);
        }

        private void OnDestroy() {
            if (body) body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            // Air control is restored even when keepControl was used, but it then still equals the
            // value captured in Awake.
            if (motor) motor.airControl = normalAirControl;
        }
    }
}
