/*
 * Whoever creates this state fills its fields, and OnSerialize and OnDeserialize carry them to
 * other peers, so a rebuilt copy gets the same crit flag, duration, ground point and target list.
 * Only the server applies flames in OnEnter, and only the authority ends the state in FixedUpdate.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // Sets the given targets and, optionally, a ground point ablaze on the server, then waits
    // out the remaining time before handing back to the main state.
    public class AmaterasuIgnite : BaseSkillState
    {
        public bool hasGround;
        public Vector3 groundPoint;
        public bool crit;
        /// <summary>
        /// Seconds to stay before returning to main. A value of zero or less ends the state on the
        /// first authority FixedUpdate.
        /// </summary>
        public float remaining;
        public readonly List<HurtBoxReference> targets = new List<HurtBoxReference>();

        public override void OnEnter()
        {
            base.OnEnter();
            if (!NetworkServer.active) return;

            // Gathers each health component that Ignite reports as lit, and every later Ignite
            // call in this loop receives the set.
            var ignited = new HashSet<HealthComponent>();
            foreach (HurtBoxReference reference in targets)
            {
                // If the referenced object no longer resolves, the hurt box is null and that
                // target is skipped.
                HurtBox hurtBox = reference.ResolveGameObject() ? reference.ResolveHurtBox() : null;
                if (hurtBox && hurtBox.healthComponent
                    && AmaterasuFlames.Ignite(gameObject, hurtBox.healthComponent, crit, true, true, ignited, 0f))
                    ignited.Add(hurtBox.healthComponent);
            }
            // The ground burn uses the same crit roll and runs after every target has been
            // handled.
            if (hasGround) AmaterasuFlames.BurnGround(gameObject, groundPoint, crit);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= remaining) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Any; }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(crit);
            writer.Write(remaining);
            writer.Write(hasGround);
            writer.Write(groundPoint);
            // The count goes ahead of the references so OnDeserialize knows how many to read. The
            // write order here must match the read order there field for field.
            writer.Write(targets.Count);
            foreach (HurtBoxReference reference in targets) reference.Write(writer);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            crit = reader.ReadBoolean();
            remaining = reader.ReadSingle();
            hasGround = reader.ReadBoolean();
            groundPoint = reader.ReadVector3();
            int count = reader.ReadInt32();
            // Clearing first means the list holds exactly the received targets, whatever it held
            // before.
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
