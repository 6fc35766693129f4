/*
 * Drives one character's side of a timed combo: OnEnter places him beside the target, and
 * FixedUpdate then checks fixedAge against the combo's named timings each tick and fires each step
 * in order: eye, ignite, kunai release, stick, cuts, end, pillar and burst. One flames object is
 * shared by Ignite, the release step, Pillar and OnExit, and the facing field carries his heading
 * from one step to the next. Blasts fire only on the authority, while effects and sounds play on
 * every instance.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    // Black kunai combo: Sasuke blinks in beside the target, awakens his eyes and sets black flames on the
    // partner's kunai, which follow it through its throw. He then blinks through a series of cuts around the
    // target, each a damaging blast, shunshins to the end point, raises a black flame pillar and finishes with a
    // burst on the target.
    public class BlackKunaiTaka : KizunaPart
    {
        /// <summary>
        /// Cut picks its clip from this array by index modulo its length, so the clips repeat when
        /// there are more cuts than clips.
        /// </summary>
        private static readonly string[] cutClips = { "Kusanagi2", "ExecutionSlash", "Awakened3", "Awakened4" };

        /// <summary>
        /// Rim and fill colours passed to every Afterimage.Spawn in this state.
        /// </summary>
        private static readonly Color rim = new Color(1.8f, 0.2f, 0.25f, 1f);
        private static readonly Color fill = new Color(0.18f, 0f, 0.02f, 0.4f);
        private const float cutClipDuration = 0.45f;
        // Flame size on the kunai.
        private const float kunaiFlamesScale = 0.45f;
        private const float pillarFlamesScale = 4.5f;
        private const float pillarLifetime = 1.1f;

        /// <summary>
        /// One flames instance that Ignite creates, the release step re-parents, and Pillar or
        /// OnExit destroys.
        /// </summary>
        private GameObject flames;
        /// <summary>
        /// Set once the kunai flames have been re-parented after the throw, so that step runs a
        /// single time.
        /// </summary>
        private bool onThrown;
        /// <summary>
        /// The heading applied on every tick, so he keeps facing the way the last Cut or ToEnd
        /// turned him.
        /// </summary>
        private Vector3 facing;
        private int cutCount;
        /// <summary>
        /// Index of the next cut to fire, counting up from zero to cutCount.
        /// </summary>
        private int nextCut;

        public override void OnEnter()
        {
            base.OnEnter();
            facing = forward;
            // Without combo data, no timings exist; FixedUpdate makes the same check, so the state
            // only runs its base behaviour.
            if (combo == null) return;
            // The combo stores values as floats, so the count is rounded: 3.6 gives 4 cuts.
            cutCount = Mathf.RoundToInt(combo["cutCount"]);
            Afterimage.Spawn(gameObject, rim, fill, cutClipDuration);
            Vector3 feet = Appear(Frame(combo["takaSide"], -combo["standDistance"], 0f));
            ShunshinBurst(feet);
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", cutClipDuration, 0.03f);
        }

        private void ShunshinBurst(Vector3 feet)
        {
            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = feet + Vector3.up, rotation = Quaternion.LookRotation(Vector3.down) }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(facing);
            if (Passed("eye")) Eye();
            if (Passed("ignite")) Ignite();
            // Fires once, 0.05 s after the release time. It looks up the "Kunai" anchor again and
            // moves the existing flames under whatever transform it returns at that moment.
            if (!onThrown && fixedAge >= combo["release"] + 0.05f)
            {
                onThrown = true;
                FlamesOnKunai(false);
            }
            if (Passed("stick")) Stuck();
            while (nextCut < cutCount && fixedAge >= combo["cuts"] + nextCut * combo["cutInterval"]) Cut(nextCut++);
            if (Passed("end")) ToEnd();
            if (Passed("pillar")) Pillar();
            if (Passed("burst")) Burst();
        }

        private void Eye()
        {
            PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", 1.2f, 0.1f);
            // The eyes stay on for the rest of the combo, counted from the eye time.
            SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);
            Transform pupils = FindModelChild("EyePoint");
            if (pupils && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, pupils.position, pupils.rotation, pupils), 1f);
        }

        // A catch mark at the partner's kunai (or the partner's core), then flames on the kunai.
        private void Ignite()
        {
            Transform kunai = Kizuna.Anchor(partner ? partner.gameObject : null, "Kunai");
            // If the partner has no "Kunai" anchor, the mark falls back to PartnerCore, given his
            // own core position.
            Vector3 at = kunai ? kunai.position : PartnerCore(characterBody.corePosition);
            if (TakaKizuna.entonCatchEffect)
                EffectManager.SpawnEffect(TakaKizuna.entonCatchEffect, new EffectData { origin = at, scale = 0.6f }, false);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            FlamesOnKunai(true);
        }

        // Parented to the kunai anchor, so the flames follow it; the scale is divided by the anchor's own scale.
        private void FlamesOnKunai(bool first)
        {
            Transform kunai = Kizuna.Anchor(partner ? partner.gameObject : null, "Kunai");
            if (!kunai || !TakaKizuna.blackFlamesPrefab) return;
            // Ignite creates the instance, and the later call re-parents it with
            // worldPositionStays false, so it is never duplicated.
            if (!flames)
                flames = Object.Instantiate(TakaKizuna.blackFlamesPrefab, kunai);
            else
                flames.transform.SetParent(kunai, false);
            flames.transform.localPosition = Vector3.zero;
            flames.transform.localRotation = Quaternion.identity;
            // Keeps the world size near kunaiFlamesScale: an anchor with lossyScale.x 0.5 gets a
            // local scale of 0.9. Mathf.Max stops a zero scale from causing a division by zero.
            flames.transform.localScale = Vector3.one * kunaiFlamesScale / Mathf.Max(0.001f, kunai.lossyScale.x);
        }

        // An ignite burst on the target where the kunai sticks.
        private void Stuck()
        {
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData { origin = target + Vector3.up, scale = 1.5f }, false);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        private void Cut(int k)
        {
            // The feet are read before Appear moves him, so the flash and the blast sit at the
            // midpoint of the old and new positions.
            Vector3 feet = characterBody.footPosition;
            Vector3 stance = KizunaCombos.BlackKunaiCut(combo, target, forward, k);
            Afterimage.Spawn(gameObject, rim, fill, 0.5f);
            Appear(stance);
            // He faces along the direction of this blink, from where he stood to the new stance.
            facing = Kizuna.Level(stance - feet, forward);
            Face(facing);
            PlayCrossfade("FullBody, Override", cutClips[k % cutClips.Length], "Roll.playbackRate", 0.45f, 0.03f);
            Util.PlaySound(MangekyouSounds.executionCut, gameObject);
            if (MangekyouContent.executionFlashEffect)
                EffectManager.SpawnEffect(MangekyouContent.executionFlashEffect,
                    new EffectData { origin = (feet + stance) * 0.5f + Vector3.up * pillarLifetime, rotation = Quaternion.LookRotation(facing) }, false);
            // From here on the code runs only on the authority, so the hit is applied once; the
            // effects and sounds above play on every instance.
            if (!isAuthority) return;
            BlastAttack hit = FinalBlast(DamageTypeCombo.GenericSpecial);
            hit.position = (feet + stance) * 0.5f + Vector3.up;
            hit.radius = combo["cutReach"];
            // Each cut deals damageStat × cutDamage. It starts from FinalBlast but replaces its
            // position and radius with the cut's own.
            hit.baseDamage = damageStat * combo["cutDamage"];
            hit.baseForce = 300f;
            KizunaMarks.Mark(hit, KizunaMarks.enton);
            KizunaMarks.Mark(hit, KizunaMarks.sharinganCrit);
            hit.Fire();
        }

        // Shunshin from the last cut to the pillar foot, on his side.
        private void ToEnd()
        {
            Afterimage.Spawn(gameObject, rim, fill, 0.4f);
            // Frame gets the end side with its sign flipped and endBefore as a negative offset
            // along the forward axis.
            Vector3 feet = Appear(Frame(-combo["endSide"], -combo["endBefore"], 0f));
            ShunshinBurst(feet);
            // Turns him to the opposite of the combo's forward for the sheathe.
            facing = -forward;
            Face(facing);
            PlayCrossfade("FullBody, Override", "KizunaSheathe", "Roll.playbackRate", 0.55f, 0.05f);
            Util.PlaySound(MangekyouSounds.executionBlink, gameObject);
        }

        // The kunai flames go out and a stretched column of black flames stands over the target for a moment.
        private void Pillar()
        {
            // The kunai flames are removed here; OnExit removes them again in case the state ends
            // before the pillar.
            if (flames) Object.Destroy(flames);
            if (TakaKizuna.entonCatchEffect)
                EffectManager.SpawnEffect(TakaKizuna.entonCatchEffect, new EffectData { origin = target + Vector3.up * 1.5f, scale = 3f }, false);
            if (TakaKizuna.blackFlamesPrefab)
            {
                GameObject bolt = Object.Instantiate(TakaKizuna.blackFlamesPrefab, target + Vector3.up * 2f, Quaternion.identity);
                // Non-uniform scale, taller on y than on x and z, so the flames stretch into a
                // column.
                bolt.transform.localScale = new Vector3(2.7f, 7.2f, 2.7f);
                Object.Destroy(bolt, pillarLifetime);
            }
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        // The final blast, with ground and ignite effects scaled to the combo radius and a screen shake.
        private void Burst()
        {
            if (isAuthority)
            {
                BlastAttack burn = FinalBlast(DamageTypeCombo.GenericSpecial);
                burn.baseForce = 700f;
                KizunaMarks.Mark(burn, KizunaMarks.enton);
                KizunaMarks.Mark(burn, KizunaMarks.sharinganCrit);
                burn.Fire();
            }
            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = target, rotation = Quaternion.identity, scale = combo.radius * 0.6f }, false);
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,
                    new EffectData { origin = target + Vector3.up, scale = combo.radius * 0.35f }, false);
            // Camera shake at the target for 0.5 s, reaching out to four times the combo radius.
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 4f, frequency = 26f, cycleOffset = 0 },
                0.5f, combo.radius * 4f, true);
        }

        public override void OnExit()
        {
            // Removes flames that are still up if the state ends before Pillar.
            if (flames) Object.Destroy(flames);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }
}
