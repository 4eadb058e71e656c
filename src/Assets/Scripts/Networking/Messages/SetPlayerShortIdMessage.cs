using System.IO;

namespace Alsatix.Networking.Messages {
    public class SetPlayerShortIdMessage : Message {
        public static readonly short MessageId = 5;

        public ulong PlayerId;
        public byte ShortId;

        public override void Clone(Message toClone) {
            var other = (SetPlayerShortIdMessage)toClone;
            PlayerId = other.PlayerId;
            ShortId = other.ShortId;
        }

        public override bool Serialize(BinaryWriter stream) {
            stream.Write(MessageId);
            stream.Write(PlayerId);
            stream.Write(ShortId);
            return true;
        }

        public override bool Deserialize(BinaryReader stream) {
            PlayerId = stream.ReadUInt64();
            ShortId = stream.ReadByte();
            return true;
        }
    }
}
