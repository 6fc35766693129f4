/*
 * Drives the Taka rival boss through whole fights. Each test builds a stage with Sasuke and a
 * rival spawned at the origin, then steps the host clock and checks the rival's body state name,
 * buffs, guard and phase fields. Damage comes in two ways. Hit calls TakeDamage directly with
 * armor bypassed, so a hit's size is what the health figures lose. The tkboss_ console commands
 * set the read, the ribcage, the pattern, the branch and lost health without needing a landed
 * blow. Any test that picks a branch ends by submitting tkboss_branch random, so its choice is not
 * left set for the tests after it.
 */
using System.Linq;
using Example;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Items;
using UnityEngine;
using Xunit;
using static Tests.SkillTests;

namespace Tests
{
    public class BossTests
    {
        // A stage with Sasuke at the point and the rival (the key TakaBoss registers) at the origin.
        static (CharacterBody sasuke, CharacterBody boss, KizunaRivalBoss rival) Stage(Vector3 sasukeAt, float run = 3.5f)
        {
            // The stage must be started before anything spawns into it.
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(sasukeAt);
            // Spawns by the key Sage, and reads the rival component off the returned body, so
            // callers get all three handles from one call.
            var boss = KizunaRivals.Spawn("Sage", Vector3.zero).GetBody();
            // A short run, as in the entrance test's 0.1 s, catches the rival still in
            // BossEntrance. The default 3.5 s is nearly the whole entrance: that test first finds
            // BossMain after 0.1 + 2 + 1.5 = 3.6 s.
            Host.Run(run);
            return (sasuke, boss, boss.GetComponent<KizunaRivalBoss>());
        }

        /// <summary>
        /// Submits as the first local user's network user, so the commands act as the local player
        /// would.
        /// </summary>
        static void Cmd(string cmd) => RoR2.Console.instance.SubmitCmd(LocalUserManager.GetFirstLocalUser().currentNetworkUser, cmd);

        /// <summary>
        /// The attacker is optional; a null attacker, as in the 1e6 hits, is damage from no one.
        /// </summary>
        static void Hit(CharacterBody boss, float damage, GameObject attacker = null) =>
            boss.healthComponent.TakeDamage(new DamageInfo { attacker = attacker, damage = damage, position = boss.corePosition, damageType = DamageType.BypassArmor });

        /// <summary>
        /// Looks only at log lines added since the index from, and returns null when none contains
        /// the text, so lines left by earlier tests cannot satisfy it.
        /// </summary>
        static string Seen(int from, string text) => Host.log.Skip(from).FirstOrDefault(l => l.Contains(text));

