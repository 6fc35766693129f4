/*
 * Keeps, per body, a count of air hits, a spent flag and the time of the last strike, and clears
 * all three on every physics step the body stands on the ground. Get adds the component on first
 * use, so every caller shares one instance per body.
 */
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // One chain of hits in the air, reset when the body lands.
    public class AirChain : MonoBehaviour
    {
        public int hits;
        public bool spent;
        CharacterMotor motor;
        /// <summary>
        /// Starting at negative infinity keeps Striking false until Struck is first called.
        /// </summary>
        float struck = float.NegativeInfinity;

        public static AirChain Get(GameObject body)
        {
            AirChain chain = body.GetComponent<AirChain>();
            return chain ? chain : body.AddComponent<AirChain>();
        }

        public void Struck() => struck = Time.fixedTime;
        public bool Striking(float seconds) => Time.fixedTime - struck <= seconds;

        /// <summary>
        /// Near-zero aims are rejected; for 30 degrees the normalized aim needs y &lt;= -0.5, and 0
        /// degrees accepts any level or downward aim.
        /// </summary>
        public static bool LookingDown(Vector3 aim, float degrees) =>
            aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);

        void Awake()
        {
            motor = GetComponent<CharacterMotor>();
        }

        void FixedUpdate()
        {
            if (motor && motor.isGrounded)
            {
                hits = 0;
                spent = false;
                struck = float.NegativeInfinity;
            }
        }
    }
}
