/*
 * Fires one or two drawn arrows along a flat line toward the target; the number is fixed on entry
 * from his health fraction. Draw records when the draw started and how long it lasts, aims, and
 * shows a strip warning on the server. FixedUpdate calls Loose once that time has passed, while
 * Update feeds the draw progress to the Susanoo look each frame. Loose schedules the strike on the
 * server a tenth of a second later, then either begins a second, shorter draw or begins a
 * one-second rest, after which the authority returns to main.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // A drawn Susanoo arrow along a line toward the target — one shot, two once he is at half
    // health or below; the shot strikes the strip it passes.
    public class BossSusArrow : BossState
    {
        /// <summary>
        /// count is the number of shots for this cast; shot is how many have been loosed so far.
        /// </summary>
        int count, shot;
        /// <summary>
        /// drawAt is reused: it holds the start of the current draw, and after the last shot the
        /// start of the rest.
        /// </summary>
        float drawAt, drawTime;
        bool drawing, resting;
        Vector3 way;

        public override void OnEnter()
        {
            base.OnEnter();
            var health = base.healthComponent;
            // A missing health component or zero full health counts as full health. For example,
            // 400 of 1000 gives 0.4, which means two shots.
            var hp = health && health.fullHealth > 0 ? health.health / health.fullHealth : 1f;
            count = hp <= 0.5f ? 2 : 1;
            Draw(1.2f);
        }

        void Draw(float time)
        {
            drawing = true; drawAt = fixedAge; drawTime = time;
            var to = TargetBody;
            way = to ? BossStrike.Flat(to.footPosition - characterBody.footPosition) : Forward;
            // If the target is missing or within half a unit horizontally (squared length 0.25 or
            // less), he keeps his current forward instead of normalizing a near-zero vector.
            way = way.sqrMagnitude > 0.25f ? way.normalized : Forward;
            Face(characterBody.footPosition + way);
            Play("SusBowRaise", time, 0.05f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.bowDraw, gameObject);
            // The warning strip matches the later hit: 70 long, 1.8 wide, and shown for the length
            // of the draw.
            if (NetworkServer.active) BossVfx.Warn(BossVfx.Shape.Strip, characterBody.footPosition, way, 70f, time, BossVfx.violet, 1.8f);
        }

        public override void Update()
        {
            base.Update();
            var look = SusanooLook.Of(characterBody);
            // Progress runs from 0 to 1 over the draw. The Max keeps a zero draw time from
            // dividing by zero, and outside a draw the arrow is shown unnocked.
            if (look) look.Nock(drawing ? Mathf.Clamp01((age - drawAt) / Mathf.Max(0.05f, drawTime)) : 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (drawing && fixedAge - drawAt >= drawTime) Loose();
            // The rest is measured from the last loose, because Loose resets drawAt when it starts
            // resting.
            if (resting && base.isAuthority && fixedAge - drawAt >= 1.0f) outer.SetNextStateToMain();
        }

        void Loose()
        {
            drawing = false; shot++;
            Play("SusBowShoot", 0.6f, 0.03f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.arrow, gameObject);
            // The voice line plays on the first shot only, not again on the second.
            if (shot == 1) Say(SasukeVoiceLines.SusanooJutsu);
            var look = SusanooLook.Of(characterBody);
            if (look) { look.Nock(0f); look.HideArrow(0.6f); }
            if (NetworkServer.active)
            {
                // The origin, start and direction are copied to locals so the delayed strike uses
                // this shot's line. The field way would already be changed by a second Draw before
                // the 0.1 s delay ends.
                var from = SusanooLook.ArrowPoint(characterBody, way);
                var to = from + way * 70f;
                BossVfx.Fly(BossVfx.Look.Arrow, from, to, 0.25f, 8f, 0f);
                var self = characterBody;
                var start = characterBody.footPosition;
                var line = way;
                BossStrike.After(0.1f, () => {
                    // If he has been destroyed during the delay, the strike is dropped.
                    if (!self) return;
                    BossStrike.Hit(self, body => BossStrike.InStrip(start, line, 70f, 1.8f, body, 12f),
                        7f, body => line * 2200f + Vector3.up * 600f, DamageTypeCombo.GenericSpecial);
                });
            }
            // The second draw takes 0.8 s, against 1.2 s for the first.
            if (shot < count) Draw(0.8f);
            else { resting = true; drawAt = fixedAge; }
        }

        public override void OnExit()
        {
            var look = SusanooLook.Of(characterBody);
            // Resets the nock in case the state is left mid-draw.
            if (look) look.Nock(0f);
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
