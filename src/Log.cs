/*
 * Sends the mod's messages to the BepInEx log source given to Init. Before Init is called, every
 * call quietly does nothing because of the null-conditional calls.
 */
using BepInEx.Logging;

namespace SasukeMangekyouMod
{
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) => logSource = source;

        internal static void Info(string message) => logSource?.LogInfo(message);
        internal static void Warning(string message) => logSource?.LogWarning(message);
        internal static void Error(string message) => logSource?.LogError(message);

        internal static void ErrorAssetBundle(string asset, string bundle) =>
            Error($"failed to load asset {asset} from bundle {bundle}");
    }
}
