/*
 * Generates the configured zone again and again, with seeds SeedStart, SeedStart + 1 and so on,
 * for Iterations runs, in a coroutine started from Start. If no PersistentGameInfo exists, it
 * first loads mods and spawns a console and a persistent info object pointed at ZoneToGenerate.
 * Each run logs its seed, waits a frame, destroys the previous zone and its players, and waits
 * another frame. It then instantiates the zone prefab and runs the zone's generator with a context
 * seeded for that run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BetterTags;
using Alsatix.Monocles.Gen2;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class GenerationStressTest : MonoBehaviour
	{
	    public string ZoneToGenerate;
	    public int Iterations;
	    public int SeedStart;
	    private bool _mapReady;
	    private readonly List<int> _activeLayers = new List<int>(5);
	    private readonly List<GameObject> _levels = new List<GameObject>(5);
	    public GameObject ConsolePrefab;
	    public GameObject PersistentInfoPrefab;
	    public GameObject ZonePrefab;

	    // Use this for initialization
	    void Start () {
	        StartRecreateSystem();
	    }

	    public void StartRecreateSystem() {
	        StartCoroutine(RecreateSystem());
	    }

	    private IEnumerator RecreateSystem() {
	        var pgi = PersistentGameInfo.Instance;
	        if (pgi == null) {
	            // This setup happens once, before the first iteration. Every later run reuses it.
	            pgi = CreateRequiredFrameworkForEditorTesting();
	        }
	        for (var i = 0; i < Iterations; i++) {
	            var seed = SeedStart + i;
                Debug.Log("Recreating system with seed " + seed);
                // These yields let Unity carry out the deferred Destroy calls, which take effect
                // at the end of a frame, before the next zone is built.
                yield return null;
                DestroyExistingObjects ();
                yield return null;
                CreateSystemNew (seed);
	        }
	    }

	    private void DestroyExistingObjects()
	    {
	        var oldZoneInfo = TagSystem.GameObjectForTag ("zone");
	        // On the first run no tagged zone exists yet, so nothing is cleared, players included.
	        if (oldZoneInfo == null)
	            return;
	        
	        // Destroy only takes effect at the end of the frame, so the tag is removed first to
	        // keep tag lookups in the meantime from returning the old zone.
	        oldZoneInfo.GetComponent<Tag>().RemoveTag("zone");

	        Networking.NetworkManager.InLevelLoad = true;
	        Destroy(oldZoneInfo);

	        // Also clean up any stale players
	        var allPlayers = TagSystem.AllGameObjectsForTag ("player");
	        for (var i = allPlayers.Count - 1; i >= 0; i--) {
	            var playerObj = allPlayers [i];
	            Destroy (playerObj.gameObject);
	        }
	    }
	    
	    
	    private PersistentGameInfo CreateRequiredFrameworkForEditorTesting()
	    {
	        Debug.Log("spawning testing data");
			ModLoader.LoadAllMods();


			Instantiate(ConsolePrefab);


			var info = Instantiate(PersistentInfoPrefab);
	        var pgi = info.GetComponent<PersistentGameInfo>();

	        pgi.CallSetGameType(GameType.LocalMP);
	        pgi.CallAddUser(string.Empty, 0);
	        pgi.CallSetPlayerInfo(0, "monobot", 3);
	        pgi.CallSetCurrentZone(ZoneToGenerate);

	        pgi.Players[0].Device = InControl.InputManager.ActiveDevice;

	        return pgi;
	    }

	    /// <summary>
	    /// This overload seeds from whole seconds since the Unix epoch, measured from local time,
	    /// so two calls within the same second get the same seed.
	    /// </summary>
	    private void CreateSystemNew() {
            // Pick a seed based on the system time -- good enough
            var seed = (int)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            CreateSystemNew(seed);
        }

        private void CreateSystemNew(int seed) {
            var info = PersistentGameInfo.Instance;

            Debug.Log("Creating system for zone: " + info.GetCurrentZone());

            var zoneInfo = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(info.GetCurrentZone());

            Instantiate(ZonePrefab);

            var context = new Context();
            context.SetSeed(seed);

            zoneInfo.PopulateContext(context);

            var generator = zoneInfo.GetGenerator();
            generator.Context = context;

            generator.Generate();
        }
    }
}
