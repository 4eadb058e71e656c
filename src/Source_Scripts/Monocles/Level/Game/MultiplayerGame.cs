/*
 * Runs the networked lifecycle of a multiplayer level. A listener component waits for a live
 * networked game and hooks the lobby's lost-host event. When that event fires, it broadcasts
 * OnLostConnectionToHost to every root object, shows an error dialog and leaves the session. On
 * the server, the game manager keeps asking all peers whether they have loaded and counts the
 * replies. Once every active player is ready, it spawns the zone and sends InitializeGame,
 * SetPlayer and RemoveLoadingScreen in that order; each peer then generates the map from the
 * shared seed and creates its own player, while the server keeps toggling level layers and
 * per-player enemy relevancy.
 */
using System;
using System.Collections.Generic;
using Auditory;
using BetterTags;
using Mapgen.Common;
using Alsatix.Monocles.Gen2;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class GameDisconnectListener: MonoBehaviour
    {
        /// <summary>
        /// Must carry an ErrorDialog component, because the lost-host handler fetches it from the
        /// new instance and sets its message.
        /// </summary>
        public GameObject ErrorUIPrefab;

        /// <summary>
        /// True once the lobby handler is attached. It is cleared when the game stops being
        /// networked, so the next session's lobby gets the handler on its first networked frame.
        /// </summary>
        bool _registered;

        void Start()
        {
        }

        /// <summary>
        /// Polls every frame instead of reacting to an event, and registers at most once per
        /// networked session.
        /// </summary>
        void Update()
        {
            if (!_registered)
            {
                if (NetworkManager.IsNetworkedGame)
                {
                    RegisterListeners();
                }
            }
            else
            {
                if (!NetworkManager.IsNetworkedGame)
                {
                    _registered = false;
                }
            }
        }

        /// <summary>
        /// The lobby is read from the active session, so this needs IsNetworkedGame to be true,
        /// which Update checks first.
        /// </summary>
        void RegisterListeners()
        {
            var lobby = NetworkManager.ActiveSession.Lobby;
            lobby.OnLostConnectionToHost += LostConnectionToHost;

            _registered = true;
        }

        void LostConnectionToHost()
        {
            // Notify all objects to teardown
            NotifyObjectsOfDisconnection();

            var notifier = GameObject.Instantiate(ErrorUIPrefab);
            var dialog = notifier.GetComponent<ErrorDialog>();
            dialog.SetMessage("Lost Connection to host, quitting to main menu. If this is happening regularly, " +
                              "please post details in the steam forums. Thanks!");

            NetworkManager.Instance.LeaveActiveSession();
        }

        /// <summary>
        /// Only the active scene's root objects are visited, but BroadcastMessage walks each root's
        /// whole hierarchy. DontRequireReceiver lets objects without the method pass silently.
        /// </summary>
        void NotifyObjectsOfDisconnection()
        {
            var rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (var root in rootObjects)
            {
                root.BroadcastMessage("OnLostConnectionToHost", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public class MPGameManager: NetworkedComponent
    {
        /// <summary>
        /// Counts calls to UpdateRelevantSets so relevancy is recomputed only every tenth frame.
        /// </summary>
        int _framesSinceSetRefresh;

        /// <summary>
        /// Holds Unity layer numbers whose level objects stay enabled. _specificLayers keeps the
        /// layers added through EnableSpecificLayer so they survive each rebuild of _activeLayers.
        /// </summary>
        readonly List<int> _activeLayers = new List<int>(5);
        readonly List<int> _specificLayers = new List<int>(5);
        bool _levelIsBuilt;
        /// <summary>
        /// Level root objects tagged level_0 to level_4, indexed by ZoneLayer offset from Level_0.
        /// </summary>
        readonly List<GameObject> _levels = new List<GameObject>(5);
        bool _mapReady;
        bool _updateEnableStates = true;

        /// <summary>
        /// One ready flag per player index, with four slots. The index comes from
        /// PersistentGameInfo.FindPlayerIndex.
        /// </summary>
        bool[] _playersReady;
        bool _shouldDisableInactiveLayers;
        /// <summary>
        /// Written by InitializeGame from the generated map and read by SetPlayer, so SetPlayer
        /// only works after InitializeGame has run on this peer.
        /// </summary>
        Vector3 _startingPos;
        public float TimeBetweenReadyQueries = 0.25f;
        public GameObject ZonePrefab;

        float _sinceLastReadyQuery;
        /// <summary>
        /// Set on this peer once OnNetworkLoadedLevel fires. AskIfPlayerReady answers the server
        /// only while it is true.
        /// </summary>
        bool _isReady;

        public void SetLevelDisabling(bool shouldDisable)
        {
            _shouldDisableInactiveLayers = shouldDisable;
        }

        /// <summary>
        /// Adds the layer to both lists, so it is enabled now and kept when UpdateMapEnableStates
        /// rebuilds _activeLayers from _specificLayers.
        /// </summary>
        public void EnableSpecificLayer(int layer)
        {
            _activeLayers.Add(layer);
            _specificLayers.Add(layer);
        }

        void Start()
        {
            _levelIsBuilt = false;
            _sinceLastReadyQuery = 0;

            _playersReady = new bool[4];
            // Slot 0 starts ready without any PlayerIsReady call; the other three wait for
            // replies.
            _playersReady[0] = true;

            var lobby = NetworkManager.ActiveSession.Lobby;
            lobby.OnPlayerLeft += OnPlayerLeft;
        }

        void OnDestroy()
        {
            // Unsubscribes only while still networked, since the lobby is reached through the
            // active session.
            if (NetworkManager.IsNetworkedGame)
            {
                var lobby = NetworkManager.ActiveSession.Lobby;
                lobby.OnPlayerLeft -= OnPlayerLeft;
            }
        }

        void OnPlayerLeft(Alsatix.Networking.PlayerInfo player, bool isOwner)
        {
            // Server only. A null player is ignored.
            if (NetworkManager.IsServer)
            {
                if (player != null)
                {
                    var idx = PersistentGameInfo.Instance.FindPlayerIndex(player.Id);

                    var hud = TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
                    hud.RemovePlayerAtIndex(idx);

                    // First decrement the player count (a left slot is not ready)
                    PersistentGameInfo.Instance.CallRemovePlayer(idx);
                    _playersReady[idx] = false;

                    // Then remove the game object
                    NetworkManager.DestroyObjectsOwnedByPlayer(player.Id);
                }
            }
        }

        [UncheckedRpc]
        void PlayerIsReady(ulong player)
        {
            var playerIndex = PersistentGameInfo.Instance.FindPlayerIndex(player);
            // Indices outside 0..3, including -1 for an unknown id, are dropped. A duplicate reply
            // just sets the same flag again, and _levelIsBuilt stops BuildLevel from running
            // twice.
            if (playerIndex < 0 || playerIndex >= _playersReady.Length)
            {
                return;
            }
            _playersReady[playerIndex] = true;

            if (!_levelIsBuilt)
            {
                if (AllPlayersReady())
                {
                    BuildLevel();
                }
            }
        }

        void OnNetworkLoadedLevel()
        {
            // Sends a first ready signal at once. _isReady lets later AskIfPlayerReady queries
            // resend the same signal.
            Rpc("PlayerIsReady", SendOptions.Server, NetworkManager.GetLocalPlayerId());

            _isReady = true;
        }

        /// <summary>
        /// Uses equality, not at-least. For example, with three active players and flags [true,
        /// true, false, false] the count is 2 and the build waits; a leaving player's slot is
        /// cleared so the count keeps matching.
        /// </summary>
        bool AllPlayersReady()
        {
            // Count the number of ready players
            var count = 0;
            foreach (var ready in _playersReady)
            {
                count += ready ? 1 : 0;
            }

            // If this count is less than the player count, return
            // that not all players are ready
            return count == PersistentGameInfo.Instance.GetActivePlayerCount();
        }

        /// <summary>
        /// The seed is DateTime.Now.Millisecond, so it lies between 0 and 999, and every peer
        /// receives the same value; the player count sent is the network players plus one.
        /// SetPlayer then goes to each network player by id with an increasing index, and
        /// RemoveLoadingScreen is sent last.
        /// </summary>
        void BuildLevel()
        {
            if (NetworkManager.IsServer)
            {
                _levelIsBuilt = true;
                Debug.Log("Initializing game");

                // Build the map and set the seed
                var idx = 0;
                NetworkManager.Instantiate(ZonePrefab, Vector3.zero, Quaternion.identity, Vector3.one);

                // Send all clients the map
                Rpc("InitializeGame", SendOptions.All, DateTime.Now.Millisecond, NetworkManager.GetNetworkPlayers().Count + 1);

                // Send all players to the players
                Debug.Log("Setting players");
                foreach (var player in NetworkManager.GetNetworkPlayers())
                {
                    Rpc("SetPlayer", player.Id, idx++);
                }

                Debug.Log("Removing loading screen");
                Rpc("RemoveLoadingScreen", SendOptions.All);
            }
        }

        [ServerRpc]
        void RemoveLoadingScreen()
        {
            var loadingScreen = TagSystem.GameObjectForTag("loading_screen");
            var screenComponent = loadingScreen.GetComponent<LoadingScreen>();
            screenComponent.SetVisible(false);
        }

        [ServerRpc]
        void SetPlayer(int idx)
        {
            var gameInfo = PersistentGameInfo.Instance;

            var playerId = NetworkManager.GetLocalPlayerId();
            var player = gameInfo.FindPlayerInfo(playerId);

            CreatePlayer(_startingPos, player);
        }

        void Update()
        {
            // Update the objectives
            if (NetworkManager.IsServer)
            {
                // Server only: readiness is polled until the level is built, while relevancy keeps
                // refreshing afterwards.
                if (!_levelIsBuilt)
                {
                    QueryReadyState();
                }

                UpdateRelevantSets();
            }

            if (_mapReady && _updateEnableStates)
            {
            }
        }

        /// <summary>
        /// Adds up frame time and broadcasts AskIfPlayerReady at most once per
        /// TimeBetweenReadyQueries (0.25 s by default). The timer resets to zero, so any time over
        /// the interval is dropped.
        /// </summary>
        void QueryReadyState()
        {
            _sinceLastReadyQuery += Time.deltaTime;

            if (_sinceLastReadyQuery >= TimeBetweenReadyQueries)
            {
                Debug.Log("Querying ready state for all players");
                Rpc("AskIfPlayerReady", SendOptions.All);
                _sinceLastReadyQuery = 0;
            }
        }

        [ServerRpc]
        public void AskIfPlayerReady()
        {
            if (_isReady)
            {
                Rpc("PlayerIsReady", SendOptions.Server, NetworkManager.GetLocalPlayerId());
            }
        }

        /// <summary>
        /// Runs in LateUpdate, after every Update of the frame, so layer changes made during Update
        /// are already visible here.
        /// </summary>
        void LateUpdate()
        {
            if (NetworkManager.IsServer && _mapReady)
            {
                UpdateMapEnableStates();
            }
        }

        public void SetUpdateEnableStates(bool shouldUpdate)
        {
            _updateEnableStates = shouldUpdate;
        }

        /// <summary>
        /// Expects five objects tagged level_0 to level_4. Setting _mapReady unlocks
        /// UpdateMapEnableStates in LateUpdate.
        /// </summary>
        void UpdateLevelObjectList()
        {
            _levels.Clear();
            for (var i = 0; i <= 4; i++)
            {
                _levels.Add(TagSystem.GameObjectForTag("level_" + i));
            }
            _mapReady = true;
        }

        /// <summary>
        /// With disabling on, the set is rebuilt each frame from _specificLayers plus every
        /// player's current layer, so a layer no player stands on is switched off; with it off,
        /// layers are only ever added. Example: the specific list holds Level_0's layer and players
        /// stand on Level_0 and Level_2, so only those two level objects stay active.
        /// </summary>
        void UpdateMapEnableStates()
        {
            // if we should disable inactive layers
            if (_shouldDisableInactiveLayers)
            {
                _activeLayers.Clear();
                _activeLayers.AddRange(_specificLayers);
            }

            var allPlayers = TagSystem.AllGameObjectsForTag("player");
            for (var i = 0; i < allPlayers.Count; i++)
            {
                var layer = allPlayers[i].layer;
                if (!_activeLayers.Contains(layer))
                {
                    _activeLayers.Add(layer);
                }
            }

            for (var i = ZoneLayer.Level_0; i <= ZoneLayer.Level_4; ++i)
            {
                // ZoneLayer values serve both as offsets into _levels and as Unity layer numbers.
                var level = _levels[(int) i - (int) ZoneLayer.Level_0];
                level.SetActive(_activeLayers.Contains((int) i));
            }
        }

        [ServerRpc]
        void InitializeGame(int seed, int playerCount)
        {
            // Runs on every peer. Each one feeds the same seed and current zone into the zone's
            // generator.
            var zone = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(PersistentGameInfo.Instance.GetCurrentZone());

            Debug.Log("building map for zone " + zone);
            var context = new Context();
            context.SetSeed(seed);
            zone.PopulateContext(context);

            var generator = zone.GetGenerator();
            generator.Context = context;
            var map = generator.Generate();

            // Set the starting position of the player
            var startingPoint = map.Floors[0].StartingPosition;
            // Only floor 0's starting point is used, with z set to zero.
            _startingPos = new Vector3(startingPoint.X, startingPoint.Y, 0);

            // Set the level music
            StartLevelMusic(zone.ZoneMusic);

            // This must be done AFTER the map is generated
            // because we want points -> world space, not World
            // space -> map space
            UpdateLevelObjectList();

            // This has to happen exactly once on the server, (as does other random elements)
            // otherwise levels won't line up because the rendering code will
            // try and destroy the opposite levels (the level that should be active, in reality)
            // So we set that we should disable, and then we specify which levels should always
            // be enabled (the levels the players start on)
            SetLevelDisabling(true);
        }

        void StartLevelMusic(AudioClip music)
        {
            // Resets the scene's MusicPlayer before playing the zone's clip.
            var player = GameObject.FindObjectOfType<MusicPlayer>();
            player.ResetToDefault();
            player.PlayMusic(music);
        }

        void CreatePlayer(Vector3 pos, PlayerInfo info)
        {
            // The offsets spread up to four players half a unit diagonally around the start. The
            // index is the local player's, so it must be 0..3; for example, index 2 with start
            // (10, 5) lands at (9.5, 4.5).
            var offsets = new[]
            {
                new Vector3(-0.5f, 0.5f),
                new Vector3(0.5f, 0.5f),
                new Vector3(-0.5f, -0.5f),
                new Vector3(0.5f, -0.5f)
            };

            var charPrefab = CatalogManager.Instance.CharacterCatalog.FindPrefab(info.PrefabToUse);
            var playerObj = NetworkManager.Instantiate(charPrefab, pos, Quaternion.identity, Vector3.one);

            var currentZone = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(PersistentGameInfo.Instance.GetCurrentZone());
            var cam = TagSystem.GameObjectForTag("camera").GetComponent<MultiplayerCamera>();
            var player = playerObj.GetComponent<Player>();

            cam.AddPlayer(player, true);
            cam.GetComponent<Camera>().backgroundColor = currentZone.BackgroundColor;

            var myId = NetworkManager.GetLocalPlayerId();
            var idx = PersistentGameInfo.Instance.FindPlayerIndex(myId);

            var zoneObj = TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>();
            // Only the first map object of the zone stays active.
            for (var i = 0; i < zoneObj.MapObjects.Count; ++i)
            {
                zoneObj.MapObjects[i].gameObject.SetActive(i == 0);
            }

            player.TransitionTo(ZoneLayer.Level_0, pos + offsets[idx]);

            // Calling it via RPC because it ends up getting called after
            // the "initialize game" rpc, which sets all the players to level 0
            // overriding the transition we want here
            player.CallSetPlayerNumber(idx, info.ColorsToUse);
        }

        void UpdateRelevantSets()
        {
            // Throttled to every tenth call: calls 1 to 9 return early, and the tenth resets the
            // counter and recomputes.
            _framesSinceSetRefresh++;
            if (_framesSinceSetRefresh < 10)
            {
                return;
            }
            _framesSinceSetRefresh = 0;

            var allEnemies = TagSystem.AllGameObjectsForTag("enemy");
            var allPlayers = TagSystem.AllGameObjectsForTag("player");

            // Determined somewhat arbitrarily, but is generally the screen height at the largest setting
            var relevancyBand = Mathf.Pow(20, 2);
            // The band is a squared distance, 20^2 = 400, compared against sqrMagnitude, so it
            // means 20 units. An idle enemy 15 units away (225) is relevant; one 25 away (625) is
            // not. Enemies without an Actor are skipped.
            foreach (var enemy in allEnemies)
            {
                var actor = enemy.GetComponent<Actor>();
                if (actor == null)
                {
                    continue;
                }

                foreach (var player in allPlayers)
                {
                    var playerId = player.GetComponent<NetworkedObject>().OwnerId;

                    // We don't set relevance for local, we only reference it
                    // for determining relevance on remote clients
                    if (playerId == NetworkManager.GetLocalPlayerId())
                    {
                        continue;
                    }

                    // If they're not on the same layer, it's not relevant
                    if (enemy.layer != player.layer)
                    {
                        enemy.GetComponent<NetworkedObject>().SetRelevancy(playerId, false);
                        continue;
                    }

                    // A non-idle enemy on the same layer stays relevant at any distance.
                    if (actor.CurrentState != ActorState.Idle)
                    {
                        enemy.GetComponent<NetworkedObject>().SetRelevancy(playerId, true);
                        continue;
                    }

                    // We're on the same layer, so check for relevancy by distance
                    var sqrDist = (enemy.transform.position - player.transform.position).sqrMagnitude;
                    var shouldEnable = sqrDist <= relevancyBand;
                    enemy.GetComponent<NetworkedObject>().SetRelevancy(playerId, shouldEnable);
                }
            }
        }

        void PlayerDisconnected(Alsatix.Networking.PlayerInfo player)
        {
            var allPlayers = TagSystem.AllGameObjectsForTag("player");
            for (var i = 0; i < allPlayers.Count; i++)
            {
                var netObj = allPlayers[i].GetComponent<NetworkedObject>();
                if (netObj.OwnerId == player.Id)
                {
                }
            }
        }

        void OnLostConnectionToHost()
        {
            // The logic for removing  the game manager is in the GameDisconnectListener
        }
    }
}
