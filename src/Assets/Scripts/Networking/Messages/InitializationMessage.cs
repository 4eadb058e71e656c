using System.IO;

namespace Alsatix.Networking.Messages {
    // The first message a connection sends; receiving it shows the connection is live.
    public class InitializationMessage : Message {
        public static readonly short MessageId = 1;

        public override bool Serialize(BinaryWriter stream) {
            stream.Write(MessageId);
            return true;
        }

        public override bool Deserialize(BinaryReader stream) {
            return true;
        }
    }
}
