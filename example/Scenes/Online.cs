using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using Alsatix.Networking;
using UnityEngine;

namespace Monocles.Example
{
    // The scenes of the online game: lobby_screen (find, create and join Steam lobbies) and multiplayer_game
    // (the generated zone run by the host's MPGameManager). The error dialog and disconnect listener are in Scenes.
    public static partial class Scenes
    {
        public static GameObject GameListEntryPrefab;

        static void RegisterOnline()
        {
            GameListEntryPrefab = EngineHost.CreatePrefab("GameListEntry");
            var entry = GameListEntryPrefab.AddComponent<GameListEntry>();
            entry.GameName = Label(GameListEntryPrefab, "Game name", "");
            entry.JoinCount = Label(GameListEntryPrefab, "Join count", "");
            entry.SelectedBG = GameListEntryPrefab.AddComponent<UISprite>();
            entry.FriendColor = Color.green;
            entry.DefaultColor = Color.white;
            GameListEntryPrefab.AddComponent<UIButton>().onClick.Add(new EventDelegate(entry, "OnSelection"));

            Register("lobby_screen", () =>
            {
                var ui = New("OnlineLobby").AddComponent<OnlineLobbyUI>();
                var go = ui.gameObject;
                go.AddComponent<RegisterPrefabsComponent>().RegistryList = new List<GameObject> { PersistentInfoPrefab };
                ui.FriendsOnlyToggle = New("Friends only", go).AddComponent<UIToggle>();
                var friendsOnly = ui.FriendsOnlyToggle.gameObject.AddComponent<CheckboxFocusItem>();
                friendsOnly.Toggle = ui.FriendsOnlyToggle;
                var create = Button(go, "Create game", ui, "CreateGame");
                ui.CreateGameButton = create.GetComponent<UIButton>();

                var list = New("Games", go).AddComponent<OnlineLobbyList>();
                ui.LobbyList = list;
                list.Parent = ui;
                list.MatchRowPrefab = GameListEntryPrefab;
                list.ListContentParent = New("Grid", list.gameObject).transform;
                list.Grid = list.ListContentParent.gameObject.AddComponent<UIGrid>();
                list.Center = list.ListContentParent.gameObject.AddComponent<UICenterOnChild>();
                var listItem = list.gameObject.AddComponent<ListFocusItem>();
                listItem.List = list;
                listItem.ScrollTime = 0.2f;
                var refresh = Button(go, "Refresh", ui, "ListGames");
                var join = Button(go, "Join game", ui, "JoinGame");
                list.JoinButton = join.GetComponent<UIButton>();

                var game = New("Game", go).AddComponent<OnlineGameUI>();
                ui.LobbyUI = game;
                game.LobbyList = list;
                game.PersistentInfoPrefab = PersistentInfoPrefab;
                game.GameTitle = Label(game.gameObject, "Game title", "");
                game.PlayerCount = Label(game.gameObject, "Player count", "");
                game.PreparingConnectionsLabel = Label(game.gameObject, "Connections", "");
                game.PlayerInfo = Enumerable.Range(1, 4).Select(i =>
                {
                    var info = New("Player " + i, game.gameObject).AddComponent<OnlinePlayerInfo>();
                    info.PlayerName = Label(info.gameObject, "Player " + i + " name", "");
                    info.PlayerPing = Label(info.gameObject, "Player " + i + " ping", "");
                    return info;
                }).ToList();
                var start = Button(game.gameObject, "Start game", game, "OnStartGame");
                game.StartGameButton = start.GetComponent<UIButton>();
                var leave = Button(game.gameObject, "Leave game", game, "OnLeaveGame");
                game.LeaveGameButton = leave.GetComponent<UIButton>();

                Focus(go, 7, create, friendsOnly, refresh, listItem, join, start, leave, Button(go, "Back", ui, "Exit"));
            });

            // The local game's scene, run by the host's MPGameManager instead of the local MapTest and DeviceListener.
            Register("multiplayer_game", () =>
            {
                BuildLocalGame();
                var local = Object.FindObjectOfType<MapTest>();
                local.enabled = local.GetComponent<DeviceListener>().enabled = false;
                var go = New("MultiplayerGame");
                Networked(go, 4);
                go.AddComponent<MPGameManager>().ZonePrefab = LocalGameData.ZonePrefab;
            });
        }

        // A scene object's NetworkedObject, with the id the scene asset holds for it (the same in every game).
        public static NetworkedObject Networked(GameObject go, uint id)
        {
            var networked = go.AddComponent<NetworkedObject>();
            networked.ObjectId = id;
            return networked;
        }
    }
}
