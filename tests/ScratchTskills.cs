using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class ScratchTskills
    {
        readonly ITestOutputHelper o;
        public ScratchTskills(ITestOutputHelper o) { this.o = o; }

        void Trace(CharacterBody s, CharacterBody e, float t)
        {
            for (float x = 0; x < t; x += Host.Frame * 3)
            {
                Host.Run(Host.Frame * 3);
                o.WriteLine($"{x:0.00} body {Host.StateOf(s, "Body")} weapon {Host.StateOf(s, "Weapon")} pos {s.transform.position} v {s.characterMotor.velocity} ehp {e.healthComponent.health:0.0}");
            }
        }
        [Fact]
        public void Chidori()
        {
            var s = SkillTests.Sasuke();
            var e = SkillTests.Enemy(0f, 6f);
            Host.Aim(s, e);
            SkillTests.Tap(s, 2);
            Trace(s, e, 1f);
            o.WriteLine("blade");
            var e2 = SkillTests.Enemy(0f, 20f);
            Host.Aim(s, e2);
            s.skillLocator.secondary.Reset();
            Host.Button(s, 2, true);
            Trace(s, e2, 0.7f);
            Host.Button(s, 2, false);
            Trace(s, e2, 1f);
            o.WriteLine(string.Join("\n", Engine.errors.Take(5)));
        }
    }
}
