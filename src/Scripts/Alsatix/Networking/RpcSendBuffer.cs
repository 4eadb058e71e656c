/*
 * Holds a growable stream of RPC bytes for one recipient set, created with 1200 bytes of capacity.
 * It reports data once anything is written and counts as near capacity past 1000 bytes.
 */
using UnityEngine;
using System.IO;

namespace Alsatix.Networking
{
    public class RpcSendBuffer
    {
        public SendOptions Receipient;
        public MemoryStream Stream;
        public BinaryWriter Writer;

        public RpcSendBuffer(SendOptions receipient)
        {
            Receipient = receipient;
            Stream = new MemoryStream(1200);
            Writer = new BinaryWriter(Stream);
        }

        public bool HasData()
        {
            return Stream.Position > 0;
        }

        public bool NearCapcity()
        {
            return Stream.Position > 1000;
        }
        public void Reset()
        {
            Stream.Position = 0;
            Stream.SetLength(0);
        }
    }
}
