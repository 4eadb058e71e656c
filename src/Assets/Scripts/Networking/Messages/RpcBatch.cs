/*
 * Carries a batch of RPC bytes: Data is a reusable buffer of 1200 bytes by default, and TotalBytes
 * says how many of those bytes belong to this message.
 */
using UnityEngine;
using System;
using System.IO;

namespace Alsatix.Networking.Messages
{
    public class RpcBatch : Message
    {
        public static readonly short MessageId = 102;

        public short TotalBytes;
        public byte[] Data = new byte[1200];


        public override void Clone( Message toClone )
        {
            RpcBatch other = (RpcBatch)toClone;
        
            TotalBytes = other.TotalBytes;
            // Grows the buffer to the source's full length when needed but never shrinks it, and
            // copies the whole source buffer, not just TotalBytes.
            SetDataSize((short)other.Data.Length);
            Array.Copy(other.Data, Data, other.Data.Length);
        }

        public void SetDataSize( short size )
        {
            if (Data.Length < size)
            {
                Array.Resize(ref Data, size);
            }
        }
    
        public override bool Serialize( BinaryWriter stream )
        {
            stream.Write( MessageId );
            stream.Write(TotalBytes);
            WriteByteArray(stream, Data, TotalBytes);
            return true;
        }

        public override bool Deserialize( BinaryReader stream )
        {
            TotalBytes = stream.ReadInt16();
            // A count outside the buffer, such as 1500 against the default 1200, returns false
            // before any payload is read.
            if (TotalBytes < 0 || TotalBytes > Data.Length)
            {
                return false;
            }

            ReadByteArray(stream, Data);

            return true;
        }
    }
}
