/*
 * Holds one sound bank's name and its event names, grouped into pools with one array per kind of
 * moment, such as grunts, finishers, hurt, death and awakening stages. The pools are static
 * readonly arrays shared by every caller. The field can't be reassigned, but its elements can
 * still be written, so a change to an entry would be seen everywhere. Entries follow the pattern
 * Play_SasukeMangekyou_<Pool>_<n> with n counting from 0, and pools hold from one to four entries.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    // Pools of voice line sound events.
    public static class SasukeVoiceLines
    {
        /// <summary>
        /// resource is this name with .bnk appended, so renaming one means renaming the other.
        /// </summary>
        public const string bank = "SasukeMangekyou_Voices";
        public const string resource = "SasukeMangekyou_Voices.bnk";

        /// <summary>
        /// Grunt is the largest pool, with Grunt_0 to Grunt_3. Under the naming pattern, a fifth
        /// variant would be Grunt_4.
        /// </summary>
        public static readonly string[] Grunt =         { "Play_SasukeMangekyou_Grunt_0", "Play_SasukeMangekyou_Grunt_1", "Play_SasukeMangekyou_Grunt_2", "Play_SasukeMangekyou_Grunt_3" };
        public static readonly string[] Finisher =      { "Play_SasukeMangekyou_Finisher_0", "Play_SasukeMangekyou_Finisher_1", "Play_SasukeMangekyou_Finisher_2" };
        public static readonly string[] Dive =          { "Play_SasukeMangekyou_Dive_0" };
        public static readonly string[] Chidori =       { "Play_SasukeMangekyou_Chidori_0" };
        public static readonly string[] Shunshin =      { "Play_SasukeMangekyou_Shunshin_0", "Play_SasukeMangekyou_Shunshin_1" };
        public static readonly string[] PerfectDodge =  { "Play_SasukeMangekyou_PerfectDodge_0", "Play_SasukeMangekyou_PerfectDodge_1", "Play_SasukeMangekyou_PerfectDodge_2" };
        public static readonly string[] Amaterasu =     { "Play_SasukeMangekyou_Amaterasu_0" };
        public static readonly string[] Intro =         { "Play_SasukeMangekyou_Intro_0" };
        public static readonly string[] Lobby =         { "Play_SasukeMangekyou_Lobby_0", "Play_SasukeMangekyou_Lobby_1", "Play_SasukeMangekyou_Lobby_2" };
        public static readonly string[] AwakenReady =   { "Play_SasukeMangekyou_AwakenReady_0" };
        public static readonly string[] Awaken =        { "Play_SasukeMangekyou_Awaken_0" };
        public static readonly string[] AwakenEnd =     { "Play_SasukeMangekyou_AwakenEnd_0" };
        public static readonly string[] Hurt =          { "Play_SasukeMangekyou_Hurt_0", "Play_SasukeMangekyou_Hurt_1" };
        public static readonly string[] Death =         { "Play_SasukeMangekyou_Death_0" };
        /// <summary>
        /// These Form-prefixed pools parallel the plain Finisher, Hurt and Death pools but hold
        /// their own events.
        /// </summary>
        public static readonly string[] FormFinisher =  { "Play_SasukeMangekyou_FormFinisher_0", "Play_SasukeMangekyou_FormFinisher_1" };
        public static readonly string[] Execution =     { "Play_SasukeMangekyou_Execution_0" };
        public static readonly string[] FormHurt =      { "Play_SasukeMangekyou_FormHurt_0", "Play_SasukeMangekyou_FormHurt_1" };
        public static readonly string[] FormDeath =     { "Play_SasukeMangekyou_FormDeath_0" };
        /// <summary>
        /// The Susanoo and Ems groups each have Ready, Awaken, End and Finisher pools, alongside
        /// the base AwakenReady, Awaken and AwakenEnd pools, plus extra pools of their own.
        /// </summary>
        public static readonly string[] SusanooReady =  { "Play_SasukeMangekyou_SusanooReady_0" };
        public static readonly string[] SusanooAwaken = { "Play_SasukeMangekyou_SusanooAwaken_0" };
        public static readonly string[] SusanooEnd =    { "Play_SasukeMangekyou_SusanooEnd_0" };
        public static readonly string[] SusanooGrunt =  { "Play_SasukeMangekyou_SusanooGrunt_0", "Play_SasukeMangekyou_SusanooGrunt_1" };
        public static readonly string[] SusanooFinisher = { "Play_SasukeMangekyou_SusanooFinisher_0" };
        public static readonly string[] SusanooJutsu =  { "Play_SasukeMangekyou_SusanooJutsu_0" };
        public static readonly string[] SusanooGrab =   { "Play_SasukeMangekyou_SusanooGrab_0" };
        public static readonly string[] SusanooBreak =  { "Play_SasukeMangekyou_SusanooBreak_0" };
        /// <summary>
        /// Every Ems pool holds a single event, so none of them offers a variant.
        /// </summary>
        public static readonly string[] EmsReady =      { "Play_SasukeMangekyou_EmsReady_0" };
        public static readonly string[] EmsAwaken =     { "Play_SasukeMangekyou_EmsAwaken_0" };
        public static readonly string[] EmsEnd =        { "Play_SasukeMangekyou_EmsEnd_0" };
        public static readonly string[] EmsFinisher =   { "Play_SasukeMangekyou_EmsFinisher_0" };
        public static readonly string[] EmsBash =       { "Play_SasukeMangekyou_EmsBash_0" };
        public static readonly string[] EmsCharge =     { "Play_SasukeMangekyou_EmsCharge_0" };
        public static readonly string[] EmsJutsu =      { "Play_SasukeMangekyou_EmsJutsu_0" };
    }
}
