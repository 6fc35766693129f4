// Stand-in for the game (RoR2): damage values (DamageInfo, DamageReport, damage types, sources, colours, proc chains, damage over time).
using System;
using UnityEngine;

namespace RoR2
{
    [Flags] public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, ResetCooldownsOnKill = 4, SlowOnHit = 8, WeakPointHit = 16, Stun1s = 32,
        BypassBlock = 64, IgniteOnHit = 128, Freeze2s = 256, ClayGoo = 512, BleedOnHit = 1024, SuperBleedOnCrit = 2048,
        PoisonOnHit = 4096, BypassOneShotProtection = 8192, Silent = 16384, AOE = 65536, BonusToLowHealth = 131072,
        CrippleOnHit = 262144, Shock5s = 524288, FallDamage = 1048576, DoT = 67108864
    }
    [Flags] public enum DamageTypeExtended : ulong { Generic = 0 }
    [Flags] public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, Hazard = 32 }

    public struct DamageTypeCombo : IEquatable<DamageTypeCombo>
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        public DamageTypeCombo(DamageType t, DamageTypeExtended e, DamageSource s) { damageType = t; damageTypeExtended = e; damageSource = s; }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special);
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) => new DamageTypeCombo(a.damageType | b, a.damageTypeExtended, a.damageSource);
        public bool Equals(DamageTypeCombo o) => damageType == o.damageType && damageTypeExtended == o.damageTypeExtended && damageSource == o.damageSource;
        public override bool Equals(object o) => o is DamageTypeCombo c && Equals(c);
        public override int GetHashCode() => ((int)damageType * 397) ^ damageTypeExtended.GetHashCode() ^ ((int)damageSource << 24);
        public override string ToString() => $"{damageType}|{damageTypeExtended}|{damageSource}";
    }

    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Fragile, Electrocution, WeakPoint, DeathMark, CritHeal, Poison, Void, Sonic, Luminous, Count }

    public struct ProcChainMask : IEquatable<ProcChainMask>
    {
        /// <summary>
        /// Nothing here ever sets this field, so every mask stays zero and any two masks compare
        /// equal. In the game, procs are recorded in the mask so that a proc chain cannot trigger
        /// the same item again.
        /// </summary>
        private ulong mask;
        public bool Equals(ProcChainMask o) => mask == o.mask;
        public override bool Equals(object o) => o is ProcChainMask m && Equals(m);
        public override int GetHashCode() => mask.GetHashCode();
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject inflictor, attacker;
        public Vector3 position, force;
        public bool rejected, canRejectForce = true;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public HurtBox inflictedHurtbox;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster victimMaster, attackerMaster;
        public GameObject attacker;
        public TeamIndex victimTeamIndex = TeamIndex.None, attackerTeamIndex = TeamIndex.None;
        public BodyIndex victimBodyIndex = BodyIndex.None, attackerBodyIndex = BodyIndex.None;
        public float damageDealt, combinedHealthBeforeDamage;
        public bool isFallDamage;
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo; this.victim = victim; this.damageDealt = damageDealt; this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            attacker = damageInfo.attacker;
            victimBody = victim ? victim.body : null;
            if (victimBody) { victimMaster = victimBody.master; victimTeamIndex = victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamIndex.None; victimBodyIndex = victimBody.bodyIndex; }
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (attackerBody) { attackerMaster = attackerBody.master; attackerTeamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None; attackerBodyIndex = attackerBody.bodyIndex; }
            isFallDamage = (damageInfo.damageType.damageType & DamageType.FallDamage) != 0;
        }
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject, attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration, damageMultiplier;
        public float? totalDamage;
        public uint? maxStacksFromAttacker;
    }

    // Damage over time: each stack ticks a share of the attacker's damage on the victim through TakeDamage until its total is dealt.
    public class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, Helfire, PercentBurn, Poison, Blight, SuperBleed, StrongerBurn, Count }
        class Stack { public DotIndex dotIndex; public GameObject attacker; public float perTick, left, interval, timer; }
        readonly System.Collections.Generic.List<Stack> stacks = new System.Collections.Generic.List<Stack>();
        public static void InflictDot(GameObject victimObject, GameObject attackerObject, DotIndex dotIndex, float duration = 8f, float damageMultiplier = 1f, uint? maxStacksFromAttacker = null)
        {
            var info = new InflictDotInfo { victimObject = victimObject, attackerObject = attackerObject, dotIndex = dotIndex, duration = duration, damageMultiplier = damageMultiplier, maxStacksFromAttacker = maxStacksFromAttacker };
            InflictDot(ref info);
        }
        /// <summary>
        /// maxStacksFromAttacker is never read here, so an attacker's stacks are never capped. In
        /// the game, a set value limits how many stacks that attacker keeps on the victim.
        /// </summary>
        public static void InflictDot(ref InflictDotInfo info)
        {
            var victim = info.victimObject;
            if (!victim || !victim.GetComponent<HealthComponent>() || info.dotIndex == DotIndex.None) return;
            var dc = victim.GetComponent<DotController>() ?? victim.AddComponent<DotController>();
            var ab = info.attackerObject ? info.attackerObject.GetComponent<CharacterBody>() : null;
            float interval = info.dotIndex == DotIndex.Burn || info.dotIndex == DotIndex.StrongerBurn ? 0.2f : 0.25f;
            float coefficient = info.dotIndex == DotIndex.Burn || info.dotIndex == DotIndex.StrongerBurn ? 0.1f : 0.2f;
            float perTick = (ab ? ab.damage : 1f) * coefficient * (info.damageMultiplier == 0f ? 1f : info.damageMultiplier);
            float total = info.totalDamage ?? perTick * Mathf.Max(1f, Mathf.Round(info.duration / interval));
            if (total <= 0f || perTick <= 0f) return;
            dc.stacks.Add(new Stack { dotIndex = info.dotIndex, attacker = info.attackerObject, perTick = perTick, left = total, interval = interval });
        }
        void FixedUpdate()
        {
            var hc = GetComponent<HealthComponent>();
            for (int i = stacks.Count - 1; i >= 0; i--)
            {
                if (i >= stacks.Count) continue;
                var s = stacks[i];
                s.timer += Time.fixedDeltaTime;
                if (s.timer < s.interval) continue;
                s.timer -= s.interval;
                float d = Mathf.Min(s.perTick, s.left);
                s.left -= d;
                if (s.left <= 0f) stacks.RemoveAt(i);
                if (hc && hc.alive)
                    hc.TakeDamage(new DamageInfo { damage = d, attacker = s.attacker, position = hc.body ? hc.body.corePosition : transform.position, damageType = DamageType.DoT, dotIndex = s.dotIndex, procCoefficient = 0f, damageColorIndex = DamageColorIndex.Bleed });
            }
        }
    }
}
