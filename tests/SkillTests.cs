/*
 * Tests the survivor's skills by spawning him and enemies through Host, pressing and releasing
 * skill buttons, advancing simulated time and then checking state machines, health lost, positions
 * and buff counts. Every test begins with Sasuke, which starts the stage, so enemies must be
 * spawned after it. Tap, Lift and Hit are the shared ways to act between time steps. Damage checks
 * depend on crits being turned off at spawn. Most of the ranges follow from a base damage of 12
 * times each attack's multiplier.
 */
using System.Linq;
using EntityStates;
using Example;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The four skill slots and their alternatives, pressed through the host.
    public class SkillTests
    {
        /// <summary>
        /// Each tuple picks an alternative for a skill slot, and an empty call keeps the defaults.
        /// The tests pass (1, 1) before pressing button 2 for Enton, and (2, 1) before pressing
        /// button 3 for Nagashi.
        /// </summary>
        internal static CharacterBody Sasuke(params (int slot, int variant)[] v)
        {
            Host.StartStage();
            var s = Host.SpawnSasuke(Vector3.zero, v);
            s.baseCrit = 0f;   // no chance crits in the damage sums
            Host.Run(1.1f);   // the spawn state hands over to SasukeMain
            return s;
        }
        /// <summary>
        /// The enemy spawns at ground height, and one frame runs so it is in place before the test
        /// aims at it.
        /// </summary>
        internal static CharacterBody Enemy(float x, float z) { var e = Host.SpawnEnemy(new Vector3(x, 0f, z)); Host.Run(Host.Frame); return e; }
        /// <summary>
        /// Reads the current state of the machine with that custom name, "Weapon" or "Body". The
        /// casts in the tests throw if a different state is running, so a wrong state fails the
        /// test there.
        /// </summary>
        internal static EntityState State(CharacterBody b, string machine) => EntityStateMachine.FindByCustomName(b.gameObject, machine).state;
        internal static float Hp(CharacterBody b) => b.healthComponent.health;
        /// <summary>
        /// Holds the button for exactly one frame and releases it, so a check right after Tap sees
        /// the state that the press entered, and a held charge never starts.
        /// </summary>
        internal static void Tap(CharacterBody b, int skill) { Host.Button(b, skill, true); Host.Run(Host.Frame); Host.Button(b, skill, false); Host.Run(Host.Frame); }
        /// <summary>
        /// Only the height changes. The extra frame lets the motor register being airborne before
        /// the next press.
        /// </summary>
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
                // swingIndex is read right after the press, so it names the step that this tap
                // started.
                Tap(s, 1);
                steps[i] = ((Kusanagi)State(s, "Weapon")).swingIndex;
                Host.Run(i == 3 ? 1.5f : 0.45f);   // the finisher, then a pause past the 0.6 s grace
                lost[i] = before - Hp(e);
            }
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, steps);
            // 1.6x jab, two 1.0x hits, two 1.0x hits, 3.5x finisher (damage 12).
            Assert.InRange(lost[0], 18f, 19.3f);
            // Two 1.0x hits are 2 x 12 = 24, inside 23 to 24.1. lost[2] and lost[4] are not
            // checked.
            Assert.InRange(lost[1], 23f, 24.1f);
            // The 3.5x finisher is 3.5 x 12 = 42.
            Assert.InRange(lost[3], 40f, 42.1f);
        }

        [Fact]
        public void AirPressesAlternateSlashesAndADownwardPressDives()
        {
            var s = Sasuke();
            var e = Enemy(0f, 2f);
            // At height 12 the presses go to AirSlash instead of the ground combo.
            Lift(s, 12f);
            s.inputBank.aimDirection = Vector3.forward;
            var slashes = new int[3];
            for (int i = 0; i < 3; i++) { Tap(s, 1); slashes[i] = ((AirSlash)State(s, "Weapon")).slash; Host.Run(0.5f); }
            Assert.Equal(new[] { 0, 1, 0 }, slashes);
            Assert.False(s.characterMotor.isGrounded);

            // An aim mostly downward turns the next press into a dive instead of a slash.
            s.inputBank.aimDirection = new Vector3(0f, -1f, 0.3f);
            float before = Hp(e);
            Tap(s, 1);
            Host.Run(Host.Frame);
            Assert.IsType<LightningDive>(State(s, "Body"));
            // 1.2 s is enough for the dive to land and hand back to SasukeMain.
            Host.Run(1.2f);
            Assert.True(s.characterMotor.isGrounded);
            Assert.IsType<SasukeMain>(State(s, "Body"));
            Assert.InRange(before - Hp(e), 34f, 36.1f);   // the 3x landing blast
        }

        /// <summary>
        /// Raising baseMaxHealth only takes effect through RecalculateStats. The tests then measure
        /// damage as 2000 minus current health.
        /// </summary>
        internal static CharacterBody Sturdy(float x, float z, float hp = 2000f)
        {
            var e = Enemy(x, z);
            e.baseMaxHealth = hp; e.RecalculateStats(); Host.Run(Host.Frame);
            return e;
        }
        /// <summary>
        /// The attacker doubles as the inflictor. Passing null gives a hit with no attacker, and
        /// passing his own object gives a self-inflicted hit.
        /// </summary>
        internal static void Hit(CharacterBody victim, GameObject attacker, float damage) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker, inflictor = attacker, damage = damage, position = victim.corePosition, procCoefficient = 1f });

        [Fact]
        public void ChidoriTapDashesIntoTheEnemyAndBursts()
        {
            var s = Sasuke();
            var e = Enemy(0f, 6f);
            Host.Aim(s, e);
            Tap(s, 2);
            Host.Run(0.3f);
            Assert.False(((ChidoriDash)State(s, "Body")).blade);
            // The burst is 5 x 12 = 60. The tests subtract from 110 as the plain enemy's starting
            // health.
            Assert.InRange(110f - Hp(e), 59.5f, 60.1f);   // the 5x burst on contact
            Assert.InRange(s.transform.position.z, 2f, 4f);   // stopped at the enemy, not the full 14
            Host.Run(0.4f);
            Assert.IsType<SasukeMain>(State(s, "Body"));
        }

        [Fact]
        public void ChidoriHeldPastBladeTimeCutsThroughAndTheTwoSecondCapReleases()
        {
            var s = Sasuke();
            var e = Sturdy(0f, 6f);
            Host.Aim(s, e);
            Host.Button(s, 2, true);
            // After 0.6 s held, the press is still charging. Releasing then gives the blade dash
            // instead of the tap dash.
            Host.Run(0.6f);
            Assert.IsType<ChidoriCharge>(State(s, "Body"));
            Host.Button(s, 2, false);
            Host.Run(Host.Frame * 2);
            Assert.True(((ChidoriDash)State(s, "Body")).blade);
            Host.Run(0.6f);
            Assert.True(s.transform.position.z > 15f);   // passed through the enemy to the end of the line
            // The blade is 8 x 12 = 96, inside 95 to 98, with nothing counted from the burst.
            Assert.InRange(2000f - Hp(e), 95f, 98f);     // the 8x blade along the way, the 3x burst lands behind him

            // Reset restores the stock, so the second press is not blocked by the cooldown.
            s.skillLocator.secondary.Reset();
            Host.Run(1f);
            Host.Button(s, 2, true);
            // 2.1 s goes past the 2 s hold cap, so the dash starts while the button is still down.
            Host.Run(2.1f);
            Assert.IsType<ChidoriDash>(State(s, "Body"));   // still held, but released by the cap
            Host.Button(s, 2, false);
        }

        [Fact]
        public void EntonArrowLightsAFlameOnTheTarget()
        {
            var s = Sasuke((1, 1));
            var e = Sturdy(0f, 8f);
            Host.Aim(s, e);
            Tap(s, 2);
            Host.Run(0.3f);
            Assert.IsType<EntonRelease>(State(s, "Weapon"));
            // The arrow is 3 x 12 = 36.
            Assert.InRange(2000f - Hp(e), 35.9f, 36.1f);   // 3x arrow
            Assert.True(AmaterasuBurn.Burning(e));
            Assert.Equal(1, s.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff));
        }

        [Fact]
        public void EntonStakesHisBurningTargetAndAHeldReleaseDetonatesOnlyWithFlamesUp()
        {
            var s = Sasuke((1, 1));
            var e = Sturdy(0f, 8f);
            Host.Aim(s, e);
            Host.Button(s, 2, true); Host.Run(0.7f); Host.Button(s, 2, false);   // held, but no flames: an arrow
            Host.Run(0.5f);
            var burn = e.GetComponent<AmaterasuBurn>();
            // The component's implicit bool check confirms the burn is attached.
            Assert.True(burn);

            float before = Hp(e);
            Tap(s, 2);   // the second stock, on his own burning, marked target: arrow, then the stake
            Host.Run(0.45f);
            // The same component instance shows that the stake fed the existing burn and did not
            // replace it.
            Assert.Same(burn, e.GetComponent<AmaterasuBurn>());
            // The lower bound is 2 x 36 x 1.2 = 86.4, and ticks add up to the 101 ceiling.
            Assert.InRange(before - Hp(e), 86f, 101f);   // 2 x 36 x 1.2 mark, plus ticks

            s.skillLocator.secondary.Reset();
            before = Hp(e);
            // The flames are already up from the earlier arrows, so this held release detonates
            // instead of firing.
            Host.Button(s, 2, true); Host.Run(0.6f); Host.Button(s, 2, false);
            Host.Run(0.2f);
            // The detonation uses up the burn and the flames buff that counted it.
            Assert.False(AmaterasuBurn.Burning(e));
            Assert.Equal(0, s.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff));
            // The lower bound is 1.9 x 4 x 12 x 1.2 = 109.44.
            Assert.InRange(before - Hp(e), 109f, 135f);   // 1.9 x 4 x 12 x 1.2 mark, plus ticks before it
        }

        [Fact]
        public void ShunshinDodgesAHitIntoTheCounterThatTheNextCritSpends()
        {
            var s = Sasuke();
            var e = Sturdy(0f, 12f);
            s.inputBank.aimDirection = Vector3.forward;
            Tap(s, 3);
            Assert.IsType<Shunshin>(State(s, "Body"));
            // One of his two stocks is spent on the dash.
            Assert.Equal(1, s.skillLocator.utility.stock);
            Hit(s, e.gameObject, 50f);
            // The hit during the dodge window removes no health at all.
            Assert.Equal(s.healthComponent.fullHealth, Hp(s));
            Assert.True(s.HasBuff(SasukeBuffs.counterBuff));
            Host.Run(0.4f);
            Assert.Equal(2, s.skillLocator.utility.stock);   // the dodge gives the stock back
            Assert.InRange(s.transform.position.z, 9f, 13f);  // about 10 along the aim
            // With the counter buff, crit chance is at least 100, so the next hit must crit even
            // though baseCrit is 0.
            Assert.True(s.crit >= 100f);

            Host.Aim(s, e);
            Tap(s, 1);
            Host.Run(0.2f);
            Assert.InRange(2000f - Hp(e), 38f, 39f);   // the jab crits: 1.6 x 12 x 2
            Assert.False(s.HasBuff(SasukeBuffs.counterBuff));
        }

        [Fact]
        public void PerfectDodgeNeedsAnotherAttackerInsideTheWindow()
        {
            var s = Sasuke();
            var e = Enemy(0f, 14f);
            Tap(s, 3);
            Hit(s, null, 50f);    // no attacker: invincible, but no dodge
            Hit(s, s.gameObject, 50f);   // nor his own hit
            Assert.False(s.HasBuff(SasukeBuffs.counterBuff));
            Assert.True(s.HasBuff(SasukeBuffs.shunshinDodgeBuff));
            // 0.35 s outlasts the dodge buff, so the next hit lands normally.
            Host.Run(0.35f);
            Assert.False(s.HasBuff(SasukeBuffs.shunshinDodgeBuff));
            Hit(s, e.gameObject, 20f);   // the window has closed
            Assert.False(s.HasBuff(SasukeBuffs.counterBuff));
            // The only reduction is armour, 20 x 100 / (100 + armor), compared to two decimal
            // places.
            Assert.Equal(20f * 100f / (100f + s.armor), s.healthComponent.fullHealth - Hp(s), 2);
        }

        [Fact]
        public void NagashiCutsDamageShocksNearbyAndDischargesIntoAStun()
        {
            var s = Sasuke((2, 1));
            var near = Sturdy(0f, 4f);
            var far = Sturdy(0f, 7f);
            Tap(s, 3);
            Assert.IsType<ChidoriNagashi>(State(s, "Weapon"));
            Assert.True(s.HasBuff(SasukeBuffs.nagashiBuff));
            // While Nagashi runs he cannot be stunned by being hurt. This flag comes back once the
            // buff ends.
            Assert.False(s.GetComponent<SetStateOnHurt>().canBeStunned);
            Hit(s, near.gameObject, 40f);
            // 40 cut by 35% is 26, and armour reduces it from there.
            Assert.Equal(26f * 100f / (100f + s.armor), s.healthComponent.fullHealth - Hp(s), 2);   // 35% off before armour
            Host.Run(1.8f);
            Assert.InRange(2000f - Hp(near), 45f, 48f);   // a 12 shock every 0.4 s
            Assert.InRange(2000f - Hp(far), -1f, 0f);     // out of the 6 m reach
            Host.Run(0.3f);
            Assert.False(s.HasBuff(SasukeBuffs.nagashiBuff));
            Assert.True(s.GetComponent<SetStateOnHurt>().canBeStunned);
            // 3 x 12 = 36 plus the stored 26 gives 62, which also reaches the enemy at 7 m outside
            // the shock reach.
            Assert.InRange(2000f - Hp(far), 61.5f, 62.1f);  // the discharge: 3 x 12 plus the 26 stored
            Assert.True(far.HasBuff(SasukeBuffs.chidoriShockBuff));
            Assert.IsType<StunState>(State(far, "Body"));
        }

        [Fact]
        public void NagashiDischargeStunsAgainOnlyAfterFiveSeconds()
        {
            var s = Sasuke((2, 1));
            var e = Sturdy(0f, 7f);
            // Each pass resets the stock, casts and waits 2.2 s for the discharge. The extra
            // second after the second pass puts the third discharge about 5.4 s after the first.
            for (int i = 0; i < 3; i++)
            {
                s.skillLocator.utility.Reset();
                Tap(s, 3);
                Host.Run(2.2f);
                Assert.Equal(i != 1, e.HasBuff(SasukeBuffs.chidoriShockBuff));   // the second pulse comes 2.2 s after the first stun
                // Zero seconds of extra time are run on the other passes.
                Host.Run(i == 1 ? 1f : 0f);
            }
        }

        [Fact]
        public void AmaterasuIgnitesTheTargetAndTheBurnTicks()
        {
            var s = Sasuke();
            var e = Sturdy(0f, 10f);
            Host.Aim(s, e);
            Tap(s, 4);
            Assert.IsType<AmaterasuCast>(State(s, "Weapon"));
            Host.Run(0.3f);
            Assert.True(AmaterasuBurn.Burning(e));
            Assert.True(e.HasBuff(SasukeBuffs.amaterasuBuff));
            Assert.Equal(1, s.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff));
            float lit = 2000f - Hp(e);
            // The opening hit is 12, and the upper bound leaves room for up to 6 from early ticks.
            Assert.InRange(lit, 11.9f, 12.1f + 6f);   // the 1x opening hit
            Host.Run(2f);
            Assert.InRange(2000f - Hp(e) - lit, 40f, 56f);   // 5.7 x 1.2 marked, four ticks a second
        }

        [Fact]
        public void AmaterasuTakesAtMostFiveTargetsOrElseTheGround()
        {
            var s = Sasuke();
            // Seven enemies stand 3 apart from x = -9 to 9 at z = 12, so crowd[3] sits straight
            // ahead at x = 0.
            var crowd = Enumerable.Range(0, 7).Select(i => Sturdy(-9f + 3f * i, 12f)).ToArray();
            // Every one is marked, so the five-target limit decides who burns, not the mark.
            foreach (var c in crowd) c.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, 10f);
            Host.Aim(s, crowd[3]);
            Tap(s, 4);
            Host.Run(0.5f);
            // Exactly five of the seven are burning.
            Assert.Equal(5, crowd.Count(AmaterasuBurn.Burning));
            Assert.False(AmaterasuBurn.Burning(crowd[0]) || AmaterasuBurn.Burning(crowd[6]));   // the farthest marked are dropped
            AmaterasuFlames.IgniteFor(s.gameObject, crowd[6].healthComponent, 5f);   // a timed burn takes no room
            Assert.True(AmaterasuFlames.Ignite(s.gameObject, crowd[6].healthComponent, false, false, true));
            Assert.Equal(5, crowd.Count(AmaterasuBurn.Burning));   // lighting it for good puts out the oldest
            Assert.Equal(5, s.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff));

            // Killing the whole crowd clears the earlier burns before the ground test.
            foreach (var c in crowd) c.healthComponent.Suicide();
            Host.Run(1f);
            // At x = 20 the new enemy stands well away from where the ground flame lands.
            var e = Sturdy(20f, 0f);
            s.skillLocator.special.Reset();
            s.inputBank.aimDirection = new Vector3(0f, -1f, 1f);   // nothing under the crosshair: the ground 1.5 ahead
            Tap(s, 4);
            Host.Run(0.5f);
            Assert.False(AmaterasuBurn.Burning(e));
            // z = 3 puts him on the flame that was lit 1.5 ahead.
            e.transform.position = new Vector3(0f, 0f, 3f);   // walks into the burning ground
            Host.Run(0.3f);
            Assert.True(AmaterasuBurn.Burning(e));
        }

        [Fact]
        public void AmaterasuGrowsWithHisHitsAndLeapsOnDeath()
        {
            var s = Sasuke();
            var e = Enemy(0f, 3f);
            // The heir stands 5 from the burning enemy and the stranger 30, which puts the heir
            // inside and the stranger outside the leap range.
            var heir = Sturdy(5f, 3f);
            var stranger = Sturdy(30f, 3f);
            Host.Aim(s, e);
            Tap(s, 4);
            Host.Run(0.5f);
            var burn = e.GetComponent<AmaterasuBurn>();
            Hit(e, heir.gameObject, 1f);   // another's hit feeds nothing
            Assert.Equal(0f, burn.intensity);
            Tap(s, 1);   // his jab: proc 1 adds 0.03
            Host.Run(0.3f);
            Assert.Equal(0.03f, burn.intensity, 4);
            // His jab leaves three stacks of the burn buff on the target.
            Assert.Equal(3, e.GetBuffCount(SasukeBuffs.amaterasuBuff));

            // He is passed as the killer, so the leap stays his flame and keeps his flames count
            // at one.
            e.healthComponent.Suicide(s.gameObject);
            Host.Run(0.5f);   // the flame leaps after 0.3 s, keeping its growth
            Assert.True(AmaterasuBurn.Burning(heir));
            // The new burn starts at the dead target's intensity, 0.03, not at zero.
            Assert.Equal(0.03f, heir.GetComponent<AmaterasuBurn>().intensity, 4);
            Assert.False(AmaterasuBurn.Burning(stranger));   // beyond 16.5
            Assert.Equal(1, s.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff));
        }
    }
}
