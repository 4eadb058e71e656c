/*
 * Shows live network statistics in a text box, rebuilt every frame from the active session: each
 * connection's average and last ping, then packet and byte totals sent and received.
 */
using System.Text;
using BetterTags;
using Alsatix.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace Alsatix.Monocles
{
    public class NetworkStatDebug : MonoBehaviour
    {
        public Text TextBox;

        /// <summary>
        /// Returns null when no object carries the debug tag, so callers must check before use.
        /// </summary>
        public static NetworkStatDebug GetView()
        {
            var go = TagSystem.GameObjectForTag("network_debug_info");
            if (go == null)
            {
                return null;
            }

            return go.GetComponent<NetworkStatDebug>();
        }

        // Update is called once per frame
        void Update()
        {
            var session = NetworkManager.ActiveSession;
            if (session == null)
            {
                // Blanks the display when there is no session, so stale numbers are not kept.
                TextBox.text = string.Empty;
                return;
            }

            var builder = new StringBuilder("Pings:\nEndpoint - avg - last:\n");
            var connections = session.GetConnections();
            for (int i = 0; i < connections.Count; ++i)
            {
                // One line per connection, for example "7: 40ms 52ms" for endpoint 7 with an
                // average of 40 ms and a last ping of 52 ms.
                builder.AppendFormat("{0}: {1}ms {2}ms\n", connections[i].EndpointId, connections[i].PingTime, connections[i].LastPing);
            }

            builder.AppendFormat("Traffic Stats (sent pkt bytes) (recv pkt bytes)\n");
            builder.AppendFormat("({0} {1}) ({2} {3})", session.GetPacketsSent(), session.GetBytesSent(),
                session.GetPacketsReceived(), session.GetBytesReceived());

            TextBox.text = builder.ToString();
        }
    }
}
