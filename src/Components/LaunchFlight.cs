using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // A launch: the body ignores fall damage and, unless it keeps its control, flies with low air
    // control, until it lands after a short time in the air or the flight runs too long.
    public class LaunchFlight : MonoBehaviour
    {
        CharacterBody body;
        CharacterMotor motor;
        float normalAirControl;
        float age;
        bool airborne;
        public const float airControl = 0.1f;
        const float maxDuration = 6f;
        const float minAirTime = 0.2f;

        public static void Begin(CharacterBody body, bool keepControl = false)
        {
            LaunchFlight flight = body.GetComponent<LaunchFlight>();
            // Reuses an existing flight, so a new launch restarts the timer. normalAirControl
            // stays the value read before the first launch.
            if (!flight) flight = body.gameObject.AddComponent<LaunchFlight>();
            flight.age = 0f;
            flight.airborne = false;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // motor is already set here, because Awake runs inside AddComponent.
            if (flight.motor && !keepControl) flight.motor.airControl = airControl;
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            if (motor) normalAirControl = motor.airControl;
        }

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (motor && !motor.isGrounded) airborne = true;
            // Ends only after the body has left the ground and then landed after 0.2 s, so a
            // launch that starts on the ground doesn't end at once. It ends anyway after 6 s.
            if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration) Destroy(this);
        }

        void OnDestroy()
        {
            if (body) body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            if (motor) motor.airControl = normalAirControl;
        }
    }
}
