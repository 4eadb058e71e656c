using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Alsatix.Networking {
    public class ChannelBuffer {
        public byte[] Buffer;
        public uint Count;
        public ulong EndpointPlayerId;

        public ChannelBuffer(int size) {
            Buffer = new byte[size];
        }

        public void Clear() {
            Count = 0;
        }
    }

    // A named stream of packets: buffers reliable writes (serialized, one buffer per endpoint) and
    // unreliable ones (message objects, one set per endpoint), reads packets of messages and counts both.
    public abstract class Channel {
        public const int MaxPacketSize = 1024 * 1024;

        public readonly string ChannelId;
        public int PacketsReceived;
        public int PacketsSent;
        public long BytesReceived;
        public long BytesSent;
        public readonly ChannelBuffer ReadBuffer = new ChannelBuffer(MaxPacketSize);
        public readonly List<ChannelBuffer> WriteBuffers = new List<ChannelBuffer>();
        public readonly List<UnreliableMessageBuffer> UnreliableMessageBuffers = new List<UnreliableMessageBuffer>();

        protected readonly Session Session;

        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        protected Channel(Session session, string id) {
            Session = session;
            ChannelId = id;
            _writer = new BinaryWriter(_stream);
        }

        public abstract void ReadChannel();

        public abstract void WriteChannel();

        public void UpdateChannel() {
            if (!Session.IsMessageProcessingPaused) {
                ReadChannel();
            }

            WriteChannel();
        }

        public void SendMessage(Message msg, ulong endpoint, MessageReliability reliability) {
            if (reliability == MessageReliability.Unreliable) {
                UnreliableMessageBuffer messages = UnreliableMessageBuffers.Find(b => b.EndpointId == endpoint);
                if (messages == null) {
                    messages = new UnreliableMessageBuffer { EndpointId = endpoint };
                    UnreliableMessageBuffers.Add(messages);
                }

                messages.AddMessage(msg);
                return;
            }

            ChannelBuffer buffer = WriteBuffers.Find(b => b.EndpointPlayerId == endpoint);
            if (buffer == null) {
                buffer = new ChannelBuffer(1200) { EndpointPlayerId = endpoint };
                WriteBuffers.Add(buffer);
            }

            _stream.SetLength(0);
            msg.Serialize(_writer);
            _writer.Flush();
            int size = (int)_stream.Length;
            if (buffer.Count + size > buffer.Buffer.Length) {
                Array.Resize(ref buffer.Buffer, Math.Max(buffer.Buffer.Length * 2, (int)buffer.Count + size));
            }

            Array.Copy(_stream.GetBuffer(), 0, buffer.Buffer, buffer.Count, size);
            buffer.Count += (uint)size;
        }

        // Reads the messages of the packet in ReadBuffer and routes each to the sender's connection.
        public void ProcessReceivedMessage(ulong from) {
            MemoryStream stream = new MemoryStream(ReadBuffer.Buffer, 0, (int)ReadBuffer.Count);
            BinaryReader reader = new BinaryReader(stream);
            while (stream.Position < stream.Length) {
                short messageId = reader.ReadInt16();
                Message msg = MessageSystem.GetMessageObject(messageId);
                if (msg == null || !msg.Deserialize(reader)) {
                    Debug.LogWarningFormat("Channel {0}: dropping the rest of a packet from {1} at message {2}", ChannelId, from, messageId);
                    MessageSystem.ReturnMessageObject(msg);
                    return;
                }

                Session.RouteMessageToConnection(from, ChannelId, msg);
            }
        }

        public void ClearStats() {
            PacketsReceived = 0;
            PacketsSent = 0;
            BytesReceived = 0;
            BytesSent = 0;
        }
    }
}
