// Stand-in for the game's sound bank loader (RoR2.WwiseUtils): loads the named banks when its object starts.
using UnityEngine;

namespace RoR2.WwiseUtils
{
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings = new string[0];
        private void Start() { foreach (var s in soundbankStrings) AkSoundEngine.LoadBank(s, out _); }
    }
}
