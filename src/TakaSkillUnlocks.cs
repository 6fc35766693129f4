/*
 * Connects gameplay to two skill unlocks through static events. Gameplay code calls FlameGrown
 * with a flame's intensity, or PerfectDodged with the dodging body. Each achievement's server part
 * subscribes while tracked and grants when the threshold is reached for its own user's master.
 * Perfect dodges are counted per CharacterMaster in a dictionary emptied at each run start, which
 * confines the count to one run. The unlockable and achievement identifiers set up in Init must
 * equal the constants in the two achievement classes.
 */
using RoR2;
using RoR2.Achievements;
using SasukeMangekyouMod.Modules;
using System;
using UnityEngine;
using Language = SasukeMangekyouMod.Modules.Language;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    // Progressive skill unlocks:
    //
    //   - Enton: Kagutsuchi      Make a single black flame grow to at least +500%.
    //   - Chidori Nagashi        Make 15 perfect dodges with the Shunshin in a single run.
    internal static class TakaSkillUnlocks
    {
        /// <summary>
        /// This is compared raw against the intensity passed to FlameGrown, while the text shows it
        /// times 100 as +500%. An intensity of 4.99 does not grant, while 5.0 does.
        /// </summary>
        public const float unlockFlameIntensity = 5f;
        public const int unlockPerfectDodges = 15;

        public static UnlockableDef enton;
        public static UnlockableDef nagashi;

        public static event Action<CharacterBody, float> onFlameGrown;
        public static event Action<CharacterBody, int> onPerfectDodge;

        /// <summary>
        /// Keeps no state: the intensity is forwarded unchanged, and with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        public static void FlameGrown(CharacterBody body, float intensity)
        {
            onFlameGrown?.Invoke(body, intensity);
        }

        public static void PerfectDodged(CharacterBody body)
        {
            // A null or destroyed body, or a body without a master, is dropped before anything is
            // counted.
            CharacterMaster master = body ? body.master : null;
            if (!master) return;

            // TryGetValue leaves count at 0 for a master not yet seen this run, so the first dodge
            // stores and reports 1 and the fifteenth reports 15. Counts keep rising after that, so
            // every later dodge also meets the threshold.
            dodges.TryGetValue(master, out int count);
            dodges[master] = ++count;
            onPerfectDodge?.Invoke(body, count);
        }

        public static void Init(Sprite entonIcon, Sprite nagashiIcon)
        {
            // Counts are cleared at run start, not run end, so the last run's counts stay in the
            // dictionary until a new run begins. Because the key is the master rather than the
            // body, a new body for the same master adds to the same count.
            Run.onRunStartGlobal += (run) => dodges.Clear();

            string prefix = "QUANENIA_SASUKEMANGEKYOU_";
            // These identifiers must match unlockableIdentifier in TakaFlameAchievement and
            // TakaDodgesAchievement. The name tokens are skill name keys registered by
            // SasukeTokens.
            enton = Content.CreateAndAddUnlockbleDef("Skills.Quanenia.SasukeMangekyou.Enton", prefix + "SECONDARY_ENTON_NAME", entonIcon);
            nagashi = Content.CreateAndAddUnlockbleDef("Skills.Quanenia.SasukeMangekyou.Nagashi", prefix + "UTILITY_NAGASHI_NAME", nagashiIcon);

            Texts("QuaneniaSasukeMangekyouFlame",
                "Sasuke (Taka): A Single Flame",
                $"As Sasuke (Taka), make one of your black flames grow to +{unlockFlameIntensity * 100f:0}%.",
                "Sasuke (Taka): Una sola llama",
                $"Con Sasuke (Taka), haz que una de tus llamas negras crezca hasta +{unlockFlameIntensity * 100f:0}%.");
            Texts("QuaneniaSasukeMangekyouDodges",
                "Sasuke (Taka): Untouchable",
                $"As Sasuke (Taka), make {unlockPerfectDodges} perfect dodges with the Shunshin in a single run.",
                "Sasuke (Taka): Sin tocarme",
                $"Con Sasuke (Taka), haz {unlockPerfectDodges} esquivas perfectas con el Shunshin en una misma partida.");
        }

        /// <summary>
        /// Builds ACHIEVEMENT_ plus the uppercased identifier, so QuaneniaSasukeMangekyouFlame
        /// gives ACHIEVEMENT_QUANENIASASUKEMANGEKYOUFLAME. It then adds _NAME and _DESCRIPTION in
        /// English, and again for each Spanish code.
        /// </summary>
        static void Texts(string identifier, string name, string description, string spanishName, string spanishDescription)
        {
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Language.Add(token + "_NAME", name);
            Language.Add(token + "_DESCRIPTION", description);
            foreach (string lang in new[] { "es-419", "es-ES" })
            {
                Language.Add(token + "_NAME", spanishName, lang);
                Language.Add(token + "_DESCRIPTION", spanishDescription, lang);
            }
        }

        static readonly System.Collections.Generic.Dictionary<CharacterMaster, int> dodges = new System.Collections.Generic.Dictionary<CharacterMaster, int>();
    }

    [RegisterAchievement(identifier, unlockableIdentifier, null, 5u, typeof(ServerAchievement))]
    public class TakaFlameAchievement : BaseAchievement
    {
        public const string identifier = "QuaneniaSasukeMangekyouFlame";
        public const string unlockableIdentifier = "Skills.Quanenia.SasukeMangekyou.Enton";

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("QuaneniaSasukeMangekyouBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            base.SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken()
        {
            base.SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        class ServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                TakaSkillUnlocks.onFlameGrown += OnFlameGrown;
            }

            public override void OnUninstall()
            {
                // Unsubscribes before base.OnUninstall, the reverse of the order used in
                // OnInstall.
                TakaSkillUnlocks.onFlameGrown -= OnFlameGrown;
                base.OnUninstall();
            }

            void OnFlameGrown(CharacterBody body, float intensity)
            {
                // The master check ties the grant to this user, so a flame grown by another
                // player's body doesn't count. body and networkUser are tested first, so a missing
                // one skips the grant.
                if (body && networkUser && body.master == networkUser.master && intensity >= TakaSkillUnlocks.unlockFlameIntensity)
                    Grant();
            }
        }
    }

    // Chidori Nagashi: 15 perfect dodges with the Shunshin.
    [RegisterAchievement(identifier, unlockableIdentifier, null, 5u, typeof(ServerAchievement))]
    public class TakaDodgesAchievement : BaseAchievement
    {
        public const string identifier = "QuaneniaSasukeMangekyouDodges";
        public const string unlockableIdentifier = "Skills.Quanenia.SasukeMangekyou.Nagashi";

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("QuaneniaSasukeMangekyouBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            base.SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken()
        {
            base.SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        class ServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                TakaSkillUnlocks.onPerfectDodge += OnPerfectDodge;
            }

            public override void OnUninstall()
            {
                TakaSkillUnlocks.onPerfectDodge -= OnPerfectDodge;
                base.OnUninstall();
            }

            void OnPerfectDodge(CharacterBody body, int count)
            {
                // Uses the same ownership check as the flame achievement. count is the per-run
                // total from PerfectDodged, not a figure kept here.
                if (body && networkUser && body.master == networkUser.master && count >= TakaSkillUnlocks.unlockPerfectDodges)
                    Grant();
            }
        }
    }
}
