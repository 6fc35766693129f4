using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace SasukeMangekyouMod.Modules
{
    // The character's own sound banks: voice lines, and sound effects with the game's sounds as fallback.
    public static class StormVoice
    {
        public static ConfigEntry<bool> effects;
        static bool loaded;
        static readonly Dictionary<string, int> turns = new Dictionary<string, int>();

        // Loads the banks from the plug-in's folder.
        public static void Init(string[] banks)
        {
            effects = Config.BindAndOptions("Sound", "Own sound effects", true, "Play his own sound effects; off plays the game's sounds in their place", false);
            AkSoundEngine.AddBasePath(Path.GetDirectoryName(SasukeMangekyouPlugin.instance.Info.Location));
            loaded = banks.All(bank => AkSoundEngine.LoadBank(bank, out _) == AKRESULT.AK_Success);
            if (!loaded) Log.Warning("the sound banks did not load, the game's sounds stand in");
        }

        // One of the cue's own events, or the game's sound when the banks are missing or the setting is off.
        public static string Sfx(string[] events, string fallback)
            => loaded && (effects == null || effects.Value) ? events[Random.Range(0, events.Length)] : fallback;

        // A random line, said with the given chance; an interrupting line cuts off the one being said.
        public static void Say(GameObject speaker, string[] lines, float chance = 1f, bool interrupt = true)
        {
            if (Random.value <= chance) Speak(speaker, lines[Random.Range(0, lines.Length)], interrupt);
        }

        // The lines one after another, each key keeping its own turn.
        public static void SayInTurn(GameObject speaker, string[] lines, string key, bool interrupt)
        {
            turns.TryGetValue(key, out int turn);
            turns[key] = turn + 1;
            Speak(speaker, lines[turn % lines.Length], interrupt);
        }

        static void Speak(GameObject speaker, string line, bool interrupt)
        {
            VoiceBox box = speaker.GetComponent<VoiceBox>();
            if (!box) box = speaker.AddComponent<VoiceBox>();
            if (interrupt) VoiceBox.Hush(speaker);
            box.lines.Add(AkSoundEngine.PostEvent(line, speaker));
        }
    }

    // The lines a speaker has said and not hushed.
    public class VoiceBox : MonoBehaviour
    {
        internal readonly List<uint> lines = new List<uint>();

        public static void Hush(GameObject speaker)
        {
            VoiceBox box = speaker.GetComponent<VoiceBox>();
            if (!box) return;
            foreach (uint line in box.lines) AkSoundEngine.StopPlayingID(line);
            box.lines.Clear();
        }
    }
}
