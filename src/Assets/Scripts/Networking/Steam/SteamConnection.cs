using System;
using Steamworks;
using UnityEngine;

namespace Alsatix.Networking.Steam {
    public class SteamConnection : Connection {
        public CSteamID SteamEndpointId;

        private readonly SteamSession _session;
        private readonly Callback<P2PSessionConnectFail_t> _sessionConnectFailCallback;

        public SteamConnection(SteamSession session, CSteamID endpointId) : base(session, endpointId.m_SteamID) {
            _session = session;
            SteamEndpointId = endpointId;

            _sessionConnectFailCallback = new Callback<P2PSessionConnectFail_t>(SessionConnectFailed);
        }

        public override void WriteMessage(string channelId, Message msg, MessageReliability reliability = MessageReliability.Reliable) {
            Channel channel = _session.FindChannel(channelId);
            channel.SendMessage(msg, EndpointId, reliability);
        }

        public override bool ProcessMessage(string channel, byte[] data) {
            Debug.LogFormat("Message from {0}/{1} : {2}", channel, SteamEndpointId, BitConverter.ToString(data));
            return true;
        }

        public override void Close() {
            _sessionConnectFailCallback.Unregister();
            SteamNetworking.CloseP2PSessionWithUser(SteamEndpointId);
        }

        private void SessionConnectFailed(P2PSessionConnectFail_t param) {
            Debug.LogFormat("Session.SessionConnectFailed remote {0} error {1}", param.m_steamIDRemote,
                (EP2PSessionError) param.m_eP2PSessionError);
        }
    }
}
