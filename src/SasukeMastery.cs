/*
 * Defines the mastery skin achievement. The attribute registers it under identifier and ties it to
 * unlockableIdentifier, while the base class checks the body name and the difficulty coefficient.
 * Unlockable builds the skin's UnlockableDef once and adds English and Spanish name and
 * description tokens for the achievement.
 */
using RoR2;
using SasukeMangekyouMod.Modules.Achievements;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class SasukeMastery : BaseMasteryAchievement
    {
        public const string identifier = "QuaneniaSasukeMangekyouClearGameMonsoon";
        public const string unlockableIdentifier = "Skins.Quanenia.SasukeMangekyou.Mastery";

        private static UnlockableDef unlockable;

        //the name of our survivor
        public override string RequiredCharacterBody => "QuaneniaSasukeMangekyouBody";
        //the difficulty the run must be cleared on
        public override float RequiredDifficultyCoefficient => 3;
        /// <summary>
        /// Cached: the first call creates the def and its language entries, and later calls return
        /// the cached def and ignore their arguments.
        /// </summary>
        public static UnlockableDef Unlockable(string skinNameToken, UnityEngine.Sprite icon)
        {
            if (unlockable) return unlockable;
            const string name = "Sasuke (Taka): Mastery";
            const string description = "As Sasuke (Taka), beat the game or obliterate on Monsoon.";
            const string es_mx_name = "Sasuke (Taka): Maestría";
            const string es_mx_description = "Con Sasuke (Taka), completa el juego o destrúyete en Monzón.";
            unlockable = Modules.Content.CreateAndAddUnlockbleDef(unlockableIdentifier, skinNameToken, icon);

            // For example, ACHIEVEMENT_QUANENIASASUKEMANGEKYOUCLEARGAMEMONSOON, then with _NAME or
            // _DESCRIPTION appended.
            string achievementToken = $"ACHIEVEMENT_{identifier.ToUpperInvariant()}";
            Modules.Language.Add($"{achievementToken}_NAME", name);
            Modules.Language.Add($"{achievementToken}_DESCRIPTION", description);
            // The same Spanish text is added for both es-419 and es-ES.
            Modules.Language.Add($"{achievementToken}_NAME", es_mx_name, "es-419");
            Modules.Language.Add($"{achievementToken}_DESCRIPTION", es_mx_description, "es-419");
            Modules.Language.Add($"{achievementToken}_NAME", es_mx_name, "es-ES");
            Modules.Language.Add($"{achievementToken}_DESCRIPTION", es_mx_description, "es-ES");
            return unlockable;
        }
    }
}
