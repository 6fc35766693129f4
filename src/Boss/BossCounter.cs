/*
 * The counter is a timed state. On entry he flickers and hides, and the server picks a landing
 * spot behind the target and shows a red 60° sector warning that lasts until HitAt. At 0.25 s he
 * reappears there facing the target and starts the slash. At HitAt one cone hit lands, and the
 * authority returns to main 0.7 s later. The flags there and struck keep each step to a single
 * tick.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // the rival's counter: he vanishes, reappears behind the target on the ground and
    // answers with a Kusanagi slash in a cone.
    public class BossCounter : BossState
    {
        private Vector3 arrival;
        private bool there;
        private bool struck;
        /// <summary>
        /// Shared by the warning duration and the strike check, so the telegraph runs out as the
        /// blow lands.
        /// </summary>
        private float HitAt => 0.75f;

        public override void OnEnter()
        {
            base.OnEnter();
            Flicker(true);
            Hide(true);
            Say(SasukeVoiceLines.PerfectDodge, false);
            SharinganEyes.Mangekyou(gameObject, 1.5f);

            CharacterBody target = TargetBody;
            // Clients stop here and never set arrival; it is only used under NetworkServer.active.
            if (!NetworkServer.active) return;
            // untouchable through the parry
            characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.35f);
            if (!target)
            {
                arrival = characterBody.footPosition;
                return;
            }
            // standing clear of the blow, behind the target, on the ground
            Vector3 aim = target.characterDirection ? target.characterDirection.forward : BossStrike.Flat(target.corePosition - characterBody.corePosition);
            aim = BossStrike.Flat(aim);
            if (aim.sqrMagnitude < 0.01f) aim = BossStrike.Flat(target.corePosition - characterBody.corePosition);
            aim = aim.sqrMagnitude > 0.01f ? aim.normalized : Vector3.forward;
            // The spot is 4 m plus his radius behind the target along that aim, then grounded.
            arrival = BossStrike.Ground(target.footPosition - aim * (4f + characterBody.radius), 6f, 20f);
            // If the grounded spot sits more than 4 m above or below the target's feet, as off a
            // ledge, Short between his feet and the target's is used instead.
            if (Mathf.Abs(arrival.y - target.footPosition.y) > 4f) arrival = Short(characterBody.footPosition, target.footPosition);
            Vector3 toTarget = BossStrike.Flat(target.footPosition - arrival);
            // The apex is set 1.5 m back from arrival, matching the strike's apex 1.5 m behind his
            // core, so the drawn sector lines up with the one that hits.
            BossVfx.Warn(BossVfx.Shape.Sector, arrival - toTarget.normalized * 1.5f, toTarget, 9.5f, HitAt, BossVfx.red, 60f, null, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            if (!there && fixedAge >= 0.25f)
            {
                there = true;
                if (NetworkServer.active) PlaceFeet(arrival);
                CharacterBody target = TargetBody;
                if (target) Face(target.footPosition);
                Hide(false);
                Flicker(false);
                Play("Kusanagi4", 1.6666666f, 0.03f, "BufferEmpty");
                BladeTrail.Emit(gameObject, 0.8f, false);
            }

            if (there && !struck && fixedAge >= HitAt)
            {
                struck = true;
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
                if (NetworkServer.active)
                {
                    Vector3 apex = characterBody.corePosition - Forward * 1.5f;
                    Vector3 dir = Forward;
                    // n counts the bodies struck; the hit sound below plays only when at least one
                    // was.
                    int n = BossStrike.Hit(characterBody, body => BossStrike.InSector(apex, dir, 9.5f, 60f, body, 6f), 3f,
                        body => dir * 1600f + Vector3.up * 400f, DamageTypeCombo.GenericPrimary, 1f, null, SasukeAssets.hitSparkEffect);
                    if (n > 0) EffectManager.SimpleSoundEffect(SasukeAssets.kusanagiHitSoundEvent.index, characterBody.corePosition, true);
                }
            }

            // The state ends at 1.45 s, 0.7 s after the hit.
            if (isAuthority && fixedAge >= HitAt + 0.7f) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
