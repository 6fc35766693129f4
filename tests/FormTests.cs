/*
 * xUnit tests that drive a simulated game host through Sasuke's transformations. Each test builds
 * a fresh Sasuke and enemies with the helpers below, feeds or drains the form gauge, presses the
 * form key or skill buttons, and advances simulated time with Host.Run or Engine.Step. It then
 * asserts on entity states, skill names, buffs, health, armor and HUD graphics. Tap, Hp and State
 * come from SkillTests through the static import. The mastery level outlives a single test, so
 * each test that raises it lowers it again before returning.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using Example;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using Xunit;
using static Tests.SkillTests;

namespace Tests
{
    // The Mangekyou form, the Susanoo form and its Ems phase, mastery, the gauge HUD and the damage modules.
    public class FormTests
    {
        /// <summary>
        /// Spawns Sasuke at (x, 0, 0) with the given form, removes his base crit so damage checks
        /// are exact, and lets 1.1 s pass before tuning mastery. Mastery is set to an absolute
        /// value by adding the difference from the current level: a level of 3 asked to become 0
        /// gets AddLevels(-3).
        /// </summary>
        static CharacterBody Sasuke(int form = 0, int mastery = 0, float x = 1f)
        {
            Host.StartStage();
            var s = Host.SpawnSasuke(new Vector3(x, 0f, 0f), (4, form));
            s.baseCrit = 0f;   // no chance crits in the damage read
            Host.Run(1.1f);
            FormMastery.AddLevels(s, mastery - FormMastery.Level(s));   // the level is kept by the process
            return s;
        }
        /// <summary>
        /// Spawns an enemy whose maximum health is exactly hp at any level, because per-level
        /// growth is zeroed.
        /// </summary>
        static CharacterBody Enemy(float x, float z, float hp = 110f)
        {
            var e = Host.SpawnEnemy(new Vector3(x, 0f, z));
            e.baseMaxHealth = hp; e.levelMaxHealth = 0f;
            Host.Run(0.05f);
            // Health is written after the short step, so the enemy starts at exactly hp, whatever
            // it held when it spawned.
            e.healthComponent.health = hp;
            return e;
        }
        /// <summary>
        /// Adds gauge (100 by default, the full bar given the 0.2 fill at 20 in the HUD test),
        /// presses the form key and runs 0.8 s, so the entry state has played before the caller
        /// continues.
        /// </summary>
        static void Enter(CharacterBody s, float gauge = 100f) { FormGauge.Add(s, gauge); Host.FormKey(); Host.Run(0.8f); }
        static float Gauge(CharacterBody s) => FormGauge.Of(s).value;
        /// <summary>
        /// Returns the names in primary, secondary, utility, special order, which the four-name
        /// asserts rely on.
        /// </summary>
        static string[] Skills(CharacterBody s) => new[] { s.skillLocator.primary, s.skillLocator.secondary, s.skillLocator.utility, s.skillLocator.special }.Select(g => g.skillDef.skillName).ToArray();
        /// <summary>
        /// Applies damage straight through TakeDamage with a proc coefficient of 1, so gauge gains
        /// read as whole per-hit amounts. The position is the attacker's core, which the front and
        /// back guard checks depend on.
        /// </summary>
        static void Hit(CharacterBody victim, CharacterBody by, float damage, DamageType type = DamageType.Generic) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = by.gameObject, damage = damage, procCoefficient = 1f, position = by.corePosition, damageType = type });
        // Holds the primary and collects the steps its combo goes through.
        static List<int> Chain<T>(CharacterBody s, int count) where T : BaseMeleeAttack
        {
            // Recorded swing indices, in the order the combo reached them.
            var steps = new List<int>();
            // Runs frame by frame until count steps are seen or 8 simulated seconds pass, so a
            // stalled combo returns a short list rather than looping forever.
            for (float t = 0; t < 8f && steps.Count < count; t += Host.Frame)
            {
                Host.Button(s, 1, true); Engine.Step(Host.Frame);
                // A blow lasts several frames with the same index, so an index is added only when
                // it differs from the last one recorded.
                if (State(s, "Weapon") is T blow && (steps.Count == 0 || steps[^1] != blow.swingIndex)) steps.Add(blow.swingIndex);
            }
            // Releases the button and waits 1 s so the last blow finishes before the caller reads
            // health.
            Host.Button(s, 1, false);
            Host.Run(1f);
            return steps;
        }
        static RoR2.UI.HUD Hud(CharacterMaster target)
        {
            // Builds a bare HUD aimed at a master and runs 0.1 s so its form elements update once.
            var hud = new GameObject("HUD").AddComponent<RoR2.UI.HUD>();
            hud.targetMaster = target;
            Host.Run(0.1f);
            return hud;
        }
        /// <summary>
        /// Searches inactive children too and keeps only UI graphics. It returns null when nothing
        /// matches, so a caller's cast or enabled read would then throw.
        /// </summary>
        static Behaviour Part(RoR2.UI.HUD hud, string name) => hud.mainContainer.GetComponentsInChildren<Behaviour>(true).FirstOrDefault(b => b.name == name && b is UnityEngine.UI.Graphic);

        [Fact]
        public void MangekyouKeyAwakensWithAMarkingWaveAndAgainReverts()
        {
            var s = Sasuke();
            var near = Enemy(1f, 10f); var far = Enemy(1f, 40f);
            // 30 is enough to transform, since the next test shows 23.5 is not.
            FormGauge.Add(s, 30f);
            Host.FormKey();
            Assert.IsType<MangekyouAwaken>(State(s, "Body"));
            Assert.True(MangekyouContent.IsTransformed(s));
            Assert.Equal(new[] { "SasukeMangekyouAwakenedKusanagi", "SasukeMangekyouGenjutsu", "SasukeMangekyouExecution", "SasukeMangekyouStare" }, Skills(s));
            // The near enemy stands 10 m away and the far one 40 m away, so only the first lies
            // inside the wave.
            Host.Run(0.3f);   // the wave at 0.22 s marks and stuns within 25 m
            Assert.True(near.HasBuff(SasukeBuffs.sharinganMarkBuff));
            Assert.Equal("StunState", Host.StateOf(near, "Body"));
            Assert.False(far.HasBuff(SasukeBuffs.sharinganMarkBuff));
            Host.Run(1.7f);
            // 0.3 s plus 1.7 s is 2 s of drain: 30 − 2 × 5 = 20.
            Assert.InRange(Gauge(s), 19.5f, 20.5f);   // 5 per second
            AmaterasuFlames.IgniteFor(s.gameObject, near.healthComponent, 5f);
            var burn = near.GetComponent<AmaterasuBurn>();
            // Reads the burn and the remaining gauge before reverting, so the increase can be
            // matched against the gauge that was spent.
            float intensity = burn.intensity, left = Gauge(s);
            Host.FormKey();
            Assert.InRange(burn.intensity - intensity, left - 0.1f, left);   // the gauge left feeds his burns
            Assert.IsType<MangekyouRevert>(State(s, "Body"));
            Assert.False(MangekyouContent.IsTransformed(s));
            Assert.Equal("SasukeMangekyouKusanagi", Skills(s)[0]);
            // Reverting by key spends the whole gauge.
            Assert.Equal(0f, Gauge(s));
            Assert.False(MangekyouContent.IsBlind(s));   // left by key with gauge left
        }

        [Fact]
        public void FormKeyNeedsTheThresholdAndAnEmptyGaugeEndsTheFormAndBlinds()
        {
            var s = Sasuke();
            FormGauge.Add(s, 23.5f);   // 24 stacks
            // With 23.5 the key does nothing, and the body machine stays in SasukeMain.
            Host.FormKey(); Host.Run(0.1f);
            Assert.False(MangekyouContent.IsTransformed(s));
            Assert.IsType<SasukeMain>(State(s, "Body"));

            // 23.5 + 2 = 25.5 is now enough.
            FormGauge.Add(s, 2f);
            Host.FormKey(); Host.Run(0.1f);
            Assert.True(MangekyouContent.IsTransformed(s));
            Host.Run(5.5f);   // 25.5 at 5 per second
            Assert.False(MangekyouContent.IsTransformed(s));
            Assert.True(MangekyouContent.IsBlind(s));
            Assert.Equal("SasukeMangekyouKusanagi", Skills(s)[0]);
            Hit(Enemy(1f, 5f), s, 999f);   // no gain while blind
            Assert.Equal(0f, Gauge(s));
        }

        [Fact]
        public void MangekyouKitChainsFiveBlowsBrandsBlinksAndStares()
        {
            var s = Sasuke();
            Enter(s);
            var e = Enemy(1f, 3f, 5000f);
            Host.Aim(s, e);
            float hp = Hp(e);
            // The combo wraps to blow 0 after five blows.
            Assert.Equal(new List<int> { 0, 1, 2, 3, 4, 0 }, Chain<AwakenedBlow>(s, 6));
            Assert.InRange(hp - Hp(e), 130f, 140f);   // 2.2 + 3.1 + 3 + 3 x 12; the fourth blow launches it out of the finisher

            var g = Enemy(1f, 10f, 5000f);
            Host.Aim(s, g);
            float gauge = Gauge(s);
            // Tap on slot 2 casts Genjutsu on the aimed enemy 10 m away.
            Tap(s, 2); Host.Run(0.4f);   // genjutsu: brand, stun, 10 gauge
            Assert.True(g.HasBuff(MangekyouContent.genjutsuBuff));
            Assert.Equal("StunState", Host.StateOf(g, "Body"));
            // The cost is 10, plus up to 0.4 s of drain at 5 per second, which is 2, so the drop
            // stays between 10 and 12.5.
            Assert.InRange(gauge - Gauge(s), 10f, 12.5f);

            hp = Hp(g);
            Tap(s, 3); Host.Run(0.5f);   // execution: behind the marked target, 4x doubled on the branded, 1.3x genjutsu
            // Sasuke starts at z 0 and the target stands at z 10, so ending more than 1 m beyond
            // it means he landed behind it.
            Assert.True(s.transform.position.z > g.transform.position.z + 1f);
            Assert.InRange(hp - Hp(g), 124f, 126f);

            var a = Enemy(6f, 1f);
            Host.Aim(s, a);
            // Holds the special for 0.6 s, releases it, then waits for the burn to appear on the
            // target.
            Host.Button(s, 4, true); Host.Run(0.6f); Host.Button(s, 4, false); Host.Run(0.3f);
            Assert.NotNull(a.GetComponent<AmaterasuBurn>());
        }

        [Fact]
        public void MangekyouAirSlashesAlternateAndALookDownDives()
        {
            var s = Sasuke();
            Enter(s);
            var e = Enemy(1f, 3f, 5000f);
            // Lifts him to 12 m and steps one frame so the air versions of the primary are chosen.
            s.transform.position = new Vector3(1f, 12f, 0f); Host.Run(Host.Frame);
            s.inputBank.aimDirection = Vector3.forward;
            var slashes = new List<int>();
            // Each tap must enter AwakenedAirSlash, or the cast throws. The 0.55 s gap lets each
            // slash end before the next one starts.
            for (int i = 0; i < 3; i++) { Tap(s, 1); slashes.Add(((AwakenedAirSlash)State(s, "Weapon")).slash); Host.Run(0.55f); }
            Assert.Equal(new List<int> { 0, 1, 0 }, slashes);
            // Aiming mostly downward turns the same tap into the dive.
            s.inputBank.aimDirection = new Vector3(0f, -1f, 0.3f);
            float hp = Hp(e);
            Tap(s, 1); Host.Run(Host.Frame);
            Assert.IsType<AwakenedDive>(State(s, "Body"));
            Host.Run(1.5f);
            Assert.True(s.characterMotor.isGrounded);
            Assert.InRange(hp - Hp(e), 45f, 60f);   // the 4x slam, less regen
        }

        [Fact]
        public void FormGaugeFillsFromHitsAndKillsOutsideTheFormOnly()
        {
            var s = Sasuke();
            var e = Enemy(1f, 3f, 5000f);
            Hit(e, s, 1f);
            Assert.Equal(0.5f, Gauge(s));   // 0.5 x proc
            // A damage-over-time hit adds nothing.
            Hit(e, s, 1f, DamageType.DoT);
            AmaterasuFlames.IgniteFor(s.gameObject, e.healthComponent, 5f);
            Host.Run(1f);   // his burn's ticks add nothing either
            Assert.Equal(0.5f, Gauge(s));
            Hit(Enemy(1f, 5f), s, 999f);
            Assert.Equal(4f, Gauge(s), 3);   // + 0.5 and 3 for a kill
            var elite = Enemy(1f, 6f); elite.isElite = true;
            Hit(elite, s, 999f);
            // 4 + 0.5 for the hit + 10 for an elite kill = 14.5.
            Assert.Equal(14.5f, Gauge(s), 3);
            var boss = Enemy(1f, 7f); boss.isChampion = true;
            Hit(boss, s, 999f);
            // 14.5 + 0.5 + 25 for a boss kill = 40.
            Assert.Equal(40f, Gauge(s), 3);

            Tap(s, 3); Host.Run(0.05f);   // a Shunshin's perfect dodge adds 10
            Hit(s, e, 10f);
            // The dodged hit adds 10: 40 + 10 = 50.
            Assert.Equal(50f, Gauge(s), 3);

            // Enters the form with the 50 gathered, so later gains can be checked against the
            // drain.
            Host.FormKey(); Host.Run(0.7f);
            float gauge = Gauge(s);
            Hit(e, s, 1f);
            Assert.InRange(Gauge(s), gauge - 0.1f, gauge);   // no gain in the form, only the drain
        }

        [Fact]
        public void PrecognitionDodgesOneHitThenWaitsAndFlashesOnTheHud()
        {
            var s = Sasuke();
            var hud = Hud(Host.playerMaster);
            var e = Enemy(1f, 5f);
            float hp = Hp(s);
            Hit(s, e, 30f);
            // Without the form nothing intercepts a hit.
            Assert.True(Hp(s) < hp);   // outside the form hits land

            Enter(s);
            hp = Hp(s);
            Hit(s, e, 30f);
            // The first hit in the form is fully avoided and grants the counter buff.
            Assert.Equal(hp, Hp(s));
            Assert.True(s.HasBuff(SasukeBuffs.counterBuff));
            Host.Run(0.05f);
            Assert.True(Mathf.Abs(s.characterMotor.velocity.x) > 10f);   // the slide aside
            Host.Run(0.05f);
            // The dodge flash graphic is on 0.1 s after the dodge.
            Assert.True(Part(hud, "SasukeDodgeFlash").enabled);
            Host.Run(0.3f);
            Hit(s, e, 30f);   // the 3 s wait
            Assert.True(Hp(s) < hp);
            hp = Hp(s);
            // Waits out the cooldown, then sends a damage-over-time hit, which still lands.
            Host.Run(3f);
            Hit(s, e, 30f, DamageType.DoT);   // damage over time is never read
            Assert.True(Hp(s) < hp);
        }

        [Fact]
        public void GazeMarksEnemiesInSightAndBlindnessDarkensTheHud()
        {
            var s = Sasuke();
            var hud = Hud(Host.playerMaster);
            // The seen enemy stands 30 m straight ahead, past the 25 m wave. The aside enemy
            // stands 30 m to the side, off his aim.
            var seen = Enemy(1f, 30f); var aside = Enemy(30f, 10f);
            Host.Aim(s, seen);
            // Entering with 26 leaves about 5.2 s of form at 5 per second. The 0.8 s inside Enter
            // plus 0.3 s plus 5 s passes that, so the gauge empties.
            Enter(s, 26f);
            Host.Run(0.3f);   // gazing 0.2 s ticks; the awaken wave stops at 25 m
            Assert.True(seen.HasBuff(SasukeBuffs.sharinganMarkBuff));
            Assert.False(aside.HasBuff(SasukeBuffs.sharinganMarkBuff));
            Host.Run(5f);
            Assert.True(MangekyouContent.IsBlind(s));
            Host.Run(0.3f);
            var overlay = (UnityEngine.UI.RawImage)Part(hud, "SasukeBlindOverlay");
            // The overlay is shown nearly opaque while he is blind.
            Assert.True(overlay.enabled && overlay.color.a > 0.9f);
            Host.Run(7f);
            // After 7 more seconds the blindness has passed and the overlay is hidden.
            Assert.False(overlay.enabled);
        }

        [Fact]
        public void SusanooRisesWithABlastAndArmorAndFadesOnTheKey()
        {
            // Form 1 selects the Susanoo definition, which the next line checks.
            var s = Sasuke(form: 1);
            Assert.Same(SusanooContent.definition, FormController.DefinitionOf(s));
            var e = Enemy(1f, 5f, 5000f);
            float hp = Hp(e), armor = s.armor;
            Enter(s);
            Assert.True(SusanooContent.IsTransformed(s));
            Assert.Equal(new[] { "SasukeSusanooSword", "SasukeSusanooArrow", "SasukeSusanooHand", "SasukeSusanooVolley" }, Skills(s));
            Assert.True(hp - Hp(e) >= 30f);   // 2.5x blast
            Assert.NotNull(e.GetComponent<AmaterasuBurn>());
            // Susanoo adds 60 armor while it stands.
            Assert.Equal(armor + 60f, s.armor);
            Host.FormKey();
            Assert.IsType<SusanooFade>(State(s, "Body"));
            Host.Run(0.1f);
            // The fade restores the base armor within 0.1 s.
            Assert.Equal(armor, s.armor);
            Assert.Equal("SasukeMangekyouKusanagi", Skills(s)[0]);
            Assert.False(s.HasBuff(SusanooContent.brokenBuff));
        }

        [Fact]
        public void SusanooKitSwingsShootsGrabsAndRains()
        {
            var s = Sasuke(form: 1);
            Enter(s);
            var e = Enemy(1f, 5f, 5000f);
            Host.Aim(s, e);
            float hp = Hp(e);
            // The Susanoo combo wraps after four blows.
            Assert.Equal(new List<int> { 0, 1, 2, 3, 0 }, Chain<SusanooBlow>(s, 5));
            Assert.True(hp - Hp(e) > 100f);

            var far = Enemy(1f, 25f, 5000f);
            Host.Aim(s, far);
            hp = Hp(far);
            Tap(s, 2); Host.Run(1f);   // a tap looses a quick 1.6x arrow
            float quick = hp - Hp(far);
            // A single tap deals 18 to 21 to the enemy 25 m away.
            Assert.InRange(quick, 18f, 21f);
            // Waits 4.5 s before the charged shot.
            Host.Run(4.5f);
            hp = Hp(far);
            Host.Press(s, 2, 1.6f, 1f);   // held past the charge: the 12x arrow, spending the stock
            Assert.True(hp - Hp(far) > 140f);
            Assert.Equal(0, s.skillLocator.secondary.stock);

            var grabbed = Enemy(1f, 6f, 5000f);
            Host.Aim(s, grabbed);
            hp = Hp(grabbed);
            Tap(s, 3);
            // The hand grab takes the body machine at once.
            Assert.IsType<SusanooHandGrab>(State(s, "Body"));
            Host.Run(0.4f);
            // The target starts on the ground, so a height above 0.3 m shows it was lifted.
            Assert.True(grabbed.transform.position.y > 0.3f);   // lifted in the hand
            Host.Run(1.2f);
            Assert.True(hp - Hp(grabbed) > 60f);

            hp = Hp(far);
            Host.Aim(s, far);
            // The volley is aimed at the far enemy and given 2.5 s to land.
            Tap(s, 4); Host.Run(2.5f);
            Assert.True(hp - Hp(far) > 50f);
        }

        [Fact]
        public void SusanooDrainedBreaksAndSlowsUntilEnteredAgain()
        {
            var s = Sasuke(form: 1);
            // Records the unchanged speed before the form.
            float speed = s.moveSpeed;
            Enter(s, 26f);
            // The form itself slows him.
            Assert.True(s.moveSpeed < speed);
            Host.Run(5f);
            Assert.False(SusanooContent.IsTransformed(s));
            Assert.True(s.HasBuff(SusanooContent.brokenBuff));
            // A drained Susanoo breaks but does not blind.
            Assert.False(MangekyouContent.IsBlind(s));
            // While broken, speed is the base divided by about 1.3 (1.29 to 1.31).
            Assert.InRange(s.moveSpeed, speed / 1.31f, speed / 1.29f);
            Enter(s, 30f);
            // Entering again clears the broken debuff.
            Assert.False(s.HasBuff(SusanooContent.brokenBuff));
        }

        [Fact]
        public void SusanooGaugeFillsOnlyFromHisBurningTargets()
        {
            var s = Sasuke(form: 1);
            var e = Enemy(1f, 3f, 5000f);
            Hit(e, s, 1f);
            // The target is not burning with his flames, so the hit gives nothing.
            Assert.Equal(0f, Gauge(s));
            AmaterasuFlames.IgniteFor(s.gameObject, e.healthComponent, 5f);
            Hit(e, s, 1f);
            // Once the target burns from his ignite, a proc-1 hit gives 1.
            Assert.Equal(1f, Gauge(s), 3);
        }

        [Fact]
        public void EmsPhaseComesAtMasteryTwentyAndChangesInTheForm()
        {
            // Mastery 19 is one level short of the Ems phase.
            var s = Sasuke(form: 1, mastery: 19);
            var tip = Part(Hud(Host.playerMaster), "FormIcon").GetComponent<RoR2.UI.TooltipProvider>();
            float armor = s.armor;
            Enter(s);
            Assert.Equal("SasukeSusanooSword", Skills(s)[0]);
            // Below 20 the tooltip names Susanoo.
            Assert.Equal(("QUANENIA_SASUKEMANGEKYOU_SUSANOO_NAME", "QUANENIA_SASUKEMANGEKYOU_SUSANOO_DESCRIPTION"), (tip.titleToken, tip.bodyToken));
            Assert.Equal(FormController.DefinitionOf(s).color, tip.titleColor);
            // Raising mastery to 20 during the form swaps the kit and tooltip without re-entering.
            FormMastery.AddLevels(s, 1);
            Host.Run(0.1f);
            Assert.Equal(new[] { "SasukeEmsSword", "SasukeEmsShield", "SasukeEmsCharge", "SasukeEmsKagutsuchi" }, Skills(s));
            Assert.Equal(("QUANENIA_SASUKEMANGEKYOU_EMS_NAME", "QUANENIA_SASUKEMANGEKYOU_EMS_DESCRIPTION"), (tip.titleToken, tip.bodyToken));
            // Ems adds 100 armor, against Susanoo's 60.
            Assert.Equal(armor + 100f, s.armor);
            Host.FormKey(); Host.Run(0.5f);
            Assert.Equal("SasukeMangekyouKusanagi", Skills(s)[0]);
            // 20 − 20 returns the shared level to 0.
            FormMastery.AddLevels(s, -20);
        }

        [Fact]
        public void EmsKitBlowsGuardsBashesChargesAndPlantsOneField()
        {
            // x 0 puts him at the world origin, where the field can also land.
            var s = Sasuke(form: 1, mastery: 20, x: 0f);
            Enter(s);
            var f = Enemy(0f, 8f, 5000f);
            Host.Aim(s, f);
            float hp = Hp(f);
            Tap(s, 4); Host.Run(2f);   // planted at the world's origin too: one field
            // Only one field exists, not one at the target and one at the origin.
            Assert.Single(Object.FindObjectsOfType<KagutsuchiField>());
            Assert.True(hp - Hp(f) > 40f);

            var e = Enemy(0f, 5f, 5000f);
            Host.Aim(s, e);
            hp = Hp(e);
            // The Ems combo also wraps after four blows.
            Assert.Equal(new List<int> { 0, 1, 2, 3, 0 }, Chain<EmsBlow>(s, 5));
            Assert.True(hp - Hp(e) > 200f);

            var front = Enemy(0f, 8f, 5000f); var back = Enemy(0f, -8f);
            Host.Aim(s, front);
            // Holding the secondary for 0.3 s puts the weapon machine into EmsGuard.
            Host.Button(s, 2, true); Host.Run(0.3f);
            Assert.IsType<EmsGuard>(State(s, "Weapon"));
            hp = Hp(s);
            Hit(s, front, 50f);
            // A hit from the front is blocked and stored for the bash.
            Assert.Equal(hp, Hp(s));   // blocked in front, stored
            Hit(s, back, 20f);
            // A hit from behind still lands.
            Assert.True(Hp(s) < hp);
            hp = Hp(front);
            Host.Button(s, 2, false); Host.Run(0.6f);   // the bash: 3x plus what was stopped
            Assert.InRange(hp - Hp(front), 86f, 90f);

            // The link is open after the bash, and the charge cast next reads it as linked.
            Assert.True(EmsLink.Get(s).Linkable);
            var z = s.transform.position.z;
            Tap(s, 3);
            Assert.True(((EmsCharge)State(s, "Body")).linked);
            Host.Run(1.2f);
            Assert.InRange(s.transform.position.z - z, 29f, 31f);   // the linked 30 m charge

            // a peer that did not cast goes the way the caster sent, not along its own aim
            var sent = new System.IO.MemoryStream();
            var bytes = new System.IO.BinaryWriter(sent);
            // Writes three floats and a bool in the order OnDeserialize reads them; the floats
            // give the direction (1, 0, 0).
            bytes.Write(1f); bytes.Write(0f); bytes.Write(0f); bytes.Write(false);
            // Turning the server off makes the states act as a peer that did not cast. The finally
            // restores it even when an assert fails.
            UnityEngine.Networking.NetworkServer.active = false;
            try
            {
                foreach (var remote in new EntityState[] { new EmsCharge(), new EmsKagutsuchi() })
                {
                    // Each state reads its own reader built from the same bytes.
                    remote.OnDeserialize(new UnityEngine.Networking.NetworkReader(sent.ToArray()));
                    EntityStateMachine.FindByCustomName(s.gameObject, "Body").SetState(remote);
                    // Facing follows the sent x of 1, not Sasuke's aim toward the enemy in front.
                    Assert.Equal(1f, s.GetComponent<CharacterDirection>().forward.x, 3);
                }
            }
            finally { UnityEngine.Networking.NetworkServer.active = true; }
            // Returns the shared level to 0.
            FormMastery.AddLevels(s, -20);
        }

        [Fact]
        public void HudShowsTheGaugeAndMasteryGrowsFromBossesFelledInTheForm()
        {
            var s = Sasuke();
            var hud = Hud(Host.playerMaster);
            var icon = (UnityEngine.UI.Image)Part(hud, "FormIcon"); var bar = (UnityEngine.UI.Image)Part(hud, "FormGauge");
            FormGauge.Add(s, 20f); Host.Run(0.1f);
            Assert.True(icon.enabled && bar.enabled);
            // 20 of a full 100 fills the bar to 0.2.
            Assert.Equal(0.2f, bar.fillAmount, 3);
            // The icon is gray at 20, which is below the threshold, and white at 25.
            Assert.Equal(Color.gray, icon.color);
            FormGauge.Add(s, 5f); Host.Run(0.1f);
            Assert.Equal(Color.white, icon.color);

            var boss = Enemy(1f, 3f); boss.isChampion = true;
            Hit(boss, s, 999f);
            Assert.Equal(0, FormMastery.Level(s));   // not in the form
            // Enters the form so the next boss kill counts toward mastery.
            Host.FormKey(); Host.Run(0.7f);
            boss = Enemy(1f, 3f); boss.isChampion = true;
            Hit(boss, s, 999f);
            Hit(Enemy(1f, 4f), s, 999f);
            // A boss kill in the form raises the level to 1, and the common kill after it leaves
            // it there.
            Assert.Equal(1, FormMastery.Level(s));
            // Lowers the level back to 0 for later tests.
            FormMastery.AddLevels(s, -1);

            var enemy = Enemy(1f, 9f);
            // Pointing the HUD at an enemy's master hides both form elements.
            hud.targetMaster = enemy.master; Host.Run(0.1f);
            Assert.False(icon.enabled || bar.enabled);
        }

        [Fact]
        public void HisHitsAreMeteredStopTheVictimAndIgniteForTheirFullDamage()
        {
            var s = Sasuke();
            var e = Enemy(1f, 3f, 5000f);
            var animator = e.modelLocator.modelTransform.GetComponent<Animator>();
            Hit(e, s, 40f);
            // His hit freezes the victim's animator, and it resumes within 0.1 s.
            Assert.Equal(0f, animator.speed);
            Host.Run(0.1f);
            Assert.Equal(1f, animator.speed);

            float hp = Hp(e);
            Hit(e, s, 30f, DamageType.IgniteOnHit);
            Host.Run(8f);
            // 30 from the hit plus a 30 burn makes 60, less 8 s of the enemy's regen, within ±0.5.
            Assert.InRange(hp - Hp(e), 59.5f - 8f * e.regen, 60.5f - 8f * e.regen);   // the hit and a burn of as much

            // Clears the log so only the summary from this stage completion is searched.
            Host.log.Clear();
            Stage.instance.CompleteServer();
            Assert.Contains(Host.log, l => l.Contains("Sasuke (Taka) dealt 100 damage this stage: hits 100%"));
        }
    }
}
