using System;
using System.Collections.Generic;
using Alsatix.Networking.Messages;

namespace Alsatix.Networking {
    public abstract class Session {
        public const int SampleSlots = 100;

        public Lobby Lobby;
        public bool Initialized;

        protected int _currentSlot;
        protected long[] BytesSent;
        protected long[] BytesReceived;
        protected int[] PacketsSent;
        protected int[] PacketsReceived;
        protected bool MessageProcessingPaused;

        protected Dictionary<Type, Connection.MessageTypeHandler> AdditionalHandlers;

        public long ServerTime {
            get {
                Connection con = GetConnectionForEndpoint(Lobby.GetOwnerId());
                return con == null ? 0 : con.SynchronizedTime;
            }
        }

        public long ServerPing {
            get {
                Connection con = GetConnectionForEndpoint(Lobby.GetOwnerId());
                return con == null ? 0 : con.PingTime;
            }
        }
        
        protected Session(Lobby lobby) {
            BytesSent = new long[SampleSlots];
            BytesReceived = new long[SampleSlots];
            PacketsSent = new int[SampleSlots];
            PacketsReceived = new int[SampleSlots];

            AdditionalHandlers = new Dictionary<Type, Connection.MessageTypeHandler>();

            Lobby = lobby;
        }
        
        public long GetBytesSent() {
            return BytesSent[_currentSlot];
        }

        public long GetBytesReceived() {
            return BytesReceived[_currentSlot];
        }

        public long GetPacketsSent() {
            return PacketsSent[_currentSlot];
        }

        public long GetPacketsReceived() {
            return PacketsReceived[_currentSlot];
        }

        public void PauseMessageProcessing() {
            MessageProcessingPaused = true;
        }

        public void ResumeMessageProcessing() {
            MessageProcessingPaused = false;
        }

        public bool IsMessageProcessingPaused { get { return MessageProcessingPaused; } }

        public void AddHandler(Type msgType, Connection.MessageTypeHandler handler) {
            AdditionalHandlers[msgType] = handler;
            List<Connection> connections = GetConnections();
            for (int i = 0; i < connections.Count; i++) {
                Connection con = connections[i];
                con.AddMessageHandler(msgType, handler);
            }
        }

        protected void AddAllHandlersToConnection(Connection con) {
            foreach (Type msgType in AdditionalHandlers.Keys) {
                con.AddMessageHandler(msgType, AdditionalHandlers[msgType]);
            }
        }

        protected void RegisterDefaultHandlers() {
            AddHandler(typeof(SetPlayerShortIdMessage), ProcessShortIdMessage);
        }

        protected bool ProcessShortIdMessage(string channel, Message msgObj) {
            SetPlayerShortIdMessage msg = (SetPlayerShortIdMessage) msgObj;
            PlayerInfo info = Lobby.GetPlayerForId(msg.PlayerId);
            info.ShortId = msg.ShortId;
            MessageSystem.ReturnMessageObject(msgObj);
            return true;
        }

        public abstract void CreateConnection(ulong toPlayer);

        public abstract void DestroyConnection(ulong toPlayer);

        public abstract Connection GetConnectionForEndpoint(ulong toPlayer);
        
        public abstract List<Connection> GetConnections();

        public abstract void SendMessage(string channel, Message toSend, SendOptions recipient, MessageReliability reliability = MessageReliability.Reliable);
        
        public abstract void SendMessageToPlayer(string channel, Message msg, ulong specificPlayer, MessageReliability reliability = MessageReliability.Reliable);
        
        public abstract void BroadcastMessage(string channel, Message toSend, MessageReliability reliability = MessageReliability.Reliable);

        public abstract Channel CreateChannel(string id);

        public abstract List<string> GetChannelNames();
        
        public abstract void UpdateSession();

        public abstract void LeaveSession();

        public abstract void RecordStats();

        internal abstract void RouteMessageToConnection(ulong endpoint, string channel, Message data);

        internal abstract Channel FindChannel(string id);
    }
}
