// Stand-in for the R2API library (R2API): prefab cloning, stat hooks, temporary visual effects, console registration.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // A clone that is a prefab: kept out of the live world (no messages), as the game's prefabs are.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            return Engine.ClonePrefab(g, nameToSet);
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs : EventArgs
        {
            public float armorAdd, attackSpeedMultAdd, critAdd, damageMultAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd;
            public float healthTotalMult = 1f;
        }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        // Called by CharacterBody.RecalculateStats after base and level stats are set.
        public static void Apply(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            if (GetStatCoefficients != null)
                foreach (StatHookEventHandler h in GetStatCoefficients.GetInvocationList())
                    try { h(body, args); } catch (Exception e) { Debug.LogError(e); }
            body.maxHealth *= args.healthTotalMult;
            body.damage *= 1f + args.damageMultAdd;
            body.attackSpeed *= 1f + args.attackSpeedMultAdd;
            body.moveSpeed *= (1f + args.moveSpeedMultAdd) / (1f + args.moveSpeedReductionMultAdd);
            body.armor += args.armorAdd;
            body.crit += args.critAdd;
        }
    }

    public static class TempVisualEffectAPI
    {
        public delegate bool EffectCondition(CharacterBody body);
        private class Entry { public GameObject prefab; public EffectCondition condition; public bool useBestFitRadius; public string child; }
        private static readonly List<Entry> entries = new List<Entry>();
        private static readonly Dictionary<(CharacterBody, Entry), TemporaryVisualEffect> live = new Dictionary<(CharacterBody, Entry), TemporaryVisualEffect>();

        public static bool AddTemporaryVisualEffect(GameObject effectPrefab, EffectCondition condition, bool useBestFitRadius = false, string childLocatorOverride = "")
        {
            if (!effectPrefab || condition == null || entries.Exists(e => e.prefab == effectPrefab)) return false;
            entries.Add(new Entry { prefab = effectPrefab, condition = condition, useBestFitRadius = useBestFitRadius, child = childLocatorOverride });
            return true;
        }

        // Called by CharacterBody where it updates its own temporary visual effects.
        public static void UpdateTemporaryVisualEffects(CharacterBody body)
        {
            foreach (var e in entries)
            {
                live.TryGetValue((body, e), out var tve);
                body.UpdateSingleTemporaryVisualEffect(ref tve, e.prefab, e.useBestFitRadius ? body.bestFitRadius : body.radius, e.condition(body), e.child);
                live[(body, e)] = tve;
            }
        }
    }
}

namespace R2API.Utils
{
    public static class CommandHelper
    {
        // Registers the calling assembly's static [ConCommand] methods with the console.
        public static void AddToConsoleWhenReady() => RoR2.Console.RegisterCommands(Assembly.GetCallingAssembly());
    }
}
