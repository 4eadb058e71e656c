/*
 * Base for components on a NetworkedObject, providing state-sync hooks and an RPC layer built on
 * reflection. Awake registers the component with its NetworkedObject, and its position in that
 * list becomes the component index on the wire. CacheRpcInfo must run before any RPC call or
 * lookup, because it fills the static per-type table of RPC methods and their byte indexes. On
 * send, Rpc checks the name, security and arguments, may invoke the method locally, then passes
 * the index and arguments to NetworkedObject.Rpc for encoding. On receive, ProcessRpc checks the
 * sender, decodes the arguments with RpcConverter and invokes the method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using UnityEngine;

namespace Alsatix.Networking
{
    public abstract class NetworkedComponent : MonoBehaviour
    {
        protected NetworkedObject NetworkObj = null;

        public virtual void NetSerialize(BinaryWriter writer) { }
        public virtual void NetDeserialize(BinaryReader reader, long timestamp) { }
        public NetworkedObject GetNetworkedObject() { return NetworkObj; }


        /// <summary>
        /// Static table shared by every component type and null until CacheRpcInfo runs; every
        /// lookup below indexes it by the runtime type.
        /// </summary>
        static Dictionary<Type, RpcLookupInfo> _rpcInfo = null;

        /// <summary>
        /// Covers NetworkedComponent and every subclass in all loaded assemblies; calling it again
        /// rebuilds the table from scratch.
        /// </summary>
        public static void CacheRpcInfo()
        {
            _rpcInfo = new Dictionary<Type, RpcLookupInfo>();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type netCompType = typeof(NetworkedComponent);
            foreach (var assembly in assemblies)
            {
                Type[] types = assembly.GetTypes();
                foreach (Type type in types)
                {
                    if (type == netCompType || type.IsSubclassOf(netCompType))
                    {
                        RegisterRpcInfo(type);
                    }
                }
            }
        }

        static void RegisterRpcInfo(Type type)
        {
            RpcLookupInfo info = new RpcLookupInfo(type);
            // Includes static and non-public methods. Each RPC's byte index is its position in the
            // order these are returned, so sender and receiver must build the table from the same
            // code.
            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);
            List<RpcEntry> rpcEntries = new List<RpcEntry>();
            foreach (MethodInfo meth in methods)
            {
                var customAttribs = meth.GetCustomAttributes(true);
                foreach (var attrib in customAttribs)
                {
                    if (attrib is NetworkRpc)
                    {
                        RpcEntry entry = new RpcEntry();
                        entry.Method = meth;
                        entry.Security = GetSecurityType(attrib.GetType());
                        // Only a return type of exactly IEnumerator counts; such RPCs are started
                        // as coroutines after Invoke.
                        entry.IsCoroutine = (meth.ReturnType == typeof(System.Collections.IEnumerator));
                        rpcEntries.Add(entry);
                        // A method carrying several RPC attributes gets one entry, with security
                        // taken from the first attribute found.
                        break;
                    }
                }
            }
            info.Rpcs = rpcEntries.ToArray();

            Dictionary<string, byte> methodToByte = new Dictionary<string, byte>();
            for (byte i = 0; i < info.Rpcs.Length; i++)
            {
                var rpc = info.Rpcs[i];
                // If two RPC methods share a name, the later index overwrites the earlier, so only
                // that one can be called by name.
                methodToByte[rpc.Method.Name] = i;
            }
            info.MethodToByte = methodToByte;

            _rpcInfo[type] = info;
        }

        static RpcSecurity GetSecurityType(Type t)
        {
            if (t == typeof(ServerRpc)) return RpcSecurity.ServerOnly;
            if (t == typeof(OwnerRpc)) return RpcSecurity.OwnerOnly;
            if (t == typeof(UncheckedRpc)) return RpcSecurity.All;
            // Unknown gets no caller or sender check in the switches below.
            return RpcSecurity.Unknown;
        }

        public virtual void Awake()
        {
            // Without a sibling NetworkedObject the component is never registered, and its Rpc
            // calls by recipient set log an error and return.
            NetworkObj = gameObject.GetComponent<NetworkedObject>();
            if (NetworkObj != null)
            {
                NetworkObj.RegisterComponent(this);
            }
        }

        /// <summary>
        /// Returning true asks NetworkedObject to call NetSerialize for this component in the
        /// current sync step.
        /// </summary>
        public virtual bool HasData()
        {
            return false;
        }

        public string GetRpcName(byte idx)
        {
            RpcLookupInfo lookupInfo = _rpcInfo[GetType()];
            RpcEntry entry = lookupInfo.Rpcs[idx];
            return string.Format("{0}.{1}", GetType().Name, entry.Method.Name);
        }

        ////////////////////////////////////////
        // Called by components to send an rpc.
        ////////////////////////////////////////
        protected void Rpc(string toCall, SendOptions recipients, params object[] passedParams)
        {
            // Names are resolved through the table built by CacheRpcInfo; an unknown name is
            // logged and nothing is sent.
            RpcLookupInfo lookupInfo = _rpcInfo[GetType()];
            if (!lookupInfo.MethodToByte.ContainsKey(toCall))
            {
                Debug.LogFormat("Can't find Rpc {0}.{1}", GetType(), toCall);
                return;
            }

            byte func = lookupInfo.MethodToByte[toCall];
            RpcEntry entry = lookupInfo.Rpcs[func];
            if (NetworkObj == null)
            {
                Debug.LogErrorFormat("No NetworkedObject on object {0}", name);
                return;
            }

            // An RPC this peer may not send is dropped without a log: a non-server calling a
            // ServerOnly RPC, or a non-owner calling an OwnerOnly one.
            switch (entry.Security)
            {
                case RpcSecurity.ServerOnly:
                    if (!NetworkManager.IsServer) return;
                    break;
                case RpcSecurity.OwnerOnly:
                    if (!NetworkObj.IsMine) return;
                    break;
            }

            MethodInfo meth = entry.Method;
            ParameterInfo[] paramInfo = meth.GetParameters();
            if (passedParams.Length != paramInfo.Length)
            {
                Debug.LogErrorFormat("Invalid parameter set to RPC {0}.{1}", GetType().Name, toCall);
                return;
            }

            // Types must match exactly: passing an int 5 for a float parameter fails here, while
            // null passes for any parameter.
            for (int i = 0; i < paramInfo.Length; i++)
            {
                bool isNullType = passedParams[i] == null;
                if (!isNullType && passedParams[i].GetType() != paramInfo[i].ParameterType)
                {
                    Debug.LogErrorFormat("Invalid parameter RPC {0}.{1} at position {2}. Expected {3} but got {4}",
                        GetType().Name, toCall, i, paramInfo[i].ParameterType, passedParams[i].GetType());
                    return;
                }
            }

            // Local execute time
            if (ShouldRunRpcLocally(recipients, entry))
            {
                // Runs the method on this peer first. Afterwards the target becomes Others so this
                // peer does not receive its own call again. For Server the method returns instead,
                // since the local run on the server was the whole job.
                object ret = meth.Invoke(this, passedParams);
                if (entry.IsCoroutine) StartCoroutine((System.Collections.IEnumerator)ret);

                // If we only needed to run on server, we are done.
                if (recipients == SendOptions.Server) return;

                // Everyone else should
                recipients = SendOptions.Others;
            }

            // Reached either with no local run and the original recipients, or after a local run
            // with Others.
            NetworkObj.Rpc(this, func, recipients, paramInfo, passedParams);
        }


        /// <summary>
        /// Decides whether the calling peer is itself a target. Server runs locally only on the
        /// server. All depends on security, with OwnerOnly and Unknown falling back to ownership.
        /// Any other option never runs locally.
        /// </summary>
        protected bool ShouldRunRpcLocally(SendOptions recipients, RpcEntry rpc)
        {
            switch (recipients)
            {
                case SendOptions.Server:
                    return NetworkManager.IsServer;
                case SendOptions.All:
                    switch (rpc.Security)
                    {
                        case RpcSecurity.All:
                            return true;
                        case RpcSecurity.ServerOnly:
                            return NetworkManager.IsServer;
                        default:
                            return NetworkObj.IsMine;
                    }
            }
            return false;
        }

        /// <summary>
        /// Sends to one player by id; when that id is the local player, the method runs here
        /// instead and nothing is sent.
        /// </summary>
        protected void Rpc(string toCall, ulong recipient, params object[] passedParams)
        {
            RpcLookupInfo lookupInfo = _rpcInfo[GetType()];
            byte func = lookupInfo.MethodToByte[toCall];
            RpcEntry entry = lookupInfo.Rpcs[func];

            switch (entry.Security)
            {
                case RpcSecurity.ServerOnly:
                    if (!NetworkManager.IsServer) return;
                    break;
                case RpcSecurity.OwnerOnly:
                    if (!NetworkObj.IsMine) return;
                    break;
            }

            MethodInfo meth = entry.Method;
            ParameterInfo[] paramInfo = meth.GetParameters();
            if (passedParams.Length != paramInfo.Length)
            {
                Debug.LogErrorFormat("Invalid parameter set to RPC {0}.{1}", GetType().Name, toCall);
                return;
            }

            for (int i = 0; i < paramInfo.Length; i++)
            {
                bool isNullType = passedParams[i] == null;
                if (!isNullType && passedParams[i].GetType() != paramInfo[i].ParameterType)
                {
                    Debug.LogErrorFormat("Invalid parameter RPC {0}.{1} at position {2}. Expected {3} but got {4}",
                        GetType().Name, toCall, i, paramInfo[i].ParameterType, passedParams[i].GetType());
                    return;
                }
            }

            if (recipient == NetworkManager.GetLocalPlayerId())
            {
                object ret = meth.Invoke(this, passedParams);
                if (entry.IsCoroutine) StartCoroutine((System.Collections.IEnumerator)ret);

            }
            else
            {
                NetworkObj.Rpc(this, func, recipient, paramInfo, passedParams);
            }
        }

        // Runs an rpc received from the player sender: a server rpc only from the server, an owner rpc only from the object's owner.
        public void ProcessRpc(byte funcIdx, BinaryReader reader, ulong sender)
        {
            // The index comes off the wire, so it is range-checked before use.
            RpcLookupInfo lookupInfo = _rpcInfo[GetType()];
            if (funcIdx >= lookupInfo.Rpcs.Length)
            {
                Debug.LogWarningFormat("Error trying to find rpc index {0} in component {1}", funcIdx, GetType().Name);
                return;
            }

            RpcEntry entry = lookupInfo.Rpcs[funcIdx];
            // Receive-side checks compare the sender id; All and Unknown RPCs accept any sender.
            switch (entry.Security)
            {
                case RpcSecurity.ServerOnly:
                    if (sender != NetworkManager.Instance.GetOwnerId()) return;
                    break;
                case RpcSecurity.OwnerOnly:
                    if (sender != NetworkObj.OwnerId) return;
                    break;
            }

            MethodInfo meth = entry.Method;
            ParameterInfo[] paramInfo = meth.GetParameters();

            object[] passedParams = new object[paramInfo.Length];
            // Arguments are decoded in declaration order, the same order WriteRpcArguments encoded
            // them; an unsupported type decodes to null and consumes no bytes.
            for (int i = 0; i < paramInfo.Length; i++)
            {
                Type type = paramInfo[i].ParameterType;
                passedParams[i] = RpcConverter.ReadType(type, reader);
            }

            object ret = meth.Invoke(this, passedParams);
            if (entry.IsCoroutine) StartCoroutine((System.Collections.IEnumerator)ret);
        }
    }
}
