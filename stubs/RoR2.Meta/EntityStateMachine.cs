// Stand-in for the game (RoR2): the entity state machine that runs the states of a body, and its network mirror.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public NetworkStateMachine networker;
        public EntityState state { get; private set; }
        public EntityState nextState;
        public bool destroying;

        /// <summary>
        /// hasAuthority here is true whenever the server is active, unlike RoR2, where it depends
        /// on whether this machine has network authority over the object.
        /// </summary>
        public bool hasAuthority => NetworkServer.active;

        private void Awake()
        {
            if (!networker) networker = GetComponent<NetworkStateMachine>();
            if (state == null) state = new Uninitialized { outer = this };
        }

        private void Start()
        {
            if (state is Uninitialized && initialStateType.stateType != null)
                SetState(EntityStateCatalog.InstantiateState(initialStateType.stateType));
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType ?? typeof(Idle)));

        public bool CanInterruptState(InterruptPriority interruptPriority) => (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool IsInMainState() => state != null && mainStateType.stateType != null && state.GetType() == mainStateType.stateType;
        public bool HasPendingState() => nextState != null;

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            if (state == null) state = new Uninitialized { outer = this };
            state.OnExit();
            state = newState;
            state.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        private void OnDestroy()
        {
            destroying = true;
            if (state != null) { state.OnExit(); state = null; }
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (var m in gameObject.GetComponents<EntityStateMachine>()) if (m.customName == customName) return m;
            return null;
        }
    }

    // The network part of a body's state machines (one machine here: nothing to send).
    public class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }

    // The list of entity state types the content packs name; states are made from their types.
    public static class EntityStateCatalog
    {
        private static readonly List<Type> types = new List<Type>();
        internal static void SetStateTypes(IEnumerable<Type> all) { types.Clear(); types.AddRange(all); }
        public static EntityState InstantiateState(Type stateType) => stateType != null ? (EntityState)Activator.CreateInstance(stateType) : null;
        public static EntityState InstantiateState(SerializableEntityStateType t) => InstantiateState(t.stateType);
    }
}
