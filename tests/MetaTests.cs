/*
 * Checks Sasuke's voice lines, skins, mastery and unlock achievements. Voice tests read the events
 * in AkSoundEngine's posted and playing lists, and skin tests check which named model children are
 * active. Achievement tests begin with Fresh, which starts a stage, clears the local profile's
 * achievements and unlockables, then collects the achievement definitions again, so each check
 * starts with nothing earned. Hit sets the attacker as inflictor too, with a proc coefficient of
 * 1. Pair puts an enemy 3 units in front of Sasuke and waits 0.5 s.
 */
using System.Linq;
using EntityStates.FalseSonBoss;
using Example;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // Voice, skins, achievements and unlocks.
    public class MetaTests
    {
        /// <summary>
        /// Read anew on each use from the first local user.
        /// </summary>
        static UserProfile Profile => LocalUserManager.GetFirstLocalUser().userProfile;

        // A fresh stage with nothing earned: the local user's achievements are installed again.
        static Run Fresh()
        {
            var run = Host.StartStage();
            Profile.achievementsList.Clear();
            Profile.unlockables.Clear();
            // Collected after the clearing, so the achievements are installed against the emptied
            // profile.
            AchievementManager.CollectAchievementDefs();
            return run;
        }

        static bool Earned(string id) => Profile.HasAchievement(id);

        static void Hit(CharacterBody from, CharacterBody to, float damage, DamageType type = DamageType.Generic) =>
            to.healthComponent.TakeDamage(new DamageInfo { attacker = from.gameObject, inflictor = from.gameObject, damage = damage, position = to.corePosition, procCoefficient = 1f, damageType = type });

        /// <summary>
        /// Keeps only events posted on that object whose names are in the given pool.
        /// </summary>
        static AkSoundEngine.Posted[] Said(GameObject speaker, string[] pool) => AkSoundEngine.posted.Where(p => p.gameObject == speaker && pool.Contains(p.eventName)).ToArray();

        static (CharacterBody sasuke, CharacterBody enemy) Pair()
        {
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var enemy = Host.SpawnEnemy(new Vector3(0f, 0f, 3f));
            Host.Run(0.5f);
            return (sasuke, enemy);
        }

        // What locks the loadout choice of the given skill: earning its achievement must grant it.
        static UnlockableDef LockOf(string skillName) => BodyCatalog.FindBodyPrefab(Host.SasukeBody).GetComponents<GenericSkill>()
            .SelectMany(s => s.skillFamily.variants).Single(v => v.skillDef.skillName == skillName).unlockableDef;

        static SkinDef[] Skins(GameObject root) => root.GetComponentInChildren<ModelSkinController>().skins;

        [Fact]
        public void VoiceSpeaksOnHurtDeathAndInLobby()
        {
            Host.StartStage();
            var (sasuke, enemy) = Pair();
            AkSoundEngine.posted.Clear();
            // Two 30% hits 4.6 s apart are both heavy and both clear of the 4 s cooldown the next
            // test checks, so both are voiced.
            Hit(enemy, sasuke, sasuke.healthComponent.fullCombinedHealth * 0.3f);
            Host.Run(4.5f);
            Hit(enemy, sasuke, sasuke.healthComponent.fullCombinedHealth * 0.3f);
            Host.Run(0.1f);
            var hurt = Said(sasuke.gameObject, SasukeVoiceLines.Hurt);
            Assert.Equal(2, hurt.Length);
            // The death line cuts off both hurt lines, the second said over the first.
            Hit(enemy, sasuke, 1e6f, DamageType.BypassBlock);
            Host.Run(0.1f);
            Assert.Single(Said(sasuke.gameObject, SasukeVoiceLines.Death));
            Assert.DoesNotContain(hurt, p => AkSoundEngine.playing.Contains(p.playingId));

            // A bare display prefab, with no mannequin slot, counts as the local player's preview
            // and speaks a lobby line.
            var display = Object.Instantiate(SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(Host.SasukeBody)).displayPrefab);
            Host.Run(0.5f);
            // Single also checks that the display posted exactly one event.
            var lobby = AkSoundEngine.posted.Single(p => p.gameObject == display);
            Assert.Contains(lobby.eventName, SasukeVoiceLines.Lobby);
            // Turning the display off must stop its lobby line.
            display.SetActive(false);
            Assert.DoesNotContain(lobby.playingId, AkSoundEngine.playing);
        }

        [Fact]
        public void VoiceRulesHeavyHitCooldownAndAllyPreview()
        {
            Host.StartStage();
            var (sasuke, enemy) = Pair();
            AkSoundEngine.posted.Clear();
            // A hit under 15% of his health is not voiced; a heavy one is, then not again within 4 s.
            Hit(enemy, sasuke, sasuke.healthComponent.fullCombinedHealth * 0.1f);
            Host.Run(0.1f);
            Assert.Empty(Said(sasuke.gameObject, SasukeVoiceLines.Hurt));
            // The 20% hit is voiced; the second 20%, 1 s later, falls inside the 4 s cooldown, so
            // one line stays.
            Hit(enemy, sasuke, sasuke.healthComponent.fullCombinedHealth * 0.2f);
            Host.Run(1f);
            Hit(enemy, sasuke, sasuke.healthComponent.fullCombinedHealth * 0.2f);
            Host.Run(0.1f);
            Assert.Single(Said(sasuke.gameObject, SasukeVoiceLines.Hurt));
            // 4 s more puts 5.1 s between voiced hits, so a second line is said.
            Host.Run(4f);
            Hit(enemy, sasuke, sasuke.healthComponent.fullCombinedHealth * 0.2f);
            Host.Run(0.1f);
            Assert.Equal(2, Said(sasuke.gameObject, SasukeVoiceLines.Hurt).Length);
            // Past his first 5 s, the gauge rising to 25 is voiced.
            for (int i = 0; i < 3; i++)
            {
                sasuke.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.3f);
                sasuke.AddTimedBuff(SasukeBuffs.shunshinDodgeBuff, 0.3f);
                Hit(enemy, sasuke, 1f);
            }
            Host.Run(0.1f);
            Assert.NotEmpty(Said(sasuke.gameObject, SasukeVoiceLines.AwakenReady));

            // In the lobby, an ally's preview stays quiet.
            var slot = new GameObject("Slot").AddComponent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            // A new NetworkUser on the slot stands for another player, so the display under it is
            // an ally's preview.
            slot.networkUser = new GameObject("Ally").AddComponent<NetworkUser>();
            var display = Object.Instantiate(SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(Host.SasukeBody)).displayPrefab, slot.transform);
            Host.Run(1f);
            Assert.Empty(Said(display, SasukeVoiceLines.Lobby));
        }

        [Fact]
        public void SkinsShowTheirOutfitOnTheModel()
        {
            Host.StartStage();
            var bodyIndex = BodyCatalog.FindBodyIndex(Host.SasukeBody);
            var skins = Skins(BodyCatalog.FindBodyPrefab(Host.SasukeBody));
            // The order of the name tokens is part of the check.
            Assert.Equal(new[] { "DEFAULT_SKIN", "QUANENIA_SASUKEMANGEKYOU_SKIN_PONCHO_NAME", "QUANENIA_SASUKEMANGEKYOU_SKIN_SCHOOL_NAME" }, skins.Select(s => s.nameToken));
            // Same requires the body and its display to share one skins array.
            Assert.Same(skins, Skins(SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(Host.SasukeBody)).displayPrefab));
            // The default skin has no lock; the other two are locked by the mastery and the False
            // Son unlocks.
            Assert.Equal(new[] { null, SasukeMastery.unlockableIdentifier, TakaFalseSon.unlockableIdentifier }, skins.Select(s => s.unlockableDef ? s.unlockableDef.cachedName : null));

            string[] parts = { SasukeSkins.Body, SasukeSkins.Cloak, SasukeSkins.PonchoBody, SasukeSkins.Poncho, SasukeSkins.School };
            // Each row is one skin index, giving which of the parts above must be active, e.g.
            // skin 1 shows only the poncho body and poncho.
            var shown = new[] { new[] { true, true, false, false, false }, new[] { false, false, true, true, false }, new[] { false, false, false, false, true } };
            for (uint skin = 0; skin < 3; skin++)
            {
                // A new player master for each skin, spawned 5 units apart along x, so the three
                // bodies are separate.
                var master = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/PlayerMaster")).GetComponent<CharacterMaster>();
                master.bodyPrefab = BodyCatalog.FindBodyPrefab(Host.SasukeBody);
                master.loadout.bodyLoadoutManager.SetSkinIndex(bodyIndex, skin);
                var body = master.SpawnBody(new Vector3(skin * 5f, 0f, 0f), Quaternion.identity);
                Host.Run(0.1f);
                var locator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
                Assert.Equal(shown[skin], parts.Select(p => locator.FindChild(p).gameObject.activeSelf));
            }
        }

        [Fact]
        public void MasteryUnlocksPonchoOnlyForAMonsoonWinAsHim()
        {
            var win = ScriptableObject.CreateInstance<GameEndingDef>();
            win.isWin = true;
            var loss = ScriptableObject.CreateInstance<GameEndingDef>();
            // Three cases each lack one condition: a loss on Hard, a win on Normal, and a win on
            // Hard with Sasuke never spawned.
            foreach (var (difficulty, ending, spawn) in new[] { (DifficultyIndex.Hard, loss, true), (DifficultyIndex.Normal, win, true), (DifficultyIndex.Hard, win, false) })
            {
                var run = Fresh();
                if (spawn) Pair();
                run.selectedDifficulty = difficulty;
                run.BeginGameOver(ending);
                Assert.False(Earned(SasukeMastery.identifier));
            }
            var monsoon = Fresh();
            Pair();
            monsoon.selectedDifficulty = DifficultyIndex.Hard;
            monsoon.BeginGameOver(win);
            Assert.True(Earned(SasukeMastery.identifier));
            Assert.True(Profile.HasUnlockable(SasukeMastery.unlockableIdentifier));
        }

        [Fact]
        public void FalseSonDeathUnlocksSchoolOnlyWhileHeIsOut()
        {
            Fresh();
            var falseSon = Host.SpawnEnemy(new Vector3(0f, 0f, 10f));
            Host.Run(0.1f);
            // Forcing SkyJumpDeathState on the body machine stands for the False Son's death; here
            // Sasuke is not out, so nothing is earned.
            EntityStateMachine.FindByCustomName(falseSon.gameObject, "Body").SetNextState(new SkyJumpDeathState());
            Host.Run(0.1f);
            Assert.False(Earned(TakaFalseSon.identifier));

            Pair();
            falseSon = Host.SpawnEnemy(new Vector3(0f, 0f, 10f));
            Host.Run(0.1f);
            EntityStateMachine.FindByCustomName(falseSon.gameObject, "Body").SetNextState(new SkyJumpDeathState());
            Host.Run(0.1f);
            Assert.True(Earned(TakaFalseSon.identifier));
            Assert.True(Profile.HasUnlockable(TakaFalseSon.unlockableIdentifier));
        }

        [Fact]
        public void FlameFedToFiveHundredPercentUnlocksEnton()
        {
            Fresh();
            var (sasuke, enemy) = Pair();
            // Lights the enemy from Sasuke so his hits below feed an AmaterasuBurn on it.
            Assert.True(AmaterasuFlames.Ignite(sasuke.gameObject, enemy.healthComponent, false, false, true));
            var burn = enemy.GetComponent<AmaterasuBurn>();
            // Each of his hits feeds the flame by 3%: 160 hits make +480%, not enough.
            for (int i = 0; i < 160; i++) Hit(sasuke, enemy, 0.01f);
            Host.Run(0.1f);
            Assert.False(Earned(TakaFlameAchievement.identifier));
            // 170 hits make 170 × 3% = 510%, over 500.
            for (int i = 0; i < 10; i++) Hit(sasuke, enemy, 0.01f);
            Host.Run(0.1f);
            Assert.True(burn.intensity >= 5f);
            Assert.True(Earned(TakaFlameAchievement.identifier));
            Assert.True(Profile.HasUnlockable(LockOf("SasukeMangekyouEnton")));
        }

        [Fact]
        public void FifteenPerfectDodgesInOneRunUnlockNagashi()
        {
            Fresh();
            var (sasuke, enemy) = Pair();
            // Gives both buffs before each hit, then runs 0.1 s so the tally is taken.
            void Dodges(int n)
            {
                for (int i = 0; i < n; i++)
                {
                    // What the Shunshin gives for its window.
                    sasuke.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.3f);
                    sasuke.AddTimedBuff(SasukeBuffs.shunshinDodgeBuff, 0.3f);
                    Hit(enemy, sasuke, 10f);
                }
                Host.Run(0.1f);
            }
            Dodges(14);
            // Every dodged hit left his health full.
            Assert.Equal(sasuke.healthComponent.fullHealth, sasuke.healthComponent.health);
            // A new run starts the tally again.
            Host.StartStage();
            (sasuke, enemy) = Pair();
            Dodges(14);
            Assert.False(Earned(TakaDodgesAchievement.identifier));
            // 14 + 1 makes 15 in the new run.
            Dodges(1);
            Assert.True(Earned(TakaDodgesAchievement.identifier));
            Assert.True(Profile.HasUnlockable(LockOf("SasukeMangekyouNagashi")));
        }

        [Fact]
        public void SusanooUnlocksOnMithrixOnlyIfTheGaugeNeverEmptied()
        {
            // Three dodged hits fill the gauge enough, then one frame of X, after 2.5 s, turns the
            // form on; the second X press in the test turns it off.
            CharacterBody Stage()
            {
                Fresh();
                var (sasuke, enemy) = Pair();
                for (int i = 0; i < 3; i++) { sasuke.AddTimedBuff(SasukeBuffs.shunshinDodgeBuff, 0.5f); Hit(enemy, sasuke, 1f); }
                Host.Run(2.5f);
                Input.SetKey(KeyCode.X, true); Host.Run(Host.Frame); Input.SetKey(KeyCode.X, false);
                Host.Run(1f);
                return sasuke;
            }
            void KillMithrix(CharacterBody sasuke)
            {
                var other = Host.SpawnEnemy(new Vector3(0f, 0f, 5f));
                // Mithrix is spawned by the body name BrotherHurtBody; the other enemy is killed
                // first and must not earn it.
                var mithrix = Host.SpawnEnemy(new Vector3(0f, 0f, 5f), "BrotherHurtBody");
                Host.Run(0.1f);
                Hit(sasuke, other, 1e6f);
                Assert.False(Earned(TakaSusanooAchievement.identifier));
                Hit(sasuke, mithrix, 1e6f);
                Host.Run(0.1f);
            }
            var sasuke = Stage();
            var gauge = MangekyouContent.gaugeBuff;
            // The gauge is partly full: from 1 to 29.
            Assert.InRange(sasuke.GetBuffCount(gauge), 1, 29);
            // 8 s more empties the gauge while the form is on, which spoils this run.
            Host.Run(8f);
            Assert.Equal(0, sasuke.GetBuffCount(gauge));
            KillMithrix(sasuke);
            Assert.False(Earned(TakaSusanooAchievement.identifier));

            // Turned off by hand before it empties: only Mithrix's death counts.
            sasuke = Stage();
            // A second press turns the form off before the gauge empties.
            Input.SetKey(KeyCode.X, true); Host.Run(Host.Frame); Input.SetKey(KeyCode.X, false);
            Host.Run(1f);
            KillMithrix(sasuke);
            Assert.True(Earned(TakaSusanooAchievement.identifier));
            Assert.True(Profile.HasUnlockable(LockOf("SasukeMangekyouFormSusanoo")));
        }
    }
}
