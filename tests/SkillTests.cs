using System.Linq;
using EntityStates;
using Example;
using RoR2;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Jobs 2-7: the four skill slots and their alternatives, pressed through the host.
    public class SkillTests
    {
        internal static CharacterBody Sasuke(params (int slot, int variant)[] v)
        {
            Host.StartStage();
            var s = Host.SpawnSasuke(Vector3.zero, v);
            Host.Run(1.1f);   // the spawn state hands over to SasukeMain
            return s;
        }
        internal static CharacterBody Enemy(float x, float z) { var e = Host.SpawnEnemy(new Vector3(x, 0f, z)); Host.Run(Host.Frame); return e; }
        internal static EntityState State(CharacterBody b, string machine) => EntityStateMachine.FindByCustomName(b.gameObject, machine).state;
        internal static float Hp(CharacterBody b) => b.healthComponent.health;
        internal static void Tap(CharacterBody b, int skill) { Host.Button(b, skill, true); Host.Run(Host.Frame); Host.Button(b, skill, false); Host.Run(Host.Frame); }
        internal static void Lift(CharacterBody b, float y) { b.transform.position = new Vector3(b.transform.position.x, y, b.transform.position.z); Host.Run(Host.Frame); }

        [Fact]
        public void KusanagiGroundComboRunsFourStepsAndRestartsAfterThePause()
        {
            var s = Sasuke();
            var e = Enemy(0f, 3f);
            Host.Aim(s, e);
            var steps = new int[5]; var lost = new float[5];
            for (int i = 0; i < 5; i++)
            {
                float before = Hp(e);
                Tap(s, 1);
                steps[i] = ((Kusanagi)State(s, "Weapon")).swingIndex;
                Host.Run(i == 3 ? 1.5f : 0.45f);   // the finisher, then a pause past the 0.6 s grace
                lost[i] = before - Hp(e);
            }
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, steps);
            // 1.6x jab, two 1.0x hits, two 1.0x hits, 3.5x finisher (damage 12).
            Assert.InRange(lost[0], 18f, 19.3f);
            Assert.InRange(lost[1], 23f, 24.1f);
            Assert.InRange(lost[3], 40f, 42.1f);
        }

        [Fact]
        public void AirPressesAlternateSlashesAndADownwardPressDives()
        {
            var s = Sasuke();
            var e = Enemy(0f, 2f);
            Lift(s, 12f);
            s.inputBank.aimDirection = Vector3.forward;
            var slashes = new int[3];
            for (int i = 0; i < 3; i++) { Tap(s, 1); slashes[i] = ((AirSlash)State(s, "Weapon")).slash; Host.Run(0.5f); }
            Assert.Equal(new[] { 0, 1, 0 }, slashes);
            Assert.False(s.characterMotor.isGrounded);

            s.inputBank.aimDirection = new Vector3(0f, -1f, 0.3f);
            float before = Hp(e);
            Tap(s, 1);
            Host.Run(Host.Frame);
            Assert.IsType<LightningDive>(State(s, "Body"));
            Host.Run(1.2f);
            Assert.True(s.characterMotor.isGrounded);
            Assert.IsType<SasukeMain>(State(s, "Body"));
            Assert.InRange(before - Hp(e), 34f, 36.1f);   // the 3x landing blast
        }
    }
}
