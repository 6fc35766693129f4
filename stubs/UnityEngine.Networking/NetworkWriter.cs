// Stand-in for Unity's networking layer (UnityEngine.Networking): NetworkWriter/NetworkReader, a byte buffer that really round-trips what is written.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(ms, Encoding.UTF8); }
        public void Write(byte value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(string value) { w.Write(value != null); if (value != null) w.Write(value); }
        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(NetworkInstanceId v) => WritePackedUInt32(v.Value);
        public void Write(GameObject value) => Write(value ? NetworkServer.IdOf(value) : NetworkInstanceId.Zero);
        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        /// <summary>
        /// Seven bits go in each byte, with the high bit set while more follow, so 300 becomes 0xAC
        /// 0x02; Unity's writer uses a different packing, so these bytes read back only through
        /// this stub's reader.
        /// </summary>
        public void WritePackedUInt64(ulong value) { do { byte b = (byte)(value & 0x7F); value >>= 7; if (value != 0) b |= 0x80; w.Write(b); } while (value != 0); }
    }

    public partial class NetworkReader
    {
        readonly BinaryReader r;
        readonly MemoryStream ms;
        public NetworkReader() : this(new byte[0]) { }
        public NetworkReader(byte[] buffer) { ms = new MemoryStream(buffer ?? new byte[0]); r = new BinaryReader(ms, Encoding.UTF8); }
        public byte ReadByte() => r.ReadByte();
        public int ReadInt32() => r.ReadInt32();
        public float ReadSingle() => r.ReadSingle();
        public bool ReadBoolean() => r.ReadBoolean();
        public string ReadString() => r.ReadBoolean() ? r.ReadString() : null;
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject() => NetworkServer.FindLocalObject(ReadNetworkId());
        public uint ReadPackedUInt32() => (uint)ReadPackedUInt64();
        public ulong ReadPackedUInt64() { ulong v = 0; int s = 0; byte b; do { b = r.ReadByte(); v |= (ulong)(b & 0x7F) << s; s += 7; } while ((b & 0x80) != 0); return v; }
    }
}
