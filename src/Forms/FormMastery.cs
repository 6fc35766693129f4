using BepInEx.Configuration;
using RoR2;
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Forms
{
    // Form mastery, kept in the config between runs: a boss felled in a form adds a level, a beaten rival its phases.
    // The Susanoo form reaches its Ems phase at 20.
    public static class FormMastery
    {
        static ConfigEntry<int> level;

        public static void Init()
        {
            level = Config.BindAndOptions("Mastery", "Form mastery", 0, "The form mastery reached: a boss felled in a form adds 1, a beaten rival its phases", false);
        }

        public static void AddHooks()
        {
            GlobalEventManager.onCharacterDeathGlobal += report =>
            {
                CharacterBody body = report.attackerBody;
                FormDefinition definition = FormController.DefinitionOf(body);
                if (definition != null && body.HasBuff(definition.formBuff) && report.victimBody && (report.victimBody.isChampion || report.victimBody.isBoss))
                    AddLevels(body, 1);
            };
        }

        public static int Level(CharacterBody body) => level.Value;

        public static void AddLevels(CharacterBody body, int levels) => level.Value += levels;
    }
}
