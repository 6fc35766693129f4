// Stand-in for the Wwise sound engine (global AkSoundEngine): keeps what is posted, loaded and set; plays nothing.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2, AK_FileNotFound = 66 }
public enum AkCurveInterpolation { AkCurveInterpolation_Log3, AkCurveInterpolation_Sine, AkCurveInterpolation_Log1, AkCurveInterpolation_InvSCurve,
    AkCurveInterpolation_Linear, AkCurveInterpolation_SCurve, AkCurveInterpolation_Exp1, AkCurveInterpolation_SineRecip, AkCurveInterpolation_Exp3 }

public static class AkSoundEngine
{
    public struct Posted { public uint playingId; public string eventName; public GameObject gameObject; }
    public static readonly List<Posted> posted = new List<Posted>();
    public static readonly HashSet<uint> playing = new HashSet<uint>();
    public static readonly List<string> loadedBanks = new List<string>(), basePaths = new List<string>();
    public static readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();
    private static uint nextPlayingId = 1;

    // Wwise's id of a name: 32-bit FNV-1 of the lower-case name.
    public static uint GetIDFromString(string name)
    {
        if (string.IsNullOrEmpty(name)) return 0u;
        uint h = 2166136261u;
        foreach (var c in name.ToLowerInvariant()) { h *= 16777619u; h ^= (byte)c; }
        return h;
    }

    /// <summary>
    /// Any non-empty name gets a new playing id. Wwise returns 0 for an event that is not in a
    /// loaded bank.
    /// </summary>
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName)) return 0u;
        var id = nextPlayingId++;
        posted.Add(new Posted { playingId = id, eventName = eventName, gameObject = gameObject });
        playing.Add(id);
        return id;
    }
    public static void StopPlayingID(uint playingId) => playing.Remove(playingId);
    /// <summary>
    /// Stops immediately and ignores the fade, whereas Wwise fades out over the given duration.
    /// </summary>
    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation fadeCurve) => playing.Remove(playingId);
    public static AKRESULT AddBasePath(string basePath) { basePaths.Add(basePath); return AKRESULT.AK_Success; }
    // A bank loads when its file (name or name.bnk) stands in one of the base paths.
    public static AKRESULT LoadBank(string bankName, out uint bankId)
    {
        bankId = GetIDFromString(bankName);
        bool found = basePaths.Exists(p => System.IO.File.Exists(System.IO.Path.Combine(p, bankName)) || System.IO.File.Exists(System.IO.Path.Combine(p, bankName + ".bnk")));
        if (!found) return AKRESULT.AK_FileNotFound;
        if (!loadedBanks.Contains(bankName)) loadedBanks.Add(bankName);
        return AKRESULT.AK_Success;
    }
    /// <summary>
    /// Keeps one value per name and ignores the game object. Wwise instead sets the value per
    /// object when one is given.
    /// </summary>
    public static AKRESULT SetRTPCValue(string rtpcName, float value, GameObject gameObject = null) { rtpcValues[rtpcName] = value; return AKRESULT.AK_Success; }
}
