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
        public bool IsEmpty() => v == 0;
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.v == b.v;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.v != b.v;
        public bool Equals(NetworkInstanceId o) => v == o.v;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.v == v;
        public override int GetHashCode() => (int)v;
        public override string ToString() => v.ToString();
    }


    public class NetworkConnection
    {
        public static readonly NetworkConnection local = new NetworkConnection { connectionId = 0, isReady = true, address = "localhost" };
        public int connectionId = -1, hostId = -1;
        public bool isReady, isConnected = true;
        public string address;
        public bool Send(short msgType, MessageBase msg) => NetworkServer.Deliver(msgType, msg, this);
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
    }
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;
    }
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>This machine is the server (active) and its own client. Spawned objects get ids; messages sent go straight to the registered handlers.</summary>
    public partial class NetworkServer
    {
        public static bool active { get; set; } = true;
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection> { NetworkConnection.local };
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        { get { var d = new Dictionary<NetworkInstanceId, NetworkIdentity>(); foreach (var kv in byId) if (kv.Value && kv.Value.GetComponent<NetworkIdentity>()) d[kv.Key] = kv.Value.GetComponent<NetworkIdentity>(); return d; } }
        static readonly Dictionary<NetworkInstanceId, GameObject> byId = new Dictionary<NetworkInstanceId, GameObject>();
        static readonly Dictionary<GameObject, NetworkInstanceId> ids = new Dictionary<GameObject, NetworkInstanceId>();
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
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
        public static void Destroy(GameObject obj) { if (!obj) return; foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.OnNetworkDestroy(); Object.Destroy(obj); }

        internal static bool Deliver(short msgType, MessageBase msg, NetworkConnection conn)
        {
            var w = new NetworkWriter(); msg.Serialize(w);
            if (handlers.TryGetValue(msgType, out var h)) { h(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(w) }); return true; }
            if (NetworkClient.Deliver(msgType, w, conn)) return true;
            return false;
        }
    }

    public class NetworkClient
    {
        public static bool active { get; set; } = true;
        public bool isConnected => true;
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public bool Send(short msgType, MessageBase msg) => NetworkServer.Deliver(msgType, msg, NetworkConnection.local);
        internal static bool Deliver(short msgType, NetworkWriter w, NetworkConnection conn)
        {
            if (!handlers.TryGetValue(msgType, out var h)) return false;
            h(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(w) });
            return true;
        }
    }

}
