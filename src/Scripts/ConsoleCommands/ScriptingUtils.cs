/*
 * Helpers that console commands use to spawn objects and toggle debug features. Spawn creates a
 * prefab through the network manager, networked in a networked game and local otherwise. SpawnLoot
 * builds on it by spawning the generic loot prefab and then setting, by name, which loot it stands
 * for.
 */
using System;
using BetterTags;
using Alsatix.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace Alsatix.Monocles
{
	public class ScriptingUtils {
		// functions for spawning things
		public static GameObject Spawn(string prefab, Vector3 pos)
		{
			GameObject toRet = null;
			if(NetworkManager.IsNetworkedGame)
			{
				toRet = NetworkManager.Instantiate(prefab, pos, Quaternion.identity);
			}
			else
			{
				toRet = NetworkManager.SpawnLocalObject(prefab, pos, Quaternion.identity);
			}
			
			return toRet;
		}
		
		public static GameObject SpawnLoot(string lootName, Vector3 pos)
		{
			var go = Spawn("Loot Prefab", pos);
			var loot = go.GetComponent<LootPickup>();
			loot.CallSetLootInfo(lootName);
			return go;
		}
		
		public static void ReloadSounds()
		{
			// unload any previous audioclips
			try
			{
				// Failures while reloading are logged instead of thrown, so the reload_sounds
				// command still returns success.
				ModLoader.ReloadSpecificMods("sound_effect_collection");
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		
		public static void DisableAllLights()
		{
			Light[] allLights = GameObject.FindObjectsOfType<Light>();
			for(int i=0; i<allLights.Length; i++)
			{
				allLights[i].enabled = false;
			}
			
			FlickerEffect[] flickering = GameObject.FindObjectsOfType<FlickerEffect>();
			for(int i=0; i<flickering.Length; i++)
			{
				// explicitly disabling a component will also stop its coroutine
				flickering[i].enabled = false;
			}
		}
		
		public static void TogglePingInfo()
		{
			var obj = TagSystem.GameObjectForTag("network_debug_info");
			// A missing debug text object is ignored without any message.
			if(obj == null)
				return;
			
			Text txt = obj.GetComponent<Text>();
			txt.enabled = !txt.enabled;
		}
	}
}
