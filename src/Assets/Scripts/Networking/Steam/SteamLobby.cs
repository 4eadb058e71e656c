using System;
using System.Collections.Generic;
using System.Text;
using Steamworks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Alsatix.Networking.Steam {
    public class SteamLobby : Lobby {
        private readonly CSteamID _lobbyId;
        private SteamSession _activeSession;
        private bool _isJoinable;

        private CallResult<LobbyEnter_t> _lobbyEntered;
        private Callback<LobbyDataUpdate_t> _lobbyUpdated;
        private Callback<LobbyChatUpdate_t> _lobbyChatUpdate;
        private Callback<LobbyChatMsg_t> _lobbyChatMessage;
        private Callback<P2PSessionRequest_t> _sessionRequest;
        private Callback<P2PSessionConnectFail_t> _sessionFailed;

        private ulong _cachedLocalPlayerId = ulong.MaxValue;

        public SteamLobby(ulong id) : base(id) {
            _lobbyId = new CSteamID(id);
            _isJoinable = true;
        }

        public void InitializeCreatedLobby() {
            RegisterCallbacks();
        }

        public override void SendMessage(string toSend) {
            byte[] messageData = Encoding.UTF8.GetBytes(toSend);
            SteamMatchmaking.SendLobbyChatMsg(_lobbyId, messageData, messageData.Length);
        }

        public override ulong GetLocalPlayerId() {
            if (_cachedLocalPlayerId == ulong.MaxValue) {
                _cachedLocalPlayerId = SteamUser.GetSteamID().m_SteamID;
            }

            return _cachedLocalPlayerId;
        }

        public override void JoinLobby() {
            RegisterCallbacks();
            SteamAPICall_t lobbyJoin = SteamMatchmaking.JoinLobby(_lobbyId);
            if (_lobbyEntered == null) {
                _lobbyEntered = new CallResult<LobbyEnter_t>(OnLobbyEnter);
            }

            _lobbyEntered.Set(lobbyJoin);
        }

        public override void LeaveLobby() {
            UnregisterCallbacks();
            ClearEventListeners();
            Session?.LeaveSession();
            _activeSession = null;
            Session = null;
            Initialized = false;
            Players.Clear();
            SteamMatchmaking.LeaveLobby(_lobbyId);
        }

        public override void CreateSession() {
            _activeSession = new SteamSession(this);
            Session = _activeSession;

            _activeSession.CreateConnection(GetOwnerId());

            Session.Initialized = true;
        }

        private PlayerInfo GetPlayerInfo(CSteamID playerId) {
            return new PlayerInfo {
                Id = playerId.m_SteamID,
                Name = SteamFriends.GetFriendPersonaName(playerId),
                IsMatchOwner = SteamMatchmaking.GetLobbyOwner(_lobbyId) == playerId
            };
        }

        private void OnLobbyEnter(LobbyEnter_t data, bool ioFailure) {
            bool success = !ioFailure && data.m_EChatRoomEnterResponse == (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            NotifyOnLobbyJoinListeners(success);
        }

        private void OnLobbyUpdate(LobbyDataUpdate_t param) {
            if (param.m_ulSteamIDLobby != Id) {
                Debug.LogWarning("Lobby getting lobby update info for wrong match");
                Debug.LogWarningFormat("Lobby: {0} Info: {1}", Id, param.m_ulSteamIDLobby);
                return;
            }

            UpdateInfo();

            Debug.LogFormat("SteamLobby::LobbyDataUpdate: lobby {0} member {1} success {2}", param.m_ulSteamIDLobby, param.m_ulSteamIDMember,
                param.m_bSuccess);
            if (!Initialized) {
                Initialized = true;
                ReadAllPlayers();
                OriginalOwnerId = GetOwnerId();
                NotifyOnLobbyJoinListeners(true);
                NotifyOnLobbyInitialized();
            }

            NotifyOnNewLobbyInfo();
        }

        private void UpdateInfo() {
            MaxPlayers = SteamMatchmaking.GetLobbyMemberLimit(_lobbyId);
            NumPlayers = SteamMatchmaking.GetNumLobbyMembers(_lobbyId);
            if (NumPlayers != Players.Count) {
                ReadAllPlayers();
            }
        }

        private void ReadAllPlayers() {
            List<PlayerInfo> players = new List<PlayerInfo>();
            for (int i = 0; i < NumPlayers; i++) {
                CSteamID playerId = SteamMatchmaking.GetLobbyMemberByIndex(_lobbyId, i);
                players.Add(GetPlayerInfo(playerId));
            }

            Players = players;
        }

        public override LobbyVisibility GetVisibility() {
            return Visibility;
        }

        public override bool SetVisibility(LobbyVisibility newState) {
            if (Visibility == newState) {
                return true;
            }

            bool setSuccessful = false;
            switch (newState) {
                case LobbyVisibility.Private:
                    setSuccessful = SteamMatchmaking.SetLobbyType(_lobbyId, ELobbyType.k_ELobbyTypePrivate);
                    break;
                case LobbyVisibility.FriendsOnly:
                    setSuccessful = SteamMatchmaking.SetLobbyType(_lobbyId, ELobbyType.k_ELobbyTypeFriendsOnly);
                    break;
                case LobbyVisibility.Public:
                    setSuccessful = SteamMatchmaking.SetLobbyType(_lobbyId, ELobbyType.k_ELobbyTypePublic);
                    break;
            }

            if (setSuccessful) {
                Visibility = newState;
            }

            return setSuccessful;
        }

        public override bool SetJoinable(bool val) {
            bool setSuccessful = SteamMatchmaking.SetLobbyJoinable(_lobbyId, val);
            if (setSuccessful) {
                _isJoinable = val;
            }

            return setSuccessful;
        }

        public override bool IsJoinable() {
            return _isJoinable;
        }

        private void LobbyChatUpdated(LobbyChatUpdate_t param) {
            if (param.m_ulSteamIDLobby != Id) {
                Debug.LogWarning("Lobby getting chat update info for wrong match");
                Debug.LogWarningFormat("Lobby: {0} Info: {1}", Id, param.m_ulSteamIDLobby);
                return;
            }

            Debug.LogFormat("SteamLobby::LobbyChatUpdated: lobby {0} state change {1} id changed {2} changed by {3}", param.m_ulSteamIDLobby,
                param.m_rgfChatMemberStateChange, param.m_ulSteamIDUserChanged, param.m_ulSteamIDMakingChange);
            EChatMemberStateChange change = (EChatMemberStateChange) param.m_rgfChatMemberStateChange;
            switch (change) {
                case EChatMemberStateChange.k_EChatMemberStateChangeEntered:
                    PlayerInfo newPlayer = new PlayerInfo {
                        Id = param.m_ulSteamIDUserChanged,
                        Name = SteamFriends.GetFriendPersonaName(new CSteamID(param.m_ulSteamIDUserChanged)),
                        IsMatchOwner = param.m_ulSteamIDUserChanged == SteamMatchmaking.GetLobbyOwner(_lobbyId).m_SteamID
                    };
                    Players.Add(newPlayer);
                    NotifyOnPlayerEntered(newPlayer);
                    _activeSession?.CreateConnection(newPlayer.Id);
                    break;
                default:
                    // Player Disconnect
                    if (param.m_ulSteamIDUserChanged == GetOriginalOwnerId()) {
                        NotifyLostConnectionToHost();
                    }

                    PlayerInfo leavingPlayer = Players.Find(p => p.Id == param.m_ulSteamIDUserChanged);
                    NotifyOnPlayerLeft(leavingPlayer, leavingPlayer != null && leavingPlayer.IsMatchOwner);
                    if (leavingPlayer != null) {
                        Players.Remove(leavingPlayer);
                    }

                    _activeSession?.DestroyConnection(param.m_ulSteamIDUserChanged);
                    break;
            }

            UpdateInfo();
            NotifyOnNewLobbyInfo();
        }

        private void LobbyChatMessage(LobbyChatMsg_t param) {
            if (param.m_ulSteamIDLobby != Id) {
                Debug.LogWarning("Lobby getting chat message info for wrong match");
                Debug.LogWarningFormat("Lobby: {0} Info: {1}", Id, param.m_ulSteamIDLobby);
                return;
            }

            Debug.LogFormat("SteamLobby::LobbyChatMessage: lobby {0} chat id {1} type {2} user {3}", param.m_ulSteamIDLobby, param.m_iChatID, param.m_eChatEntryType,
                param.m_ulSteamIDUser);

            CSteamID userId;
            byte[] chatBuffer = new byte[1024];
            EChatEntryType chatType;
            int bytesRead = SteamMatchmaking.GetLobbyChatEntry(new CSteamID(param.m_ulSteamIDLobby), (int)param.m_iChatID, out userId, chatBuffer, chatBuffer.Length, out chatType);

            string message = chatType == EChatEntryType.k_EChatEntryTypeChatMsg ? Encoding.UTF8.GetString(chatBuffer, 0, bytesRead) : string.Empty;
            Debug.LogFormat("Chat Entry: {0}, {1}", chatType, message);

            if (chatType == EChatEntryType.k_EChatEntryTypeChatMsg) {
                SteamChatMessage chatMessage = new SteamChatMessage() {
                    PlayerId = param.m_ulSteamIDUser,
                    Message = message
                };

                NotifyOnNewChatMessage(chatMessage);
            }
        }

        private void SessionRequest(P2PSessionRequest_t req) {
            Debug.LogFormat("SteamLobby::SessionRequest: remote {0}", req.m_steamIDRemote);
            if (_activeSession != null) {
                return;
            }

            bool fromMatchmate = PlayerInLobby(req.m_steamIDRemote.m_SteamID);
            if (fromMatchmate) {
                SteamNetworking.AcceptP2PSessionWithUser(req.m_steamIDRemote);
            }
        }

        private void SessionFailed(P2PSessionConnectFail_t param) {
            Debug.LogFormat("SteamLobby::SessionFailed: remote {0}, error {1}", param.m_steamIDRemote, param.m_eP2PSessionError);
        }

        private void RegisterCallbacks() {
            if (_lobbyUpdated == null) {
                _lobbyUpdated = new Callback<LobbyDataUpdate_t>(OnLobbyUpdate);
            }

            if (_lobbyChatUpdate == null) {
                _lobbyChatUpdate = new Callback<LobbyChatUpdate_t>(LobbyChatUpdated);
            }

            if (_lobbyChatMessage == null) {
                _lobbyChatMessage = new Callback<LobbyChatMsg_t>(LobbyChatMessage);
            }

            if (_sessionRequest == null) {
                _sessionRequest = new Callback<P2PSessionRequest_t>(SessionRequest);
            }

            if (_sessionFailed == null) {
                _sessionFailed = new Callback<P2PSessionConnectFail_t>(SessionFailed);
            }
        }

        private void UnregisterCallbacks() {
            if (_lobbyUpdated != null) {
                _lobbyUpdated.Unregister();
                _lobbyUpdated = null;
            }

            if (_lobbyChatUpdate != null) {
                _lobbyChatUpdate.Unregister();
                _lobbyChatUpdate = null;
            }

            if (_lobbyChatMessage != null) {
                _lobbyChatMessage.Unregister();
                _lobbyChatMessage = null;
            }

            if (_sessionRequest != null) {
                _sessionRequest.Unregister();
                _sessionRequest = null;
            }

            if (_sessionFailed != null) {
                _sessionFailed.Unregister();
                _sessionFailed = null;
            }
        }
    }
}
