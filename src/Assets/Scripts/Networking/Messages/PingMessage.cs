using System.IO;

namespace Alsatix.Networking.Messages {
    // A connection's measure of its endpoint: sent with the sender's time, answered with the same SentTime and
    // the answerer's own time.
    public class PingMessage : Message {
        public static readonly short MessageId = 2;

        public bool IsAnswer;
        public long SentTime;
        public long AnswerTime;

        public override void Clone(Message toClone) {
            var other = (PingMessage)toClone;
            IsAnswer = other.IsAnswer;
            SentTime = other.SentTime;
            AnswerTime = other.AnswerTime;
        }

        public override bool Serialize(BinaryWriter stream) {
            stream.Write(MessageId);
            stream.Write(IsAnswer);
            stream.Write(SentTime);
            stream.Write(AnswerTime);
            return true;
        }

        public override bool Deserialize(BinaryReader stream) {
            IsAnswer = stream.ReadBoolean();
            SentTime = stream.ReadInt64();
            AnswerTime = stream.ReadInt64();
            return true;
        }
    }
}
