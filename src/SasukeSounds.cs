/*
 * Maps each of the character's actions to the name of the event to play. Every property is
 * computed again on each read, so a change in StormVoice's state takes effect the next time the
 * property is read. Except for susanooBlock, every property hands StormVoice.Sfx the custom
 * variants from SasukeSfx together with a base-game event.
 */
using SasukeMangekyouMod.Modules;
using R2API;
using RoR2;
using EntityStates;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeSounds
    {
        /// <summary>
        /// These are game bank names for the Mercenary, Artificer, Loader and Huntress characters,
        /// whose events make up most of the fallbacks below.
        /// </summary>
        public static readonly string[] soundbanks = new string[]
        {
            "char_Merc",
            "char_Mage",
            "char_loader",
            "char_Huntress"
        };

        public static string kusanagiSwing => StormVoice.Sfx(SasukeSfx.KusanagiSwing, "Play_merc_sword_swing");

        public static string kusanagiHit => StormVoice.Sfx(SasukeSfx.KusanagiHit, "Play_merc_sword_impact");

        public static string lightningHit => StormVoice.Sfx(SasukeSfx.LightningHit, "Play_mage_m2_impact");

        public static string bladeLightning => StormVoice.Sfx(SasukeSfx.BladeLightning, "Play_mage_m1_cast_lightning");

        public static string bladeLightningHit => StormVoice.Sfx(SasukeSfx.BladeLightningHit, "Play_mage_m1_impact_lightning");

        public static string chidoriGather => StormVoice.Sfx(SasukeSfx.ChidoriGather, "Play_mage_m2_charge");

        public static string chidoriDash => StormVoice.Sfx(SasukeSfx.ChidoriDash, "Play_loader_shift_release");

        public static string chidoriBlast => StormVoice.Sfx(SasukeSfx.ChidoriBlast, "Play_mage_m2_impact");

        public static string chidoriBladeReady => StormVoice.Sfx(SasukeSfx.ChidoriBladeReady, "Play_merc_m2_uppercut");

        public static string shunshin => StormVoice.Sfx(SasukeSfx.Shunshin, "Play_huntress_shift_mini_blink");

        /// <summary>
        /// The fallback here is an item proc event rather than a character event.
        /// </summary>
        public static string perfectDodge => StormVoice.Sfx(SasukeSfx.PerfectDodge, "Play_item_proc_crit_cooldown");

        public static string amaterasuCast => StormVoice.Sfx(SasukeSfx.AmaterasuCast, "Play_mage_R_start");

        public static string amaterasuIgnite => StormVoice.Sfx(SasukeSfx.AmaterasuIgnite, "Play_item_proc_igniteOnKill");

        public static string susanooForm => StormVoice.Sfx(SasukeSfx.Susanoo, "Play_mage_shift_wall_build");

        /// <summary>
        /// This property does not use StormVoice.Sfx. It returns null when StormVoice.effects is
        /// null or its Value is true, and returns the base-game event only when Value is false.
        /// Callers must therefore accept a null event name.
        /// </summary>
        public static string susanooBlock => StormVoice.effects == null || StormVoice.effects.Value ? null : "Play_item_proc_bear";
    }
}
