/*
 * Defines a server-tracked achievement that grants the FalseSon skin unlockable. It fires when the
 * False Son boss's sky-jump death event is raised while the player is on the
 * QuaneniaSasukeMangekyouBody body. The client part starts and stops server tracking as the body
 * requirement is met or broken. The nested server part hooks the static death event only while
 * installed. Unlockable creates the def once, registers its English and Spanish achievement texts,
 * and returns the cached def on later calls.
 */
using RoR2;
using RoR2.Achievements;
using SasukeMangekyouMod.Modules;
using System;
using UnityEngine;
using Language = SasukeMangekyouMod.Modules.Language;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    // Unlocking System
    [RegisterAchievement(identifier, unlockableIdentifier, null, 5u, typeof(TakaFalseSonServerAchievement))]
    public class TakaFalseSon : BaseAchievement
    {
        public const string identifier = "QuaneniaSasukeMangekyouClearMeridianEvent";
        public const string unlockableIdentifier = "Skins.Quanenia.SasukeMangekyou.FalseSon";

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

        /// <summary>
        /// Grant is not filtered by who landed the kill. Any False Son death while this is
        /// installed counts for the tracked user.
        /// </summary>
        private class TakaFalseSonServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                // The event is static, so this subscription has to be removed in OnUninstall.
                // Otherwise the instance would keep receiving deaths after tracking stops.
                EntityStates.FalseSonBoss.SkyJumpDeathState.falseSonDeathEvent += this.OnFalseSonDefeated;
            }
            public override void OnUninstall()
            {
                base.OnUninstall();
                EntityStates.FalseSonBoss.SkyJumpDeathState.falseSonDeathEvent -= this.OnFalseSonDefeated;
            }

            private void OnFalseSonDefeated()
            {
                base.Grant();
            }
        }

        private static UnlockableDef unlockable;
        public static UnlockableDef Unlockable(string skinNameToken, Sprite icon)
        {
            // This uses Unity's object truth test, so a null or destroyed def falls through to
            // creation. Otherwise the first def is returned, and the arguments of later calls are
            // ignored.
            if (unlockable)
                return unlockable;

            unlockable = Content.CreateAndAddUnlockbleDef(
                unlockableIdentifier,
                skinNameToken,
                icon);

            // Uppercased identifier, giving
            // ACHIEVEMENT_QUANENIASASUKEMANGEKYOUCLEARMERIDIANEVENT_NAME and _DESCRIPTION.
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Language.Add(token + "_NAME", "Sasuke (Taka): School");
            Language.Add(token + "_DESCRIPTION", "As Sasuke (Taka), defeat the False Son.");
            foreach (string lang in new[] { "es-419", "es-ES" })
            {
                Language.Add(token + "_NAME", "Sasuke (Taka): Escuela", lang);
                Language.Add(token + "_DESCRIPTION", "Con Sasuke (Taka), derrota al Falso Hijo.", lang);
            }
            return unlockable;
        }
    }
}
