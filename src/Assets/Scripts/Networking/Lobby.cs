using System;
using System.Collections.Generic;

namespace Alsatix.Networking {
    public enum LobbyVisibility {
        Private,
        FriendsOnly,
        Public,
        All
    }

    public class PlayerInfo {
        public ulong Id;
        public string Name;
        public bool IsMatchOwner;
        public byte ShortId;
    }

    public class ChatMessage {
        public ulong PlayerId;
        public string Message;

        public virtual string GetPlayerName() {
            return PlayerId.ToString();
        }
    }

    // A game's lobby: its players and settings, and the events of joining, players coming and going, and chat.
    public abstract class Lobby {
        public readonly ulong Id;
        public Session Session;
        public bool Initialized;
        public List<PlayerInfo> Players = new List<PlayerInfo>();
        public int MaxPlayers;
        public int NumPlayers;
        public string Title;
        public ulong OriginalOwnerId;
        public LobbyVisibility Visibility = LobbyVisibility.Public;

        public event Action<bool> OnLobbyJoined;
        public event Action<Lobby> OnJoinedLobbyInitialized;
        public event Action<Lobby> OnNewLobbyInfo;
        public event Action<PlayerInfo> OnPlayerEntered;
        public event Action<PlayerInfo, bool> OnPlayerLeft;
        public event Action OnLostConnectionToHost;
        public event Action<ChatMessage> OnNewChatMessage;

        protected Lobby(ulong id) {
            Id = id;
        }

        public bool IsOwner {
            get { return GetOwnerId() == GetLocalPlayerId(); }
        }

        public PlayerInfo GetOwner() {
            return Players.Find(p => p.IsMatchOwner);
        }

        public ulong GetOwnerId() {
            PlayerInfo owner = GetOwner();
            return owner == null ? 0 : owner.Id;
        }

        public ulong GetOriginalOwnerId() {
            return OriginalOwnerId;
        }

        public PlayerInfo GetPlayerForId(ulong id) {
            return Players.Find(p => p.Id == id);
        }

        public bool PlayerInLobby(ulong id) {
            return GetPlayerForId(id) != null;
        }

        public abstract void SendMessage(string toSend);

        public abstract ulong GetLocalPlayerId();

        public abstract void JoinLobby();

        public abstract void LeaveLobby();

        public abstract void CreateSession();

        public abstract LobbyVisibility GetVisibility();

        public abstract bool SetVisibility(LobbyVisibility newState);

        public abstract bool SetJoinable(bool val);

        public abstract bool IsJoinable();

        protected void ClearEventListeners() {
            OnLobbyJoined = null;
            OnJoinedLobbyInitialized = null;
            OnNewLobbyInfo = null;
            OnPlayerEntered = null;
            OnPlayerLeft = null;
            OnLostConnectionToHost = null;
            OnNewChatMessage = null;
        }

        protected void NotifyOnLobbyJoinListeners(bool success) {
            OnLobbyJoined?.Invoke(success);
        }

        protected void NotifyOnLobbyInitialized() {
            OnJoinedLobbyInitialized?.Invoke(this);
        }

        protected void NotifyOnNewLobbyInfo() {
            OnNewLobbyInfo?.Invoke(this);
        }

        protected void NotifyOnPlayerEntered(PlayerInfo player) {
            OnPlayerEntered?.Invoke(player);
        }

        protected void NotifyOnPlayerLeft(PlayerInfo player, bool wasOwner) {
            OnPlayerLeft?.Invoke(player, wasOwner);
        }

        protected void NotifyLostConnectionToHost() {
            OnLostConnectionToHost?.Invoke();
        }

        protected void NotifyOnNewChatMessage(ChatMessage message) {
            OnNewChatMessage?.Invoke(message);
        }
    }
}
