/*
 * Adds up the server-side damage dealt by bodies that pass the given test, grouped by a key from
 * the optional tag function. The shares are logged when each stage completes and when a run is
 * destroyed. Init must run once before anything is counted, and the test is called on every damage
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;

namespace SasukeMangekyouMod.Modules
{
    // Adds up the damage he deals, by tag, and logs it once a stage, with the stage note after it.
    public static class DamageMeter
    {
        public static Func<DamageInfo, string> tag;
        public static Func<string> stageNote;
        static string name;
        static Func<CharacterBody, bool> isHim;
        static readonly Dictionary<string, float> dealt = new Dictionary<string, float>();

        public static void Init(string meterName, Func<CharacterBody, bool> who)
        {
            name = meterName;
            isHim = who;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            Stage.onServerStageComplete += stage => Report();
            Run.onRunDestroyGlobal += run => Report();
        }

        static void OnServerDamageDealt(DamageReport report)
        {
            if (!report.attackerBody || !isHim(report.attackerBody)) return;
            // When there is no tag function, or it returns null, the damage is counted under
            // "hits".
            string key = tag?.Invoke(report.damageInfo) ?? "hits";
            dealt.TryGetValue(key, out float sum);
            dealt[key] = sum + report.damageDealt;
        }

        // The counts start over after each report.
        static void Report()
        {
            float total = dealt.Values.Sum();
            // A stage with no damage logs nothing, which also avoids dividing by zero.
            if (total <= 0f) return;
            // For example, 300 under "fire" and 100 under "hits" logs "dealt 400 damage this
            // stage: fire 75%, hits 25%;" followed by the stage note, if there is one.
            Log.Info($"{name} dealt {total:0} damage this stage: " + string.Join(", ", dealt.Select(kv => $"{kv.Key} {100f * kv.Value / total:0}%")) + ";" + stageNote?.Invoke());
            dealt.Clear();
        }
    }
}
