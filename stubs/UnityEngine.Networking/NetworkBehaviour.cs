// Stand-in for Unity's networking layer (UnityEngine.Networking): NetworkBehaviour/NetworkIdentity on one machine that is server, client and local player at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class NetworkBehaviour : MonoBehaviour
    {
        public bool hasAuthority => true;
        public bool isLocalPlayer => true;
        public bool localPlayerAuthority => true;
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity ? netIdentity.netId : NetworkServer.IdOf(gameObject);
        public uint syncVarDirtyBits { get; private set; }
        protected bool syncVarHookGuard { get; set; }
        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit) { if (!EqualityComparer<T>.Default.Equals(value, fieldValue)) { SetDirtyBit(dirtyBit); fieldValue = value; } }
        protected void SetSyncVarGameObject(GameObject newGameObject, ref GameObject gameObjectField, uint dirtyBit, ref NetworkInstanceId netIdField)
        { if (newGameObject != gameObjectField) { SetDirtyBit(dirtyBit); gameObjectField = newGameObject; netIdField = NetworkServer.IdOf(newGameObject); } }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnNetworkDestroy() { }
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName) { }
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName) { }
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { }
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { }
    }

    public partial class NetworkIdentity : MonoBehaviour
    {
        NetworkInstanceId id;
        public bool serverOnly, localPlayerAuthority = true;
        public NetworkInstanceId netId { get { if (id.IsEmpty()) id = NetworkServer.IdOf(gameObject); return id; } }
        internal void SetId(NetworkInstanceId v) => id = v;
        public bool hasAuthority => true;
        public bool isLocalPlayer => true;
        internal override void AfterClone() => id = default;
    }
}
