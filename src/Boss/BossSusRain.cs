/*
 * Spends one second drawing; then the server-side Rain schedules everything through
 * BossStrike.After. Ten small arrows are dealt out in turn among the foes, each warned and then
 * striking a ground point near that foe's feet, followed by a wider burning burst at every point.
 * Arrows are spaced 0.22 s apart and land 0.8 s after their warning. The bursts begin 0.6 s after
 * the last landing, 0.08 s apart. The authority returns to main at 2.2 s, before the later timers
 * fire, so the check on self inside each callback is what stops them once he is gone.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // The mass volley: arrows loosed into the sky, then small arrows rain down on the players' feet
    // one after another, each with a small flame; after the last one lands, every point bursts
    // wider and burns whoever stands in it.
    public class BossSusRain : BossState
    {
        /// <summary>
        /// The number of small arrows per volley.
        /// </summary>
        const int arrows = 10;

        bool loosed;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("SusVolley", 1.8f, 0.06f, "SusBowShoot");
            Say(SasukeVoiceLines.SusanooJutsu, true);
            Util.PlaySound(SusanooSounds.bowDraw, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!loosed && fixedAge >= 1.0f)
            {
                loosed = true;
                Util.PlaySound(SusanooSounds.arrow, gameObject);
                if (NetworkServer.active) Rain();
            }
            if (base.isAuthority && fixedAge >= 2.2f) outer.SetNextStateToMain();
        }

        void Rain()
        {
            var bow = SusanooLook.BowPoint(characterBody, Forward);
            BossVfx.Fly(BossVfx.Look.Arrow, bow, bow + Vector3.up * 60f, 0.4f, 8f, 0f);
            // With no foes, only the skyward arrow is shown and nothing strikes.
            var foes = TakaBossBrain.Foes(Team);
            if (foes.Count == 0) return;
            var self = characterBody;
            var subs = new List<Vector3>();
            const float perArrow = 0.22f, gap = 0.8f;
            for (var i = 0; i < arrows; i++)
            {
                // Targets are dealt out in turn. With three foes, arrows 0, 3, 6 and 9 go to the
                // first foe, so it takes four and the others three each.
                var who = foes[i % foes.Count];
                var off = UnityEngine.Random.insideUnitCircle * 5f;
                // Each point is chosen now, from the foe's position when Rain runs, up to 5 units
                // off and placed on the ground. A foe who then moves can step out of it.
                var point = BossStrike.Ground(who.footPosition + new Vector3(off.x, 0f, off.y), 6f, 30f);
                subs.Add(point);
                // Arrow i is warned at 0.4 + 0.22i s after Rain. Arrow 9 is warned at 2.38 s and
                // lands at 3.18 s.
                var t = 0.4f + i * perArrow;
                BossStrike.After(t, () => {
                    if (!self) return;
                    BossVfx.Warn(BossVfx.Shape.Circle, point, Vector3.forward, 2.4f, gap, BossVfx.violet, 0f);
                    BossVfx.Fly(BossVfx.Look.Arrow, point + Vector3.up * 45f, point, gap, 5f, 0f);
                });
                BossStrike.After(t + gap, () => { if (!self) return;
                    // The small hit covers a 1.6 radius and only pops bodies upward.
                    BossStrike.Hit(self, body => BossStrike.InCircle(point, 1.6f, body, 4f, 3f), 1.2f, _ => Vector3.up * 400f, DamageTypeCombo.GenericSpecial);
                    if (SasukeAssets.amaterasuGroundEffect)
                        EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                            new EffectData { origin = point, rotation = Quaternion.identity, scale = 1.6f }, true);
                });
            }
            // impact is the last arrow's landing time: 0.4 + 0.22 × 9 + 0.8 = 3.18 s. Burst i then
            // fires at 3.78 + 0.08i s, the last at 4.5 s.
            var impact = 0.4f + perArrow * (arrows - 1) + gap;
            for (var i = 0; i < subs.Count; i++)
            {
                // point is a fresh local on each pass, so each callback keeps its own point.
                var point = subs[i];
                BossStrike.After(impact + 0.6f + i * 0.08f, () => {
                    if (!self) return;
                    var caught = new List<CharacterBody>();
                    // The burst covers a 4 radius, much wider than the arrow. It records whom it
                    // hits so those bodies are burned, and throws them away from the point.
                    BossStrike.Hit(self, body => {
                        var hit = BossStrike.InCircle(point, 4f, body, 6f, 4f);
                        if (hit) caught.Add(body);
                        return hit;
                    }, 1.6f, BossStrike.Away(point, 1200f, 600f), DamageTypeCombo.GenericSpecial);
                    foreach (var body in caught) BossStrike.Burn(self, body, 4f, 0.4f);
                    if (SusanooContent.burstEffect)
                        EffectManager.SpawnEffect(SusanooContent.burstEffect,
                            new EffectData { origin = point, scale = 4f }, true);
                });
            }
        }

        public override void OnExit() { Release(0.2f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
