// Stand-in for Unity's networking layer (UnityEngine.Networking): server, client, connections, ids, messages and attributes, all on one machine.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        readonly uint v;
        public NetworkInstanceId(uint value) { v = value; }
        public uint Value => v;
        public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);
        public bool Equals(NetworkInstanceId o) => v == o.v;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.v == v;
        public override int GetHashCode() => (int)v;
        public override string ToString() => v.ToString();
    }

    /// <summary>This machine is the server (active) and its own client. Spawned objects get ids; messages sent go straight to the registered handlers.</summary>
    public partial class NetworkServer
    {
        public static bool active { get; set; } = true;
        static readonly Dictionary<NetworkInstanceId, GameObject> byId = new Dictionary<NetworkInstanceId, GameObject>();
        static readonly Dictionary<GameObject, NetworkInstanceId> ids = new Dictionary<GameObject, NetworkInstanceId>();
        static uint next;
        internal static void Reset() { byId.Clear(); ids.Clear(); }

        /// <summary>The id of a GameObject (given on first need, kept in the registry readers resolve from).</summary>
        internal static NetworkInstanceId IdOf(GameObject g)
        {
            if (!g) return NetworkInstanceId.Zero;
            if (ids.TryGetValue(g, out var id)) return id;
            id = new NetworkInstanceId(++next);
            ids[g] = id; byId[id] = g;
            return id;
        }
        public static GameObject FindLocalObject(NetworkInstanceId netId) => byId.TryGetValue(netId, out var g) && g ? g : null;

        public static void Spawn(GameObject obj)
        {
            if (!obj) return;
            var ni = obj.GetComponent<NetworkIdentity>();
            var id = IdOf(obj);
            if (ni) ni.SetId(id);
            foreach (var nb in obj.GetComponents<NetworkBehaviour>()) { nb.OnStartServer(); nb.OnStartClient(); nb.OnStartAuthority(); }
        }
    }
}
