// Stand-in for KizunaMod's kit: damage marks, gifts between allies, small shared helpers, its expansion and item tier.
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace KizunaMod
{
    // Marks ride on a blast's damage type (high bits of the extended type) into every hit it deals.
    public static class KizunaMarks
    {
        public static readonly DamageTypeExtended enton = (DamageTypeExtended)(1UL << 60), sharinganCrit = (DamageTypeExtended)(1UL << 61),
            longStun = (DamageTypeExtended)(1UL << 62), wind = (DamageTypeExtended)(1UL << 63);
        public static void Mark(BlastAttack blast, DamageTypeExtended mark) => blast.damageType.damageTypeExtended |= mark;
        public static bool Has(DamageInfo damageInfo, DamageTypeExtended mark) => damageInfo != null && (damageInfo.damageType.damageTypeExtended & mark) != 0;
    }

    public static class KizunaGifts
    {
        static readonly Dictionary<CharacterBody, (CharacterBody giver, float until)> held = new Dictionary<CharacterBody, (CharacterBody, float)>();
        public static IEnumerable<CharacterBody> Givers(string body) => CharacterBody.readOnlyInstancesList.Where(b => Kizuna.Is(b, body) && KizunaKit.Alive(b)).ToList();
        // A living ally of the giver's team, not the giver, holding no gift now.
        public static bool Receives(CharacterBody giver, CharacterBody ally) =>
            KizunaKit.Alive(giver) && KizunaKit.Alive(ally) && giver != ally && giver.teamComponent && ally.teamComponent
            && giver.teamComponent.teamIndex == ally.teamComponent.teamIndex && !(held.TryGetValue(ally, out var gift) && Time.fixedTime < gift.until);
        public static void Give(CharacterBody giver, CharacterBody ally, float duration)
        {
            held[ally] = (giver, Time.fixedTime + duration);
            Kizuna.Thread(giver, ally);
        }
    }

    public static class KizunaKit
    {
        static readonly Dictionary<(CharacterBody, string, string), float> used = new Dictionary<(CharacterBody, string, string), float>();
        public static bool Alive(CharacterBody body) => body && body.healthComponent && body.healthComponent.alive;
        public static bool Within(CharacterBody a, CharacterBody b, float range) => a && b && (a.corePosition - b.corePosition).sqrMagnitude <= range * range;
        // True (and the time is taken) when the body's use of the key has not been taken within the cooldown.
        public static bool Ready(CharacterBody body, string key, string use, float cooldown)
        {
            if (used.TryGetValue((body, key, use), out var last) && Time.fixedTime - last < cooldown) return false;
            used[(body, key, use)] = Time.fixedTime;
            return true;
        }
        public static BlastAttack.Result Blast(CharacterBody attacker, Vector3 position, float radius, float coefficient, Vector3 bonusForce,
            DamageType damageType, float procCoefficient, float baseForce) => new BlastAttack
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                teamIndex = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player,
                position = position,
                radius = radius,
                baseDamage = attacker.damage * coefficient,
                crit = Util.CheckRoll(attacker.crit, attacker.master),
                procCoefficient = procCoefficient,
                damageType = damageType,
                bonusForce = bonusForce,
                baseForce = baseForce,
                falloffModel = BlastAttack.FalloffModel.None,
            }.Fire();
    }

    public static class KizunaExpansion
    {
        public static readonly ExpansionDef def = Make();
        static ExpansionDef Make()
        {
            var def = ScriptableObject.CreateInstance<ExpansionDef>();
            def.name = "KizunaExpansion";
            def.nameToken = "KIZUNA_EXPANSION_NAME";
            return def;
        }
    }
}

namespace KizunaMod.Ichiraku
{
    // The framework's own item tier, given to the items of every bond character.
    public static class KizunaTier
    {
        public static ItemTierDef def;
        public static void Assign(ItemDef item)
        {
            if (!def) { def = ScriptableObject.CreateInstance<ItemTierDef>(); def.name = "KizunaTier"; def.tier = ItemTier.AssignedAtRuntime; }
            item._itemTierDef = def;
        }
    }
}
