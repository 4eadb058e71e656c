/*
 * Carries the id of a networked object to destroy; Serialize writes MessageId and then ObjectId,
 * but Deserialize reads only ObjectId, so the stream must already be past the MessageId.
 */
using System.IO;
using UnityEngine;

namespace Alsatix.Networking.Messages
{
    public class DestroyObject : Message
    {
        public static readonly short MessageId = 104;

        public uint ObjectId;

        public override void Clone( Message toClone )
        {
            DestroyObject other = (DestroyObject)toClone;
        
            ObjectId = other.ObjectId;
        }
    
        public override bool Serialize( BinaryWriter stream )
        {
            stream.Write( MessageId );
            stream.Write( ObjectId );
            return true;
        }

        public override bool Deserialize( BinaryReader stream )
        {
            ObjectId = stream.ReadUInt32();

            return true;
        }
    }
}
