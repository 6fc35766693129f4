/*
 * Holds the Wwise event names for the character's voice bank: the bank's name, its resource file,
 * and one array of event names per kind of line. The arrays hold one to four variants, told apart
 * by a numeric suffix. Each Form array stands next to the plain array of the same kind (finisher,
 * hurt, death) but points at separate events.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeVoiceLines
    {
        /// <summary>
        /// The bank name has no extension, while the resource name adds ".bnk". Both must match the
        /// voice bank that ships with the mod.
        /// </summary>
        public const string bank = "SasukeMangekyou_Voices";
        public const string resource = "SasukeMangekyou_Voices.bnk";

        /// <summary>
        /// At four entries, Grunt is the largest set here. The array index matches the suffix, from
        /// 0 to 3.
        /// </summary>
        public static readonly string[] Grunt = new string[]
        {
            "Play_SasukeMangekyou_Grunt_0",
            "Play_SasukeMangekyou_Grunt_1",
            "Play_SasukeMangekyou_Grunt_2",
            "Play_SasukeMangekyou_Grunt_3"
        };

        /// <summary>
        /// These are the plain finisher lines. FormFinisher further down is a separate two-event
        /// set.
        /// </summary>
        public static readonly string[] Finisher = new string[]
        {
            "Play_SasukeMangekyou_Finisher_0",
            "Play_SasukeMangekyou_Finisher_1",
            "Play_SasukeMangekyou_Finisher_2"
        };

        public static readonly string[] Dive = new string[] { "Play_SasukeMangekyou_Dive_0" };

        public static readonly string[] Chidori = new string[] { "Play_SasukeMangekyou_Chidori_0" };

        public static readonly string[] Shunshin = new string[]
        {
            "Play_SasukeMangekyou_Shunshin_0",
            "Play_SasukeMangekyou_Shunshin_1"
        };

        public static readonly string[] PerfectDodge = new string[]
        {
            "Play_SasukeMangekyou_PerfectDodge_0",
            "Play_SasukeMangekyou_PerfectDodge_1",
            "Play_SasukeMangekyou_PerfectDodge_2"
        };

        public static readonly string[] Amaterasu = new string[] { "Play_SasukeMangekyou_Amaterasu_0" };

        public static readonly string[] Intro = new string[] { "Play_SasukeMangekyou_Intro_0" };

        public static readonly string[] Lobby = new string[]
        {
            "Play_SasukeMangekyou_Lobby_0",
            "Play_SasukeMangekyou_Lobby_1"
        };

        /// <summary>
        /// AwakenReady, Awaken and AwakenEnd are three separate single-event arrays, not variants
        /// of one another.
        /// </summary>
        public static readonly string[] AwakenReady = new string[] { "Play_SasukeMangekyou_AwakenReady_0" };

        public static readonly string[] Awaken = new string[] { "Play_SasukeMangekyou_Awaken_0" };

        public static readonly string[] AwakenEnd = new string[] { "Play_SasukeMangekyou_AwakenEnd_0" };

        /// <summary>
        /// Hurt has two variants, and FormHurt below has its own two.
        /// </summary>
        public static readonly string[] Hurt = new string[]
        {
            "Play_SasukeMangekyou_Hurt_0",
            "Play_SasukeMangekyou_Hurt_1"
        };

        public static readonly string[] Death = new string[] { "Play_SasukeMangekyou_Death_0" };

        /// <summary>
        /// This array holds two events, while Finisher above holds three, so code that shares an
        /// index between the two sets cannot assume they match in length.
        /// </summary>
        public static readonly string[] FormFinisher = new string[]
        {
            "Play_SasukeMangekyou_FormFinisher_0",
            "Play_SasukeMangekyou_FormFinisher_1"
        };

        public static readonly string[] Execution = new string[] { "Play_SasukeMangekyou_Execution_0" };

        /// <summary>
        /// FormHurt and FormDeath pair with Hurt and Death. Each names its own events in the same
        /// bank.
        /// </summary>
        public static readonly string[] FormHurt = new string[]
        {
            "Play_SasukeMangekyou_FormHurt_0",
            "Play_SasukeMangekyou_FormHurt_1"
        };

        public static readonly string[] FormDeath = new string[] { "Play_SasukeMangekyou_FormDeath_0" };
    }
}
