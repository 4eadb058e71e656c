/*
 * RpcInfo holds one outgoing RPC's destination and a writer over a fixed 1200-byte array. The
 * written length is the stream position, which Reset rewinds without clearing bytes.
 */
using System.IO;
using UnityEngine;

namespace Alsatix.Networking
{
    public class MessageInfo
    {
        public Message FullMessage = null;
    }

    public class RpcInfo : MessageInfo
    {
        public SendOptions SendType;
        public ulong SpecificRecipient;
        public byte[] Data;

        public MemoryStream Stream;
        public BinaryWriter Writer;

        public RpcInfo()
            : base()
        {
            // The stream over this array cannot grow, so writing past 1200 bytes throws.
            Data = new byte[1200];
            Stream = new MemoryStream(Data);
            Writer = new BinaryWriter(Stream);
        }

        public void Reset()
        {
            Stream.Position = 0;
        }

        public int GetSize()
        {
            return (int)Stream.Position;
        }

        public void CopyIntoWriter(BinaryWriter dest)
        {
            dest.Write(Data, 0, (int)Stream.Position);
        }
    }
}
