// Stand-in for Unity's networking layer (UnityEngine.Networking): NetworkBehaviour/NetworkIdentity on one machine that is server, client and local player at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
    }

    public partial class NetworkIdentity : MonoBehaviour
    {
        NetworkInstanceId id;
        internal void SetId(NetworkInstanceId v) => id = v;
        internal override void AfterClone() => id = default;
    }
}
