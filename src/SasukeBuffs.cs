/*
 * Creates and registers the BuffDefs that Sasuke's skills and visuals test for, each through
 * Modules.Content.CreateAndAddBuff with a name, an icon, a color and two flags, and keeps them in
 * static fields. Init must run before any code reads these fields. The body-visual conditions in
 * SasukeAssets read them only when they are evaluated. Four buffs are set hidden after creation,
 * and each of those four is created with a null icon.
 */
using RoR2;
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
        public static BuffDef chidoriShockBuff; // Chidori's lingering current on its carrier
        public static BuffDef slowedBuff;
        public static BuffDef nagashiBuff;

        public static void Init(AssetBundle assetBundle)
        {
            Color stockBlue = new Color(0.6f, 0.3f, 1f);
            Color amaterasuBlack = new Color(0.9f, 0.15f, 0.15f);
            // Shared by the Susanoo ready and cooldown buffs and the Sharingan mark. If the sprite
            // is missing, these buffs are created with a null icon, because nothing checks it
            // here.
            Sprite passiveIcon = assetBundle.LoadAsset<Sprite>("texSasukePassiveIcon");
            susanooReadyBuff = Modules.Content.CreateAndAddBuff("SasukeSusanooReady",
                passiveIcon,
                stockBlue,
                false, false);
            susanooCooldownBuff = Modules.Content.CreateAndAddBuff("SasukeSusanooCooldown", passiveIcon, Color.gray, true, false);
            susanooActiveBuff = Modules.Content.CreateAndAddBuff("SasukeSusanooActive",
                null,
                stockBlue,
                false, false);
            susanooActiveBuff.isHidden = true;
            sharinganMarkBuff = Modules.Content.CreateAndAddBuff("SasukeSharinganMark",
                passiveIcon,
                amaterasuBlack,
                false, true);
            // Uses the utility skill's icon.
            counterBuff = Modules.Content.CreateAndAddBuff("SasukeCounter",
                assetBundle.LoadAsset<Sprite>("texSasukeUtilityIcon"),
                amaterasuBlack,
                false, false);
            shunshinDodgeBuff = Modules.Content.CreateAndAddBuff("SasukeShunshinDodge",
                null,
                amaterasuBlack,
                false, false);
            shunshinDodgeBuff.isHidden = true;

            // The Amaterasu buffs use the special skill's icon.
            Sprite specialIcon = assetBundle.LoadAsset<Sprite>("texSasukeSpecialIcon");
            // specialIcon is loaded once for both Amaterasu buffs, which differ in color and in
            // the last flag.
            amaterasuBuff = Modules.Content.CreateAndAddBuff("SasukeAmaterasu",
                specialIcon,
                stockBlue,
                true, true);
            amaterasuFlamesBuff = Modules.Content.CreateAndAddBuff("SasukeAmaterasuFlames",
                specialIcon,
                amaterasuBlack,
                true, false);
            // The same pale blue is used for the Nagashi buff and for the Chidori shock light in
            // SasukeAssets.
            chidoriShockBuff = Modules.Content.CreateAndAddBuff("SasukeChidoriShock", null, new Color(0.5f, 0.75f, 1f), false, true);
            chidoriShockBuff.isHidden = true;
            slowedBuff = Modules.Content.CreateAndAddBuff("SasukeSlowed", null, stockBlue, false, false);
            slowedBuff.isHidden = true;

            nagashiBuff = Modules.Content.CreateAndAddBuff("SasukeNagashi",
                assetBundle.LoadAsset<Sprite>("texSasukeNagashiIcon"),
                new Color(0.5f, 0.75f, 1f),
                false, false);
        }
    }
}
