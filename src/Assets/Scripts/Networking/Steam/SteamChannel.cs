using System.IO;
using Steamworks;
using UnityEngine;

namespace Alsatix.Networking.Steam {
    public class SteamChannel : Channel {
        public readonly int SteamChannelId;
        private readonly MemoryStream _memoryStream;
        private readonly BinaryWriter _writer;
        private readonly byte[] _unreliableDataBuffer = new byte[1200];

        public SteamChannel(SteamSession session, string channelId) : base(session, channelId) {
            _memoryStream = new MemoryStream(_unreliableDataBuffer);
            _writer = new BinaryWriter(_memoryStream);
            SteamChannelId = System.BitConverter.ToInt32(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(channelId)), 0);
        }

        public override void ReadChannel() {
            uint dataSize;
            while (SteamNetworking.IsP2PPacketAvailable(out dataSize, SteamChannelId)) {
                CSteamID remoteId;
                uint bytesRead;
                SteamNetworking.ReadP2PPacket(ReadBuffer.Buffer, dataSize, out bytesRead, out remoteId, SteamChannelId);
                PacketsReceived++;
                BytesReceived += bytesRead;
                ReadBuffer.Count = bytesRead;
                ProcessReceivedMessage(remoteId.m_SteamID);
            }
        }

        public override void WriteChannel() {
            for (int i = 0; i < WriteBuffers.Count; i++) {
                ChannelBuffer buffer = WriteBuffers[i];
                if (buffer.Count == 0) {
                    continue;
                }
                PacketsSent++;
                BytesSent += buffer.Count;
                bool success = SteamNetworking.SendP2PPacket(new CSteamID(buffer.EndpointPlayerId), buffer.Buffer, buffer.Count, EP2PSend.k_EP2PSendReliable,
                                            SteamChannelId);
                if (success) {
                    buffer.Clear();
                }
            }
            for (int i = 0; i < UnreliableMessageBuffers.Count; i++) {
                UnreliableMessageBuffer messageBuffer = UnreliableMessageBuffers[i];
                CSteamID endpoint = new CSteamID(messageBuffer.EndpointId);
                while (messageBuffer.HasData()) {
                    _memoryStream.Position = 0;
                    _memoryStream.SetLength(0);
                    messageBuffer.ReadSet(_writer, _memoryStream);
                    PacketsSent++;
                    BytesSent += _memoryStream.Position;
                    SteamNetworking.SendP2PPacket(endpoint, _unreliableDataBuffer, (uint)_memoryStream.Position, EP2PSend.k_EP2PSendUnreliable, SteamChannelId);
                }
            }
        }
    }
}
