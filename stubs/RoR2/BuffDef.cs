// Stand-in for the game (RoR2): buff definitions and the game's own buffs (RoR2Content, DLC2Content), made as plain defs on first use.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class BuffDef : ScriptableObject
    {
        static readonly Dictionary<BuffIndex, BuffDef> byIndex = new Dictionary<BuffIndex, BuffDef>();
        BuffIndex _index = BuffIndex.None;
        public BuffIndex buffIndex { get => _index; set { _index = value; if (value != BuffIndex.None) byIndex[value] = this; } }
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden;
        public Sprite iconSprite;
        public static BuffDef FromIndex(BuffIndex i) => byIndex.TryGetValue(i, out var d) ? d : null;
        internal static BuffDef Make(string name, int index, bool canStack = false, bool isDebuff = false, bool isHidden = false)
        {
            var d = CreateInstance<BuffDef>();
            d.name = name; d.canStack = canStack; d.isDebuff = isDebuff; d.isHidden = isHidden;
            // Each index here is fixed at 1000 plus the given number, so Slow50 gets 1002; in the
            // game BuffCatalog hands out buff indexes when content loads.
            d.buffIndex = (BuffIndex)(1000 + index);
            return d;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            static BuffDef hiddenInvincibility, immune, slow50, slow60, entangle;
            public static BuffDef HiddenInvincibility => hiddenInvincibility ? hiddenInvincibility : (hiddenInvincibility = BuffDef.Make("bdHiddenInvincibility", 0, isHidden: true));
            public static BuffDef Immune => immune ? immune : (immune = BuffDef.Make("bdImmune", 1));
            public static BuffDef Slow50 => slow50 ? slow50 : (slow50 = BuffDef.Make("bdSlow50", 2, isDebuff: true));
            public static BuffDef Slow60 => slow60 ? slow60 : (slow60 = BuffDef.Make("bdSlow60", 3, isDebuff: true));
            public static BuffDef Entangle => entangle ? entangle : (entangle = BuffDef.Make("bdEntangle", 4, isDebuff: true));
        }
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            static BuffDef disableAllSkills;
            public static BuffDef DisableAllSkills => disableAllSkills ? disableAllSkills : (disableAllSkills = BuffDef.Make("bdDisableAllSkills", 100, isDebuff: true));
        }
    }
}
