/*
 * Chooses one of two Susanoo arm attacks by the target's flat distance at entry, warns the chosen
 * shape, lands it at 1.425 s and returns to the main state at 2.85 s. origin and facing are
 * captured once in OnEnter, so the warning, the arm visual and Blow all use the same line even if
 * he turns meanwhile. Only the server adds the buff, raises the warning and deals the hit.
 */
using EntityStates;
using HG;
using On.RoR2.UI;
using On.RoR2.UI.MainMenu;
using R2API;
using RoR2;
using RoR2.Artifacts;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Susanoo arm: against a distant target a long straight slash along his facing; up close
    // a wide fan sweep that throws foes away and up instead.
    public class BossArm : BossState
    {
        bool strike,struck;
        Vector3 origin,facing;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody target=TargetBody;
            if(target)Face(target.footPosition);
            origin=characterBody.footPosition;
            facing=Forward;
            // 11.2 equals 0.8 × 14, the fan radius. A target 20 units away gets the 25-long strip,
            // and one 8 units away gets the fan.
            strike=target && BossStrike.Flat(target.footPosition-origin).magnitude>11.2f;
            Play("MangekyouAwaken",1.6500001f,0.08f);
            SharinganEyes.Mangekyou(gameObject,2.15f);
            Util.PlaySound(SasukeSounds.susanooForm,gameObject);
            if(!NetworkServer.active)return;

            characterBody.AddTimedBuff(SasukeBuffs.susanooActiveBuff,2.25f);
            if(strike)BossVfx.Warn(BossVfx.Shape.Strip,origin,facing,25f,1.2f,BossVfx.violet,5f,null,0f);
            else BossVfx.Warn(BossVfx.Shape.Sector,origin-facing,facing,14f,1.2f,BossVfx.violet,90f,null,0f);
            BossVfx.Arm(gameObject,facing,strike,strike?25f:14f,1.2f,0.45f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if(!struck && fixedAge>=1.4250001f){struck=true;Util.PlaySound(MangekyouSounds.diveLand,gameObject);if(NetworkServer.active)Blow();}
            if(isAuthority && fixedAge>=2.8500001f)outer.SetNextStateToMain();
        }

        void Blow()
        {
            Vector3 from=origin,way=facing;
            if(strike)BossStrike.Hit(characterBody,body=>BossStrike.InStrip(from,way,25f,2.5f,body,8f),
                3.8f,body=>way*2600f+Vector3.up*600f,
                RoR2.DamageTypeCombo.GenericSpecial,1f,null,null);
            else BossStrike.Hit(characterBody,body=>BossStrike.InSector(from-way*1f,way,14f,90f,body,8f),
                3f,body=>BossStrike.Flat(body.corePosition-from).normalized*2000f+Vector3.up*1800f,
                RoR2.DamageTypeCombo.GenericSpecial,1f,null,null);
            // The impact effect sits 15 units down the strip (25 × 0.6) or 7 units into the fan
            // (14 × 0.5).
            Vector3 mid=strike?from+way*25f*0.6f:from+way*14f*0.5f;
            if(MangekyouContent.waveEffect)EffectManager.SpawnEffect(MangekyouContent.waveEffect,new EffectData{origin=BossStrike.Ground(mid,4f,10f),scale=strike?6f:14f},true);
            BossStrike.Shake(mid,3f,0.4f,70f);
        }

        public override void OnExit(){Release(0.2f);base.OnExit();}
        public override InterruptPriority GetMinimumInterruptPriority()=>InterruptPriority.Death;
    }
}
