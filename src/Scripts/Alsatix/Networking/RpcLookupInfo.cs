/*
 * Per-component-type RPC table: Rpcs holds each RPC method with its security and coroutine flag,
 * and MethodToByte maps a method name to its index in Rpcs.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
namespace Alsatix.Networking
{
    public class RpcEntry
    {
        public MethodInfo Method;
        public RpcSecurity Security;
        public bool IsCoroutine;
    }

    public class RpcLookupInfo
    {
        public Type ComponentType = null;
        public Dictionary<string, byte> MethodToByte = null;
        public RpcEntry[] Rpcs = null;

        public RpcLookupInfo(Type type)
        {
            ComponentType = type;
            MethodToByte = new Dictionary<string, byte>();
        }
    }
}
