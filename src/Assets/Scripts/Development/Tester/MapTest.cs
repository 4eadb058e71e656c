/*
 * Builds a playable zone in a test scene. A coroutine started from Start waits a frame, destroys
 * any existing tagged zone and its players, waits again, then calls CreateSystemNew. That method
 * sets up the supporting framework when no PersistentGameInfo exists and generates the current
 * zone with a time-based seed. It then starts the zone's music and spawns either every local
 * multiplayer player or a single player at the first floor's starting position. Finally it hides
 * the loading screen and caches the five level objects. After that, Update activates each frame
 * only the level objects whose layer holds a living player.
 */
using UnityEngine;
using System.Collections;
using Auditory;
using BetterTags;
using Alsatix.Monocles;
using Alsatix.Networking;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using Mapgen.Common;
using Vizier;
using Alsatix.Monocles.Gen2;
using InControl;
using UnityEngine.SceneManagement;

namespace Alsatix.Monocles
{
	public class MapTest : MonoBehaviour
	{
	    private bool _mapReady;
	    /// <summary>
	    /// The GameObject layers of living players, rebuilt every frame; the list is reused rather
	    /// than reallocated.
	    /// </summary>
	    private readonly List<int> _activeLayers = new List<int>(5);
	    /// <summary>
	    /// Objects tagged level_0 to level_4, indexed by their offset from ZoneLayer.Level_0.
	    /// </summary>
	    private readonly List<GameObject> _levels = new List<GameObject>(5);
	    public GameObject ConsolePrefab;
	    public GameObject IncontrolPrefab;
	    public GameObject MusicPrefab;
	    public GameObject PersistentInfoPrefab;
	    public GameObject ZonePrefab;

	    // Use this for initialization
	    void Start () {
	        StartRecreateSystem();
	    }

	    public void StartRecreateSystem() {
	        StartCoroutine(RecreateSystem());
	    }

	    IEnumerator RecreateSystem() {
	        Debug.Log("Recreating system");
	        // Each yield lets the deferred Destroy calls finish before the next step.
	        yield return null;

		    DestroyExistingObjects ();
		    yield return null;
		    CreateSystemNew ();
	    }

	    void DestroyExistingObjects()
	    {
	        var oldZoneInfo = TagSystem.GameObjectForTag ("zone");
	        if (oldZoneInfo == null)
	            return;
	        
	        // The tag is removed before the deferred Destroy so that tag lookups in the same frame
	        // no longer return this zone.
	        oldZoneInfo.GetComponent<Tag>().RemoveTag("zone");

	        Destroy(oldZoneInfo);

	        // Also clean up any stale players
	        var allPlayers = TagSystem.AllGameObjectsForTag ("player");
	        // Stale players are destroyed only when an old zone existed.
	        for (var i = allPlayers.Count - 1; i >= 0; i--) {
	            var playerObj = allPlayers [i];
	            Destroy (playerObj.gameObject);
	        }
	    }
	    
	    
	    PersistentGameInfo CreateRequiredFrameworkForEditorTesting()
	    {
	        Debug.Log("spawning testing data");
			ModLoader.LoadAllMods();
	        
	        Instantiate(IncontrolPrefab);

	        Instantiate(ConsolePrefab);

	        var info = Instantiate(PersistentInfoPrefab);
	        var pgi = info.GetComponent<PersistentGameInfo>();

	        pgi.CallSetGameType(GameType.LocalMP);
	        pgi.CallAddUser(string.Empty, 0);
	        pgi.CallSetPlayerInfo(0, "monobot", 3);
	        // The test zone is fixed here, and CreateSystemNew reads it back through
	        // GetCurrentZone.
	        pgi.CallSetCurrentZone("airship");

	        pgi.Players[0].Device = InputManager.ActiveDevice;

	        Instantiate(MusicPrefab);

	        return pgi;
	    }

	    void CreateSystemNew() {
	        var info = PersistentGameInfo.Instance;
	        if (info == null) {
	            info = CreateRequiredFrameworkForEditorTesting();
	        }

            Debug.Log("Creating system for zone: " + info.GetCurrentZone());

	        var zoneInfo = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(info.GetCurrentZone());

	        // Pick a seed based on the system time -- good enough
	        var seed = (int)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

	        Instantiate(ZonePrefab);

	        var context = new Context();
	        context.SetSeed(seed);

	        zoneInfo.PopulateContext(context);

	        var generator = zoneInfo.GetGenerator();
	        generator.Context = context;

	        var zone = generator.Generate();

	        StartLevelMusic(zoneInfo.ZoneMusic);

	        // In LocalMP every player gets spawned and added to a shared camera. Any other game
	        // type spawns only player 0, with a follow camera and a visibility mask.
	        if (info.GameType == GameType.LocalMP) {
	            CreatePlayers(zone.Floors[0].StartingPosition, zoneInfo.BackgroundColor);
	        } else {
	            CreatePlayer(zone.Floors[0].StartingPosition, zoneInfo.BackgroundColor);
	        }

	        RemoveLoadingScreen();

	        // This must run after generation so the level_0 to level_4 tags exist. It also sets
	        // _mapReady, which turns on the per-frame layer switching in Update.
	        UpdateLevelObjectList();
	    }

