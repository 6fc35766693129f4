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

        static bool Has(CharacterBody body, string buff) => body.HasBuff(BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex(buff)));

        static CharacterBody Ally(string name, Vector3 at)
        {
            Kizuna.RegisterCharacter(name, null, null);
            var body = Host.SpawnEnemy(at, name);
            body.teamComponent.teamIndex = TeamIndex.Player;
            body.master.teamIndex = TeamIndex.Player;
            return body;
        }

        static void Hit(CharacterBody attacker, CharacterBody victim, float damage, DamageTypeExtended mark = 0)
        {
            var info = new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = damage, position = victim.corePosition, procCoefficient = 1 };
            info.damageType.damageTypeExtended |= mark;
            victim.healthComponent.TakeDamage(info);
        }

        [Fact]
        public void Explore2()
        {
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var naruto = Ally("NarutoSageBody", new Vector3(3, 0, 0));
            var foe = Tank(Host.SpawnEnemy(new Vector3(0, 0, 8)));
            Host.Run(3f);
            o.WriteLine($"ready {Has(sasuke, "SasukeSusanooReady")} partners {Kizuna.ArePartners(sasuke, naruto)} hp {naruto.healthComponent.health}");
            Hit(foe, naruto, 1000);
            o.WriteLine($"after hit hp {naruto.healthComponent.health} alive {naruto.healthComponent.alive} lent {Has(naruto, "SasukeLentSusanoo")} ready {Has(sasuke, "SasukeSusanooReady")}");
            Host.Run(0.2f);
            var rib = naruto.GetComponentsInChildren<LentRibcage>();
            o.WriteLine($"ribcage comps {rib.Length} {Object.FindObjectsOfType<LentRibcage>().Length}");
            foreach (var r in Object.FindObjectsOfType<LentRibcage>()) o.WriteLine($" {r.name} parent {r.transform.parent?.name}");
            Host.Run(2.5f);
            o.WriteLine($"later lent {Has(naruto, "SasukeLentSusanoo")} ribs {Object.FindObjectsOfType<LentRibcage>().Length}");
            o.WriteLine(string.Join("\n", Host.log.TakeLast(10)));
            o.WriteLine(string.Join("\n", Engine.errors.Take(5)));
        }

        [Fact]
        public void Explore3()
        {
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var haku = Ally("HakuBody", new Vector3(3, 0, 0));
            Kizuna.RegisterPlaces("Haku.Mirrors", b => new[] { new Vector3(0, 1, 10) });
            var foe = Tank(Host.SpawnEnemy(new Vector3(0, 0, 9)));
            var near = Tank(Host.SpawnEnemy(new Vector3(4, 0, 12)));
            var far = Tank(Host.SpawnEnemy(new Vector3(0, 0, 30)));
            Host.Run(3f);
            Hit(sasuke, foe, 10);
            o.WriteLine($"mirror: foe {Has(foe, "SasukeSharinganMark")} near {Has(near, "SasukeSharinganMark")} far {Has(far, "SasukeSharinganMark")}");
            // wind
            var naruto = Ally("NarutoSageBody", new Vector3(-3, 0, 0));
            Hit(sasuke, foe, 10, KizunaMarks.enton);
            o.WriteLine($"enton: foe burning {Kizuna.Check("SasukeMangekyou.Burning", foe)} src {Kizuna.Source("SasukeMangekyou.Burning", foe)?.name}");
            Hit(naruto, foe, 10, KizunaMarks.wind);
            Host.Run(0.5f);
            o.WriteLine($"wind: near {Kizuna.Check("SasukeMangekyou.Burning", near)} far {Kizuna.Check("SasukeMangekyou.Burning", far)}");
            // dodge
            var signals = new List<Kizuna.Signal>();
            Kizuna.On("SasukeMangekyou.PerfectDodge", signals.Add);
            Host.Press(sasuke, 3, 0.1f, 0.05f);
            o.WriteLine($"dodge buff {Has(sasuke, "SasukeShunshinDodge")} state {Host.StateOf(sasuke, "Body")}");
            Hit(foe, sasuke, 10);
            o.WriteLine($"signals {signals.Count} {signals.FirstOrDefault()?.other?.name} counter {Has(sasuke, "SasukeCounter")}");
            o.WriteLine(string.Join("\n", Engine.errors.Take(5)));
        }

        [Fact]
        public void Explore4()
        {
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var ally = Host.SpawnEnemy(new Vector3(3, 0, 0));
            ally.teamComponent.teamIndex = TeamIndex.Player; ally.master.teamIndex = TeamIndex.Player;
            var foe = Tank(Host.SpawnEnemy(new Vector3(5, 0, 2)));
            Host.Run(3f);
            Hit(foe, ally, 100);
            o.WriteLine($"gift: hp {ally.healthComponent.health} lent {Has(ally, "SasukeLentSusanoo")} foe {foe.healthComponent.health}");
            Host.Run(2.3f);
            o.WriteLine($"sweep: foe {foe.healthComponent.health}");
            var stage = KizunaValley.Play("Sage", new Vector3(0, 0, 50));
            o.WriteLine($"valley {stage} actors {stage?.actors.Count} model {stage?.actors[0].model?.name} jutsu {stage?.actors[0].jutsu?.name}");
            Host.Run(4f);
            o.WriteLine($"valley after {(bool)stage}");
            o.WriteLine(string.Join("\n", Host.log.TakeLast(3)));
            o.WriteLine(string.Join("\n", Engine.errors.Take(5)));
        }
    }
}