/*
 * Describes a networked object to spawn: prefab hash, object id, owner, up to 255 child object
 * ids, and an optional position, rotation and scale. The setters record which transform parts are
 * present as bits in DataMask, and only those parts go on the wire. Serialize writes MessageId,
 * PrefabHash, ObjectId, OwnerId, ChildCount, the child ids when there are any, DataMask, and then
 * position, rotation and scale in that order. Deserialize reads the same order without the
 * MessageId, so the two methods must change together.
 */
using System;
using System.IO;
using UnityEngine;

namespace Alsatix.Networking.Messages
{
    public class SpawnObject : Message
    {
        public static readonly short MessageId = 103;

        /// <summary>
        /// These are bit flags in DataMask: calling SetPosition and SetScale gives 1 | 4 = 5, so
        /// rotation is left out of the stream.
        /// </summary>
        const byte POS_BIT = 1 << 0;
        const byte ROT_BIT = 1 << 1;
        const byte SCALE_BIT = 1 << 2;
        

        public int PrefabHash;
        public uint ObjectId;
        public ulong OwnerId;
        public byte DataMask;

        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;

        public byte ChildCount;
        /// <summary>
        /// Sized to 255, the largest value a byte ChildCount can hold.
        /// </summary>
        public uint[] ChildObjectIds = new uint[255];

        public override void Clone( Message toClone )
        {
            SpawnObject other = (SpawnObject)toClone;
        
            PrefabHash = other.PrefabHash;
            ObjectId = other.ObjectId;
            OwnerId = other.OwnerId;
            DataMask = other.DataMask;
            Position = other.Position;
            Rotation = other.Rotation;
            Scale = other.Scale;
            ChildCount = other.ChildCount;

            // Copies the whole array, not just the first ChildCount entries.
            Array.Copy(other.ChildObjectIds, ChildObjectIds, other.ChildObjectIds.Length);
        }

        public void SetPosition( Vector3 pos )
        {
            // Bits are only ever ORed in, so a part stays marked until DataMask itself is
            // reassigned.
            DataMask |= POS_BIT;
            Position = pos;
        }

        public void SetRotation( Quaternion rot )
        {
            DataMask |= ROT_BIT;
            Rotation = rot;
        }

        public void SetScale( Vector3 scale )
        {
            DataMask |= SCALE_BIT;
            Scale = scale;
        }

        public bool HasPosition()
        {
            return (DataMask & POS_BIT) > 0;
        }

        public bool HasRotation()
        {
            return (DataMask & ROT_BIT) > 0;
        }

        public bool HasScale()
        {
            return (DataMask & SCALE_BIT) > 0;
        }

        public bool HasChildIds()
        {
            return ChildCount > 0;
        }
    
        public override bool Serialize( BinaryWriter stream )
        {
            stream.Write( MessageId );
            stream.Write( PrefabHash );
            stream.Write( ObjectId );
            stream.Write( OwnerId );

            stream.Write(ChildCount);
            // A ChildCount of zero writes no id array, which matches the HasChildIds check on the
            // reading side.
            if (ChildCount > 0)
            {
                WriteUIntArray(stream, ChildObjectIds, ChildCount);
            }
            stream.Write(DataMask);

            if ((DataMask & POS_BIT) > 0)
            {
                WriteVector3(Position, stream);
            }
            if ((DataMask & ROT_BIT) > 0)
            {
                WriteQuaternion(Rotation, stream);
            }
            if ((DataMask & SCALE_BIT) > 0)
            {
                WriteVector3(Scale, stream);
            }

            return true;
        }

        public override bool Deserialize( BinaryReader stream )
        {
            PrefabHash = stream.ReadInt32();
            ObjectId = stream.ReadUInt32();
            OwnerId = stream.ReadUInt64();

            ChildCount = stream.ReadByte();
            if (HasChildIds())
            {
                ReadUIntArray(stream, ChildObjectIds);
            }
            DataMask = stream.ReadByte();

            if (HasPosition())
            {
                Position = ReadVector3(stream);
            }
            if (HasRotation())
            {
                Rotation = ReadQuaternion(stream);
            }
            if (HasScale())
            {
                Scale = ReadVector3(stream);
            }

            return true;
        }
    }
}
