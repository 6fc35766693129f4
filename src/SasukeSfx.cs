/*
 * Holds the names the survivor's sounds are played by: the soundbank's name, the file it ships in,
 * and one string array per cast moment listing that moment's event names. Every event name follows
 * one pattern: a Play_ prefix, the bank's family name, the moment, and a numbered suffix starting
 * at _0. A moment with more than one variant lists them in that numbered order. All members are
 * constants or static read-only fields, so each array exists once and every reader shares it.
 */
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou {
    // Event names in the dedicated soundbank, one group per cast moment.
    public static class SasukeSfx {
        /// <summary>
        /// Bank name. The resource file below is this same string plus the .bnk extension, so the
        /// two must be renamed together to keep matching.
        /// </summary>
        public const string bank = "SasukeMangekyou_Sfx";
        public const string resource = "SasukeMangekyou_Sfx.bnk";

        /// <summary>
        /// Arrays rather than single strings let a moment carry several variants. Lengths here run
        /// from one to three and differ from moment to moment, so a caller indexing one must stay
        /// within that array's own length.
        /// </summary>
        public static readonly string[] KusanagiSwing = { "Play_SasukeMangekyouSfx_KusanagiSwing_0", "Play_SasukeMangekyouSfx_KusanagiSwing_1", "Play_SasukeMangekyouSfx_KusanagiSwing_2" };
        public static readonly string[] KusanagiHit = { "Play_SasukeMangekyouSfx_KusanagiHit_0", "Play_SasukeMangekyouSfx_KusanagiHit_1", "Play_SasukeMangekyouSfx_KusanagiHit_2" };
        public static readonly string[] BladeLightning = { "Play_SasukeMangekyouSfx_BladeLightning_0" };
        public static readonly string[] LightningHit = { "Play_SasukeMangekyouSfx_LightningHit_0", "Play_SasukeMangekyouSfx_LightningHit_1" };
        public static readonly string[] BladeLightningHit = { "Play_SasukeMangekyouSfx_BladeLightningHit_0" };
        public static readonly string[] ChidoriGather = { "Play_SasukeMangekyouSfx_ChidoriGather_0" };
        public static readonly string[] ChidoriDash = { "Play_SasukeMangekyouSfx_ChidoriDash_0", "Play_SasukeMangekyouSfx_ChidoriDash_1" };
        public static readonly string[] ChidoriBlast = { "Play_SasukeMangekyouSfx_ChidoriBlast_0", "Play_SasukeMangekyouSfx_ChidoriBlast_1" };
        public static readonly string[] ChidoriBladeReady = { "Play_SasukeMangekyouSfx_ChidoriBladeReady_0" };
        public static readonly string[] Shunshin = { "Play_SasukeMangekyouSfx_Shunshin_0", "Play_SasukeMangekyouSfx_Shunshin_1", "Play_SasukeMangekyouSfx_Shunshin_2" };
        public static readonly string[] PerfectDodge = { "Play_SasukeMangekyouSfx_PerfectDodge_0" };
        public static readonly string[] AmaterasuCast = { "Play_SasukeMangekyouSfx_AmaterasuCast_0" };
        public static readonly string[] AmaterasuIgnite = { "Play_SasukeMangekyouSfx_AmaterasuIgnite_0", "Play_SasukeMangekyouSfx_AmaterasuIgnite_1" };
        public static readonly string[] Susanoo = { "Play_SasukeMangekyouSfx_Susanoo_0" };
        public static readonly string[] Awaken = { "Play_SasukeMangekyouSfx_Awaken_0" };
        public static readonly string[] Revert = { "Play_SasukeMangekyouSfx_Revert_0" };
        public static readonly string[] Genjutsu = { "Play_SasukeMangekyouSfx_Genjutsu_0" };
        public static readonly string[] ExecutionCut = { "Play_SasukeMangekyouSfx_ExecutionCut_0" };
        public static readonly string[] HeavySwing = { "Play_SasukeMangekyouSfx_HeavySwing_0", "Play_SasukeMangekyouSfx_HeavySwing_1" };
        public static readonly string[] FinisherSlash = { "Play_SasukeMangekyouSfx_FinisherSlash_0" };
        public static readonly string[] DiveLand = { "Play_SasukeMangekyouSfx_DiveLand_0" };
        public static readonly string[] SusanooClaw = { "Play_SasukeMangekyouSfx_SusanooClaw_0" };
        public static readonly string[] SusanooSword = { "Play_SasukeMangekyouSfx_SusanooSword_0" };
        /// <summary>
        /// Hit groups such as this one often hold two entries while their cast groups hold one, so
        /// no array's length can be assumed from a neighbouring group.
        /// </summary>
        public static readonly string[] SusanooHit = { "Play_SasukeMangekyouSfx_SusanooHit_0", "Play_SasukeMangekyouSfx_SusanooHit_1" };
        public static readonly string[] SusanooArrow = { "Play_SasukeMangekyouSfx_SusanooArrow_0", "Play_SasukeMangekyouSfx_SusanooArrow_1" };
        public static readonly string[] SusanooBowDraw = { "Play_SasukeMangekyouSfx_SusanooBowDraw_0" };
        public static readonly string[] SusanooGrab = { "Play_SasukeMangekyouSfx_SusanooGrab_0" };
        public static readonly string[] SusanooSlam = { "Play_SasukeMangekyouSfx_SusanooSlam_0" };
        public static readonly string[] SusanooBreak = { "Play_SasukeMangekyouSfx_SusanooBreak_0" };
        public static readonly string[] EmsChargeRise = { "Play_SasukeMangekyouSfx_EmsChargeRise_0" };
        public static readonly string[] EmsChargeSlam = { "Play_SasukeMangekyouSfx_EmsChargeSlam_0" };
        /// <summary>
        /// A new moment added here also needs matching event names inside the bank, since only the
        /// strings live in code.
        /// </summary>
        public static readonly string[] Blind = { "Play_SasukeMangekyouSfx_Blind_0" };
    }
}
