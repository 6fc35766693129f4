/*
 * Runs one Amaterasu cast as a timed state. On entry the server picks a marked foe, he faces it
 * and a circle warning is raised under it. FixedUpdate then keeps turning toward that foe, fixes
 * the strike spot at 0.8 s, fires the burst at 1.6 s and hands back to the main state at 2.4 s.
 * aim, spot and the two flags carry data between these steps. Only the server chooses spot and
 * calls Burst, the one place spot is read.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Amaterasu: he stares down one marked foe, locks the spot under them, then ignites it in a
    // burst of black flame that lifts and burns whoever stands there.
    public class BossAmaterasu : BossState
    {
        CharacterBody aim;
        Vector3 spot;
        bool locked, burst;

        public override void OnEnter()
        {
            base.OnEnter();
            // This answers one marked player: keep the current target if it is marked,
            // otherwise take the first marked foe.
            aim = TargetBody;
            if (NetworkServer.active)
            {
                // If TargetBody already has the marked buff it is kept. Otherwise the first foe in
                // MarkedFirst order that has the buff wins. When no foe has it, aim stays as
                // TargetBody, marked or not.
                bool heldByLookedAye = aim != null && aim.HasBuff(TakaBoss.markedBuff);
                if (!heldByLookedAye)
                    foreach (CharacterBody foe in TakaBossBrain.MarkedFirst(Team))
                        if (foe.HasBuff(TakaBoss.markedBuff)) { aim = foe; break; }
            }
            if (aim) Face(aim.footPosition);
            Release(0.1f);
            HandToEye(true);
            SharinganEyes.Mangekyou(gameObject, 2.2f);
            Say(SasukeVoiceLines.Amaterasu, true);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            // The 1.6 and 0.8 passed here equal the burst and lock times used in FixedUpdate, and
            // the radius 6 matches the circle tested in Burst.
            if (NetworkServer.active && aim) BossVfx.Warn(BossVfx.Shape.Circle, aim.footPosition, Forward, 6f, 1.6f, BossVfx.red, 0f, aim.gameObject, 0.8f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (aim && !burst) Turn(aim.footPosition, 90f * Time.fixedDeltaTime);   // follows the target until the burst

            if (NetworkServer.active && !locked && fixedAge >= 0.8f)   // the spot is decided before the fire is
            {
                locked = true;
                // With no target the spot falls 15 units ahead of his feet. Because the spot is
                // set once, a foe who moves after 0.8 s still leaves the flame where the warning
                // was.
                spot = aim ? BossStrike.Ground(aim.footPosition, 2f, 40f) : characterBody.footPosition + Forward * 15f;
            }
            if (!burst && fixedAge >= 1.6f)
            {
                burst = true;
                HandDown();
                if (NetworkServer.active) Burst();
            }
            if (isAuthority && fixedAge >= 2.4f) outer.SetNextStateToMain();
        }

        void Burst()
        {
            CharacterBody self=characterBody;
            Vector3 at=spot;
            List<CharacterBody> burnt=new List<CharacterBody>();
            // The filter records each body it accepts, so the burns below reach only bodies inside
            // the 6-unit circle at the locked spot.
            BossStrike.Hit(self,body=>{
                bool on=BossStrike.InCircle(at,6f,body,8f,4f);
                if(on)burnt.Add(body);
                return on;
            },3f,body=>Vector3.up*600f,
                RoR2.DamageTypeCombo.GenericSpecial,1f,null,null);
            foreach(CharacterBody body in burnt)BossStrike.Burn(self,body,4f,0.6f);
            if(SasukeAssets.amaterasuIgniteEffect)EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,new EffectData{origin=at,scale=6f},true);
            EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index,at,true);
            BossStrike.Shake(at,2.5f,0.4f,60f);
            BossStrike.Patch(self,at);
            BossStrike.GrassFire.Ignite(self,at);
        }

        public override void OnExit() { HandDown(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
