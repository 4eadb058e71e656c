/*
 * Shows the current online lobby: its title, the player count, one row per player with ping, and
 * whether the game can start. SetLobby subscribes to the lobby's events and makes its session
 * active. Those events, and a per-frame refresh once the session is initialized, all lead to
 * UpdateInfo. Leaving unsubscribes and resets the screen to its empty state. Starting locks the
 * lobby, fills PersistentGameInfo with every network player and loads the controls scene.
 */
using System.Collections.Generic;
using Alsatix.Networking;
using Steamworks;
using UnityEngine;

namespace Alsatix.Monocles
{
    // Manages the lobby ui on the online lobby screen
    public class OnlineGameUI : MonoBehaviour
    {
        public UILabel GameTitle;
        public UILabel PlayerCount;
        public UILabel PreparingConnectionsLabel;
        public OnlineLobbyList LobbyList;
        public List<OnlinePlayerInfo> PlayerInfo;
        public UIButton LeaveGameButton;
        public UIButton StartGameButton;

        public GameObject PersistentInfoPrefab;

        public Lobby CurrentLobby;
        public Session CurrentSession;

        public void SetLobby(Lobby lobby)
        {
            CurrentLobby = lobby;
            // These handlers stay attached until UnregisterCallbacks, which OnLeaveGame and
            // OnStartGame call.
            CurrentLobby.OnPlayerEntered += PlayerEntered;
            CurrentLobby.OnPlayerLeft += PlayerLeft;
            lobby.OnNewLobbyInfo += NewLobbyInfo;

            CurrentSession = lobby.Session;
            // Making the lobby's session active lets other screens reach it through
            // NetworkManager.ActiveSession.
            NetworkManager.Instance.SetActiveSession(CurrentSession);
            UpdateInfo();
        }

        private void UnregisterCallbacks()
        {
            if (CurrentLobby == null)
            {
                return;
            }

            CurrentLobby.OnPlayerEntered -= PlayerEntered;
            CurrentLobby.OnPlayerLeft -= PlayerLeft;
            CurrentLobby.OnNewLobbyInfo -= NewLobbyInfo;
        }

        private void NewLobbyInfo(Lobby lobby)
        {
            UpdateInfo();
        }

        void PlayerLeft(Alsatix.Networking.PlayerInfo player, bool wasOwner)
        {
            UpdateInfo();
        }

        void PlayerEntered(Alsatix.Networking.PlayerInfo player)
        {
            UpdateInfo();
        }

        public void OnLeaveGame()
        {
            if (CurrentLobby != null)
            {
                UnregisterCallbacks();
                if (NetworkManager.IsServer)
                {
                    // Only the host removes its own lobby from the list shown on this screen.
                    LobbyList.RemoveLobby(CurrentLobby);
                }
            }

            NetworkManager.Instance.LeaveActiveSession();
            CurrentSession = null;
            CurrentLobby = null;
            // With CurrentLobby null, UpdateInfo clears every label and disables both buttons.
            UpdateInfo();
        }

        public void OnStartGame()
        {
            UnregisterCallbacks();
            // Non-hosts only stop listening here. The host alone starts the game.
            if (NetworkManager.IsServer)
            {
                StartGame();
            }
        }

        public void StartGame()
        {
            // The lobby is marked not joinable before the scene change.
            CurrentLobby.SetJoinable(false);

            CreatePlayerInfo();

            NetworkManager.LoadLevel("controls");
        }

        private void CreatePlayerInfo()
        {
            var info = PersistentGameInfo.Instance;
            if (info == null)
            {
                // An existing PersistentGameInfo is reused if one is present. Otherwise one is
                // spawned through NetworkManager from the prefab.
                var obj = NetworkManager.Instantiate(PersistentInfoPrefab, Vector3.zero, Quaternion.identity,
                    Vector3.one);
                info = obj.GetComponent<PersistentGameInfo>();
            }

            info.CallSetGameType(GameType.NetworkMP);

            var players = NetworkManager.GetNetworkPlayers();
            foreach (var player in players)
            {
                info.CallAddUser(player.Name, player.Id);
            }
        }

        public void UpdateInfo()
        {
            if (CurrentLobby == null || CurrentLobby.GetOwner() == null)
            {
                GameTitle.text = string.Empty;
                PlayerCount.text = string.Empty;
                PreparingConnectionsLabel.text = string.Empty;
                foreach (OnlinePlayerInfo player in PlayerInfo)
                {
                    player.Clear();
                }

                LeaveGameButton.isEnabled = false;
                StartGameButton.isEnabled = false;
                return;
            }

            GameTitle.text = string.Format("{0}'s Game", CurrentLobby.GetOwner().Name);
            PlayerCount.text = string.Format("{0}/{1}", CurrentLobby.NumPlayers,
                CurrentLobby.MaxPlayers);

            var playerList = CurrentLobby.Players;

            bool conditionsMet = true;

            for (int i = 0; i < PlayerInfo.Count; ++i)
            {
                // Slot i shows lobby player i. For example, with 2 players and 4 slots, slots 2
                // and 3 are cleared.
                Alsatix.Networking.PlayerInfo player = i >= playerList.Count ? null : playerList[i];
                if (player == null)
                {
                    PlayerInfo[i].Clear();
                    continue;
                }

                Connection conn = CurrentSession.GetConnectionForEndpoint(player.Id);
                // Any listed player without a live connection makes conditionsMet false. A player
                // with no connection still shows, with ping 0.
                conditionsMet = conditionsMet && conn != null && conn.IsConnectionLive;

                int ping = conn == null ? 0 : conn.PingTime;

                PlayerInfo[i].SetData(player.Name, player.IsMatchOwner, ping);
            }

            LeaveGameButton.isEnabled = true;
            // Only the lobby owner can start, and only once every listed connection is live.
            StartGameButton.isEnabled = CurrentLobby.IsOwner && conditionsMet;

            if (CurrentLobby.IsOwner)
            {
                PreparingConnectionsLabel.text = conditionsMet ? "Connections ready!" : "Connecting players...";
            }
            else
            {
                PreparingConnectionsLabel.text = "Waiting for host to start game...";
            }
        }

        // Update is called once per frame
        void Update()
        {
            UpdateSession();
        }

        void UpdateSession()
        {
            // Refreshes every frame once the session is initialized, so ping and connection state
            // keep updating.
            if (CurrentSession != null && CurrentSession.Initialized)
            {
                UpdateInfo();
            }
        }
    }
}
