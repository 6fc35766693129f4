using System.Collections.Generic;
using System.Linq;
using Example;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Bond effects, bond combo parts, the gift and the valley.
    public class BondTests
    {
        const string Lent = "SasukeLentSusanoo", Mark = "SasukeSharinganMark", Ready = "SasukeSusanooReady", Blind = "SasukeMangekyouBlind";
        static readonly string[] combos = { "EntonRasenShuriken", "HawkCrossCut", "TeamSevenFuma", "BlackKunai", "Eclipse", "KagutsuchiBlade", "MirrorAmaterasu", "UnquenchedFlames" };

        static BuffDef Buff(string name) => BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex(name));
        static bool Has(CharacterBody body, string buff) => body.HasBuff(Buff(buff));
        static bool Burning(CharacterBody body) => Kizuna.Check("SasukeMangekyou.Burning", body);

        static CharacterBody Tank(CharacterBody body)
        {
            body.baseMaxHealth = 1e6f; body.levelMaxHealth = 0; body.RecalculateStats();
            body.healthComponent.health = body.healthComponent.fullHealth;
            return body;
        }

        // Another bond character (as its own mod would register it), on the player team.
        static CharacterBody Ally(string name, Vector3 at)
        {
            if (name != "CommandoBody") Kizuna.RegisterCharacter(name, null, null);
            var body = Host.SpawnEnemy(at, name);
            body.teamComponent.teamIndex = body.master.teamIndex = TeamIndex.Player;
            return body;
        }

        static DamageInfo Hit(CharacterBody attacker, CharacterBody victim, float damage, DamageTypeExtended mark = 0)
        {
            var info = new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = damage, position = victim.corePosition, procCoefficient = 1 };
            info.damageType.damageTypeExtended |= mark;
            victim.healthComponent.TakeDamage(info);
            return info;
        }

        static List<Kizuna.Signal> Listen(string key)
        {
            var list = new List<Kizuna.Signal>();
            Kizuna.On(key, list.Add);
            return list;
        }

        static CharacterBody Sasuke()
        {
            Host.StartStage();
            var body = Host.SpawnSasuke(Vector3.zero);
            Host.Run(3f);
            return body;
        }

        // His hits feed the bond's checks, sources and signals.
        [Fact]
        public void HisEntonHitFeedsTheBondsChecksSourcesAndSignals()
        {
            var sasuke = Sasuke();
            var foe = Tank(Host.SpawnEnemy(new Vector3(0, 0, 8)));
            var caught = Listen("SasukeMangekyou.Amaterasu");
            Host.Run(0.1f);
            Assert.False(Kizuna.Check("SasukeMangekyou.Marked", foe));
            Assert.False(Burning(foe));
            Assert.Null(Kizuna.Source("SasukeMangekyou.Burning", foe));
            Hit(sasuke, foe, 10, KizunaMarks.enton);
            Assert.True(Kizuna.Check("SasukeMangekyou.Marked", foe));
            Assert.True(Burning(foe));
            Assert.Same(sasuke.gameObject, Kizuna.Source("SasukeMangekyou.Burning", foe));
            Assert.Contains(caught, s => s.source == sasuke && s.other == foe);
        }

        // Two partners start each part; it runs in his body machine, ends after the combo's time and strikes
        // the foe: Enton-marked parts set it alight, sharingan-marked ones crit on the marked foe.
        [Fact]
        public void EachBondPartRunsEndsAndStrikes()
        {
            foreach (var combo in combos)
            {
                var a = Sasuke();
                var b = Host.SpawnSasuke(new Vector3(2, 0, 0));
                var foe = Tank(Host.SpawnEnemy(new Vector3(0, 0, 8)));
                Host.Run(0.5f);
                var hits = new List<DamageReport>();
                GlobalEventManager.onServerDamageDealt += hits.Add;
                Assert.NotNull(Kizuna.Start(combo, a, b));
                Host.Run(Host.Frame);
                Assert.Equal(combo + "Taka", Host.StateOf(a, "Body"));
                Assert.Equal(combo + "Taka", Host.StateOf(b, "Body"));
                Host.Run(KizunaCombos.Get(combo).duration + 0.1f);
                GlobalEventManager.onServerDamageDealt -= hits.Add;
                Assert.Equal("SasukeMain", Host.StateOf(a, "Body"));
                var his = hits.Where(h => h.attackerBody == a).ToList();
                Assert.True(his.Sum(h => h.damageDealt) > a.damage * KizunaCombos.Get(combo)["damage"], combo);
                Assert.Equal(combo != "HawkCrossCut" && combo != "TeamSevenFuma", Burning(foe));
                Assert.True(combo == "EntonRasenShuriken" || his.Any(h => h.damageInfo.crit && h.damageInfo.damageType.damageTypeExtended != 0), combo);
            }
        }

        // No part unless the two are living registered partners of one team within reach, and the combo is known.
        [Fact]
        public void NoPartWithoutPartners()
        {
            var a = Sasuke();
            var b = Host.SpawnSasuke(new Vector3(2, 0, 0));
            var far = Host.SpawnSasuke(new Vector3(70, 0, 0));
            var enemy = Host.SpawnSasuke(new Vector3(-2, 0, 0));
            enemy.teamComponent.teamIndex = TeamIndex.Monster;
            var commando = Ally("CommandoBody", new Vector3(0, 0, 2));
            Host.SpawnEnemy(new Vector3(0, 0, 8));
            Host.Run(0.5f);
            Assert.Null(Kizuna.Start("HawkCrossCut", a, far));
            Assert.Null(Kizuna.Start("HawkCrossCut", a, enemy));
            Assert.Null(Kizuna.Start("HawkCrossCut", a, commando));
            Assert.Null(Kizuna.Start("HawkCrossCut", a, a));
            Assert.Null(Kizuna.Start("Rasengan", a, b));
            b.healthComponent.Suicide();
            Assert.Null(Kizuna.Start("HawkCrossCut", a, b));
            Host.Run(0.1f);
            Assert.Equal("SasukeMain", Host.StateOf(a, "Body"));
        }

        // A mirror of a partnered Haku near his victim marks the enemies within 12 of it, once per mirror a second.
        [Fact]
        public void MirrorsReadTheEnemiesNearThemOncePerGap()
        {
            var sasuke = Sasuke();
            var haku = Ally("HakuBody", new Vector3(3, 0, 0));
            Kizuna.RegisterPlaces("Haku.Mirrors", body => new[] { body.corePosition + new Vector3(0, 0, 10) });
            var foe = Tank(Host.SpawnEnemy(new Vector3(3, 0, 9)));
            var near = Tank(Host.SpawnEnemy(new Vector3(7, 0, 14)));
            var far = Tank(Host.SpawnEnemy(new Vector3(3, 0, 30)));
            var threads = Listen("Kizuna.Thread");
            Host.Run(0.1f);
            Hit(sasuke, foe, 1);
            Assert.True(Has(near, Mark));
            Assert.False(Has(far, Mark));
            near.ClearTimedBuffs(Buff(Mark));
            Host.Run(0.5f);
            Hit(sasuke, foe, 1);
            Assert.False(Has(near, Mark));
            Host.Run(0.6f);
            Hit(sasuke, foe, 1);
            Assert.True(Has(near, Mark));
            Assert.Equal(2, threads.Count(t => t.source == haku));
        }

        // A partnered Sage's wind on a burning victim spreads the flames to the two nearest unlit enemies within 10,
        // once a second per victim.
        [Fact]
        public void WindSpreadsTheFlamesToTwoOncePerSecond()
        {
            var sasuke = Sasuke();
            var sage = Ally("NarutoSageBody", new Vector3(-3, 0, 0));
            var foe = Tank(Host.SpawnEnemy(new Vector3(0, 0, 10)));
            var others = new[] { 3f, 5f, 7f, 15f }.Select(x => Tank(Host.SpawnEnemy(new Vector3(x, 0, 10)))).ToArray();
            Host.Run(0.1f);
            Hit(sasuke, foe, 1, KizunaMarks.enton);
            Hit(sage, foe, 1, KizunaMarks.wind);
            Host.Run(0.5f);
            Assert.Equal(new[] { true, true, false, false }, others.Select(Burning));
            Hit(sage, foe, 1, KizunaMarks.wind);
            Host.Run(0.5f);
            Assert.False(Burning(others[2]));
            Hit(sage, others[0], 1);
            Assert.False(Burning(others[2]));
            Hit(sage, foe, 1, KizunaMarks.wind);
            Host.Run(0.5f);
            Assert.True(Burning(others[2]));
            Assert.False(Burning(others[3]));
        }

        // A ready Sasuke within 30 lends his Susanoo to a partnered Sage about to fall: the hit is taken, the Sage
        // is guarded, and the ribcage grows around him and shrinks away when the guard ends.
        [Fact]
        public void LentSusanooGuardsTheSageInItsRibcage()
        {
            var sasuke = Sasuke();
            var sage = Ally("NarutoSageBody", new Vector3(3, 0, 0));
            var foe = Host.SpawnEnemy(new Vector3(0, 0, 8));
            Host.Run(0.1f);
            float health = sage.healthComponent.health;
            Assert.True(Has(sasuke, Ready));
            Assert.True(Hit(foe, sage, 100).rejected);
            Assert.Equal(health, sage.healthComponent.health);
            Assert.True(Has(sage, Lent));
            Assert.False(Has(sasuke, Ready));
            Host.Run(0.3f);
            Transform Ribcage() => sage.modelLocator.modelTransform.Cast<Transform>().FirstOrDefault(t => t.name.StartsWith("SasukeSusanooRibcage"));
            Assert.Equal(1.1f, Ribcage().localScale.x, 3);
            Host.Run(1.85f);
            Assert.False(Has(sage, Lent));
            Assert.InRange(Ribcage().localScale.x, 0.01f, 1.05f);
            Host.Run(0.4f);
            Assert.Null(Ribcage());
        }

        // The lend needs a ready Susanoo within 30 and a hit that leaves the Sage near death (else the gift or nothing).
        [Fact]
        public void NoLendWithoutReadySusanooNearby()
        {
            var sasuke = Sasuke();
            var sage = Ally("NarutoSageBody", new Vector3(35, 0, 0));
            var foe = Host.SpawnEnemy(new Vector3(0, 0, 8));
            Host.Run(0.1f);
            Assert.False(Hit(foe, sage, 50).rejected);
            Assert.True(Hit(foe, sage, 50).rejected);
            Assert.True(Has(sasuke, Ready));
            Assert.Contains(Host.log, l => l.Contains("[TakaGift] NarutoSageBody"));
        }

        // His perfect dodge raises the bond's signal against the attacking body; none for an attacker that is no body.
        [Fact]
        public void PerfectDodgeSignalsTheAttacker()
        {
            var sasuke = Sasuke();
            var foe = Host.SpawnEnemy(new Vector3(0, 0, 8));
            var dodges = Listen("SasukeMangekyou.PerfectDodge");
            Host.Press(sasuke, 3, 0.1f, 0.05f);
            Hit(foe, sasuke, 10);
            Assert.Single(dodges);
            Assert.Same(foe, dodges[0].other);
            Hit(foe, sasuke, 10);
            Assert.Single(dodges);
            Host.Run(3f);
            Host.Press(sasuke, 3, 0.1f, 0.05f);
            var trap = new DamageInfo { attacker = new GameObject("Trap"), damage = 10, position = sasuke.corePosition };
            sasuke.healthComponent.TakeDamage(trap);
            Assert.True(Has(sasuke, "SasukeCounter"));
            Assert.Single(dodges);
        }

        // Signals of partners: a Six Paths volley shortens his blindness by a second (once a second); a Rinnegan hit
        // stokes a burn he lit, only when its hitter is his partner; a Shippuden hit marks the foe while he sees.
        [Fact]
        public void PartnersSignalsAndHitsReachHim()
        {
            var sasuke = Sasuke();
            var sixPaths = Ally("NarutoSixPathsBody", new Vector3(3, 0, 0));
            var rinnegan = Ally("SasukeRinneganBody", new Vector3(-3, 0, 0));
            var shippuden = Ally("SasukeShippudenBody", new Vector3(0, 0, -3));
            var foe = Tank(Host.SpawnEnemy(new Vector3(0, 0, 8)));
            var other = Tank(Host.SpawnEnemy(new Vector3(0, 0, 12)));
            Host.Run(0.1f);

            sasuke.AddTimedBuff(Buff(Blind), 2.5f);
            Kizuna.Raise("NarutoSixPaths.Volley", new Kizuna.Signal { source = sixPaths });
            Kizuna.Raise("NarutoSixPaths.Volley", new Kizuna.Signal { source = sixPaths });
            Hit(shippuden, other, 1);
            Assert.False(Has(other, Mark));
            Host.Run(1.2f);
            Assert.True(Has(sasuke, Blind));
            Kizuna.Raise("NarutoSixPaths.Volley", new Kizuna.Signal { source = sixPaths });
            Assert.False(Has(sasuke, Blind));
            Hit(shippuden, other, 1);
            Assert.True(Has(other, Mark));

            Hit(sasuke, foe, 1, KizunaMarks.enton);
            var burn = foe.GetComponent<AmaterasuBurn>();
            float intensity = burn.intensity;
            Kizuna.Raise("SasukeRinnegan.AmaterasuHit", new Kizuna.Signal { source = rinnegan, other = foe });
            Assert.Equal(intensity + 0.1f, burn.intensity, 4);
            rinnegan.teamComponent.teamIndex = TeamIndex.Monster;
            Kizuna.Raise("SasukeRinnegan.AmaterasuHit", new Kizuna.Signal { source = rinnegan, other = foe });
            Assert.Equal(intensity + 0.1f, burn.intensity, 4);
        }

        // Minato's mark counts as his own (+20% from his special) only while he and Minato are partners.
        [Fact]
        public void MinatosMarkCountsOnlyWhilePaired()
        {
            var sasuke = Sasuke();
            var minato = Ally("MinatoBody", new Vector3(80, 0, 0));
            Kizuna.RegisterCheck("Minato.Marked", body => body.name.StartsWith("Commando"));
            var foes = new[] { 8f, 10f }.Select(z => Tank(Host.SpawnEnemy(new Vector3(0, 0, z)))).ToArray();
            Host.Run(0.1f);
            float Loss(CharacterBody foe)
            {
                var info = new DamageInfo { attacker = sasuke.gameObject, damage = 100, position = foe.corePosition, damageType = DamageTypeCombo.GenericSpecial };
                foe.healthComponent.TakeDamage(info);
                return foe.healthComponent.fullHealth - foe.healthComponent.health;
            }
            float unpaired = Loss(foes[0]);
            minato.characterMotor.Motor.SetPosition(new Vector3(3, 0, 0));
            Host.Run(0.1f);
            Assert.Equal(unpaired * 1.2f, Loss(foes[1]), 2);
        }

        // An ally about to fall is covered by his ribcage (the hit is taken, the ally guarded), and a sweep
        // strikes the foes around the ally once it fades.
        [Fact]
        public void GiftCoversAnAllyThenSweeps()
        {
            var sasuke = Sasuke();
            var ally = Ally("CommandoBody", new Vector3(3, 0, 0));
            var foe = Tank(Host.SpawnEnemy(new Vector3(5, 0, 3)));
            Host.Run(0.1f);
            Assert.True(Hit(foe, ally, 100).rejected);
            Assert.Equal(ally.healthComponent.fullHealth, ally.healthComponent.health);
            Assert.True(Has(ally, Lent));
            Assert.True(ally.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Host.Run(2f);
            Assert.Equal(foe.healthComponent.fullHealth, foe.healthComponent.health);
            Host.Run(0.2f);
            Assert.InRange(foe.healthComponent.fullHealth - foe.healthComponent.health, sasuke.damage * 4 - 0.1f, sasuke.damage * 8 + 0.1f);
        }

        // The gift goes only to an ally within 40 whom the hit would leave at 30% or below, once per 40 s.
        [Fact]
        public void GiftOnlyToAnAllyNearDeathOncePerCooldown()
        {
            Sasuke();
            var ally = Ally("CommandoBody", new Vector3(3, 0, 0));
            var farAlly = Ally("CommandoBody", new Vector3(45, 0, 0));
            var enemy = Host.SpawnEnemy(new Vector3(0, 0, 3));
            Host.Run(0.1f);
            Assert.False(Hit(ally, enemy, 100).rejected);
            Assert.False(Hit(enemy, farAlly, 100).rejected);
            Assert.False(Hit(enemy, ally, 70).rejected);
            Assert.True(Hit(enemy, ally, 20).rejected);
            Host.Run(2.6f);
            Assert.False(Has(ally, Lent));
            Assert.False(Hit(enemy, ally, 20).rejected);
        }

        // In the Sage valley scene his actor gathers a Chidori in hand, runs to the core and bursts there.
        [Fact]
        public void ValleyActorGathersChidoriAndBursts()
        {
            Sasuke();
            var core = new Vector3(0, 0, 50);
            int sounds = AkSoundEngine.posted.Count, effects = EffectManager.spawned.Count;
            var stage = KizunaValley.Play("Sage", core);
            var actor = stage.actors.Single();
            Assert.StartsWith("mdlSasukeMangekyou", actor.model.name);
            Assert.StartsWith("SasukeChidoriOrb", actor.jutsu.name);
            Host.Run(KizunaValleyStage.form + 0.05f);
            Assert.Equal(1.6f, actor.jutsu.transform.localScale.x, 2);
            Host.Run(KizunaValleyStage.meet - KizunaValleyStage.form);
            Assert.InRange((actor.model.transform.position - core).magnitude, 0.5f, 1.5f);
            Host.Run(KizunaValleyStage.burst - KizunaValleyStage.meet);
            Assert.False(stage);
            Assert.False(actor.model);
            Assert.Contains(EffectManager.spawned.Skip(effects), e => e.data.origin == core && e.data.scale == 1.5f);
            Assert.Equal(3, AkSoundEngine.posted.Skip(sounds).Count(p => ReferenceEquals(p.gameObject, actor.model)));
            Assert.Null(KizunaValley.Play("Nobody", core));
        }
    }
}