	    void RemoveLoadingScreen() {
	        var ls = TagSystem.GameObjectForTag ("loading_screen");

	        var lsc = ls.GetComponent<LoadingScreen> ();

	        lsc.SetVisible (false);
		}

	    void StartLevelMusic(AudioClip music) {
	        var musicPlayer = FindObjectOfType<MusicPlayer>();
	        musicPlayer.ResetToDefault();
	        musicPlayer.PlayMusic(music);
	    }

	    void CreatePlayers(Point startingPosition, Color backgroundColor) {
	        var camera = TagSystem.GameObjectForTag("camera").GetComponent<MultiplayerCamera>();
	        camera.GetComponent<Camera>().backgroundColor = backgroundColor;

            // Create Players
	        var offsets = new Vector3[]
	        {
	            new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f)
	        };


            // Each player spawns at the start point and then transitions to that point shifted by
            // offsets[i]. This puts up to four players on the corners of a unit square around it.
            // offsets covers slot indices 0 to 3.
            for (var i = 0; i < PersistentGameInfo.Instance.NumPlayers; i++) {
	            Debug.Log("Creating player: " + i);
	            var info = PersistentGameInfo.Instance.Players[i];
	            // Empty slots are skipped but keep their index, so the offset and the player
	            // number follow the slot position.
	            if (info == null) {
	                continue;
	            }

	            var prefab = CatalogManager.Instance.CharacterCatalog.FindPrefab(info.PrefabToUse);

	            var pos = new Vector3(startingPosition.X, startingPosition.Y, 0);
                var playerObj = Instantiate(prefab, pos, Quaternion.identity);
	            var player = playerObj.GetComponent<Player>();
	            player.CallSetPlayerNumber(i, info.ColorsToUse);
	            player.TransitionTo(ZoneLayer.Level_0, pos + offsets[i]);
                player.Device = info.Device;

	            // Every player is added with isMain false.
	            camera.AddPlayer(player, isMain: false);
	        }
	    }

	    void CreatePlayer(Point startingPosition, Color backgroundColor)
	    {
	        var info = PersistentGameInfo.Instance.Players[0];
	        var prefab = CatalogManager.Instance.CharacterCatalog.FindPrefab(info.PrefabToUse);

	        var pos = new Vector3(startingPosition.X, startingPosition.Y, 0);
	        var playerObj = Instantiate(prefab, pos, Quaternion.identity);
	        var player = playerObj.GetComponent<Player>();

	        var cameraFollow = TagSystem.GameObjectForTag("camera").GetComponent<CameraFollow>();
            cameraFollow.GetComponent<Camera>().backgroundColor = backgroundColor;
            // In single-player, both the camera and the visibility mask follow this player.
            cameraFollow.Follow = player;

		    var visMask = TagSystem.GameObjectForTag ("vis").GetComponent<VisibilityMask> ();
		    visMask.Follow = player;

	        player.CallSetPlayerNumber(0, info.ColorsToUse);
	        // The lone player transitions to the exact start point, with no offset.
	        player.TransitionTo(ZoneLayer.Level_0, pos);
	    }

	    void Update ()
	    {
	        if (_mapReady) {
	            UpdateMapEnableStates ();
	        }
	    }

	    void UpdateLevelObjectList()
	    {
	        _levels.Clear();
	        for (var i = 0; i < 5; i++) {
	            _levels.Add(TagSystem.GameObjectForTag("level_" + i));
	        }

	        _mapReady = true;
	    }

	    void UpdateMapEnableStates()
	    {
	        _activeLayers.Clear();
	        var players = TagSystem.AllGameObjectsForTag("player");
	        for (var i = 0; i < players.Count; i++) {
	            if (players[i] == null)
	                continue;

	            var player = players[i].GetComponent<Player>();
	            // Destroyed objects, non-Player objects and dead players don't count, so a layer
	            // holding only dead players gets deactivated.
	            if (player == null || player.IsDead)
	                continue;
	            
	            var layer = players[i].layer;
	            if (!_activeLayers.Contains(layer)) {
	                _activeLayers.Add(layer);
	            }
	        }

	        // With no living players, the levels keep their current states instead of all being
	        // switched off.
	        if (_activeLayers.Count == 0)
	            return;

	        // Each ZoneLayer value is compared directly with player GameObject layers, and i -
	        // Level_0 gives the list index, so the third pass uses _levels[2].
	        for (var i = ZoneLayer.Level_0; i <= ZoneLayer.Level_4; i++) {
	            var go = _levels[i - ZoneLayer.Level_0];
	            go.SetActive(_activeLayers.Contains((int)i));
	        }
	    }
	}
}
