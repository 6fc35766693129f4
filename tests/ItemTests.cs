using System.Linq;
using Example;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Items;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Amaterasu's Flame, Susanoo's Ribcage, Susanoo's Shield, their levels and the drop tables.
    public class ItemTests
    {
        static void Hit(CharacterBody from, CharacterBody to, float damage, float proc = 0f) =>
            to.healthComponent.TakeDamage(new DamageInfo { attacker = from ? from.gameObject : null, inflictor = from ? from.gameObject : null, damage = damage, position = to.corePosition, procCoefficient = proc });

        // A plain survivor of the player's team (none of his own guards), aiming down +z.
        static CharacterBody Bearer(ItemDef item, int count)
        {
            var body = Host.SpawnEnemy(Vector3.zero);
            body.master.teamIndex = TeamIndex.Player;
            // Damage 5 and no crits, so the results are exact.
            body.baseDamage = 5f;
            body.baseCrit = 0f;
            body.MarkAllStatsDirty();
            body.inventory.GiveItem(item, count);
            Host.Run(0.1f);
            body.inputBank.aimDirection = Vector3.forward;
            return body;
        }

        static CharacterBody Foe(float x, float z)
        {
            var foe = Host.SpawnEnemy(new Vector3(x, 0f, z));
            Host.Run(Host.Frame);
            return foe;
        }

        static bool Burning(CharacterBody body) => body && body.HasBuff(AmaterasuFlameItem.burningBuff);

        [Fact]
        public void ItemsWorkWhenCarried()
        {
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var front = Foe(0f, 3f);
            var back = Foe(0f, -3f);
            Host.Run(0.5f);
            foreach (var item in new[] { TakaItems.flame, TakaItems.ribcage, TakaItems.shield }) sasuke.inventory.GiveItem(item);
            Host.Run(0.1f);
            Host.Aim(sasuke, front);

            // The flame: a hit at 5x proc (a sure 20% roll) lights the foe, which keeps burning.
            Hit(sasuke, front, 1f, 5f);
            Assert.True(Burning(front));
            float lit = front.healthComponent.health;
            Host.Run(1f);
            Assert.True(front.healthComponent.health < lit);

            // The shield: a blow from in front is stopped and struck back.
            float hp = sasuke.healthComponent.health, foeHp = front.healthComponent.health;
            Hit(front, sasuke, 30f);
            Assert.Equal(hp, sasuke.healthComponent.health);
            Assert.True(front.healthComponent.health < foeHp);

            // The ribcage: a blow from behind that would leave him under 30% is blocked by the item itself.
            Hit(back, sasuke, hp * 0.9f);
            Assert.Equal(hp, sasuke.healthComponent.health);
            Assert.True(sasuke.HasBuff(SusanooRibcageItem.activeBuff));
        }

        [Fact]
        public void FlameKeepsFourAlightAtLevelOneAndLeapsOnDeath()
        {
            Host.StartStage();
            var bearer = Bearer(TakaItems.flame, 1);
            var foes = Enumerable.Range(0, 5).Select(i => Foe(i * 2f, 5f)).ToArray();
            foreach (var foe in foes) Hit(bearer, foe, 0.1f, 5f);
            // The fifth puts out the oldest.
            Assert.Equal(new[] { false, true, true, true, true }, foes.Select(Burning));
            // A hit without proc never lights.
            var spare = Foe(-8f, 5f);
            Hit(bearer, spare, 0.1f, 0f);
            Assert.False(Burning(spare));
            // A burning foe's death passes the flame to the nearest foe not burning.
            Hit(bearer, foes[1], 1e6f);
            Host.Run(Host.Frame);
            Assert.True(Burning(foes[0]));
            Assert.False(Burning(spare));
        }

        [Fact]
        public void FlameLevelsTwoAndThree()
        {
            Host.StartStage();
            var bearer = Bearer(TakaItems.flame, 2);
            var dying = Foe(0f, 5f);
            var near = new[] { Foe(2f, 5f), Foe(-2f, 5f), Foe(0f, 8f) };
            Hit(bearer, dying, 0.1f, 5f);
            Hit(bearer, dying, 1e6f);
            Host.Run(Host.Frame);
            // Level II: a death's flames leap to the two nearest.
            Assert.Equal(new[] { true, true, false }, near.Select(Burning));

            // Level III: whoever burns takes 15% more from other damage.
            bearer.inventory.GiveItem(TakaItems.flame);
            var far = Foe(40f, 40f);
            float a = near[0].healthComponent.health, b = far.healthComponent.health;
            Hit(null, near[0], 10f);
            Hit(null, far, 10f);
            Assert.Equal(1.15f, (a - near[0].healthComponent.health) / (b - far.healthComponent.health), 3);
            // ...and the fire spreads by itself every 2 s.
            Host.Run(2.1f);
            Assert.True(Burning(near[2]));
        }

        [Fact]
        public void RibcageBlocksLowHitsThenRechargesByLevel()
        {
            Host.StartStage();
            var bearer = Bearer(TakaItems.ribcage, 1);
            var hc = bearer.healthComponent;
            Assert.True(bearer.HasBuff(SusanooRibcageItem.readyBuff));
            // A hit that leaves more than 30% goes through.
            Hit(null, bearer, hc.fullCombinedHealth * 0.5f);
            Assert.Equal(hc.fullCombinedHealth * 0.5f, hc.combinedHealth, 1);
            float left = hc.combinedHealth;
            Hit(null, bearer, hc.fullCombinedHealth * 0.3f);
            Assert.Equal(left, hc.combinedHealth);
            Host.Run(0.1f);
            Assert.False(bearer.HasBuff(SusanooRibcageItem.readyBuff));
            Assert.Equal(25, bearer.GetBuffCount(SusanooRibcageItem.cooldownBuff));
            Host.Run(3.1f);
            Assert.False(bearer.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Host.Run(22f);
            Assert.True(bearer.HasBuff(SusanooRibcageItem.readyBuff));

            // Level III: 20 s recharge, a 3000% sweep round him and a barrier of half his health.
            bearer.inventory.GiveItem(TakaItems.ribcage, 2);
            var foe = Foe(0f, 10f);
            Hit(null, bearer, hc.fullCombinedHealth);
            Host.Run(0.1f);
            Assert.Equal(20, bearer.GetBuffCount(SusanooRibcageItem.cooldownBuff));
            Assert.False(foe.healthComponent.alive);
            Assert.Equal(hc.fullCombinedHealth * 0.5f, hc.barrier, 0);

            // Dropping the item takes its buffs.
            bearer.inventory.RemoveItem(TakaItems.ribcage, 3);
            Host.Run(0.1f);
            Assert.Equal(0, bearer.GetBuffCount(SusanooRibcageItem.cooldownBuff));
        }

        [Fact]
        public void ShieldStopsFrontalBlowsOnItsCooldown()
        {
            Host.StartStage();
            var bearer = Bearer(TakaItems.shield, 1);
            var hc = bearer.healthComponent;
            var front = Foe(0f, 3f);
            var behind = Foe(0f, -3f);
            float hp = hc.health;
            Hit(behind, bearer, 10f);
            Assert.True(hc.health < hp);
            hp = hc.health;
            // Stopped, and given back as 1200% plus the blow (at most 200%).
            float foeHp = front.healthComponent.health;
            Hit(front, bearer, 1000f);
            Assert.Equal(hp, hc.health);
            Assert.Equal(5f * 12f + 5f * 2f, foeHp - front.healthComponent.health, 1);
            // Then not again for 6 s.
            Hit(front, bearer, 10f);
            Assert.True(hc.health < hp);
            Host.Run(5f);
            Assert.False(bearer.HasBuff(SusanooShieldItem.readyBuff));
            Host.Run(1.1f);
            Assert.True(bearer.HasBuff(SusanooShieldItem.readyBuff));
            // Level II: every 4.5 s.
            bearer.inventory.GiveItem(TakaItems.shield);
            Hit(front, bearer, 10f);
            Host.Run(4.6f);
            Assert.True(bearer.HasBuff(SusanooShieldItem.readyBuff));
        }

        [Fact]
        public void DropTablesGiveTheirItems()
        {
            Host.Load();
            var rng = new Xoroshiro128Plus(7);
            var boss = Enumerable.Range(0, 50).Select(_ => TakaItems.dropTable.GenerateDrop(rng).itemIndex).Distinct().OrderBy(i => i);
            Assert.Equal(new[] { TakaItems.flame.itemIndex, TakaItems.ribcage.itemIndex }.OrderBy(i => i), boss);
            Assert.Equal(TakaItems.shield.itemIndex, TakaItems.susanooDropTable.GenerateDrop(rng).itemIndex);
        }
    }
}
