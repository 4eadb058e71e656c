/*
 * Attributes that mark a component method as an RPC and choose who may send it.
 */
using UnityEngine;
using System;

namespace Alsatix.Networking
{
    public abstract class NetworkRpc : System.Attribute { }
    public class ServerRpc : NetworkRpc { }
    public class OwnerRpc : NetworkRpc { }
    public class UncheckedRpc : NetworkRpc { }

}
