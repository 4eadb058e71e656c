/*
 * Runs the lobby browser: it lists lobbies that match this build's version, merges in lobbies that
 * friends are in, and lets the player create or join one. Creating or joining waits for the
 * lobby's initialization callback, then creates the lobby's session and hands the lobby to
 * OnlineGameUI, which shows it from then on. The matchmaker is created on first use. Its callbacks
 * are removed on destroy, on exit and when the connection to the host is lost.
 */
using System.Collections.Generic;
using System.Linq;
using BetterTags;
using Alsatix.Networking;
using Alsatix.Networking.Steam;
using Steamworks;
using UnityEngine;
using Lobby = Alsatix.Networking.Lobby;
using Session = Alsatix.Networking.Session;

namespace Alsatix.Monocles
{
    // Manages the UI menu for the online lobby system. Handles joining and creating games, while
    // sending most of its handling of individual lobbies down to its sub-UIs
    public class OnlineLobbyUI : MonoBehaviour
    {
        public OnlineLobbyList LobbyList;
        public OnlineGameUI LobbyUI;
        private Matchmaker _matchmaker;
        public UIButton CreateGameButton;
        public UIToggle FriendsOnlyToggle;
        /// <summary>
        /// Steam ids of the lobbies that immediate friends are currently in. The lobby list uses
        /// them to flag friends' games and sort them first.
        /// </summary>
        public List<ulong> FriendGames;

        // Use this for initialization
        void Start()
        {
            // LobbyUI.UpdateInfo runs before any lobby is set, so the game panel starts in its
            // empty state.
            MessageSystem.InitializeIfNeeded();
            LobbyUI.UpdateInfo();
            GetActiveFriendGames();
            ListGames();
        }

        private void OnLostConnectionToHost()
        {
            UnregisterCallbacks();
            if (LobbyUI.CurrentLobby != null)
            {
                LobbyUI.CurrentLobby.OnJoinedLobbyInitialized -= OnLobbyInitialized;

                LobbyUI.OnLeaveGame();
            }
        }

        private void GetActiveFriendGames()
        {
            if (FriendGames == null)
            {
                FriendGames = new List<ulong>();
            }

            // The list is rebuilt from scratch on each call, so friends who have left a lobby drop
            // out.
            FriendGames.Clear();
            
            var count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < count; ++i)
            {
                var friendId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                FriendGameInfo_t info;
                // Any game a friend plays counts here, as long as the friend is in a valid lobby.
                if (SteamFriends.GetFriendGamePlayed(friendId, out info) && info.m_steamIDLobby.IsValid())
                {
                    FriendGames.Add(info.m_steamIDLobby.m_SteamID);
                }
            }
        }

        // Create the matchmaker and register the callbacks for it
        private void CreateMatchmaker()
        {
            _matchmaker = NetworkFactory.GetMatchmaker();
            _matchmaker.OnLobbyCreated += OnLobbyCreated;
            _matchmaker.OnFindLobbiesFinished += OnLobbiesFound;
        }

        private void OnDestroy()
        {
            UnregisterCallbacks();
        }

        private void UnregisterCallbacks()
        {
            // Going through GetMatchmaker means a matchmaker is created if none exists yet.
            var mm = GetMatchmaker();
            mm.OnLobbyCreated -= OnLobbyCreated;
            mm.OnFindLobbiesFinished -= OnLobbiesFound;
        }

        public Matchmaker GetMatchmaker()
        {
            if (_matchmaker == null)
            {
                CreateMatchmaker();
            }
            return _matchmaker;
        }

        public void CreateGame()
        {
            var mm = GetMatchmaker();
            // The toggle picks the visibility, and the version string is passed along with the new
            // lobby.
            var visibility = FriendsOnlyToggle.value ? LobbyVisibility.FriendsOnly : LobbyVisibility.All;
            mm.CreateLobby(visibility, VersionInfo.GeneratedVersion);
        }

        public void ListGames()
        {
            var mm = GetMatchmaker();
            // Keeps only lobbies tagged with the same version and fetches at most 50, then
            // refreshes the friend ids used to flag the results.
            mm.AddLobbyFilter("version", VersionInfo.GeneratedVersion);
            mm.FindLobbies(50);
            GetActiveFriendGames();
        }

