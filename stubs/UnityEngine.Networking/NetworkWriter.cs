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
        public NetworkWriter(byte[] buffer) : this() { }
        public short Position => (short)ms.Position;
        public byte[] ToArray() => ms.ToArray();
        public void Write(byte value) => w.Write(value);
        public void Write(sbyte value) => w.Write(value);
        public void Write(short value) => w.Write(value);
        public void Write(ushort value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(uint value) => w.Write(value);
        public void Write(long value) => w.Write(value);
        public void Write(ulong value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(double value) => w.Write(value);
        public void Write(decimal value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(char value) => w.Write(value);
        public void Write(string value) { w.Write(value != null); if (value != null) w.Write(value); }
        public void Write(Vector2 v) { Write(v.x); Write(v.y); }
        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(Vector4 v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
        public void Write(Quaternion v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
        public void Write(Color v) { Write(v.r); Write(v.g); Write(v.b); Write(v.a); }
        public void Write(Color32 v) { Write(v.r); Write(v.g); Write(v.b); Write(v.a); }
        public void Write(Rect v) { Write(v.x); Write(v.y); Write(v.width); Write(v.height); }
        public void Write(Plane v) { Write(v.normal); Write(v.distance); }
        public void Write(Ray v) { Write(v.origin); Write(v.direction); }
        public void Write(Matrix4x4 v) { for (int i = 0; i < 16; i++) Write(v[i % 4, i / 4]); }
        public void Write(NetworkInstanceId v) => WritePackedUInt32(v.Value);
        public void Write(GameObject value) => Write(value ? NetworkServer.IdOf(value) : NetworkInstanceId.Zero);
        public void Write(Transform value) => Write(value ? value.gameObject : null);
        public void Write(NetworkIdentity value) => Write(value ? value.gameObject : null);
        public void Write(MessageBase msg) => msg.Serialize(this);
        public void Write(byte[] buffer, int count) => w.Write(buffer, 0, count);
        public void Write(byte[] buffer, int offset, int count) => w.Write(buffer, offset, count);
        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        public void WritePackedUInt64(ulong value) { do { byte b = (byte)(value & 0x7F); value >>= 7; if (value != 0) b |= 0x80; w.Write(b); } while (value != 0); }
    }

    public partial class NetworkReader
    {
        readonly BinaryReader r;
        readonly MemoryStream ms;
        public NetworkReader() : this(new byte[0]) { }
        public NetworkReader(byte[] buffer) { ms = new MemoryStream(buffer ?? new byte[0]); r = new BinaryReader(ms, Encoding.UTF8); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public uint Position => (uint)ms.Position;
        public int Length => (int)ms.Length;
        public byte ReadByte() => r.ReadByte();
        public sbyte ReadSByte() => r.ReadSByte();
        public short ReadInt16() => r.ReadInt16();
        public ushort ReadUInt16() => r.ReadUInt16();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public long ReadInt64() => r.ReadInt64();
        public ulong ReadUInt64() => r.ReadUInt64();
        public float ReadSingle() => r.ReadSingle();
        public double ReadDouble() => r.ReadDouble();
        public decimal ReadDecimal() => r.ReadDecimal();
        public bool ReadBoolean() => r.ReadBoolean();
        public char ReadChar() => r.ReadChar();
        public string ReadString() => r.ReadBoolean() ? r.ReadString() : null;
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject() => NetworkServer.FindLocalObject(ReadNetworkId());
        public byte[] ReadBytes(int count) => r.ReadBytes(count);
        public uint ReadPackedUInt32() => (uint)ReadPackedUInt64();
        public ulong ReadPackedUInt64() { ulong v = 0; int s = 0; byte b; do { b = r.ReadByte(); v |= (ulong)(b & 0x7F) << s; s += 7; } while ((b & 0x80) != 0); return v; }
    }
}
