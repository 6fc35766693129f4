// Stand-in for the game (RoR2): its utility functions (sounds through Wwise, rolls, names, look rotations).
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => string.IsNullOrEmpty(soundString) ? 0u : AkSoundEngine.PostEvent(soundString, gameObject);
        public static uint PlaySound(string soundString, GameObject gameObject, string RTPCstring, float RTPCvalue)
        {
            uint id = PlaySound(soundString, gameObject);
            if (id != 0) AkSoundEngine.SetRTPCValue(RTPCstring, RTPCvalue, gameObject);
            return id;
        }
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat)
            => PlaySound(soundString, gameObject, "attackSpeed", (attackSpeedStat - 1f) / 2f * 100f);
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            int tries = 1 + Mathf.Abs(Mathf.RoundToInt(luck));
            bool best = luck < 0f;
            for (int i = 0; i < tries; i++)
            {
                bool r = Random.Range(0f, 100f) <= percentChance;
                best = luck >= 0f ? best || r : best && r;
            }
            return best;
        }
        /// <summary>
        /// The master's luck is not used here, so this roll always has zero luck; the game passes
        /// the master's luck on.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master) => CheckRoll(percentChance, 0f, master);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
    }
}
