/*
 * Runs a timed grab through three one-shot steps driven by fixedAge: Aim at 0.3 s, Grab at 0.8 s
 * and Slam at 1.7 s, each guarded by its own flag. The authority returns to main at 2.9 s. Aim
 * fixes the flat direction and shows the warning strip and the arm. Grab hits that strip, stores
 * every body it accepted in caught, and notes his health. Slam compares his health with that note
 * and, unless he lost enough in between, hits the bodies still held plus anyone near the slam
 * point.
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
    // The rival's giant Susanoo hand: it aims along his front strip toward the target, grabs
    // whatever is on that strip, pulls it toward him and lifts it, then slams it down in front of
    // him with a burst. Hit hard enough while he lifts, and he lets go instead.
    public class BossSusHand : BossState
    {
        /// <summary>
        /// reach and width shape both the warning strip and the grab strip. lift and slam are the
        /// upward and downward knock forces, and putDown is the radius of the circle around the
        /// slam point.
        /// </summary>
        const float
            reach = 26f, width = 3f, lift = 3200f, slam = 2400f, putDown = 5f;
        bool aimed, grabbed, slammed;
        Vector3 way;
        float lifeAtLift;
        readonly List<CharacterBody> caught = new();

        public override void OnEnter()
        {
            base.OnEnter();
            Play("SusGrab", 2.5f, 0.06f, "BufferEmpty");
            Say(SasukeVoiceLines.SusanooGrab);
            Util.PlaySound(SusanooSounds.rise, gameObject);
            way = Forward;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!aimed && fixedAge >= 0.3f) Aim();
            if (!grabbed && fixedAge >= 0.8f) Grab();
            if (!slammed && fixedAge >= 1.7f) Slam();
            if (base.isAuthority && fixedAge >= 2.9f) outer.SetNextStateToMain();
        }

        void Aim()
        {
            aimed = true;
            var to = TargetBody;
            var d = to ? BossStrike.Flat(to.footPosition - characterBody.footPosition) : Forward;
            // If the target is missing or within half a unit horizontally, the aim falls back to
            // his current forward.
            way = d.sqrMagnitude > 0.25f ? d.normalized : Forward;
            Face(characterBody.footPosition + way);
            if (!NetworkServer.active) return;
            BossVfx.Warn(BossVfx.Shape.Strip, characterBody.footPosition, way, reach, 0.5f, BossVfx.violet, 6f);
            BossVfx.Arm(gameObject, way, true, reach, 0.5f, 0.4f);
        }

        void Grab()
        {
            grabbed = true;
            Util.PlaySound(SusanooSounds.grab, gameObject);
            if (!NetworkServer.active) return;
            // A health snapshot taken at grab time; Slam reads it to decide whether he lets go.
            lifeAtLift = characterBody.healthComponent.health;
            var from = characterBody.footPosition;
            var line = way;
            BossStrike.Hit(characterBody, body => {
                var hit = BossStrike.InStrip(from, line, reach, width, body, 8f);
                if (hit) caught.Add(body);
                return hit;
            }, 4f, body => -line * 800f + Vector3.up * lift, DamageTypeCombo.GenericSpecial);
            // The catch effect appears at the first body caught, only when something was caught.
            if (caught.Count > 0 && SusanooContent.catchEffect)
                EffectManager.SpawnEffect(SusanooContent.catchEffect,
                    new EffectData { origin = caught[0].corePosition, scale = 3f }, true);
        }

        void Slam()
        {
            slammed = true;
            if (!NetworkServer.active) return;
            var health = base.healthComponent;
            // a hand struck for 2% of his full health or more while it lifted lets go
            var wasHit = health && lifeAtLift - health.health >= health.fullHealth * 0.02f;
            // Drops destroyed or dead bodies, so a grab whose targets all died does nothing.
            caught.RemoveAll(body => !body || !body.healthComponent || !body.healthComponent.alive);
            if (caught.Count == 0) return;
            // Letting go skips the whole slam: no sound, no hit, no effect.
            if (wasHit) { Log.Info("the Taka rival's Susanoo hand lets go (struck while it lifted)"); return; }

            Util.PlaySound(SusanooSounds.slam, gameObject);
            // The slam point is 8 units ahead of his current facing, placed on the ground.
            var at = BossStrike.Ground(characterBody.footPosition + Forward * 8f, 4f, 10f);
            var victims = new HashSet<CharacterBody>(caught);
            // The filter accepts every held body wherever it now is, plus anyone inside the
            // putDown circle. The HashSet makes each membership check cheap.
            BossStrike.Hit(characterBody, body => victims.Contains(body) || BossStrike.InCircle(at, putDown, body, 6f, 4f), 2f,
                body => Vector3.down * slam, DamageTypeCombo.GenericSpecial);
            if (SusanooContent.burstEffect)
                EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData { origin = at, scale = 5f }, true);
            BossStrike.Shake(at, 3f, 0.4f, 60f);
        }

        public override void OnExit() { Release(0.2f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
