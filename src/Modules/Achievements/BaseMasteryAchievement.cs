/*
 * An achievement granted when a run ends in a win while the player has the required body, on a
 * difficulty whose scaling value meets the required coefficient. The game-over handler is
 * subscribed only while the body requirement holds and is removed when it breaks, so runs with
 * other bodies never count.
 */
using RoR2;
using RoR2.Achievements;

namespace SasukeMangekyouMod.Modules.Achievements
{
    // Won with the required body on a difficulty at or above the required coefficient.
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex(RequiredCharacterBody);

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            // A run that ends without a game ending, or with one that is not a win, grants
            // nothing.
            if (runReport.gameEnding && runReport.gameEnding.isWin
                && DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty).scalingValue >= RequiredDifficultyCoefficient)
                Grant();
        }
    }
}
