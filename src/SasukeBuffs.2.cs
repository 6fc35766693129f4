/*
 * Creates and registers the survivor's buff definitions through Content.CreateAndAddBuff and
 * stores them in static fields that skills and SasukeAssets' body-visual predicates test. Three
 * icons loaded from the bundle are shared across several buffs, and every buff given a null icon
 * is also marked hidden.
 */
using RoR2;
using SasukeMangekyouMod.Modules;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeBuffs
    {
        public static BuffDef susanooReadyBuff;
        public static BuffDef susanooCooldownBuff;
        public static BuffDef susanooActiveBuff;
        public static BuffDef sharinganMarkBuff;
        public static BuffDef counterBuff;
        public static BuffDef shunshinDodgeBuff;
        public static BuffDef amaterasuBuff;
        public static BuffDef amaterasuFlamesBuff;
        public static BuffDef chidoriShockBuff;
        public static BuffDef slowedBuff;

        public static void Init(AssetBundle assetBundle)
        {
            // These two colours are reused across several buffs; the chidori shock buff instead
            // takes the same light blue as its point light in SasukeAssets.
            Color purple = new Color(0.6f, 0.3f, 1f);
            Color red = new Color(0.9f, 0.15f, 0.15f);

            // The icons are not null-checked here, so a missing sprite is simply passed on as
            // null.
            Sprite passiveIcon = assetBundle.LoadAsset<Sprite>("texSasukePassiveIcon");
            Sprite utilityIcon = assetBundle.LoadAsset<Sprite>("texSasukeUtilityIcon");
            Sprite specialIcon = assetBundle.LoadAsset<Sprite>("texSasukeSpecialIcon");

            susanooReadyBuff = Content.CreateAndAddBuff("SasukeSusanooReady", passiveIcon, purple, false, false);
            susanooCooldownBuff = Content.CreateAndAddBuff("SasukeSusanooCooldown", passiveIcon, Color.gray, true, false);
            susanooActiveBuff = Content.CreateAndAddBuff("SasukeSusanooActive", null, purple, false, false);
            // The four buffs created with a null icon (active Susanoo, Shunshin dodge, chidori
            // shock, slowed) are each hidden right after creation.
            susanooActiveBuff.isHidden = true;

            sharinganMarkBuff = Content.CreateAndAddBuff("SasukeSharinganMark", passiveIcon, red, false, true);
            counterBuff = Content.CreateAndAddBuff("SasukeCounter", utilityIcon, red, false, false);
            shunshinDodgeBuff = Content.CreateAndAddBuff("SasukeShunshinDodge", null, red, false, false);
            shunshinDodgeBuff.isHidden = true;

            amaterasuBuff = Content.CreateAndAddBuff("SasukeAmaterasu", specialIcon, purple, true, true);
            amaterasuFlamesBuff = Content.CreateAndAddBuff("SasukeAmaterasuFlames", specialIcon, red, true, false);
            chidoriShockBuff = Content.CreateAndAddBuff("SasukeChidoriShock", null, new Color(0.5f, 0.75f, 1f), false, true);
            chidoriShockBuff.isHidden = true;
            slowedBuff = Content.CreateAndAddBuff("SasukeSlowed", null, purple, false, false);
            slowedBuff.isHidden = true;
        }
    }
}
