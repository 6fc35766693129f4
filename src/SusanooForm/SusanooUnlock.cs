/*
 * Creates the Susanoo unlockable with its achievement text in English and Spanish, and defines the
 * achievement that grants it. The achievement tracks only while its required body is met. When it
 * is, server tracking turns on, and its ServerAchievement listens for character deaths. It grants
 * the unlock when FormUnlock.Met accepts the report for this network user.
 */
using RoR2;
using RoR2.Achievements;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using UnityEngine;
using Language = SasukeMangekyouMod.Modules.Language;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    /// <summary>
    /// The unlockable for Taka's Susanoo and the text of its achievement.
    /// </summary>
    internal static class SusanooUnlock
    {
        public static void Init(Sprite icon)
        {
            // Called from SusanooContent.AddChoice, which hands the result to FormChoice.Add right
            // after.
            SusanooContent.unlockable = Content.CreateAndAddUnlockbleDef(
                TakaSusanooAchievement.unlockableIdentifier,
                "QUANENIA_SASUKEMANGEKYOU_SUSANOO_NAME",
                icon);

            // For example, the name token becomes
            // "ACHIEVEMENT_QUANENIASASUKEMANGEKYOUSUSANOO_NAME". It must match the token the
            // achievement looks up, so it is derived from the identifier rather than typed out.
            string token = "ACHIEVEMENT_" + TakaSusanooAchievement.identifier.ToUpperInvariant();
            Language.Add(token + "_NAME", "Sasuke (Taka): Armed Susanoo");
            Language.Add(token + "_DESCRIPTION",
                         "As Sasuke (Taka), defeat Mithrix in a run where your transformation gauge never hits 0. " +
                         "You can transform as much as you want: just turn it off yourself before it empties.");
            // Both Spanish locales get the same text.
            foreach (string language in new[] { "es-419", "es-ES" })
            {
                Language.Add(token + "_NAME", "Sasuke (Taka): Susanoo armado", language);
                Language.Add(token + "_DESCRIPTION",
                             "Con Sasuke (Taka), derrota a Mithrix en una partida en la que la barra de tu " +
                             "transformación no llegue nunca a 0. Puedes transformarte cuanto quieras: quítatela tú " +
                             "antes de que se vacíe.", language);
            }
        }
    }

    /// <summary>
    /// Defeat Mithrix in a run where the transformation gauge never reached 0. Tracked on the server while the
    /// body requirement is met.
    /// </summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 3u, typeof(ServerAchievement))]
    public class TakaSusanooAchievement : BaseAchievement
    {
        /// <summary>
        /// identifier drives the language tokens built in Init, and unlockableIdentifier ties the
        /// achievement to SusanooContent.unlockable.
        /// </summary>
        public const string identifier = "QuaneniaSasukeMangekyouSusanoo";
        public const string unlockableIdentifier = "Skills.Quanenia.SasukeMangekyou.Susanoo";

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            // If no body has this name, the lookup gives BodyIndex.None.
            return BodyCatalog.FindBodyIndex("QuaneniaSasukeMangekyouBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            // Tracking starts after the base setup and stops before the base teardown, in mirrored
            // order.
            SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken()
        {
            SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                // Subscribed on install and removed on uninstall, so no handler outlives the
                // tracker.
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            }

            public override void OnUninstall()
            {
                GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;
                base.OnUninstall();
            }

            private void OnCharacterDeath(DamageReport report)
            {
                if (FormUnlock.Met(report, networkUser)) { Grant(); }
            }
        }
    }
}
