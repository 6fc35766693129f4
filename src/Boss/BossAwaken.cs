/*
 * The rival's awakening runs as one timed entity state. Entry plays the awaken animation, voice
 * line, eye flash and sound, lights his Mangekyō and starts a 4.2 s cinematic. FixedUpdate then
 * fires three one-shot steps keyed to fixedAge: a veil at 1 s, the move to the top plateau at 1.55
 * s, and at 4 s the awakened mark and phase two. Server work is gated on NetworkServer.active, and
 * only the authority ends the state. OnExit stops the cinematic and calls Release.
 */
using System.Collections.Generic;
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // the rival's second phase: his Mangekyō awakens with a flash at the eyes and the
    // genjutsu sound, then the duel is taken to the arena's top plateau, where phase two begins.
    public class BossAwaken : BossState
    {
        /// <summary>
        /// One flag per timed step, because fixedAge stays past each threshold on every later tick
        /// and the step would otherwise repeat.
        /// </summary>
        private bool veiled;
        private bool moved;
        private bool done;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("MangekyouAwaken", 1.3f, 0.08f, "BufferEmpty");
            Say(SasukeVoiceLines.Awaken, true);
            SharinganEyes.Mangekyou(gameObject, 5f);
            // a flash at his eyes
            Transform eyes = Child("EyePoint");
            if (eyes && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eyes.position, eyes.rotation, eyes), 1.2f);
            Util.PlaySound(MangekyouSounds.genjutsu, gameObject);
            // Only the server puts out his patches, once, on entry.
            if (NetworkServer.active) BossStrike.PutOutPatches(characterBody);
            KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Awaken, 4.2f);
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
            // The move comes 0.55 s after the veil starts, so it happens while the veil is under
            // way.
            if (!moved && fixedAge >= 1.55f)
            {
                moved = true;
                if (NetworkServer.active) Move();
            }
            if (!done && fixedAge >= 4f)
            {
                done = true;
                if (NetworkServer.active)
                {
                    // from here on he fights awakened
                    TakaBoss.SetAwakened(characterBody, true);
                    KizunaRivalBoss rival = GetComponent<KizunaRivalBoss>();
                    if (rival) rival.PhaseTwo();
                }
                // Only the authority leaves the state; on the server the awakened mark and
                // PhaseTwo have already run earlier in this same tick.
                if (isAuthority) outer.SetNextStateToMain();
            }
        }

        // he and the players (with their minions) are taken to the arena's top plateau
        private void Move()
        {
            KizunaArena arena = KizunaArena.current;
            // The last entry in plateaus is the target; with no current arena or an empty list he
            // stays where he stands, and the point is grounded either way.
            Vector3 top = !(arena is null) && arena.plateaus.Length > 0 ? arena.plateaus[arena.plateaus.Length - 1] : characterBody.footPosition;
            top = BossStrike.Ground(top, 20f, 40f);
            Vector3 facing = Vector3.back; // down at the arena
            PlaceFeet(top);
            if (characterDirection) characterDirection.forward = facing;
            // the players and their minions, taken with him
            List<CharacterBody> foes = new List<CharacterBody>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                if (BossStrike.Foe(body, Team))
                {
                    CharacterMaster master = body.master;
                    CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
                    // A foe comes along only if a player controls it or its master's minion owner
                    // is a player's master, so other foes stay behind.
                    if (body.isPlayerControlled || (owner && owner.playerCharacterMasterController)) foes.Add(body);
                }
            for (int i = 0; i < foes.Count; i++)
            {
                // Foes fan over a 70° arc 14 m in front of him: three foes get -35°, 0° and 35°. A
                // single foe gets 0°, which also keeps Count - 1 from being zero.
                float angle = foes.Count > 1 ? Mathf.Lerp(-35f, 35f, (float)i / (foes.Count - 1)) : 0f;
                Vector3 at = top + Quaternion.AngleAxis(angle, Vector3.up) * facing * 14f;
                at = BossStrike.Ground(at, 30f, 60f);
                TeleportHelper.TeleportBody(foes[i], at);
            }
            BossStrike.Ring(characterBody, top);
            arena?.MoveDuel(top);
            Log.Info($"the Taka rival's genjutsu: {foes.Count} moved to the plateau at {top}");
        }

        public override void OnExit()
        {
            KizunaBossCinematic.Stop(characterBody);
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Death + 2, so nothing below that priority can cut the awakening short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death + 2;
    }
}
