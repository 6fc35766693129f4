// Stand-in for KizunaMod's bond part: the entity state one partner runs during a combo.
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KizunaMod
{
    public class KizunaPart : BaseState
    {
        public string comboName;
        public CharacterBody partner;
        // The foe's feet, and the combo's frame: forward toward the foe, right across it.
        public Vector3 target, forward;
        readonly HashSet<string> passed = new HashSet<string>();

        public KizunaCombo combo => KizunaCombos.Get(comboName);
        public Vector3 right => Vector3.Cross(Vector3.up, forward).normalized;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null && isAuthority) outer.SetNextStateToMain();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && (combo == null || fixedAge >= combo.duration)) outer.SetNextStateToMain();
        }

        // A point of the combo's frame around the foe.
        public Vector3 Frame(float side, float along, float up = 0) => target + right * side + forward * along + Vector3.up * up;

        // Puts the body's feet on the ground at a point; returns where they stand.
        public Vector3 Appear(Vector3 at)
        {
            at = Kizuna.Ground(at, 4f, 8f);
            Vector3 offset = transform.position - characterBody.footPosition;
            if (characterMotor) characterMotor.Motor.SetPosition(at + offset, true);
            else transform.position = at + offset;
            Hold();
            return at;
        }

        public void Hold()
        {
            if (characterMotor) characterMotor.velocity = Vector3.zero;
        }

        public void Face(Vector3 direction)
        {
            if (characterDirection) characterDirection.forward = Kizuna.Level(direction, forward);
        }

        // True once, on the step when fixedAge reaches the combo's time for the key.
        public bool Passed(string key) => combo != null && fixedAge >= combo[key] && passed.Add(key);

        public Vector3 PartnerCore(Vector3 fallback) => partner ? partner.corePosition : fallback;

        // The combo's blast on the foe: its radius, its damage share of this body's damage.
        public BlastAttack FinalBlast(DamageTypeCombo damageType) => new BlastAttack
        {
            attacker = gameObject,
            inflictor = gameObject,
            teamIndex = characterBody.teamComponent ? characterBody.teamComponent.teamIndex : TeamIndex.Player,
            position = target + Vector3.up,
            radius = combo.radius,
            baseDamage = damageStat * combo["damage"],
            crit = RollCrit(),
            procCoefficient = 1f,
            damageType = damageType,
            falloffModel = BlastAttack.FalloffModel.None,
        };

        protected static GameObject Instantiate(GameObject prefab, Vector3 at, Quaternion rotation, Transform parent) => Object.Instantiate(prefab, at, rotation, parent);

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(comboName ?? "");
            writer.Write(partner ? partner.gameObject : null);
            writer.Write(target);
            writer.Write(forward);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            comboName = reader.ReadString();
            var other = reader.ReadGameObject();
            partner = other ? other.GetComponent<CharacterBody>() : null;
            target = reader.ReadVector3();
            forward = reader.ReadVector3();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
