/*
 * Stages a bond part in which the character appears beside and behind the target, names the
 * Mangekyou eye, lights black flames on the partner's blade, then burns two diagonal bands across
 * the target before a final pillar burst. The beats come from combo keys checked each FixedUpdate.
 * The two bands are tracked in cut so each fires once. onBlade holds the blade flames from Ignite
 * until stakes or OnExit destroys them. Damage blasts fire on the authority only, while effects
 * and sounds play everywhere.
 */
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    public class KagutsuchiBladeTaka : KizunaPart
    {
        const float flareAfter = 0.3f;        // eye name to kindling, whoever starts
        const int cutFlames = 5;              // stepping-stone flames along a cut
        const float pillarFlames = 4.5f;
        const float pillarLifetime = 1f;      // how long the pillar holds before bursting

        static readonly Vector3 bladeFlames = new Vector3(0.9f, 4.4f, 0.9f);   // the partner's blade, lit up
        static readonly Color rim = new Color(1.6f, 0.2f, 0.25f, 1f);
        static readonly Color fill = new Color(0.15f, 0f, 0.02f, 0.4f);

        /// <summary>
        /// One flag per slash. Cut sets it, so the time check, which stays true afterwards, fires
        /// each band once.
        /// </summary>
        readonly bool[] cut = new bool[2];
        /// <summary>
        /// Flames spawned on the partner's blade by Ignite. They are destroyed at stakes or in
        /// OnExit, whichever runs first.
        /// </summary>
        GameObject onBlade;
        /// <summary>
        /// Guards the eye flash that comes flareAfter past eye, so it plays once.
        /// </summary>
        bool flared;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            Afterimage.Spawn(gameObject, rim, fill, 0.45f);

            // The frame point is pushed back by standDistance plus takaBack, placing this part
            // further out than standDistance alone.
            Vector3 at = Appear(Frame(combo["takaSide"], -(combo["standDistance"] + combo["takaBack"])));

            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect, new EffectData
                {
                    origin = at + Vector3.up,
                    rotation = Quaternion.LookRotation(Vector3.down)
                }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);

            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.45f, 0.03f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            Hold();
            Face(forward);

            // kindling and Eye name
            if (Passed("eye"))
            {
                // The awaken clip runs from eye until 0.4 past ignite; eye 0.5 and ignite 1.2 give
                // 1.1.
                PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", combo["ignite"] - combo["eye"] + 0.4f, 0.08f);
                SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);   // Mangekyou while the blade lives
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            }
            if (!flared && fixedAge >= combo["eye"] + flareAfter)
            {
                flared = true;

                Transform eye = FindModelChild("EyePoint");
                if (eye && SasukeAssets.mangekyouFlashPrefab)
                    Destroy(Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
                Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
            }

            if (Passed("ignite")) Ignite();

            // Slash k burns cutDelay after its own key: slash1 for k = 0 and slash2 for k = 1.
            for (int k = 0; k < 2; k++)
                if (!cut[k] && fixedAge >= combo[k == 0 ? "slash1" : "slash2"] + combo["cutDelay"])
                    Cut(k);

            if (Passed("stakes"))
            {
                // The blade flames end here. OnExit repeats the check in case this beat is never
                // reached.
                if (onBlade) Destroy(onBlade);
                Catch(target + Vector3.up * 2f, 3f);
                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            }

            if (Passed("burst")) Burst();
        }

        void Ignite()
        {
            // Looks up SusanooBlade on the partner, passing null when there is none. Without an
            // anchor, the flames go 3 up from PartnerCore, which is given this body's core
            // position.
            Transform anchor = Kizuna.Anchor(partner ? partner.gameObject : null, "SusanooBlade");
            Vector3 at = anchor ? anchor.position : PartnerCore(characterBody.corePosition) + Vector3.up * 3f;

            Catch(at, 2.4f);

            // black flames on the blade
            if (TakaKizuna.blackFlamesPrefab)
            {
                onBlade = Instantiate(TakaKizuna.blackFlamesPrefab, at, Quaternion.identity);
                // Scales the black flames to 0.9 × 4.4 × 0.9 so they run tall along the blade.
                onBlade.transform.localScale = bladeFlames;
            }

            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);

            // The full-body layer clears over flareAfter while the gesture layer takes the held
            // pose.
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.15f);
        }

        void Cut(int i)
        {
            cut[i] = true;

            // the band, stepped onto foot by foot, every flame landing where it sits
            Vector3 along = (right * (i == 0 ? -1f : 1f) + forward * 0.45f).normalized;
            // The band runs along right, negated for the first cut, tilted 0.45 toward forward. d
            // is -1, -0.5, 0, 0.5 and 1 for the five flames, so with cutRadius 4 they sit at -3.4,
            // -1.7, 0, 1.7 and 3.4 along the band through target. Each spot is set by
            // Kizuna.Ground and lifted 1 up.
            for (int k = 0; k < cutFlames; k++)
            {
                float d = (k - (cutFlames - 1) / 2f) / ((cutFlames - 1) / 2f);

                Vector3 spot = Kizuna.Ground(target + along * (d * combo["cutRadius"] * 0.85f), 3f, 6f);
                Catch(spot + Vector3.up, 2.2f);
            }

            if (MangekyouForm.MangekyouContent.executionFlashEffect)
                EffectManager.SpawnEffect(MangekyouForm.MangekyouContent.executionFlashEffect, new EffectData
                {
                    origin = target + Vector3.up * 1.1f,
                    rotation = Quaternion.LookRotation(along)
                }, false);

            // The ground scorch spawns only on the first cut.
            if (i == 0 && SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData
                {
                    origin = target,
                    rotation = Quaternion.identity,
                    scale = combo["cutRadius"] * 0.7f
                }, false);

            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);

            // Everything above runs on every instance; the damage below runs only on the
            // authority.
            if (!isAuthority) return;
            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.radius = combo["cutRadius"];
            blast.baseDamage = damageStat * combo["flameDamage"];
            // The band blast spans cutRadius, scales damage by flameDamage and pushes with no
            // force.
            blast.baseForce = 0f;

            KizunaMarks.Mark(blast, KizunaMarks.enton);
            KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
            blast.Fire();
        }

        void Burst()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);

            if (isAuthority)
            {
                BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
                blast.baseForce = 900f;

                KizunaMarks.Mark(blast, KizunaMarks.enton);
                KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
                blast.Fire();
            }

            if (TakaKizuna.blackFlamesPrefab)
            {
                // The pillar is 2.7 wide and 7.2 tall, 2 above target, and is removed after
                // pillarLifetime.
                GameObject pillar = Instantiate(TakaKizuna.blackFlamesPrefab, target + Vector3.up * 2f, Quaternion.identity);
                pillar.transform.localScale = new Vector3(2.7f, 7.2f, 2.7f);
                Destroy(pillar, pillarLifetime);
            }

            Catch(target + Vector3.up * 1.5f, combo.radius * 0.35f);

            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData
                {
                    origin = target,
                    rotation = Quaternion.identity,
                    scale = combo.radius * 0.6f
                }, false);

            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            Util.PlaySound(SasukeSounds.susanooForm, gameObject);
        }

        // bling where each flame fell
        static void Catch(Vector3 at, float scale)
        {
            // Prefers entonCatchEffect and falls back to amaterasuIgniteEffect; if neither is set,
            // nothing spawns.
            GameObject prefab = TakaKizuna.entonCatchEffect ? TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (prefab)
                EffectManager.SpawnEffect(prefab, new EffectData { origin = at, scale = scale }, false);
        }

        public override void OnExit()
        {
            // Removes the blade flames if the part ends before stakes.
            if (onBlade) Destroy(onBlade);

            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);

            base.OnExit();
        }
    }
}
