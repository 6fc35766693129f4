/*
 * Tests the survivor's body-level behaviour in a simulated run. Each test spawns him and his
 * opponents, then either applies hits through Strike or drives input and time through Host. It
 * then checks health, buffs, state-machine states and motion. Hits go through
 * HealthComponent.TakeDamage, so the survivor's damage hooks see them as they would in play. Time
 * moves only through Host.Run, so buff expiry and state timers are tested by running just past
 * their thresholds.
 */
using EntityStates;
using Example;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using Xunit;
using static Tests.SkillTests;

namespace Tests
{
    // The body and its passive (the survivor's hooks, SasukeMain, SasukeIntro, SusanooGuard).
    public class BodyTests
    {
        /// <summary>
        /// Sets both attacker and inflictor to the attacker's object, lands the hit at the victim's
        /// core position with a full proc coefficient, and uses zero force unless one is given.
        /// </summary>
        static void Strike(CharacterBody victim, CharacterBody attacker, float damage, DamageTypeCombo type, Vector3 force = default) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, inflictor = attacker.gameObject, damage = damage, damageType = type, force = force, position = victim.corePosition, procCoefficient = 1f });

        [Fact]
        public void HisHitsMarkAndMarkedTargetsTakeMoreFromSecondaryAndSpecial()
        {
            var s = Sasuke();
            var e = Sturdy(0f, 3f);
            Strike(e, s, 10f, DamageTypeCombo.GenericSecondary);
            // Measured against a starting health of 2000. The whole 10 lands because this same hit
            // is what applies the mark.
            Assert.Equal(10f, 2000f - Hp(e), 2);   // not yet marked
            Assert.True(e.HasBuff(SasukeBuffs.sharinganMarkBuff));
            float before = Hp(e);
            Strike(e, s, 10f, DamageTypeCombo.GenericSpecial);
            // 10 becomes 12 on the marked target: a +20% bonus for a Special hit from him.
            Assert.Equal(12f, before - Hp(e), 2);
            before = Hp(e);
            Strike(e, s, 10f, DamageTypeCombo.GenericPrimary);
            Assert.Equal(10f, before - Hp(e), 2);   // the primary gets no bonus
            before = Hp(e);
            var other = Sturdy(0f, 8f);
            // Same Secondary type as the first hit, but from a different body, so the bonus is
            // tied to him as the attacker.
            Strike(e, other, 10f, DamageTypeCombo.GenericSecondary);
            Assert.Equal(10f, before - Hp(e), 1);   // nor does anyone else
            // Runs a tenth of a second past the mark's lifetime.
            Host.Run(6.1f);
            Assert.False(e.HasBuff(SasukeBuffs.sharinganMarkBuff));   // the mark lasts 6 s
        }

        [Fact]
        public void SpawnIntroHidesAndShieldsHimThenHandsOverOrIsSkipped()
        {
            Host.StartStage();
            var s = Host.SpawnSasuke(Vector3.zero);
            var machine = EntityStateMachine.FindByCustomName(s.gameObject, "Body");
            // Enters the intro the same way the game does on first spawn, so the hide, shield and
            // handover run from their start.
            s.SetBodyStateToPreferredInitialState();   // the game's first entry
            var model = s.modelLocator.modelTransform.GetComponent<CharacterModel>();
            // At 0.3 s the intro is still playing, the model is hidden and the
            // hidden-invincibility buff is on.
            Host.Run(0.3f);
            Assert.IsType<SasukeIntro>(machine.state);
            Assert.True(model.invisibilityCount > 0);
            Assert.True(s.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // Holds button 1 from 0.3 s to 0.5 s; the state must not change during that window.
            Host.Button(s, 1, true);   // too early to skip
            Host.Run(0.2f);
            Host.Button(s, 1, false);
            Assert.IsType<SasukeIntro>(machine.state);
            // Reaches 0.9 s, by which point the arrival has played and the model is visible again.
            Host.Run(0.4f);
            Assert.Equal(0, model.invisibilityCount);   // revealed at the arrival
            // Reaches 3.3 s, past the intro's end, when control passes to SasukeMain and the
            // shield is removed.
            Host.Run(2.4f);
            Assert.IsType<SasukeMain>(machine.state);
            Assert.False(s.HasBuff(RoR2Content.Buffs.HiddenInvincibility));

            // Restarts the intro and waits 1.1 s, past the 0.9 s arrival seen above, so that
            // movement input is allowed to cut it short.
            s.SetBodyStateToPreferredInitialState();
            Host.Run(1.1f);
            s.inputBank.moveVector = Vector3.forward;   // moving skips it once the arrival has played
            Host.Run(0.1f);
            Assert.IsType<SasukeMain>(machine.state);
        }

        static void Wall()
        {
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            // The sphere's center is 1000.8 ahead and its radius is 1000, so its near surface is
            // at z 0.8. At that scale the surface is nearly flat around him.
            wall.transform.position = new Vector3(0f, 4f, 1000.8f);   // a face 0.8 ahead, upright near his height
            wall.AddComponent<SphereCollider>().radius = 1000f;
        }

        [Fact]
        public void HeldJumpAtAWallClimbsItAndChidoriHangsThereAndLeapsOff()
        {
            var s = Sasuke();
            Wall();
            Lift(s, 3f);
            s.inputBank.moveVector = Vector3.forward;
            // Jump stays held during the climb and is released only at the leap.
            s.inputBank.jump.PushState(true);
            Host.Run(0.3f);
            Assert.True(s.characterMotor.velocity.y > 5f);   // climbing, stick into the wall
            Assert.False(s.characterMotor.useGravity);

            s.inputBank.moveVector = Vector3.zero;
            s.inputBank.aimDirection = Vector3.forward;   // aimed into the face
            Host.Button(s, 2, true);
            Host.Run(0.1f);
            // Height is sampled once the charge has begun; 0.2 s later it must be the same to two
            // decimals.
            float y = s.transform.position.y;
            Host.Run(0.2f);
            Assert.IsType<ChidoriCharge>(State(s, "Body"));
            Assert.Equal(y, s.transform.position.y, 2);   // hangs on the wall while gathering
            Host.Button(s, 2, false);
            s.inputBank.jump.PushState(false);
            Host.Run(0.15f);
            // The wall face is at +0.8, so ending below -2 means the dash carried him away from
            // it, back toward negative z.
            Assert.True(s.transform.position.z < -2f);   // the dash is mirrored off the face
            Host.Run(1f);
            // A second after the leap, gravity is back on, so the climb's no-gravity mode has
            // ended.
            Assert.True(s.characterMotor.useGravity);
        }

        [Fact]
        public void SusanooGuardTurnsTheHitThatWouldLeaveUnderAThirdThenCoolsDown()
        {
            var s = Sasuke();
            var e = Enemy(0f, 5f);
            float full = s.healthComponent.fullCombinedHealth;
            Assert.True(s.HasBuff(SasukeBuffs.susanooReadyBuff));
            // This hit leaves him at 50%, above the 30% threshold, so the guard stays ready.
            Strike(s, e, 0.5f * full, default);   // leaves more than 30%: goes through
            Assert.True(s.HasBuff(SasukeBuffs.susanooReadyBuff));
            float before = Hp(s);
            // From 50%, another 30% would leave 20%. The guard cancels the hit, spends the ready
            // buff and turns on the active one.
            Strike(s, e, 0.3f * full, default);   // would leave under 30%
            Assert.Equal(before, Hp(s));
            Assert.False(s.HasBuff(SasukeBuffs.susanooReadyBuff));
            Assert.True(s.HasBuff(SasukeBuffs.susanooActiveBuff));
            Host.Run(0.1f);
            // The cooldown is stored as a stack count: 45 stacks, one per second.
            Assert.Equal(45, s.GetBuffCount(SasukeBuffs.susanooCooldownBuff));
            before = Hp(s);
            // Arrives within the 2 s window that follows the guard.
            Strike(s, e, 0.3f * full, default);   // invincible for 2 s after
            Assert.Equal(before, Hp(s));
            Host.Run(2f);
            // Lands at 2.1 s, past the window, with BypassBlock set on the hit.
            Strike(s, e, 0.3f * full, DamageType.BypassBlock);   // spent: the next one lands
            Assert.True(Hp(s) < before);
            // Total time since the guard is now 0.1 + 2 + 43 = 45.1 s, past the 45 stacks, so
            // ready is back.
            Host.Run(43f);
            Assert.True(s.HasBuff(SasukeBuffs.susanooReadyBuff));
        }

        [Fact]
        public void PrimaryStunKeepsOnAThirtyPercentRoll()
        {
            var s = Sasuke();
            var e = Sturdy(0f, 5f, 100000f);
            int kept = 0;
            for (int i = 0; i < 300; i++)
            {
                // Each hit uses a fresh DamageInfo, so whether the Stun1s flag survives can be
                // read from that same object after TakeDamage runs.
                var info = new DamageInfo { attacker = s.gameObject, damage = 1f, damageType = DamageTypeCombo.GenericPrimary | DamageType.Stun1s, procCoefficient = 1f };
                e.healthComponent.TakeDamage(info);
                // A hit that keeps its stun must also leave the shock buff on the target.
                if ((info.damageType.damageType & DamageType.Stun1s) != 0) { kept++; Assert.True(e.HasBuff(SasukeBuffs.chidoriShockBuff)); }
            }
            // With 300 rolls at 30%, the expected count is 90. The range allows 30 either way.
            Assert.InRange(kept, 60, 120);
        }

        [Fact]
        public void SlowedCounterAndTheKillingBlowForce()
        {
            var s = Sasuke();
            float speed = s.moveSpeed, crit = s.crit;
            s.AddTimedBuff(SasukeBuffs.slowedBuff, 1f);
            s.AddTimedBuff(SasukeBuffs.counterBuff, 1f);
            // Waits one frame so the new buffs are applied to the body's stats.
            Host.Run(Host.Frame);
            // Being slowed divides move speed by 1.18, and the counter adds 100 to crit.
            Assert.Equal(speed / 1.18f, s.moveSpeed, 3);
            Assert.Equal(crit + 100f, s.crit, 3);

            var e = Enemy(0f, 3f);
            var launched = Enemy(0f, 6f);
            Strike(e, s, 50f, DamageTypeCombo.GenericPrimary, Vector3.forward * 800f);   // survives: only the hit's own force
            float survivor = e.characterMotor.velocity.z;
            Strike(launched, s, 500f, DamageTypeCombo.GenericPrimary, Vector3.forward * 800f);   // the killing blow adds 2000
            // The extra 2000 force shows up as 20 more forward speed, a ratio of 100 for this
            // enemy. The surviving enemy serves as the baseline for the hit's own 800.
            Assert.Equal(survivor + 20f, launched.characterMotor.velocity.z, 1);
        }
    }
}
