/*
 * Builds the survivor's AI master: a blank copy of the game's monster master pointed at the body,
 * with five skill drivers added in priority order. The AI takes the first driver in component
 * order whose distance range fits and whose skill is ready. The Chase driver comes last, with no
 * skill and unlimited range, so it covers every case the others miss.
 */
using RoR2;
using RoR2.CharacterAI;
using SasukeMangekyouMod.Modules;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    // The survivor's monster master: its AI stands to cast Amaterasu, runs in with Chidori and Shunshin,
    // holds still to cut with Kusanagi up close and otherwise chases.
    public static class SasukeAI
    {
        public static void Init(GameObject body, string masterName)
        {
            GameObject master = Prefabs.CreateBlankMasterPrefab(body, masterName);
            Driver(master, "Amaterasu", SkillSlot.Special, 0f, 40f, AISkillDriver.MovementType.Stop);
            Driver(master, "Chidori", SkillSlot.Secondary, 0f, 20f, AISkillDriver.MovementType.ChaseMoveTarget);
            // The 12 m minimum keeps Shunshin for closing distance and never fires it when the
            // enemy is already near.
            Driver(master, "Shunshin", SkillSlot.Utility, 12f, 40f, AISkillDriver.MovementType.ChaseMoveTarget);
            // Kusanagi comes after the ranged drivers, so it is chosen within 6 m only while the
            // three skills above it are not ready.
            Driver(master, "Kusanagi", SkillSlot.Primary, 0f, 6f, AISkillDriver.MovementType.Stop);
            Driver(master, "Chase", SkillSlot.None, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);
        }

        private static void Driver(GameObject master, string name, SkillSlot slot, float minDistance, float maxDistance, AISkillDriver.MovementType movement)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            // A driver with no skill does not wait for readiness, so Chase is never skipped
            // because of a cooldown.
            driver.requireSkillReady = slot != SkillSlot.None;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.movementType = movement;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.moveInputScale = 1f;
        }
    }
}