        [Fact]
        public void RivalEntersUntouchableThenFightsWithPhaseOnePatterns()
        {
            var (sasuke, boss, rival) = Stage(new Vector3(0f, 0f, -5f), 0.1f);
            // The log length is taken before the fight so Seen only searches what this fight
            // writes.
            int from = Host.log.Count;
            Assert.True(TakaBoss.IsBoss(boss));
            Assert.Equal("BossEntrance", Host.StateOf(boss, "Body"));
            Assert.True(boss.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.True(KizunaBossCinematic.Playing);
            // During the entrance a 500 hit from Sasuke leaves the full 3300, because
            // HiddenInvincibility is still on.
            Hit(boss, 500f, sasuke.gameObject);
            Assert.Equal(3300f, Hp(boss));
            Host.Run(2f);
            Assert.True(Hp(sasuke) < sasuke.healthComponent.fullHealth); // the Susanoo's blast at 1.85 s
            Host.Run(1.5f);
            Assert.Equal("BossMain", Host.StateOf(boss, "Body"));
            Assert.False(boss.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // God mode keeps Sasuke standing through 16 s of patterns, so the rival keeps
            // attacking instead of stopping at his death.
            sasuke.healthComponent.godMode = true;
            Host.Run(16f);
            var pattern = Seen(from, "the Taka rival: ");
            Assert.NotNull(pattern);
            Assert.Matches("rival: (Amaterasu|Chidori|Blade|Shuriken|Enton|Kagutsuchi|Nagashi) at Sasuke", pattern);
            Assert.Equal(1, rival.phase);
        }

        [Fact]
        public void ConsoleCommandsDriveTheRival()
        {
            // Sasuke starts 60 units away so nothing reaches him while the commands are checked.
            var (sasuke, boss, rival) = Stage(new Vector3(0f, 0f, -60f));
            sasuke.healthComponent.godMode = true;
            Cmd("tkboss_read");
            Assert.True(boss.HasBuff(TakaBoss.readBuff));
            Cmd("tkboss_hurt 0.25"); // unblockable: the lit eye reads none of it
            // Hurting 25% leaves 3300 × 0.75 = 2475, compared to 0 decimal places.
            Assert.Equal(3300f * 0.75f, Hp(boss), 0);
            Assert.True(boss.HasBuff(TakaBoss.readBuff));
            Cmd("tkboss_ribs 0.03"); // a blockable blow from the player: read, no health lost
            Assert.False(boss.HasBuff(TakaBoss.readBuff));
            Assert.Equal(3300f * 0.75f, Hp(boss), 0);
            // With no amount, the command raises the ribcage.
            Cmd("tkboss_ribs");
            var ribs = boss.GetComponent<TakaBossRibcage>();
            Assert.True(ribs.Up);
            Cmd("tkboss_ribs 0.03"); // half the 6% guard, no health lost
            Host.Run(0.05f);
            // 0.03 of the 3300 bar is 99, and the guard is 6% of the bar (198), so 99 / 198 leaves
            // it at 0.5.
            Assert.Equal(0.5f, rival.guard, 2);
            Assert.Equal(3300f * 0.75f, Hp(boss), 0);
            Host.Run(7f);
            Cmd("tkboss_pattern sweep"); // a phase-two pattern, forced in phase one
            // Polls frame by frame, up to 600 frames, until the forced pattern's state shows; the
            // cap ends the loop if it never does, and the assert after it reports that.
            for (int i = 0; i < 600 && Host.StateOf(boss, "Body") != "BossSweep"; i++) Host.Run(Host.Frame);
            Assert.Equal("BossSweep", Host.StateOf(boss, "Body"));
            Cmd("tkboss_branch susanoo");
            // Hurting 200% of the bar forces the first bar down, and with the susanoo branch set
            // that leads to BossSusAwaken.
            Cmd("tkboss_hurt 2");
            Host.Run(0.1f);
            Assert.Equal("BossSusAwaken", Host.StateOf(boss, "Body"));
            Cmd("tkboss_branch random");
        }

        [Fact]
        public void DelayedFireballsLandOnAStartedStage()
        {
            var (sasuke, boss, _) = Stage(new Vector3(0f, 0f, -20f));
            Cmd("tkboss_pattern Kagutsuchi");
            for (int i = 0; i < 600 && Host.StateOf(boss, "Body") != "BossKagutsuchi"; i++) Host.Run(Host.Frame);
            float hp = Hp(sasuke);
            Host.Run(2.5f);   // the fireballs land after their flight, through BossStrike
            Assert.True(Hp(sasuke) < hp);
        }

        [Fact]
        public void LitEyeReadsABigBlowAndCounters()
        {
            var (sasuke, boss, rival) = Stage(new Vector3(0f, 0f, -60f));
            // Moves Sasuke to 5 units in front of the rival's feet so the counter can reach him.
            sasuke.characterMotor.Motor.SetPosition(boss.footPosition + new Vector3(0f, 0f, -5f));
            Host.Run(0.3f); // in reach: his AI holds still
            // With the AI off, only the read and the counter change the body state.
            boss.master.GetComponent<RoR2.CharacterAI.BaseAI>().enabled = false; // the brain stays quiet
            float before = Hp(sasuke);
            Cmd("tkboss_read");
            Hit(boss, 50f, sasuke.gameObject); // under 2% of his bar: taken, the eye stays lit
            Assert.Equal(3250f, Hp(boss), 0);
            Assert.True(boss.HasBuff(TakaBoss.readBuff));
            // 200 is over 2% of 3300 (66), so it is read: no health is lost and the read buff is
            // spent.
            Hit(boss, 200f, sasuke.gameObject);
            Assert.Equal(3250f, Hp(boss), 0);
            Assert.False(boss.HasBuff(TakaBoss.readBuff));
            // The counter starts on the frame after the read.
            Host.Run(Host.Frame);
            Assert.Equal("BossCounter", Host.StateOf(boss, "Body"));
            Host.Run(1f);
            Assert.True(Hp(sasuke) < before);
            Hit(boss, 1e6f); // into the change: a lit eye reads nothing then
            Host.Run(0.1f);
            Assert.True(rival.changing);
            // The eye is lit again, yet the 200 hit below leaves the buff on: nothing is read
            // while changing.
            Cmd("tkboss_read");
            Hit(boss, 200f, sasuke.gameObject);
            Assert.True(boss.HasBuff(TakaBoss.readBuff));
        }

        [Fact]
        public void MangekyouBranchFirstBarCannotKillLastBarDiesWithRewards()
        {
            var (sasuke, boss, rival) = Stage(new Vector3(0f, 0f, -60f));
            sasuke.healthComponent.godMode = true;
            int level = FormMastery.Level(sasuke);
            var rewards = boss.GetComponent<DeathRewards>();
            Assert.Equal(160u, rewards.goldReward); // 800 × 0.2 × the difficulty at spawn
            Assert.Equal(160u, rewards.expReward);
            Assert.Same(TakaItems.dropTable, rewards.bossDropTable);
            Cmd("tkboss_branch mangekyou");
            // The first bar cannot kill: a 1e6 hit stops at 1 health.
            Hit(boss, 1e6f);
            Assert.Equal(1f, Hp(boss));
            Host.Run(0.1f);
            Assert.True(rival.changing);
            Assert.Equal("BossAwaken", Host.StateOf(boss, "Body"));
            Assert.Equal(2, rival.phaseCount);
            // 4.2 s carries the rival through BossAwaken into phase two with his health refilled.
            Host.Run(4.2f);
            Assert.Equal(2, rival.phase);
            Assert.Equal(boss.healthComponent.fullHealth, Hp(boss));
            Assert.True(TakaBoss.IsAwakened(boss));
            Assert.Equal("QUANENIA_SASUKEMANGEKYOU_BOSS_MANGEKYOU_SUBTITLE", boss.subtitleNameToken);
            Assert.InRange(Vector3.Distance(boss.footPosition, sasuke.footPosition), 6f, 16f); // taken to the plateau with him
            Hit(boss, 1e6f);
            Assert.False(boss.healthComponent.alive);
            Host.Run(0.1f);
            Assert.Equal("BossDeath", Host.StateOf(boss, "Body"));
            Assert.Equal(level + 2, FormMastery.Level(sasuke)); // a level per phase
            Host.Run(3.5f);
            // Unity's bool test on a destroyed object is false: the body is gone 3.5 s after
            // death.
            Assert.False(boss);
            Cmd("tkboss_branch random");
        }

        [Fact]
        public void SusanooBranchHasThreeBarsThenEms()
        {
            var (sasuke, boss, rival) = Stage(new Vector3(0f, 0f, -60f));
            sasuke.healthComponent.godMode = true;
            int level = FormMastery.Level(sasuke);
            Cmd("tkboss_branch susanoo");
            Hit(boss, 1e6f);
            Host.Run(0.1f);
            Assert.Equal("BossSusAwaken", Host.StateOf(boss, "Body"));
            Assert.Equal(3, rival.phaseCount);
            Assert.Same(TakaItems.susanooDropTable, boss.GetComponent<DeathRewards>().bossDropTable);
            UntilMain(boss);
            Assert.Equal(2, rival.phase);
            Assert.Equal(1, TakaBossSusanoo.Stage(boss));
            // The Susanoo bar is 60% of 3300, that is 1980.
            Assert.Equal(3300f * 0.6f, boss.healthComponent.fullHealth, 0);
            Assert.Equal("QUANENIA_SASUKEMANGEKYOU_BOSS_SUSANOO_SUBTITLE", boss.subtitleNameToken);
            Hit(boss, 1e6f); // the second bar is not the last either
            Assert.Equal(1f, Hp(boss));
            Host.Run(0.1f);
            Assert.Equal("BossEmsAwaken", Host.StateOf(boss, "Body"));
            UntilMain(boss);
            Assert.Equal(3, rival.phase);
            Assert.Equal(2, TakaBossSusanoo.Stage(boss));
            Assert.Equal("QUANENIA_SASUKEMANGEKYOU_BOSS_EMS_SUBTITLE", boss.subtitleNameToken);
            Hit(boss, 1e6f);
            Assert.False(boss.healthComponent.alive);
            Host.Run(0.1f);
            // After death the Susanoo stage drops back to 0.
            Assert.Equal(0, TakaBossSusanoo.Stage(boss));
            Assert.Equal(level + 3, FormMastery.Level(sasuke));
            Cmd("tkboss_branch random");
        }

        /// <summary>
        /// Allows up to 900 frames, more than the 600 used for patterns, for an awaken state to
        /// hand back to BossMain; callers then assert on phase and stage.
        /// </summary>
        static void UntilMain(CharacterBody boss)
        {
            for (int i = 0; i < 900 && Host.StateOf(boss, "Body") != "BossMain"; i++) Host.Run(Host.Frame);
        }

        [Fact]
        public void RibcageRisesOnceAtHalfLifeGuardsBreaksAndStaggers()
        {
            var (sasuke, boss, rival) = Stage(new Vector3(0f, 0f, -60f));
            sasuke.healthComponent.godMode = true;
            boss.master.GetComponent<RoR2.CharacterAI.BaseAI>().enabled = false;
            var ribs = boss.GetComponent<TakaBossRibcage>();
            // Losing half of 3300 leaves 1650, and crossing half life raises the cage with a full
            // guard of 1.
            Cmd("tkboss_hurt 0.5");
            Host.Run(0.05f);
            Assert.True(ribs.Up);
            Assert.Equal(1f, rival.guard);
            Hit(boss, 100f); // the guard is 6% of his bar: 198
            Host.Run(0.05f);
            Assert.Equal(1650f, Hp(boss), 0);
            // 198 guard minus the 100 hit leaves 98, so 98 / 198.
            Assert.Equal(98f / 198f, rival.guard, 2);
            Hit(boss, 150f); // breaks it, the overflow too is taken by the cage
            Host.Run(0.05f);
            Assert.Equal(1650f, Hp(boss), 0);
            Assert.False(ribs.Up);
            // A broken cage sets the guard to -1.
            Assert.Equal(-1f, rival.guard);
            Assert.Equal("BossRibStagger", Host.StateOf(boss, "Body"));
            Hit(boss, 100f); // staggered: half again
            // 100 becomes 150 while staggered: 1650 − 150 = 1500.
            Assert.Equal(1500f, Hp(boss), 0);
            Host.Run(2.1f);
            Assert.False(TakaBossRibcage.Down(boss));
            // Another 20% drop takes him further under half, but the cage has already risen this
            // phase.
            Cmd("tkboss_hurt 0.2");
            Host.Run(0.1f);
            Assert.False(ribs.Up); // once per phase
            // Forced up by command, the cage is left unhit for 6.1 s, so it fades rather than
            // breaks.
            Cmd("tkboss_ribs");
            Host.Run(6.1f);
            Assert.False(ribs.Up); // fades whole: no stagger
            Assert.Equal("BossMain", Host.StateOf(boss, "Body"));
        }
    }
}
