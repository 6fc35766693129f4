/*
 * Loads the plugin through the host and checks what it registered: the content pack holding
 * Sasuke's body, his survivor and display prefab, the monster master, the skill variants in each
 * slot, the tkboss_hurt command and a Spanish string. The assembly attribute turns off xUnit's
 * parallel runs for every test class here, so they take turns with the static Host.
 */
using System.Linq;
using Example;
using RoR2;
using RoR2.ContentManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginRegistersSurvivorWithItsContent()
        {
            Host.Load();
            // First throws if no loaded pack holds a body prefab of that name.
            var pack = ContentManager.allLoadedContentPacks.First(p => p.bodyPrefabs.Any(b => b.name == Host.SasukeBody));
            var survivor = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(Host.SasukeBody));
            Assert.NotNull(survivor);
            Assert.NotNull(survivor.displayPrefab);
            Assert.Contains(pack.masterPrefabs, m => m.name == "QuaneniaSasukeMangekyouMonsterMaster");
            Assert.Equal(new[] { "SasukeMangekyouKusanagi" }, SkillNames(SkillSlot.Primary));
            Assert.Equal(new[] { "SasukeMangekyouChidori", "SasukeMangekyouEnton" }, SkillNames(SkillSlot.Secondary));
            Assert.Equal(new[] { "SasukeMangekyouShunshin", "SasukeMangekyouNagashi" }, SkillNames(SkillSlot.Utility));
            Assert.Equal(new[] { "SasukeMangekyouAmaterasu" }, SkillNames(SkillSlot.Special));
            Assert.Contains("tkboss_hurt", RoR2.Console.allCommands.Select(c => c.commandName));
            Assert.Equal("Kusanagi", Language.GetString("QUANENIA_SASUKEMANGEKYOU_PRIMARY_KUSANAGI_NAME", "es-ES"));
        }

        /// <summary>
        /// Finds the skill whose family name ends with the slot plus Family, e.g. PrimaryFamily,
        /// and returns its variants' skill names in order, so the asserts also check order.
        /// </summary>
        static string[] SkillNames(SkillSlot slot) =>
            BodyCatalog.FindBodyPrefab(Host.SasukeBody).GetComponents<GenericSkill>().First(s => s.skillFamily.name.EndsWith(slot + "Family"))
                .skillFamily.variants.Select(v => v.skillDef.skillName).ToArray();
    }
}
