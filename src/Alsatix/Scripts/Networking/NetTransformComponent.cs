/*
 * Synchronizes a transform's local position, rotation and scale by sending only the parts that
 * changed since they were last written. HasData compares the current values with the copies saved
 * at the last send and sets one bit per changed part in _dirtyMask. NetSerialize must follow
 * HasData in the same step: it writes that mask and the flagged parts, then refreshes the saved
 * copies. NetDeserialize reads the same layout and applies it to the local transform.
 */
using UnityEngine;
using Alsatix.Networking;
using System.IO;

[RequireComponent(typeof(NetworkedObject))]
public class NetTransformComponent : NetworkedComponent
{
    /// <summary>
    /// Bits of the one-byte mask that starts each payload; a full payload is 1 + 12 + 16 + 12 = 41
    /// bytes.
    /// </summary>
    const byte PosBit = 1 << 0;
    const byte RotBit = 1 << 1;
    const byte ScaleBit = 1 << 2;

    /// <summary>
    /// These hold the values last written by NetSerialize and start at zero. The first HasData
    /// therefore flags any non-zero scale, and also flags rotation, because the zero quaternion
    /// differs from identity.
    /// </summary>
    private Vector3 _lastLocalPos;
    private Quaternion _lastLocalRot;
    private Vector3 _lastLocalScale;
    private byte _dirtyMask = 0;

    public override bool HasData()
    {
        Transform trans = transform;
        Vector3 localPos = trans.localPosition;
        Quaternion localRot = trans.localRotation;
        Vector3 localScale = trans.localScale;

        _dirtyMask = 0;
        if (_lastLocalPos != localPos) _dirtyMask |= PosBit;
        if (_lastLocalRot != localRot) _dirtyMask |= RotBit;
        if (_lastLocalScale != localScale ) _dirtyMask |= ScaleBit;
        return _dirtyMask > 0;
    }

    public override void NetSerialize(BinaryWriter writer)
    {
        Transform trans = transform;

        // Write mask
        writer.Write(_dirtyMask);

        if ((_dirtyMask & PosBit) > 0)
        {
            Vector3 localPos = trans.localPosition;
            writer.Write(localPos.x);
            writer.Write(localPos.y);
            writer.Write(localPos.z);
            _lastLocalPos = localPos;
        }

        if ((_dirtyMask & RotBit) > 0)
        {
            Quaternion localRot = trans.localRotation;
            writer.Write(localRot.x);
            writer.Write(localRot.y);
            writer.Write(localRot.z);
            writer.Write(localRot.w);
            _lastLocalRot = localRot;
        }

        if ((_dirtyMask & ScaleBit) > 0)
        {
            Vector3 localScale = trans.localScale;
            writer.Write(localScale.x);
            writer.Write(localScale.y);
            writer.Write(localScale.z);
            _lastLocalScale = localScale;
        }

        // Clear the status
        _dirtyMask = 0;
    }

    public override void NetDeserialize(BinaryReader reader, long timestamp)
    {
        Transform trans = transform;
        _dirtyMask = reader.ReadByte();
        if (_dirtyMask == 0) return;

        if ((_dirtyMask & PosBit) > 0)
        {
            Vector3 localPos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            trans.localPosition = localPos;
        }

        if ((_dirtyMask & RotBit) > 0)
        {
            Quaternion localRot = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            trans.localRotation = localRot;
        }

        if ((_dirtyMask & ScaleBit) > 0)
        {
            Vector3 localScale = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            trans.localScale = localScale;
        }
    }
}
