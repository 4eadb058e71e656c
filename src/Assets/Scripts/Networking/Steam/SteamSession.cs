/*
 * Runs a peer-to-peer Steam session for a lobby. It accepts P2P requests from lobby members, keeps
 * one SteamConnection per remote Steam id and a set of named SteamChannel objects, and routes
 * outgoing messages to connections according to the recipient option. UpdateSession drives
 * channels and connections with elapsed milliseconds and moves channel counters into the base
 * class's sample slots about once per second. When this side owns the lobby, it also hands out
 * byte short ids to players and tells every connected player about them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Networking.Steam
{
    public class SteamSession : Session
    {
        readonly Steamworks.Callback<Steamworks.P2PSessionRequest_t> _sessionRequestCallback;

        /// <summary>
        /// _connections and _connectionLookup hold the same connections: the list gives ordered
        /// iteration and the dictionary is keyed by Steam id. CreateConnection and
        /// DestroyConnection update both together.
        /// </summary>
        readonly List<SteamConnection> _connections;

        readonly Dictionary<ulong, SteamConnection> _connectionLookup;

        /// <summary>
        /// Channels use the same pairing, with the dictionary keyed by channel name.
        /// </summary>
        readonly List<SteamChannel> _channels;

        readonly Dictionary<string,SteamChannel> _channelLookup;

        /// <summary>
        /// DateTime ticks up to the last whole millisecond that has been processed.
        /// </summary>
        long _lastUpdate;

        /// <summary>
        /// Starts at 0, so the lobby owner gets short id 0 in the constructor; because it is a
        /// byte, it wraps to 0 after 255.
        /// </summary>
        byte _nextShortId;

        public SteamSession( Lobby lobby ) : base(lobby)
        {
            Debug.LogFormat("SteamSession: Creating session with lobby: {0}", lobby.Id);
            _sessionRequestCallback = Steamworks.Callback<Steamworks.P2PSessionRequest_t>.Create(SessionRequest);

            _connections = new List<SteamConnection>();
            _channels = new List<SteamChannel>();
            _connectionLookup = new Dictionary<ulong, SteamConnection>();
            _channelLookup = new Dictionary<string, SteamChannel>();

            // The "default" channel is created here because CreateConnection sends its
            // initialization and short id messages on it.
            RegisterDefaultHandlers();

            CreateChannel("default");

            _lastUpdate = DateTime.Now.Ticks;

            if (lobby.IsOwner)
            {
                PlayerInfo player = lobby.GetOwner();
                player.ShortId = _nextShortId++;
            }
        }

        long _toNextStatRecord = 0;
        /// <summary>
        /// Sums and clears every channel's counters, then stores the totals in the next slot of the
        /// base arrays, wrapping to slot 0 after SampleSlots - 1.
        /// </summary>
        public override void RecordStats()
        {
            long bytesRecv = 0;
            long bytesSent = 0;
            int packetsRecv = 0;
            int packetsSent = 0;

            for (int i = 0; i < _channels.Count; ++i)
            {
                bytesRecv += _channels[i].BytesReceived;
                bytesSent += _channels[i].BytesSent;
                packetsRecv += _channels[i].PacketsReceived;
                packetsSent += _channels[i].PacketsSent;

                _channels[i].ClearStats();
            }

            _currentSlot = (_currentSlot + 1) % SampleSlots;
            BytesSent[_currentSlot] = bytesSent;
            BytesReceived[_currentSlot] = bytesRecv;
            PacketsSent[_currentSlot] = packetsSent;
            PacketsReceived[_currentSlot] = packetsRecv;
        }

        public override void LeaveSession()
        {
            // Unregistered so that later P2P requests no longer reach SessionRequest.
            _sessionRequestCallback.Unregister();

            foreach( PlayerInfo player in Lobby.Players ) {
                // Closes the Steam P2P session with every lobby player except the local one.
                if (player.Id != Lobby.GetLocalPlayerId()) {
                    Steamworks.SteamNetworking.CloseP2PSessionWithUser(new Steamworks.CSteamID(player.Id));
                }
			}
        }

        public override void UpdateSession()
        {
            for (int i = 0; i < _channels.Count; ++i)
            {
                _channels[i].UpdateChannel();
            }

            const long kTicksPerMs = 10000;
            long now = DateTime.Now.Ticks;
            // Integer division drops the sub-millisecond remainder: 25,000 ticks since _lastUpdate
            // give a deltaMs of 2.
            long deltaMs = ( now - _lastUpdate ) / kTicksPerMs;
            for (int i = 0; i < _connections.Count; ++i)
            {
                _connections[i].UpdateConnection(deltaMs);
            }

            _toNextStatRecord += deltaMs;

            // At most one sample is recorded per update, and subtracting 1000 keeps the overshoot,
            // so 1,250 ms accumulated records once and leaves 250.
            if (_toNextStatRecord >= 1000L)
            {
                RecordStats();
                _toNextStatRecord -= 1000L;
            }

            // The part of a millisecond left counts in the next update.
            _lastUpdate += deltaMs * kTicksPerMs;
        }

        public override Channel CreateChannel( string id )
        {
            // Asking again for an existing name returns the channel already made.
            if (_channelLookup.ContainsKey(id))
            {
                return _channelLookup[id];
            }

            Debug.Log("Creating channel with name " + id);

            SteamChannel channel = new SteamChannel(this, id);
            _channels.Add(channel);
            _channelLookup[id] = channel;

            return channel;
        }

        internal override Channel FindChannel( string id )
        {
            // Returns the named channel and creates it on a miss, so it never returns null.
            return ( _channelLookup.ContainsKey(id) ) 
                ? _channelLookup[id]
                : CreateChannel(id);
        }

        internal override void RouteMessageToConnection( ulong endpoint, string channel, Message msg )
        {
            // Messages from a Steam id with no connection are dropped with a warning.
            SteamConnection conn = FindConnectionForId( new Steamworks.CSteamID(endpoint) );
            if (conn == null)
            {
                Debug.LogWarningFormat("Discarding messages from endpoint {0} on channel {1}", endpoint, channel);
                return;
            }

            conn.ProcessMessage(channel, msg);
        }

		public override void CreateConnection( ulong id )
		{
            Steamworks.CSteamID user = new Steamworks.CSteamID(id);
            // Does nothing when a connection to this id already exists.
            if (!HasConnection(user))
            {
                CreateConnection(user);
            }
		}

        void CreateConnection( Steamworks.CSteamID id )
        {
            Debug.Log("Creating connection to user " + id);
            var conn = new SteamConnection(this, id);

            // Registered before any message is sent, so SendMessage and SendMessageToPlayer below
            // can already find the new connection.
            _connectionLookup[id.m_SteamID] = conn;
            _connections.Add(conn);

            // add all handlers
            AddAllHandlersToConnection(conn);

            // send the initialization message on a channel.
            Messages.InitializationMessage initMessage = MessageSystem.GetMessageObject<Messages.InitializationMessage>();
            conn.WriteMessage("default", initMessage, MessageReliability.Reliable);
            MessageSystem.ReturnMessageObject(initMessage);

            // we are the session host?  we need to assign the new guy a short id
            if (Lobby.IsOwner && id.m_SteamID != Lobby.GetOwnerId())
            {
                PlayerInfo newPlayer = Lobby.GetPlayerForId(id.m_SteamID);
                newPlayer.ShortId = _nextShortId++;

                Messages.SetPlayerShortIdMessage shortId = MessageSystem.GetMessageObject<Messages.SetPlayerShortIdMessage>();
                shortId.PlayerId = newPlayer.Id;
                shortId.ShortId = newPlayer.ShortId;
                // SendMessage returns this reliable message to the pool, so the loop below fetches
                // a fresh message for each player.
                SendMessage("default", shortId, SendOptions.Others, MessageReliability.Reliable);

                // Sends the new player every other player's short id, addressed only to the new
                // player; each message is returned here because SendMessageToPlayer does not
                // return it.
                foreach (PlayerInfo player in Lobby.Players)
                {
                    if (!ReferenceEquals(newPlayer, player))
                    {
                        shortId = MessageSystem.GetMessageObject<Messages.SetPlayerShortIdMessage>();
                        shortId.PlayerId = player.Id;
                        shortId.ShortId = player.ShortId;
                        SendMessageToPlayer("default", shortId, newPlayer.Id, MessageReliability.Reliable);
                        MessageSystem.ReturnMessageObject(shortId);
                    }
                }
            }
        }

        public override void DestroyConnection(ulong id)
        {
            // An unknown id is ignored; a known one is closed and then removed from both
            // collections.
            if (_connectionLookup.ContainsKey(id))
            {
                SteamConnection conn = _connectionLookup[id];
                conn.Close();
                _connectionLookup.Remove(id);
                _connections.Remove(conn);
            }
        }

		public override Connection GetConnectionForEndpoint( ulong toPlayer )
		{
			if (_connectionLookup.ContainsKey(toPlayer))
			{
				return _connectionLookup[toPlayer];
			}
            return null;
		}

        public override List<Connection> GetConnections()
        {
            // Returns a new list, so callers can change it without touching the session's own
            // list.
            return new List<Connection>( _connections.ToArray() );
        }
			
		public override void BroadcastMessage( string channel, Message toSend,  MessageReliability reliability = MessageReliability.Reliable )
		{
			Message orig = toSend;
			// With three connections and an Unreliable send, the first gets the original message
			// and the other two each get a clone of it.
			for (int i = 0; i < _connections.Count; ++i)
			{
				// because of unreliable messages being "pooled" internally, we need to create new messages for each connection.
				if (reliability == MessageReliability.Unreliable && i > 0)
				{
					toSend = MessageSystem.CloneMessage(orig);
				}

                _connections[i].WriteMessage(channel, toSend, reliability);
			}

            // if unreliable, return message now since we are responsible
            if (reliability == MessageReliability.Unreliable)
            {
                MessageSystem.ReturnMessageObject( toSend );
            }
		}

		public override void SendMessage( string channel, Message toSend, SendOptions recipient, MessageReliability reliability = MessageReliability.Reliable )
		{
            // Once anything has been sent, the message is cloned before the switch, so a clone can
            // be made even for a connection that the recipient filter then skips.
            ulong hostId = Lobby.GetOwnerId();
            int numSent = 0;
			for (int i = 0; i < _connections.Count; ++i)
			{
                // if we already sent a message and its an unreliable send, we need to clone this message to a unique new one
                if (numSent > 0 && reliability == MessageReliability.Unreliable)
                {
                    toSend = MessageSystem.CloneMessage(toSend);
                }

                SteamConnection conn = _connections[i];
                bool isOurConnection = conn.EndpointId == Lobby.GetLocalPlayerId();
				switch (recipient)
				{
                    case SendOptions.Server:
                        // Server means the connection whose endpoint is the lobby owner.
                        if (conn.EndpointId == hostId)
                        {
                            conn.WriteMessage(channel, toSend, reliability);
                            ++numSent;
                        }
                        break;

                    // Everyone but us
				    case SendOptions.Others:
						if (!isOurConnection)
                        {
                            conn.WriteMessage(channel, toSend, reliability);
                            ++numSent;
                        }
						break;

					// Send to all people - everyone
				    case SendOptions.All:
				    // All, and any option not listed, write to every connection.
				    default:
                        conn.WriteMessage(channel, toSend, reliability);
                        ++numSent;
                        break;

				}
			}

            // if this guy was sent reliably, return it to the pool now
            if (reliability != MessageReliability.Unreliable)
            {
                // Callers must not reuse a reliably sent message after this call, because it is
                // back in the pool.
                MessageSystem.ReturnMessageObject( toSend );
            }
		}

		public override void SendMessageToPlayer( string channel, Message msg, ulong specificPlayer, MessageReliability reliability = MessageReliability.Reliable )
		{
            // Only writes the message: unlike SendMessage, it leaves returning the message to the
            // caller, and an unknown player is logged and skipped.
            SteamConnection conn = FindConnectionForId(new Steamworks.CSteamID(specificPlayer));
            if (conn == null)
            {
                Debug.Log("Can't find connection for id: " + specificPlayer);
                Debug.Log(msg);
                return;
            }
            conn.WriteMessage(channel, msg, reliability);
		}

        void SessionRequest( Steamworks.P2PSessionRequest_t param )
        {
            Debug.LogFormat("Session::SessionRequest: remote {0}", param.m_steamIDRemote);
            Steamworks.CSteamID id = param.m_steamIDRemote;
            List<PlayerInfo> players = Lobby.Players;
            // Only Steam ids found among the lobby's players are accepted; requests from anyone
            // else get no answer and no connection.
            foreach (PlayerInfo player in players)
            {
                if (player.Id == id.m_SteamID)
                {
                // accept their offer.
                    Steamworks.SteamNetworking.AcceptP2PSessionWithUser(id);

                    // A connection may already exist from an earlier CreateConnection call, and in
                    // that case it is kept.
                    SteamConnection conn = FindConnectionForId(id);
                    if (conn == null)
                    {
                        CreateConnection(id);
                    }
                }
            }
        }



		#region --protected--

		SteamConnection FindConnectionForId( Steamworks.CSteamID id )
		{
            // Returns null rather than throwing when no connection exists for the id.
            return ( _connectionLookup.ContainsKey(id.m_SteamID) ) 
                ? _connectionLookup[ id.m_SteamID ]
                : null;
		}

		bool HasConnection( Steamworks.CSteamID id )
		{
            return _connectionLookup.ContainsKey(id.m_SteamID);
		}
        #endregion

        /// <summary>
        /// Names come back in the order the channels were created.
        /// </summary>
        public override List<string> GetChannelNames()
        {
            List<string> channelNames = new List<string>();
            for (int i = 0; i < _channels.Count; ++i)
            {
                channelNames.Add(_channels[i].ChannelId);
            }

            return channelNames;
        }
    }

}