        public void JoinGame()
        {
            var lobby = LobbyList.SelectedMatch;
            if (lobby == null)
            {
                return;
            }

            // Removing the handler before adding it keeps a repeated join from subscribing it
            // twice.
            lobby.OnJoinedLobbyInitialized -= OnLobbyInitialized;
            lobby.OnJoinedLobbyInitialized += OnLobbyInitialized;
            lobby.JoinLobby();
        }

        public void Exit()
        {
            UnregisterCallbacks();
            if (LobbyUI.CurrentLobby != null)
            {
                // Detaching the join handler before leaving keeps OnLobbyInitialized from
                // activating this lobby afterwards.
                LobbyUI.CurrentLobby.OnJoinedLobbyInitialized -= OnLobbyInitialized;

                LobbyUI.OnLeaveGame();
            }

            NetworkManager.LoadLevel("title_screen");
        }

        private void SetActiveLobby(Lobby lobby)
        {
            // The session must exist before SetLobby, which reads lobby.Session and makes it
            // active.
            lobby.CreateSession();
            LobbyUI.SetLobby(lobby);
        }

        private void OnLobbyCreated(bool success, CreateLobbyResults resp)
        {
            Debug.Log("SteamTests.OnLobbyCreated");
            Debug.Log("Successful? " + success);
            if (success && resp.Lobby != null)
            {
                // The lobby is not shown yet. OnLobbyInitialized activates it once it is
                // initialized.
                resp.Lobby.OnJoinedLobbyInitialized += OnLobbyInitialized;
            }
        }

        private void OnLobbyInitialized(Lobby lobby)
        {
            Debug.Log("SteamTests::OnLobbyInitialized");
            SetActiveLobby(lobby);
        }

        // Get the games of this user's friends
        private List<Lobby> GetFriendLobbies()
        {
            var retval = new List<Lobby>();
            var numFriends = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            
            for (int i = 0; i < numFriends; ++i)
            {
                var friend = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                FriendGameInfo_t info;
                // Unlike GetActiveFriendGames, this also requires the friend's game ID to equal
                // the constant checked here.
                if (SteamFriends.GetFriendGamePlayed(friend, out info) && info.m_gameID.m_GameID == 328510ul
                    && info.m_steamIDLobby.IsValid())
                {
                    CSteamID lobbyId = info.m_steamIDLobby;
                    // Builds a lobby entry from Steam's member limit and member count, titled with
                    // the friend's display name.
                    var lobby = new SteamLobby(lobbyId.m_SteamID)
                    {
                        MaxPlayers = SteamMatchmaking.GetLobbyMemberLimit(lobbyId),
                        NumPlayers = SteamMatchmaking.GetNumLobbyMembers(lobbyId),
                        Title = SteamFriends.GetFriendPersonaName(friend)
                    };
                    retval.Add(lobby);
                }
            }

            return retval;
        }

        // Callback from Matchmaker when a list of lobbies is finished being fetched.
        // We take the list and pass it off to the LobbyList, which will create the UI objects for it
        private void OnLobbiesFound(bool success, FindLobbiesResults resp)
        {
            Debug.Log("SteamTests.OnLobbiesFound");
            Debug.Log("Successful? " + success);

            var list = resp.Lobbies;
            var friendLobbies = GetFriendLobbies();
            foreach (Lobby lobby in friendLobbies)
            {
                // Friend lobbies that the search already returned, matched by Id, are not added
                // twice. The merge edits resp.Lobbies in place, and that list is what ShowMatches
                // receives.
                if (!list.Any(toCheck => toCheck.Id == lobby.Id))
                {
                    list.Add(lobby);
                }
            }

            LobbyList.ShowMatches(resp.Lobbies);
        }

        private void Update()
        {
            // Creating a game is allowed only while no session is active.
            bool enableCreateGame = NetworkManager.ActiveSession == null;
            CreateGameButton.isEnabled = enableCreateGame;
        }
    }
}
