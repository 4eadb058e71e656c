using System.IO;
using UnityEngine;

namespace Alsatix.Networking {
    // A message a Session sends; each subclass has a static MessageId, which Serialize writes first
    // and Deserialize does not read (the receiving Channel reads it to pick the type).
    public abstract class Message {
        // The player a received message came from (set by the connection that hands it on).
        public ulong Sender;

        public virtual void Clone(Message toClone) {
        }

        public abstract bool Serialize(BinaryWriter stream);

        public abstract bool Deserialize(BinaryReader stream);

        protected void WriteByteArray(BinaryWriter stream, byte[] data) {
            WriteByteArray(stream, data, (short)data.Length);
        }

        protected void WriteByteArray(BinaryWriter stream, byte[] data, short count) {
            stream.Write(count);
            stream.Write(data, 0, count);
        }

        protected void ReadByteArray(BinaryReader stream, byte[] into) {
            short count = stream.ReadInt16();
            stream.Read(into, 0, count);
        }

        protected byte[] ReadByteArray(BinaryReader stream) {
            return stream.ReadBytes(stream.ReadInt16());
        }

        protected void WriteUIntArray(BinaryWriter stream, uint[] data, byte count) {
            stream.Write(count);
            for (int i = 0; i < count; i++) {
                stream.Write(data[i]);
            }
        }

        protected void ReadUIntArray(BinaryReader stream, uint[] into) {
            byte count = stream.ReadByte();
            for (int i = 0; i < count; i++) {
                into[i] = stream.ReadUInt32();
            }
        }

        protected void WriteVector3(Vector3 vec, BinaryWriter stream) {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
        }

        protected void WriteQuaternion(Quaternion quat, BinaryWriter stream) {
            stream.Write(quat.x);
            stream.Write(quat.y);
            stream.Write(quat.z);
            stream.Write(quat.w);
        }

        protected Vector3 ReadVector3(BinaryReader stream) {
            return new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
        }

        protected Quaternion ReadQuaternion(BinaryReader stream) {
            return new Quaternion(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
        }
    }
}
