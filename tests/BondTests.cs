using System.Collections.Generic;
using System.Linq;
using Example;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BondTests
    {
        readonly ITestOutputHelper o;
        public BondTests(ITestOutputHelper o) { this.o = o; }

        static CharacterBody Tank(CharacterBody body)
        {
            body.baseMaxHealth = 1e6f; body.levelMaxHealth = 0; body.RecalculateStats();
            body.healthComponent.health = body.healthComponent.fullHealth;
            return body;
        }

        [Fact]
        public void Explore()
        {
            foreach (var combo in new[] { "EntonRasenShuriken", "HawkCrossCut", "TeamSevenFuma", "BlackKunai", "Eclipse", "KagutsuchiBlade", "MirrorAmaterasu", "UnquenchedFlames" })
            {
                Host.StartStage();
                var a = Host.SpawnSasuke(Vector3.zero);
                var b = Host.SpawnSasuke(new Vector3(2f, 0f, 0f));
                var foe = Tank(Host.SpawnEnemy(new Vector3(0f, 0f, 8f)));
                Host.Run(3f);
                var hits = new List<DamageReport>();
                GlobalEventManager.onServerDamageDealt += hits.Add;
                var part = Kizuna.Start(combo, a, b);
                string during = Host.StateOf(a, "Body");
                Host.Run(4.5f);
                GlobalEventManager.onServerDamageDealt -= hits.Add;
                o.WriteLine($"{combo}: {during} -> {Host.StateOf(a, "Body")}/{Host.StateOf(b, "Body")}; foe {foe.healthComponent.health:0}; hitsA {hits.Count(h => h.attackerBody == a)} hitsB {hits.Count(h => h.attackerBody == b)} burning {Kizuna.Check("SasukeMangekyou.Burning", foe)} src {Kizuna.Source("SasukeMangekyou.Burning", foe)?.name} marked {Kizuna.Check("SasukeMangekyou.Marked", foe)} stunned {Host.StateOf(foe, "Body")}");
            }
            o.WriteLine(string.Join("\n", Engine.errors.Take(5)));
        }
    }
}
