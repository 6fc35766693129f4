/*
 * Two boss states play out the rival's Susanoo awakenings on fixed timers, and a shared helper
 * moves the fight onto a plateau. Each state's FixedUpdate checks fixedAge against set marks and
 * uses a bool to fire each step once. For BossSusAwaken the marks are 1s for the veil, 1.55s for
 * the move, 4s for the first stage and 5.4s for the finish. For BossEmsAwaken they are 1.225s for
 * the second stage, 3.5s for the burst and 4.1s for the finish. Damage, buffs, stage changes and
 * teleports run only when NetworkServer.active, while animation, sound and look changes run on
 * every peer. Only the authority returns the machine to its main state.
 */
using EntityStates;
using HG;
using KizunaMod;
using RoR2;
using RoR2.Audio;
using SasukeMangekyouMod;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary>
    /// Awakening one: the genjutsu. The players are pulled onto the plateau,
    /// and then the Susanoo comes out in its middle.
    /// </summary>
    public class BossSusAwaken : BossState
    {
        /// <summary>
        /// One flag per timed step, because FixedUpdate runs every tick and each step must fire
        /// only once.
        /// </summary>
        private bool veiled;
        private bool moved;
        private bool formed;
        private bool done;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("MangekyouAwaken", 1.3f, 0.08f, "BufferEmpty");
            Say(SasukeVoiceLines.Awaken, true);
            SharinganEyes.Mangekyou(gameObject, 5f);
            Transform eye = Child("EyePoint");
            // The flash is parented to the eye so it follows the head, and it is destroyed after
            // 1.2s. It is skipped if either the child or the prefab is missing.
            if (eye && SasukeAssets.mangekyouFlashPrefab)
            {
                GameObject flash = UnityEngine.Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye);
                UnityEngine.Object.Destroy(flash, 1.2f);
            }
            Util.PlaySound(MangekyouSounds.genjutsu, gameObject);
            if (NetworkServer.active)
            {
                // Buff and patch changes are server-side only, since clients mirror buffs from the
                // server.
                BossStrike.PutOutPatches(characterBody);
                // Drop the Reading buff if it is still on.
                if (TakaBoss.readBuff && characterBody.HasBuff(TakaBoss.readBuff))
                    characterBody.RemoveBuff(TakaBoss.readBuff);
            }
            // Runs 5.6s, slightly past the 5.4s finish mark. OnExit stops it anyway.
            KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Awaken,
                5.6f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!veiled && fixedAge >= 1f)
            {
                veiled = true;
                if (NetworkServer.active) BossVfx.Veil(0.45f, 1.1f, 0.8f);
            }
            // The move comes 0.55s after the veil starts. Only the server teleports, and clients
            // follow the synced positions.
            if (!moved && fixedAge >= 1.55f)
            {
                moved = true;
                if (NetworkServer.active) TakaBossMoves.ToPlateau(characterBody, this);
            }
            // Form sets formed itself, so this check needs no separate flag.
            if (!formed && fixedAge >= 4f) Form();
            // Requiring formed keeps the order. If a long tick pushes fixedAge past both 4s and
            // 5.4s, Form still runs first in the same tick.
            if (formed && !done && fixedAge >= 5.4f)
            {
                done = true;
                if (NetworkServer.active)
                {
                    // The phase change is server-only, and the rival component may be absent.
                    KizunaRivalBoss rival = GetComponent<KizunaRivalBoss>();
                    if (rival) rival.PhaseTwo();
                }
                // Only the authority changes state. The state machine's networking carries the
                // change to the other peers.
                if (isAuthority) outer.SetNextStateToMain();
            }
        }

        /// <summary>Raises the first Susanoo stage with a burst around the feet.</summary>
        private void Form()
        {
            formed = true;
            // ShowNow forces stage one on the look for its head start, so the Susanoo appears on
            // every peer before the server's stage value syncs.
            TakaBossSusanooLook.ShowNow(gameObject, 1);
            Play("SusEnter", 1.4f, 0.06f, "MangekyouAwaken");
            Util.PlaySound(SusanooSounds.rise, gameObject);
            Say(SasukeVoiceLines.SusanooAwaken, true);
            // Everything below changes game state, so clients stop here after the visuals and
            // sounds.
            if (!NetworkServer.active) return;
            TakaBossSusanoo.SetStage(characterBody, 1);
            // Mend zeroes the ribcage's crack count, so the new stage one starts with a full
            // guard.
            GetComponent<TakaBossArmor>()?.Mend();
            // The feet position is captured once, so the hit filter and knockback both use the
            // same centre.
            Vector3 at = characterBody.footPosition;
            BossStrike.Hit(characterBody, body => BossStrike.InCircle(at,
                8f, body, 8f, 5f), 2.5f, BossStrike.Away(at, 2600f, 700f), DamageTypeCombo.Generic);
            if (SusanooContent.burstEffect)
                EffectManager.SpawnEffect(SusanooContent.burstEffect,
                    new EffectData { origin = at, scale = 8f }, true);
            BossStrike.GrassFire.Ignite(characterBody, at);
            BossStrike.Shake(at, 3f, 0.6f, 90f);
        }

        public override void OnExit()
        {
            // Cleanup lives in OnExit, so the camera is released even if the state ends early.
            KizunaBossCinematic.Stop(characterBody);
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Sits above InterruptPriority.Death, so Death-priority interrupts, like the ones
            // TakaBossArmor sends, cannot cut the awakening short.
            return InterruptPriority.Death + 2;
        }
    }

    /// <summary>
    /// Boss moves shared between states.
    /// </summary>
    internal static class TakaBossMoves
    {
        /// <summary>
        /// Pulls every player and player-owned foe onto the last plateau, turns
        /// the boss to face them and rings the spot.
        /// </summary>
        internal static void ToPlateau(CharacterBody boss, BossState state)
        {
            // Uses the arena's last plateau, or the boss's own feet when there is no arena or it
            // has no plateaus.
            KizunaArena arena = KizunaArena.current;
            Vector3 spot = arena != null && arena.plateaus.Length > 0
                ? arena.plateaus[arena.plateaus.Length - 1] : boss.footPosition;
            spot = BossStrike.Ground(spot, 20f, 40f);
            // A fixed world direction. The boss faces -Z and the players are placed along -Z, so
            // they end up in front of it.
            Vector3 away = Vector3.back;
            CharacterMotor motor = boss.characterMotor;
            if (motor)
            {
                motor.velocity = Vector3.zero;
                // Adding the pivot-to-feet offset puts the feet on the spot. If the pivot is 1
                // unit above the feet, the pivot goes to spot plus (0,1,0).
                motor.Motor.SetPosition(spot + (boss.transform.position - boss.footPosition), false);
            }
            if (boss.characterDirection) boss.characterDirection.forward = away;
            // The players and their minions, in a fan, a little way apart.
            TeamIndex team = boss.teamComponent ? boss.teamComponent.teamIndex : TeamIndex.Monster;
            System.Collections.Generic.List<CharacterBody> rest = new System.Collections.Generic.List<CharacterBody>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                // Only bodies that BossStrike.Foe accepts for the boss's team are considered. Of
                // those, player bodies and minions whose owner master is player-controlled are
                // moved.
                if (!BossStrike.Foe(body, team)) continue;
                CharacterMaster mine = body.master;
                CharacterMaster owner = mine && mine.minionOwnership
                    ? mine.minionOwnership.ownerMaster : null;
                if (body.isPlayerControlled
                    || (owner && owner.playerCharacterMasterController)) rest.Add(body);
            }
            for (int i = 0; i < rest.Count; i++)
            {
                // Spreads the bodies evenly over a 70° fan. With three bodies the bearings are
                // -35°, 0° and 35°. A lone body gets 0°, which also avoids dividing by zero in
                // Count - 1.
                float bearing = rest.Count > 1 ? Mathf.Lerp(-35f, 35f, (float)i / (rest.Count - 1)) : 0f;
                // Each body lands 14 × 1.4 = 19.6 units from the spot along its bearing, then is
                // grounded.
                Vector3 to = BossStrike.Ground(spot
                    + Quaternion.AngleAxis(bearing, Vector3.up) * away * 14f * 1.4f, 30f, 60f);
                TeleportHelper.TeleportBody(rest[i], to);
            }
            BossStrike.Ring(boss, spot);
            arena?.MoveDuel(spot);
            Log.Info($"the Taka rival's genjutsu (the Susanoo): {rest.Count} moved to the plateau at {spot}");
        }
    }

    /// <summary>
    /// Awakening two: the second Susanoo stage rises and bursts out in flame.
    /// </summary>
    public class BossEmsAwaken : BossState
    {
        private bool grown;
        private bool burst;
        private bool done;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("EmsEnter", 3.5f, 0.08f, "MangekyouAwaken");
            Util.PlaySound(SusanooSounds.awaken, gameObject);
            Say(SasukeVoiceLines.EmsAwaken, true);
            SharinganEyes.Mangekyou(gameObject, 4.5f);
            // Clear the broken state before the second stage rises.
            if (NetworkServer.active) TakaBossSusanoo.Set(characterBody, TakaBossSusanoo.brokenBuff, false);
            // Runs 3.8s, but the burst at 3.5s stops it early.
            KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Awaken,
                3.8f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            // The stage-two look and sound play on every peer. Only the server sets the stage and
            // spawns the networked effect.
            if (!grown && fixedAge >= 1.225f)
            {
                grown = true;
                // Stage two rises now.
                TakaBossSusanooLook.ShowNow(gameObject, 2);
                Util.PlaySound(SusanooSounds.rise, gameObject);
                if (NetworkServer.active)
                {
                    TakaBossSusanoo.SetStage(characterBody, 2);
                    if (SusanooContent.burstEffect)
                        EffectManager.SpawnEffect(SusanooContent.burstEffect,
                            new EffectData { origin = characterBody.corePosition, scale = 6f }, true);
                }
            }
            if (!burst && fixedAge >= 3.5f)
            {
                burst = true;
                // The camera lets go just as the flames come up.
                KizunaBossCinematic.Stop(characterBody);
                if (NetworkServer.active)
                {
                    Vector3 at = characterBody.footPosition;
                    BossStrike.Hit(characterBody, body => BossStrike.InCircle(at,
                        10f, body, 8f,
                        5f), 3f, BossStrike.Away(at, 3000f, 800f), DamageTypeCombo.Generic);
                    if (SusanooContent.burstEffect)
                        EffectManager.SpawnEffect(SusanooContent.burstEffect,
                            new EffectData { origin = at, scale = 10f }, true);
                    if (SasukeAssets.amaterasuGroundEffect)
                        EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                            new EffectData { origin = at, rotation = Quaternion.identity,
                                scale = 10f }, true);
                    BossStrike.Shake(at, 3.5f, 0.6f, 90f);
                }
            }
            // Requiring burst keeps the finish after the flame burst, even if a long tick passes
            // both marks.
            if (burst && !done && fixedAge >= 4.1f)
            {
                done = true;
                if (NetworkServer.active)
                {
                    KizunaRivalBoss rival = GetComponent<KizunaRivalBoss>();
                    if (rival) rival.PhaseTwo();
                }
                if (isAuthority) outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            KizunaBossCinematic.Stop(characterBody);
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death + 2;
        }
    }
}
