/*
 * Encodes and decodes RPC arguments of a fixed set of types with BinaryReader and BinaryWriter;
 * ReadType must be called with types in the same order WriteType used. Matching is by exact type,
 * so enums and other types fall through. WriteType then writes nothing and returns false, and
 * ReadType reads nothing and returns null.
 */
using System;
using System.IO;
using UnityEngine;

namespace Alsatix.Networking
{
    public class RpcConverter
    {
        public static object ReadType(Type type, BinaryReader reader)
        {
            if (type == typeof(bool)) { return reader.ReadBoolean(); }
            else if (type == typeof(byte)) return reader.ReadByte();
            else if (type == typeof(sbyte)) return reader.ReadSByte();
            else if (type == typeof(short)) return reader.ReadInt16();
            else if (type == typeof(int)) return reader.ReadInt32();
            else if (type == typeof(long)) return reader.ReadInt64();
            else if (type == typeof(ushort)) return reader.ReadUInt16();
            else if (type == typeof(uint)) return reader.ReadUInt32();
            else if (type == typeof(ulong)) return reader.ReadUInt64();
            else if (type == typeof(float)) return reader.ReadSingle();
            else if (type == typeof(double)) return reader.ReadDouble();
            else if (type == typeof(string))
            {
                // Strings carry a leading flag byte, true for null, before the length-prefixed
                // text.
                bool isNull = reader.ReadBoolean();
                if (isNull) return null;
                return reader.ReadString();
            }
            // Structs
            else if (type == typeof(Vector3))
            {
                return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            else if (type == typeof(Quaternion))
            {
                return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            return null;
        }

        public static bool WriteType(Type type, object param, BinaryWriter writer)
        {
            // Each cast unboxes param, which must be the exact listed type; a null for a value
            // type throws here.
            if (type == typeof(bool)) { writer.Write((bool)param); }
            else if (type == typeof(byte)) writer.Write((byte)param);
            else if (type == typeof(sbyte)) writer.Write((sbyte)param);
            else if (type == typeof(short)) writer.Write((short)param);
            else if (type == typeof(int)) writer.Write((int)param);
            else if (type == typeof(long)) writer.Write((long)param);
            else if (type == typeof(ushort)) writer.Write((ushort)param);
            else if (type == typeof(uint)) writer.Write((uint)param);
            else if (type == typeof(ulong)) writer.Write((ulong)param);
            else if (type == typeof(float)) writer.Write((float)param);
            else if (type == typeof(double)) writer.Write((double)param);
            else if (type == typeof(string))
            {
                // Null is one true byte; "hi" is a false byte, a length byte of 2 and two bytes of
                // UTF-8, four in all.
                if (param == null)
                {
                    writer.Write(true);
                    return true;
                }
                writer.Write(false);
                writer.Write((string)param);
            }

            // Structs
            else if (type == typeof(Vector3))
            {
                // Vector3 is three floats, 12 bytes, read back in x, y, z order.
                Vector3 vec = (Vector3)param;
                writer.Write(vec.x);
                writer.Write(vec.y);
                writer.Write(vec.z);
            }
            else if (type == typeof(Quaternion))
            {
                // Components go in x, y, z, w order, the order ReadType passes to the Quaternion
                // constructor.
                Quaternion quat = (Quaternion)param;
                writer.Write(quat.x);
                writer.Write(quat.y);
                writer.Write(quat.z);
                writer.Write(quat.w);
            }
            else return false;

            return true;
        }
    }
}
