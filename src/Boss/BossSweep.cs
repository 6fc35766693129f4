/*
 * Warns a 30-unit sector for 1.2 s. From 1.2 s to 3.7 s, a 30-long strip turns from -60° to +60°
 * about his entry facing; each tick the server hits and burns whoever is in it and lights grass
 * along it. The state ends at 4.9 s. origin and facing are fixed in OnEnter so the warning, the
 * visual sweep and the hits share one arc.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Orbs;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Amaterasu sweep: after a warning, a wall of black flame turns across a 120° arc in front
    // of him, burning whoever it crosses and setting the ground along it alight.
    public class BossSweep : BossState
    {
        /// <summary>
        /// Passed to every Hit call and kept for the whole state rather than rebuilt each tick.
        /// </summary>
        readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        Vector3 origin, facing;
        bool sweeping;
        /// <summary>
        /// Starts at 0, so grass is lit on the first sweeping tick.
        /// </summary>
        float nextGrass;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody target = TargetBody;
            if (target) Face(target.footPosition);
            origin = characterBody.footPosition;
            facing = Forward;
            Release(0.1f);
            HandToEye(true);
            SharinganEyes.Mangekyou(gameObject, 4.2f);
            Say(SasukeVoiceLines.Amaterasu, true);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            if (NetworkServer.active)
                BossVfx.Warn(BossVfx.Shape.Sector, origin, facing, 30f, 1.2f, BossVfx.red, 60f, null, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            if (!sweeping && fixedAge >= 1.2f)
            {
                sweeping = true;
                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
                if (NetworkServer.active) BossVfx.Sweep(origin, facing, -60f, 60f, 30f, 2.5f);
            }

            if (sweeping && NetworkServer.active && fixedAge < 3.7f)
            {
                // Progress through the 2.5 s sweep. At fixedAge 2.45, u is 0.5 and the angle is 0,
                // straight along facing.
                float u = Mathf.Clamp01((fixedAge - 1.2f) / 2.5f);
                Vector3 here = Quaternion.AngleAxis(Mathf.Lerp(-60f, 60f, u), Vector3.up) * facing;
                List<CharacterBody> caught = new List<CharacterBody>();
                BossStrike.Hit(characterBody,
                    body => {
                        bool on = BossStrike.InStrip(origin, here, 30f, 1.5f, body, 8f);
                        if (on) caught.Add(body);
                        return on;
                    },
                    2.2f, body => Vector3.up * 700f, RoR2.DamageTypeCombo.GenericSpecial, 1f,
                    struck, null);
                // Only bodies the filter accepted on this tick are burnt.
                foreach (CharacterBody body in caught) BossStrike.Burn(characterBody, body, 4f, 0.6f);
                if (fixedAge >= nextGrass)
                {
                    // Grass is lit at most every 0.25 s, along the line from 4 to 30 units out at
                    // the current angle.
                    nextGrass = fixedAge + 0.25f;
                    BossStrike.GrassFire.IgniteLine(characterBody, origin + here * 4f, origin + here * 30f);
                }
            }

            // He holds for the 1.2 s after the sweep ends before control returns.
            if (isAuthority && fixedAge >= 4.9f) outer.SetNextStateToMain();
        }

        public override void OnExit() { HandDown(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
