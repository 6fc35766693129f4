/*
 * Runs a loop of teleport cuts, one per Step-second step. Next advances done and hides him; on the
 * server it also picks the next foe from victims, chooses an arrival point behind it and warns the
 * fan. Within each step FixedUpdate shows him at 0.15 s and calls Cut at 0.75 s. At 1.1 s it
 * starts the next step, or, once Max(1, count) steps are done, the authority moves to BossRest.
 * Cut picks its heavier hit for foes with the genjutsu buff that BossGaze applies for 2 s.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Orbs;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Execution: the rival vanishes, reappears behind each marked foe in turn and cuts through
    // the fan in front of him. Foes held in genjutsu take the heavier cut.
    public class BossExecution : BossState
    {
        public int count = 2;              // cuts in the loop

        readonly List<CharacterBody> victims = new List<CharacterBody>();
        /// <summary>
        /// Starts at -1 because Next increments it before use, so the first step reads victims[0].
        /// </summary>
        int done = -1;
        float stepStart;
        Vector3 arrival;
        bool there;
        bool struck;

        float Step => 1.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            Say(SasukeVoiceLines.Execution, true);
            if (NetworkServer.active)
            {
                List<CharacterBody> marked = TakaBossBrain.MarkedFirst(Team);
                // Marked foes are reused in turn, so with one marked foe and count 2 both cuts go
                // to it. A count of 0 leaves victims empty.
                for (int i = 0; i < count && marked.Count > 0; i++) victims.Add(marked[i % marked.Count]);
            }
            // Next runs on every peer so clients hide and animate in step; only the server chooses
            // the foe and the arrival point.
            Next();
        }

        // Arrive behind the next foe and cut.
        void Next()
        {
            done++;
            stepStart = fixedAge;
            there = false;
            struck = false;
            Flicker(true);
            Hide(true);
            Play("DashChakraStart", 0.15f, 0.03f);
            if (!NetworkServer.active) return;

            characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 0.25f);
            CharacterBody foe = done < victims.Count ? victims[done] : null;
            if (foe && foe.healthComponent && foe.healthComponent.alive)
            {
                target = foe.gameObject;
                Vector3 facing = foe.characterDirection
                    ? BossStrike.Flat(foe.characterDirection.forward)
                    : BossStrike.Flat(foe.corePosition - characterBody.corePosition);
                facing = facing.sqrMagnitude > 0.01f ? facing.normalized : Vector3.forward;
                // Ground is sampled 4 units plus his own radius behind the foe's facing; for
                // example, 5.5 units behind for a radius of 1.5.
                arrival = BossStrike.Ground(foe.footPosition - facing * (4f + characterBody.radius), 6f, 20f);
                // If that point lies more than 4 units above or below the foe's feet, Short
                // between his feet and the foe's is used instead.
                if (Mathf.Abs(arrival.y - foe.footPosition.y) > 4f) arrival = Short(characterBody.footPosition, foe.footPosition);
                Vector3 toward = BossStrike.Flat(foe.footPosition - arrival);
                // The warning's apex, 9.5 radius, 60 value and 0.75 s length match the fan that
                // Cut tests at t = 0.75.
                BossVfx.Warn(BossVfx.Shape.Sector, arrival - toward.normalized * 1.5f, toward, 9.5f, 0.75f,
                    BossVfx.red, 60f, null, 0f);
                if (MangekyouContent.executionFlashEffect)
                    EffectManager.SpawnEffect(MangekyouContent.executionFlashEffect, new EffectData { origin = foe.corePosition }, true);
            }
            else
            {
                arrival = characterBody.footPosition;   // the mark is gone – cut where he stands
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            // Time since the current step began; every threshold below is measured from stepStart.
            float t = fixedAge - stepStart;

            if (!there && t >= 0.15f)
            {
                there = true;
                if (NetworkServer.active) PlaceFeet(arrival);
                CharacterBody target = TargetBody;
                if (target) Face(target.footPosition);
                Hide(false);
                Flicker(false);
                Play("ExecutionSlash", 1.7142859f, 0.03f);
                BladeTrail.Emit(gameObject, 0.90000004f, BladeTrail.Style.Mangekyou);
            }
            if (there && !struck && t >= 0.75f)
            {
                struck = true;
                Util.PlaySound(MangekyouSounds.finisherSlash, gameObject);
                if (NetworkServer.active) Cut();
            }
            if (t >= Step)
            {
                // With count 2, the steps start at 0 and 1.1 s, and the rest follows at 2.2 s.
                if (done + 1 < Mathf.Max(1, count)) Next();
                else if (isAuthority) outer.SetNextState(new BossRest { duration = 1.2f, pose = "Land" });
            }
        }

        /// <summary>
        /// count travels with the state so clients run the same number of steps as the server.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) { base.OnSerialize(writer); writer.Write(count); }
        public override void OnDeserialize(NetworkReader reader) { base.OnDeserialize(reader); count = reader.ReadInt32(); }

        void Cut()
        {
            Vector3 apex = characterBody.corePosition - Forward * 1.5f;
            Vector3 way = Forward;
            // Holds the health components of foes with the genjutsu buff. If that buff is not
            // loaded, no foe is held and every cut uses the lighter value.
            HashSet<HealthComponent> held = new HashSet<HealthComponent>();
            foreach (CharacterBody foe in TakaBossBrain.Foes(Team))
                if (MangekyouContent.genjutsuBuff && foe.HasBuff(MangekyouContent.genjutsuBuff)) held.Add(foe.healthComponent);

            // Everyone in the fan is hit; foes held in genjutsu take the heavier cut.
            System.Func<CharacterBody, bool> inside = body => BossStrike.InSector(apex, way, 9.5f, 60f, body, 6f);
            // The two Hit calls use opposite held tests, so a body in the fan is accepted by
            // exactly one of them: 6 for held foes, 3 for the rest.
            BossStrike.Hit(characterBody, body => held.Contains(body.healthComponent) && inside(body), 6f,
                body => way * 1800f + Vector3.up * 500f,
                RoR2.DamageTypeCombo.GenericUtility, 1f, null, effect: MangekyouContent.darkHitEffect);
            BossStrike.Hit(characterBody, body => !held.Contains(body.healthComponent) && inside(body), 3f,
                body => way * 1800f + Vector3.up * 500f,
                RoR2.DamageTypeCombo.GenericUtility, 1f, null, effect: MangekyouContent.darkHitEffect);
            if (MangekyouContent.slashSoundEvent)
                EffectManager.SimpleSoundEffect(MangekyouContent.slashSoundEvent.index, characterBody.corePosition, true);
        }

        public override void OnExit() { Release(0.15f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
