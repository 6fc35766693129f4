/*
 * The gaze runs as two states in sequence. GenjutsuGaze waits a short lead-in on the authority,
 * then fills a GenjutsuApply with up to six hurt-box references: the crosshair target first, then
 * marked bodies from AmaterasuAim. It also passes on how much of a 0.3 s total is left.
 * GenjutsuApply carries that list across the network through its serializer. On the server it
 * applies ServerGenjutsu to each target that still resolves and takes the gauge cost once. The
 * authority returns to the main state when the remaining time runs out.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    /// <summary>
    /// The gaze's wind-up: after a short lead-in the authority picks its targets and hands
    /// them to <see cref="GenjutsuApply"/>.
    /// </summary>
    public class GenjutsuGaze : BaseSkillState, IFormState
    {
        /// <summary>
        /// Latches once the targets are picked, so the apply state is only handed over once even
        /// though FixedUpdate keeps running until the state machine switches.
        /// </summary>
        private bool cast;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(MangekyouSounds.genjutsu, gameObject);
            StartAimMode(0.6f);
            var eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.mangekyouFlashPrefab)
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority picks targets and changes state, and not before 0.12 s into the
            // gaze.
            if (!isAuthority || cast || fixedAge < 0.12f)
                return;
            cast = true;
            // The two states are meant to total about 0.3 s, so the apply state gets whatever is
            // left, floored at 0.05 s. Casting at fixedAge 0.14 gives 0.16 s; a late tick at 0.27
            // still gets 0.05 s.
            GenjutsuApply apply = new GenjutsuApply
            {
                remaining = Mathf.Max(.05f, 0.3f - fixedAge)
            };
            PickTargets(apply.targets);
            outer.SetNextState(apply);
        }

        // The target under the crosshair first, then marked bodies in sight, up to six.
        private void PickTargets(List<HurtBoxReference> targets)
        {
            Ray aim = GetAimRay();
            TeamIndex team = GetTeam();
            // Holds health components already picked. It starts with the crosshair target's and is
            // passed into MarkedInSight.
            HashSet<HealthComponent> taken = new HashSet<HealthComponent>();
            var hovered = AmaterasuAim.AtCrosshair(aim, team, healthComponent,
                30f, out bool _, out Vector3 _);
            if (hovered)
            {
                targets.Add(HurtBoxReference.FromHurtBox(hovered));
                taken.Add(hovered.healthComponent);
            }
            foreach (CharacterBody body in AmaterasuAim.MarkedInSight(aim, team,
                30f, 70f, false, taken))
            {
                // The cap is checked before each add, so the crosshair target counts toward the
                // six. The loop stops as soon as six are held.
                if (targets.Count >= 6) return;
                targets.Add(HurtBoxReference.FromHurtBox(body.mainHurtBox));
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Applies the gaze on the server to every picked target and takes its cost off the
    /// form's gauge, then returns to the main state.
    /// </summary>
    public class GenjutsuApply : BaseSkillState, IFormState
    {
        /// <summary>
        /// Seconds this state lasts before returning to main. It is set by GenjutsuGaze and
        /// serialized so receiving copies time out the same way.
        /// </summary>
        public float remaining;

        /// <summary>
        /// Filled by GenjutsuGaze before SetNextState, and rebuilt from the stream on receiving
        /// copies.
        /// </summary>
        public readonly List<HurtBoxReference> targets = new List<HurtBoxReference>();

        public override void OnEnter()
        {
            base.OnEnter();
            // Effects and the gauge cost are server-only. Other copies just run the state's timer.
            if (!NetworkServer.active)
                return;
            foreach (HurtBoxReference reference in targets)
            {
                // A reference whose object no longer resolves gives null and is skipped, as is a
                // hurt box without a health component.
                var hurt = !reference.ResolveGameObject() ? null : reference.ResolveHurtBox();
                if (hurt && hurt.healthComponent)
                    MangekyouContent.ServerGenjutsu(characterBody, hurt.healthComponent.body);
            }

            // The gauge pays for the use, not per target.
            FormGauge.Add(characterBody, -10f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority leaves the state, once fixedAge passes the carried remaining
            // time.
            if (isAuthority && fixedAge >= remaining)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Order is remaining, count, then each reference. OnDeserialize reads in exactly this
            // order, so the two must change together.
            writer.Write(remaining);
            writer.Write(targets.Count);
            foreach (HurtBoxReference reference in targets)
                reference.Write(writer);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            remaining = reader.ReadSingle();
            int count = reader.ReadInt32();
            // Cleared first so a reused instance doesn't keep entries from an earlier read.
            targets.Clear();
            for (int i = 0; i < count; i++)
            {
                HurtBoxReference reference = default(HurtBoxReference);
                reference.Read(reader);
                targets.Add(reference);
            }
        }
    }
}
