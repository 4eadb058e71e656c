/*
 * Represents one networked entity and holds its components in registration order. While this peer
 * is responsible for it, it sends their changed state at a fixed rate, and it encodes and decodes
 * RPCs aimed at them. A NetworkManager tracks it after RegisterWithManager, drives TrackingUpdate
 * with a shared writer, and supplies and finalizes the buffers RPCs are written into. Component
 * indexes on the wire are positions in the component list, so every peer must register the same
 * components in the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

namespace Alsatix.Networking
{
    public class NetworkedObject : MonoBehaviour
    {
        public uint ObjectId = 0;
        public List<NetworkedObject> ChildNetworkedObjects = null;
        public ulong OwnerId = 0;
        public int UpdatesPerSecond;
        public SyncType SyncType;

        bool _registered = false;
        /// <summary>
        /// Seconds between sync steps, set from UpdatesPerSecond at registration; a rate of 0 gives
        /// an infinite interval, so the object never syncs.
        /// </summary>
        float _timeBetweenUpdates = 0.0f;
        float _sinceLastUpdate = 0.0f;
        NetworkManager _manager = null;
        readonly List<NetworkedComponent> _components = new List<NetworkedComponent>();

        public virtual void Awake()
        {
            // If objectId is 0 then it's a baked in object
            if (_manager == null && ObjectId != 0)
            {
                // Objects whose id is already set register themselves on wake; others are tracked
                // only once RegisterWithManager is called for them.
                NetworkManager mgr = NetworkManager.Instance;
                RegisterWithManager(mgr);
            }
        }

        public virtual void OnDestroy()
        {
            if (Application.isPlaying)
            {
                UnregisterFromManager();
            }
        }

        // Called by NetworkedComponent only.
        public void RegisterComponent(NetworkedComponent toRegister)
        {
            _components.Add(toRegister);
        }

        public void RegisterWithManager(NetworkManager mgr)
        {
            _manager = mgr;
            _manager.TrackObject(this);

            _timeBetweenUpdates = 1.0f / UpdatesPerSecond;
            _registered = true;
        }

        public void UnregisterFromManager()
        {
            if (_manager == null) return;

            _manager.StopTrackingObject(this);
        }

        public bool IsRegistered { get { return _registered; } }

        public bool IsMine
        {
            get
            {
                return NetworkManager.ResponsibleForObject(this);
            }
        }

        public void SetNetworkId(uint id)
        {
            ObjectId = id;
        }

        public void SetRelevancy(ulong netId, bool isRelevant)
        {

        }

        public bool ShouldPerformTracking()
        {
            return gameObject.activeSelf && SyncType != SyncType.NoSync;
        }

        public void TrackingUpdate(float delta, BinaryWriter writer, MemoryStream stream)
        {
            if (SyncType == SyncType.NoSync) return;

            // Only the responsible peer accumulates time and sends.
            if (IsMine)
            {
                _sinceLastUpdate += delta;
                if (_sinceLastUpdate >= _timeBetweenUpdates)
                {
                    PerformSyncStep(writer, stream);
                    // Subtracting keeps the remainder. At 10 updates per second, a 0.25 s delta
                    // syncs once and leaves 0.15 s, so the next call syncs again; at most one step
                    // runs per call.
                    _sinceLastUpdate -= _timeBetweenUpdates;
                }
            }
        }

        /// <summary>
        /// Block layout: ObjectId (4 bytes), byte size of the rest (2), component count (1), then
        /// each changed component's index (1) and payload. Nothing is written when no component has
        /// data.
        /// </summary>
        void PerformSyncStep(BinaryWriter writer, MemoryStream stream)
        {
            bool headerAdded = false;

            // Start off a byte that holds how many component datas exist.
            long datasizeAddress = 0;
            byte componentCount = 0;

            for (byte idx = 0; idx < _components.Count; idx++)
            {
                NetworkedComponent component = _components[idx];
                if (!component.HasData()) continue;

                // If this is the first component then we need to
                // add the object header. This is so we
                // don't add a bunch of object headers that
                // will be unused.
                if (!headerAdded)
                {
                    writer.Write(ObjectId);

                    // Write Size stub
                    datasizeAddress = stream.Position;
                    writer.Write((ushort)0);

                    // Write Component count stub
                    writer.Write(componentCount);

                    headerAdded = true;
                }

                writer.Write(idx);
                component.NetSerialize(writer);
                componentCount += 1;
            }

            if (headerAdded)
            {
                // Calculate the size
                long end = stream.Position;
                // The size counts everything after the size field: one transform sending only
                // position gives 1 count + 1 index + 1 mask + 12 = 15.
                long bytesAdded = (end - datasizeAddress - 2L);

                // Backpatch the data size.
                stream.Position = datasizeAddress;
                writer.Write((ushort)bytesAdded);
                // The count stub was written as 0, so it is rewritten right after the size, before
                // the position returns to the end.
                writer.Write(componentCount);
                stream.Position = end;
            }

        }

        // Iterate each component and give it the data it needs to deserialize
        public void ProcessNetSerializationData(BinaryReader reader, long timestamp)
        {
            // Component count
            byte compCount = reader.ReadByte();
            // Reads the count and the index-plus-payload entries that PerformSyncStep writes after
            // the size field. Each component must consume exactly its own payload, or the entries
            // after it misalign.
            for (int i = 0; i < compCount; i++)
            {
                byte compIdx = reader.ReadByte();

                NetworkedComponent comp = _components[compIdx];
                comp.NetDeserialize(reader, timestamp);
            }
        }

        public void Rpc(NetworkedComponent comp, byte func, SendOptions recipients, ParameterInfo[] paramInfo, object[] passedParams)
        {
            // The manager hands out the RpcInfo buffer; WriteRpcData encodes into it and then
            // returns it through FinalizeRpcCall.
            RpcInfo rpc = _manager.GetRpcObject();
            rpc.SendType = recipients;
            WriteRpcData(rpc, comp, func, paramInfo, passedParams);
        }

        public void Rpc(NetworkedComponent comp, byte func, ulong recipient, ParameterInfo[] paramInfo, object[] passedParams)
        {
            RpcInfo rpc = _manager.GetRpcObject();
            rpc.SendType = SendOptions.SpecificPlayer;
            rpc.SpecificRecipient = recipient;

            WriteRpcData(rpc, comp, func, paramInfo, passedParams);
        }

        protected void WriteRpcData(RpcInfo rpc, NetworkedComponent comp, byte func, ParameterInfo[] paramInfo, object[] passedParams)
        {
            BinaryWriter writer = rpc.Writer;
            byte compIdx = (byte)_components.IndexOf(comp);

            WriteRpcPrefix(writer, compIdx, func);
            WriteRpcArguments(writer, paramInfo, passedParams, comp, func);
            FixRpcSizeInfo(rpc, writer);

            _manager.FinalizeRpcCall(rpc);
        }

        /// <summary>
        /// An argument of unsupported type is logged and nothing is written for it, while later
        /// arguments are still written.
        /// </summary>
        protected void WriteRpcArguments(BinaryWriter writer, ParameterInfo[] paramInfo,
                                         object[] passedParams, NetworkedComponent comp, byte func)
        {
            for (int i = 0; i < paramInfo.Length; i++)
            {
                bool didWrite = RpcConverter.WriteType(paramInfo[i].ParameterType, passedParams[i], writer);
                if (!didWrite)
                {
                    Debug.LogErrorFormat("Unsupported RPC Parameter type {0} in RPC {1}", paramInfo[i].ParameterType, comp.GetRpcName(func));
                }
            }
        }

        /// <summary>
        /// RPC prefix: ObjectId (4 bytes), size placeholder (2), component index (1), RPC index
        /// (1).
        /// </summary>
        protected void WriteRpcPrefix(BinaryWriter writer, byte compIdx, byte func)
        {
            writer.Write(ObjectId);
            writer.Write((ushort)0); //Placeholder
            writer.Write(compIdx);
            writer.Write(func);
        }

        /// <summary>
        /// Assumes the prefix starts at stream position 0, since the size is the whole length minus
        /// ObjectId and the size field. An RPC with one int argument is 4+2+1+1+4 = 12 bytes, so it
        /// records 6, written at offset 4.
        /// </summary>
        protected void FixRpcSizeInfo(RpcInfo rpc, BinaryWriter writer)
        {
            long endPos = rpc.Stream.Position;
            ushort dataSize = (ushort)endPos;
            dataSize -= ((sizeof(uint) + sizeof(ushort)));
            rpc.Stream.Position = sizeof(uint);
            writer.Write(dataSize);
            rpc.Stream.Position = endPos;
        }

        /// <summary>
        /// Reads the component index then the RPC index, as WriteRpcPrefix wrote them after the
        /// size field; a bad component index is logged and the rest is left unread.
        /// </summary>
        public void ProcessRpc(BinaryReader reader, ulong sender)
        {
            byte compIdx = reader.ReadByte();
            if (compIdx >= _components.Count)
            {
                Debug.LogWarningFormat("Error trying to find component index {0} in network object {1}", compIdx, name);
                return;
            }

            NetworkedComponent comp = _components[compIdx];

            // Find RPC function.
            byte func = reader.ReadByte();
            comp.ProcessRpc(func, reader, sender);
        }
    }
}
