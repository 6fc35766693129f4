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

        [Fact]
        public void Explore()
        {
            Host.StartStage();
            var s = Host.SpawnSasuke(Vector3.zero);
            var e = Host.SpawnEnemy(new Vector3(0, 0, 3));
            Host.Run(1.2f);
            o.WriteLine($"body {Host.StateOf(s, "Body")} hp {e.healthComponent.health} sts {e.GetComponent<SetStateOnHurt>() != null}");
            Host.Aim(s, e);
            for (int i = 0; i < 5; i++)
            {
                Host.Button(s, 1, true); Host.Run(Host.Frame); Host.Button(s, 1, false); Host.Run(Host.Frame);
                var st = EntityStateMachine.FindByCustomName(s.gameObject, "Weapon").state;
                o.WriteLine($"{i}: {st?.GetType().Name} {(st as SasukeMangekyouMod.Modules.BaseStates.BaseMeleeAttack)?.swingIndex} hp {e.healthComponent.health}");
                Host.Run(0.45f);
                o.WriteLine($"   after hp {e.healthComponent.health} slowed {s.HasBuff(SasukeMangekyouMod.Survivors.SasukeMangekyou.SasukeBuffs.slowedBuff)} mark {e.HasBuff(SasukeMangekyouMod.Survivors.SasukeMangekyou.SasukeBuffs.sharinganMarkBuff)} pos {s.transform.position}");
            }
            o.WriteLine(string.Join("\n", Host.log.TakeLast(10)));
            o.WriteLine(string.Join("\n", Engine.errors.Take(5)));
        }
    }
}
