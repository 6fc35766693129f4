namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    using SasukeMangekyouMod.Modules;

    /// <summary>
    /// The Susanoo form's sounds: each is the character's own clip where one is set, else the
    /// given game clip.
    /// </summary>
    public static class SusanooSounds
    {
        /// <summary>Stops the awakening's loop.</summary>
        public const string awakenHumStop = "Stop_item_use_crit_loop";

        /// <summary>The pressure behind him awakening.</summary>
        public static string rise => StormVoice.Sfx(SasukeSfx.Susanoo, "Play_item_use_BFG_charge");

        /// <summary>The awakening itself, played with the rise.</summary>
        public static string awaken => StormVoice.Sfx(SasukeSfx.Awaken, "Play_item_use_crit_start");

        /// <summary>His claw's swing.</summary>
        public static string claw => StormVoice.Sfx(SasukeSfx.SusanooClaw, "Play_loader_m1_swing");

        /// <summary>His sword swinging.</summary>
        public static string swordSwing => StormVoice.Sfx(SasukeSfx.SusanooSword, "Play_merc_m1_hard_swing");

        /// <summary>Steel meeting flesh.</summary>
        public static string hit => StormVoice.Sfx(SasukeSfx.SusanooHit, "Play_merc_sword_impact");

        /// <summary>The arrow loosing.</summary>
        public static string arrow => StormVoice.Sfx(SasukeSfx.SusanooArrow, "Play_huntress_m2_throw");

        /// <summary>Raising the string.</summary>
        public static string bowDraw => StormVoice.Sfx(SasukeSfx.SusanooBowDraw, "Play_huntress_m1_ready");

        /// <summary>The arrow's hit, behind the arrow hit network sound.</summary>
        public static string arrowHit => StormVoice.Sfx(SasukeSfx.SusanooHit, "Play_item_proc_armorReduction_hit");

        /// <summary>His hand closing.</summary>
        public static string grab => StormVoice.Sfx(SasukeSfx.SusanooGrab, "Play_loader_m2_impact");

        /// <summary>Releasing into the ground.</summary>
        public static string slam => StormVoice.Sfx(SasukeSfx.SusanooSlam, "Play_parent_attack1_slam");

        /// <summary>The shell breaking, behind the break network sound.</summary>
        public static string shatter => StormVoice.Sfx(SasukeSfx.SusanooBreak, "Play_item_proc_armorReduction_shatter");

        /// <summary>The Chidori blast.</summary>
        public static string lightning => StormVoice.Sfx(SasukeSfx.ChidoriBlast, "Play_mage_m2_impact");

        /// <summary>The charged rise.</summary>
        public static string chargeRise => StormVoice.Sfx(SasukeSfx.EmsChargeRise, "Play_item_use_BFG_charge");

        /// <summary>The charged slam.</summary>
        public static string chargeSlam => StormVoice.Sfx(SasukeSfx.EmsChargeSlam, "Play_parent_attack1_slam");
    }
}
