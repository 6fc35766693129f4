/*
 * Stages one partner's part of a bond combo. The character appears at a framed starting spot, then
 * steps through a series of timed cuts across the target. Each cut leaves an afterimage and fires
 * a blast on the authority only. Before the sheathe beat it jumps to the far end, then plays an X
 * of slash flashes and a stunning final burst. The timing comes from combo keys checked each
 * FixedUpdate, and facing is stored so that every tick re-applies the heading last set by OnEnter,
 * Cut or ToEnd.
 */
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    public class HawkCrossCutTaka : KizunaPart
    {
        const float cutClipDuration = 0.45f;       // a held Kusanagi travel beat
        const float toEndBefore = 0.15f;           // early enough to clear the slide

        static readonly string[] cutClips = { "Kusanagi2", "ExecutionSlash", "Awakened3", "Awakened4" };
        static readonly Color rim = new Color(1.8f, 0.2f, 0.25f, 1f);
        static readonly Color fill = new Color(0.18f, 0f, 0.02f, 0.4f);

        /// <summary>
        /// Index of the next cut. It starts at 1 and advances by 2, so only odd indices fire: with
        /// cutCount 4 the cuts are 1 and 3.
        /// </summary>
        int nextCut = 1;
        /// <summary>
        /// Heading that Face re-applies on every FixedUpdate, so the one last chosen holds until
        /// Cut or ToEnd replaces it.
        /// </summary>
        Vector3 facing;
        /// <summary>
        /// Set by ToEnd so the far-end jump happens once, even though its time check stays true on
        /// every later tick.
        /// </summary>
        bool atEnd;

        public override void OnEnter()
        {
            base.OnEnter();
            // With no combo the part does nothing, and FixedUpdate returns at the same check.
            if (combo == null) return;

            Afterimage.Spawn(gameObject, rim, fill, cutClipDuration);

            Vector3 at = Appear(Frame(combo["backOffset"], -combo["startBefore"]));
            facing = right;
            Face(facing);

            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect, new EffectData
                {
                    origin = at + Vector3.up,
                    rotation = Quaternion.LookRotation(Vector3.down)
                }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);

            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", cutClipDuration, 0.03f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            Hold();
            Face(facing);

            if (Passed("flashB")) Glint();

            // each strike sets up the next
            int strikes = Mathf.RoundToInt(combo["cutCount"]);
            // This is a while and not an if, so a tick that skips past several cut times still
            // fires each of them in order. Cut k is due at cuts + k × cutInterval; cuts 0.5 and
            // interval 0.2 put cut 1 at 0.7 and cut 3 at 1.1.
            while (nextCut < strikes && fixedAge >= combo["cuts"] + nextCut * combo["cutInterval"])
            {
                Cut(nextCut);
                nextCut += 2;
            }

            // to the opposite end, early, tucking the sword along
            if (!atEnd && fixedAge >= combo["sheathe"] - toEndBefore) ToEnd();

            if (Passed("sheathe"))
            {
                PlayCrossfade("FullBody, Override", "KizunaSheathe", "Roll.playbackRate", 0.55f, 0.05f);
                Util.PlaySound(MangekyouForm.MangekyouSounds.executionBlink, gameObject);
            }

            if (Passed("cross")) Cross();

            if (Passed("burst")) Burst();
        }

        void Glint()
        {
            SharinganEyes.Mangekyou(gameObject, 0.6f);
            Transform eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.sharinganFlashPrefab)
                Destroy(Instantiate(SasukeAssets.sharinganFlashPrefab, eye.position, eye.rotation, eye), 1f);
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        /// <summary>
        /// Cut k picks its clip as cutClips[(k / 2) % 4]. Cuts 1, 3, 5 and 7 use the four clips in
        /// order, and cut 9 wraps back to the first.
        /// </summary>
        void Cut(int k)
        {
            // Captured before Appear moves the body, so from and end span the distance of this one
            // cut.
            Vector3 from = characterBody.footPosition;
            Vector3 end = KizunaCombos.HawkCutEnd(combo, target, forward, k);

            Afterimage.Spawn(gameObject, rim, fill, 0.5f);
            Appear(end);
            // Faces along the path just travelled, passed through Kizuna.Level with forward as its
            // second argument.
            facing = Kizuna.Level(end - from, forward);
            Face(facing);

            // a few slashes for a few cuts
            PlayCrossfade("FullBody, Override", cutClips[(k / 2) % cutClips.Length], "Roll.playbackRate", cutClipDuration, 0.03f);

            Util.PlaySound(MangekyouForm.MangekyouSounds.executionCut, gameObject);

            // The flash sits halfway between start and end, 1.1 up, and is turned along the new
            // facing.
            if (MangekyouForm.MangekyouContent.executionFlashEffect)
                EffectManager.SpawnEffect(MangekyouForm.MangekyouContent.executionFlashEffect, new EffectData
                {
                    origin = (from + end) * 0.5f + Vector3.up * 1.1f,
                    rotation = Quaternion.LookRotation(facing)
                }, false);

            // Only the authority fires damage; sounds, afterimages and effects run on every
            // instance.
            if (isAuthority)
            {
                BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
                blast.radius = combo["cutReach"];                   // a wide cut across the target
                blast.baseDamage = damageStat * combo["cutDamage"];
                blast.baseForce = 300f;

                KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
                blast.Fire();
            }
        }

        void ToEnd()
        {
            // Set first so later ticks skip this call while fixedAge stays past sheathe minus
            // toEndBefore.
            atEnd = true;

            Afterimage.Spawn(gameObject, rim, fill, 0.4f);
            // Lands at the frame point given by endSide and endBefore, then turns to face opposite
            // forward.
            Appear(Frame(combo["endSide"], -combo["endBefore"]));

            // meet the far foe, sword already kept
            facing = -forward;
            Face(facing);

            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.3f, 0.03f);
        }

        void Cross()
        {
            // Each stroke places three flashes at -reach/2, 0 and +reach/2 along its diagonal, 1
            // above target. With cutRadius 6 that is -3, 0 and +3, so the two strokes cross at
            // target.
            float reach = combo["cutRadius"];

            // two X strokes over the breadth of the cut, with the foe between them
            Vector3[] strokes =
            {
                (forward + right).normalized,
                (forward - right).normalized,
            };

            foreach (Vector3 stroke in strokes)
                for (int k = -1; k <= 1; k++)
                {
                    Vector3 at = target + stroke * (reach * 0.5f * k) + Vector3.up;

                    if (MangekyouForm.MangekyouContent.executionFlashEffect)
                        EffectManager.SpawnEffect(MangekyouForm.MangekyouContent.executionFlashEffect, new EffectData
                        {
                            origin = at,
                            rotation = Quaternion.LookRotation(stroke)
                        }, false);
                }

            Util.PlaySound(MangekyouForm.MangekyouSounds.finisherSlash, gameObject);
        }

        void Burst()
        {
            // a clap from the far side, with a stagger
            if (isAuthority)
            {
                DamageTypeCombo damage = DamageTypeCombo.GenericSpecial;
                // Stun1s is OR'd into the special damage type, so this blast staggers as well as
                // hits.
                damage.damageType |= DamageType.Stun1s;

                BlastAttack blast = FinalBlast(damage);
                blast.baseForce = 800f;

                KizunaMarks.Mark(blast, KizunaMarks.longStun);
                KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
                blast.Fire();
            }

            // The burst effects share one point, 1 above target; the wave sits on target itself.
            Vector3 at = target + Vector3.up;

            if (SasukeAssets.lightningBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData
                {
                    origin = at,
                    scale = combo.radius * 0.4f
                }, false);

            if (SasukeAssets.counterFlashEffect)
                EffectManager.SpawnEffect(SasukeAssets.counterFlashEffect, new EffectData { origin = at }, false);

            if (MangekyouForm.MangekyouContent.waveEffect)
                EffectManager.SpawnEffect(MangekyouForm.MangekyouContent.waveEffect, new EffectData
                {
                    origin = target,
                    scale = combo.radius
                }, false);

            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            // Shake at target with amplitude 4 and frequency 26, lasting 0.5 and reaching out to
            // four times combo.radius.
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave
            {
                amplitude = 4f,
                frequency = 26f,
                cycleOffset = 0f
            }, 0.5f, combo.radius * 4f, true);
        }

        public override void OnExit()
        {
            // Blends the full-body layer back to BufferEmpty over 0.3 before the base exit runs.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }
}
