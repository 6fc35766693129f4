/*
 * Holds the Wwise event names for the character's own sound bank: the bank's name, the file it is
 * loaded from, and one array of event names per sound. Each array lists one to three variants of
 * the same sound, told apart by a numeric suffix. SasukeSounds passes these arrays to
 * StormVoice.Sfx together with a base-game event to use in their place. Every entry is only a
 * string, so a name that does not exactly match an event inside the bank cannot be caught here.
 */
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeSfx
    {
        /// <summary>
        /// The bank name has no extension, while the resource name adds ".bnk". Keep the two in
        /// step if either one is renamed.
        /// </summary>
        public const string bank = "SasukeMangekyou_Sfx";
        public const string resource = "SasukeMangekyou_Sfx.bnk";

        /// <summary>
        /// These three swing variants must stay in the same order as the suffixes _0 to _2, so that
        /// the index matches the suffix.
        /// </summary>
        public static readonly string[] KusanagiSwing = new string[]
        {
            "Play_SasukeMangekyouSfx_KusanagiSwing_0",
            "Play_SasukeMangekyouSfx_KusanagiSwing_1",
            "Play_SasukeMangekyouSfx_KusanagiSwing_2"
        };

        public static readonly string[] KusanagiHit = new string[]
        {
            "Play_SasukeMangekyouSfx_KusanagiHit_0",
            "Play_SasukeMangekyouSfx_KusanagiHit_1",
            "Play_SasukeMangekyouSfx_KusanagiHit_2"
        };

        /// <summary>
        /// A sound with a single event is still an array, so callers handle every sound the same
        /// way whatever its variant count.
        /// </summary>
        public static readonly string[] BladeLightning = new string[] { "Play_SasukeMangekyouSfx_BladeLightning_0" };

        /// <summary>
        /// The two variants here are separate from BladeLightningHit below, which has its own
        /// single event.
        /// </summary>
        public static readonly string[] LightningHit = new string[]
        {
            "Play_SasukeMangekyouSfx_LightningHit_0",
            "Play_SasukeMangekyouSfx_LightningHit_1"
        };

        public static readonly string[] BladeLightningHit = new string[] { "Play_SasukeMangekyouSfx_BladeLightningHit_0" };

        public static readonly string[] ChidoriGather = new string[] { "Play_SasukeMangekyouSfx_ChidoriGather_0" };

        /// <summary>
        /// SasukeSounds.chidoriDash reads this array, with a Loader dash event as the fallback.
        /// </summary>
        public static readonly string[] ChidoriDash = new string[]
        {
            "Play_SasukeMangekyouSfx_ChidoriDash_0",
            "Play_SasukeMangekyouSfx_ChidoriDash_1"
        };

        public static readonly string[] ChidoriBlast = new string[]
        {
            "Play_SasukeMangekyouSfx_ChidoriBlast_0",
            "Play_SasukeMangekyouSfx_ChidoriBlast_1"
        };

        public static readonly string[] ChidoriBladeReady = new string[] { "Play_SasukeMangekyouSfx_ChidoriBladeReady_0" };

        /// <summary>
        /// The three Shunshin variants are paired with a Huntress blink event as the fallback in
        /// SasukeSounds.shunshin.
        /// </summary>
        public static readonly string[] Shunshin = new string[]
        {
            "Play_SasukeMangekyouSfx_Shunshin_0",
            "Play_SasukeMangekyouSfx_Shunshin_1",
            "Play_SasukeMangekyouSfx_Shunshin_2"
        };

        public static readonly string[] PerfectDodge = new string[] { "Play_SasukeMangekyouSfx_PerfectDodge_0" };

        public static readonly string[] AmaterasuCast = new string[] { "Play_SasukeMangekyouSfx_AmaterasuCast_0" };

        public static readonly string[] AmaterasuIgnite = new string[]
        {
            "Play_SasukeMangekyouSfx_AmaterasuIgnite_0",
            "Play_SasukeMangekyouSfx_AmaterasuIgnite_1"
        };

        /// <summary>
        /// SasukeSounds.susanooForm reads this array, but the Susanoo block sound does not go
        /// through it.
        /// </summary>
        public static readonly string[] Susanoo = new string[] { "Play_SasukeMangekyouSfx_Susanoo_0" };

        public static readonly string[] Awaken = new string[] { "Play_SasukeMangekyouSfx_Awaken_0" };

        public static readonly string[] Revert = new string[] { "Play_SasukeMangekyouSfx_Revert_0" };

        public static readonly string[] Genjutsu = new string[] { "Play_SasukeMangekyouSfx_Genjutsu_0" };

        public static readonly string[] ExecutionCut = new string[] { "Play_SasukeMangekyouSfx_ExecutionCut_0" };

        public static readonly string[] HeavySwing = new string[]
        {
            "Play_SasukeMangekyouSfx_HeavySwing_0",
            "Play_SasukeMangekyouSfx_HeavySwing_1"
        };

        public static readonly string[] FinisherSlash = new string[] { "Play_SasukeMangekyouSfx_FinisherSlash_0" };

        public static readonly string[] DiveLand = new string[] { "Play_SasukeMangekyouSfx_DiveLand_0" };
    }
}
