/*
 * Queues up to 1024 message objects for one endpoint and writes them out in batches.
 */
using System;
using UnityEngine;
using System.IO;

namespace Alsatix.Networking
{
    /// <summary>
    /// Buffer of messages destined for a particular peer, or would-be peer.
    /// </summary>
    public class UnreliableMessageBuffer
    {
        public Message[] Buffer;
        public int Count;
        public ulong EndpointId;

        int _nextToProcess = 0;
        public UnreliableMessageBuffer()
        {
            Buffer = new Message[1024];
            Count = 0;
            _nextToProcess = 0;
        }

        public void AddMessage(Message toAdd)
        {
            // Adding a 1025th message without a Reset in between overflows the fixed array.
            Buffer[Count++] = toAdd;
        }

        public void Reset()
        {
            for (int i = 0; i < Count; i++)
            {
                MessageSystem.ReturnMessageObject(Buffer[i]);
            }
            Count = 0;
            _nextToProcess = 0;
        }

        public bool HasData()
        {
            return Count > _nextToProcess;
        }

        /// <summary>
        /// Serializes pending messages from where the last call stopped and returns once the stream
        /// passes 1000 bytes. The check follows each write, so a batch can exceed 1000 by one
        /// message. Only after everything is written does Reset return all queued messages to the
        /// pool.
        /// </summary>
        public void ReadSet(BinaryWriter writer, MemoryStream stream)
        {
            while (_nextToProcess < Count)
            {
                Buffer[_nextToProcess].Serialize(writer);
                _nextToProcess++;
                if (stream.Length > 1000) return;
            }
            Reset();
        }
    }
}
