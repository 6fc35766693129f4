// Stand-in for the game (RoR2): the character master (spawns and owns a body), minion ownership, death behaviour, death rewards, stun on hurt.
using System;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterMaster : NetworkBehaviour
    {
        public GameObject bodyPrefab;
        [SerializeField] TeamIndex _teamIndex = TeamIndex.None;
        public TeamIndex teamIndex { get => _teamIndex; set { _teamIndex = value; var b = GetBody(); if (b && b.teamComponent) b.teamComponent.teamIndex = value; } }
        public bool lostBodyToDeath;
        public readonly Loadout loadout = new Loadout();
        public GameObject bodyInstanceObject { get; private set; }
        public event Action<CharacterBody> onBodyStart, onBodyDeath;
        public Inventory inventory => GetComponent<Inventory>();
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstanceObject;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            if (!inventory) gameObject.AddComponent<Inventory>();
            // The body is only instantiated here; the game spawns it over the network and refuses
            // the call when no server is active.
            var go = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            var body = go.GetComponent<CharacterBody>();
            body.masterObject = gameObject;
            body.skinIndex = loadout.bodyLoadoutManager.GetSkinIndex(body.bodyIndex);
            var team = go.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            bodyInstanceObject = go;
            if (body.skillLocator) body.skillLocator.ApplyLoadoutServer(loadout, body.bodyIndex);
            lostBodyToDeath = false;
            body.OnInventoryChanged();
            onBodyStart?.Invoke(body);
            return body;
        }
        public void OnBodyDeath(CharacterBody body)
        {
            lostBodyToDeath = true;
            onBodyDeath?.Invoke(body);
        }
    }

    public class MinionOwnership : NetworkBehaviour
    {
        /// <summary>
        /// Nothing in the stub sets this, so it stays null; the game sets it when a minion is given
        /// an owner.
        /// </summary>
        public CharacterMaster ownerMaster { get; private set; }
    }

    // Puts the body's death state on its state machine and quiets the others.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public void OnDeath()
        {
            var machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine && deathState.stateType != null) machine.SetNextState(EntityStateCatalog.InstantiateState(deathState.stateType));
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }

    public class DeathRewards : MonoBehaviour
    {
        public uint goldReward, expReward;
        public PickupDropTable bossDropTable;
    }

    public class SetStateOnHurt : NetworkBehaviour, IOnTakeDamageServerReceiver
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeHitStunned = true, canBeStunned = true, canBeFrozen = true;
        public float lastStunDuration { get; private set; }

        EntityStateMachine Target => targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
        public void SetStun(float duration)
        {
            if (!canBeStunned || duration <= 0f) return;
            var m = Target;
            lastStunDuration = duration;
            if (m) m.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain);
            foreach (var i in idleStateMachine) if (i) i.SetNextState(new Idle());
        }
        public void OnTakeDamageServer(DamageReport report)
        {
            if (report.damageInfo.rejected || !report.victim || !report.victim.alive) return;
            var t = report.damageInfo.damageType.damageType;
            // Only these two flags act here, and shock uses the stun state; the game has its own
            // shock state and also hit-stuns and freezes.
            if ((t & DamageType.Stun1s) != 0) SetStun(1f);
            else if ((t & DamageType.Shock5s) != 0) SetStun(5f);
        }
    }
}
