/*
 * Applies Amaterasu flames to a list of hurt boxes, and optionally to a ground point, then waits a
 * set time before returning to the main state. The damage side runs only on the server, in
 * OnEnter. Crit, wait time, ground point and targets are carried through OnSerialize/OnDeserialize
 * so every copy holds the same values.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class AmaterasuIgnite : BaseSkillState
    {
        public bool hasGround;
        public Vector3 groundPoint;
        public bool crit;
        public float remaining;

        public readonly System.Collections.Generic.List<HurtBoxReference> targets = new System.Collections.Generic.List<HurtBoxReference>();

        public override void OnEnter()
        {
            base.OnEnter();
            if (!NetworkServer.active) return;

            // done collects each health component that Ignite returned true for, and it is passed
            // to every later Ignite call. As a result, several hurt boxes of one body are all
            // checked against the same set.
            var done = new System.Collections.Generic.HashSet<HealthComponent>();
            foreach (var reference in targets)
            {
                GameObject hit = reference.ResolveGameObject();
                // The hurt box is only resolved while its game object still resolves; a missing
                // target is skipped.
                HurtBox box = hit ? reference.ResolveHurtBox() : null;
                if (box && box.healthComponent && AmaterasuFlames.Ignite(gameObject, box.healthComponent, crit, true, true, done, 0f))
                    done.Add(box.healthComponent);
            }
            if (hasGround) AmaterasuFlames.BurnGround(gameObject, groundPoint, crit);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, once fixedAge reaches remaining. A remaining of
            // zero or less ends it on the first tick.
            if (isAuthority && fixedAge >= remaining) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        /// <summary>
        /// The write order here must match the read order in OnDeserialize exactly.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(crit);
            writer.Write(remaining);
            writer.Write(hasGround);
            writer.Write(groundPoint);
            writer.Write(targets.Count);
            foreach (var reference in targets) reference.Write(writer);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            crit = reader.ReadBoolean();
            remaining = reader.ReadSingle();
            hasGround = reader.ReadBoolean();
            groundPoint = reader.ReadVector3();
            int count = reader.ReadInt32();
            // Clearing first keeps a repeated deserialization from appending duplicate references.
            targets.Clear();
            for (int i = 0; i < count; i++)
            {
                HurtBoxReference reference = new HurtBoxReference();
                reference.Read(reader);
                targets.Add(reference);
            }
        }
    }
}
