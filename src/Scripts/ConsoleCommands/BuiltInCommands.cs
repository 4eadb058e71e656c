/*
 * Holds console commands as static methods tagged with ConsoleCommand. CommandExecutor finds them
 * by reflection and calls each with the words after the command name and a shared output buffer.
 * Each returns 0 on success and a nonzero value on failure, which the executor reports as an
 * error. Most commands act on the local player or on objects found through tags. The local player
 * is the one whose networked object this side is responsible for.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mapgen.Common;
using BetterTags;
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles 
{
	public class BuiltInCommands
	{
		[ConsoleCommand(FunctionName="killall", NumArgs=0, ShouldList=false)]
		public static int KillAll(string[] args, StringBuilder output)
		{
			var player = GetPlayer();
			var layer = player.gameObject.layer;

			// Only enemies on the same layer as the local player are killed.
			var all = TagSystem.AllGameObjectsForTag("enemy");
			for(int i=all.Count-1; i>=0; i--)
			{
				var go = all[i];
				Enemy e = go.GetComponent<Enemy>();
				if(e != null && go.layer == layer)
				{
					Destroyable d = e.GetDestroyable();
					d.CallDie();
				}
			}
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="toggle_hud", NumArgs=0)]
		public static int ToggleHud(string[] args, StringBuilder output)
		{
			var go = TagSystem.GameObjectForTag("hud");
			if(go == null)
				return -1;

			var hud = go.GetComponent<InGameHUD>();
			hud.ToggleVisibility();
			return 0;
		}
		
		[ConsoleCommand(FunctionName="reload_sounds", NumArgs=0)]
		public static int ReloadSounds(string[] args, StringBuilder output)
		{
			ScriptingUtils.ReloadSounds();
			return 0;
		}
		
		[ConsoleCommand(FunctionName="net_info", NumArgs=0)]
		public static int ShowNetInfo(string[] args, StringBuilder output)
		{
			ScriptingUtils.TogglePingInfo();
			return 0;
		}
		
		[ConsoleCommand(FunctionName="debug_pathing", NumArgs=1)]
		public static int DebugPathing(string[] args, StringBuilder output)
		{
			bool toSet = false;
			// A missing or unparsable value is rejected with a message; bool.TryParse accepts true
			// or false in any letter case.
			if(args.Length == 0 || !bool.TryParse(args[0], out toSet))
			{
				output.AppendLine("Error: must pass true or false as a value");
				return -1;
			}
			
			DebugDrawing.Enabled = toSet;
			return 0;
		}
		
		[ConsoleCommand(FunctionName="debug_draw", NumArgs=1)]
		public static int DebugDraw(string[] args, StringBuilder output)
		{
			bool toSet = false;
			if(args.Length == 0 || !bool.TryParse(args[0], out toSet))
			{
				output.AppendLine("Error: must pass true or false as a value");
				return -1;
			}
			
			// Sets the same DebugDrawing switch as debug_pathing.
			DebugDrawing.Enabled = toSet;
			return 0;
		}
		
		[ConsoleCommand(FunctionName="clear", NumArgs=0)]
		public static int Clear(string[] args, StringBuilder output)
		{
			var executor = GetExecutor();
			executor.ClearOutput();
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="list", NumArgs=0)]
		public static int List(string[] args, StringBuilder output)
		{
			var executor = GetExecutor();
			var list = executor.GetCommandNames();
			list.Sort();
			
			// charCount sums only the names, not the ", " separators. A line break follows the
			// name that takes the count past 90, so a line can run somewhat longer than 90
			// characters.
			int charCount = 0;
			foreach(var item in list)
			{
				output.AppendFormat("{0}, ", item);
				charCount += item.Length;
				
				// MAGIC NUMBERS: parameters for drop down console output
				if(charCount > 90)
				{
					output.AppendLine();
					charCount = 0;
				}
			}
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="spawn_all_guns", NumArgs=0, ShouldList=false)]
		public static int SpawnAllGuns(string[] args, StringBuilder output)
		{
			// all arguments/output ignored-- player position used to spawn guns
			var p = GetPlayer();
			Vector3 point = p.transform.position;
			
			// get layer and name to put it on
			var layer = (ZoneLayer)p.gameObject.layer;
			string propTag = Zone.ToTag(layer) + "_props";
			var propHolder = TagSystem.GameObjectForTag(propTag);
			
			var guns = Catalog<Loot>.GetAllEntries();
			var gunsOnly = guns.FindAll(l => l.LootType == LootType.Gun);
			// Guns are spread evenly on a circle of radius 5 around the player. With 8 guns each
			// gets 45 degrees, converted to radians for Cos and Sin, so gun 2 lands at point + (0,
			// 5, 0).
			float degreesPer = 360f/gunsOnly.Count;
			degreesPer *= Mathf.Deg2Rad;
			
			for(int i=0; i<gunsOnly.Count; i++)
			{
				var gun = gunsOnly[i];
				if(gun.LootType != LootType.Gun)
					continue;
				
				var gunObj = ScriptingUtils.SpawnLoot(gun.Name, point);
				var pickup = gunObj.GetComponent<LootPickup>();
				// Each pickup is moved onto the layer of the prop holder for the player's current
				// floor and parented under that holder by tag.
				pickup.CallSetLayerRecursively(propHolder.layer);
				pickup.CallSetParent(propTag);
				
				var initialVec = new Vector3(Mathf.Cos(i*degreesPer), Mathf.Sin(i*degreesPer), 0);
				var perturbedPosition = point + 5f*initialVec;
				pickup.CallSetLootDestination(perturbedPosition, true);
			}
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="spawn_all_items", NumArgs=0, ShouldList=false)]
		public static int SpawnAllItems(string[] args, StringBuilder output)
		{
			// all arguments/output ignored-- player position used to spawn items
			var p = GetPlayer();
			Vector3 point = p.transform.position;
			
			// get layer and name to put it on
			var layer = (ZoneLayer)p.gameObject.layer;
			string propTag = Zone.ToTag(layer) + "_props";
			var propHolder = TagSystem.GameObjectForTag(propTag);
			
			var items = Catalog<Loot>.GetAllEntries();
			
			foreach(var item in items)
			{
				if(item.LootType != LootType.Item)
					continue;
				
				var itemObj = ScriptingUtils.SpawnLoot(item.Name, point);
				var pickup = itemObj.GetComponent<LootPickup>();
				pickup.CallSetLayerRecursively(propHolder.layer);
				pickup.CallSetParent(propTag);
				
				// Items get random directions on a radius-4 circle rather than even spacing, so
				// two may land close together.
				Vector3 initialVec = UnityEngine.Random.insideUnitCircle.normalized;
				var perturbedPosition = point + 4f*initialVec;
				pickup.CallSetLootDestination(perturbedPosition, true);
			}
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="warp", NumArgs=1)]
		public static int Warp(string[] args, StringBuilder output)
		{
			var p = GetPlayer();

			int floor;
			if(!int.TryParse(args[0], out floor))
				return -1;
			
			var zoneObj = TagSystem.GameObjectForTag("zone");
			var zone = zoneObj.GetComponent<ZoneObject>();
			var z = zone.Zone;
			
			// The floor index must fall within the zone's floor list. The player lands 2 units
			// right and up from that floor's starting position, on the layer mapped from the floor
			// index.
			if(floor < 0 || floor >= z.Floors.Count)
			{
				return -1;
			}
			
			var map = z.Floors[floor];
			var point = new Vector3(map.StartingPosition.X + 2, map.StartingPosition.Y + 2, 0);
			var layer = Zone.FloorToZoneLayer(floor);
			p.TransitionTo(layer, point);
			
			output.AppendFormat("Warping to depth {0}", floor);
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="addlives", NumArgs=1, ShouldList=false)]
		public static int AddLives(string[] args, StringBuilder output)
		{
			int lives;
			if(!int.TryParse(args[0], out lives))
			{
				return -1;
			}
			
			// Negative values are passed straight to CallIncrementLives, so they take lives away
			// from the pool.
			PersistentGameInfo.Instance.CallIncrementLives(lives);
			output.AppendFormat("Adding {0} lives to pool", lives);
			return 0;
		}
		
		[ConsoleCommand(FunctionName="killplayer", NumArgs=1, ShouldList=false)]
		public static int KillPlayer(string[] args, StringBuilder output)
		{
			int playerIdx;
			if(!int.TryParse(args[0], out playerIdx))
			{
				return -1;
			}
			
			var p = GetPlayerByNumber(playerIdx);
			if(p == null)
			{
				return -1;
			}
			// Health is drained to zero before CallDie so the player is at 0 HP when dying.
			Destroyable d = p.GetComponent<Destroyable>();
			d.CallAddHealth(-d.CurrentHP);
			d.CallDie();
			
			output.AppendFormat("You killed {0}, you monster.", p.name);
			return 0;
		}
		
		[ConsoleCommand(FunctionName="setloop", NumArgs=1, ShouldList=false)]
		public static int SetLoop(string[] args, StringBuilder output)
		{
			int loop;
			if(!int.TryParse(args[0], out loop))
			{
				return -1;
			}
			
			PersistentGameInfo.Instance.CallSetLoop(loop);
			output.AppendFormat("Setting loop to {0}, good luck.", loop);
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="unlock_all_relics", NumArgs=0, ShouldList=false)]
		public static int UnlockAllRelics(string[] args, StringBuilder output)
		{
			output.Append("unlocking all relics...");
			
			var allRelics = Catalog<Relic>.GetAllEntries();
			foreach(var relic in allRelics)
			{
				// AddRelic skips relics already owned and saves after each new one, so the save
				// file is written once per newly added relic.
				PlayerRelicCollection.Instance.AddRelic(relic.Name);
			}
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="reset_relics", NumArgs=0)]
		public static int ResetRelics(string[] args, StringBuilder output)
		{
			output.Append("Resetting relic collection...");
			PlayerRelicCollection.ClearAllRelics();
			
			return 0;
		}
		
		[ConsoleCommand(FunctionName="addcoins", NumArgs=1, ShouldList=false)]
		public static int AddCoins(string[] args, StringBuilder output)
		{
			int coins;
			if(!int.TryParse(args[0], out coins))
			{
				return -1;
			}
			
			var p = GetPlayer();
			output.AppendFormat("Adding {0} coins to {1}", coins, p.name);
			p.CallAddCoins(coins, false);
			return 0;
		}
		
		/// <summary>
		/// Returns the first tagged player whose networked object this side is responsible for, or
		/// null if there is none.
		/// </summary>
		static Player GetPlayer()
		{
			// try and find the player that is the owner of this object
			var players = TagSystem.AllGameObjectsForTag("player");
			foreach(var player in players)
			{
				Alsatix.Networking.NetworkedObject input = 
					player.GetComponent<Alsatix.Networking.NetworkedObject>();
				if(Alsatix.Networking.NetworkManager.ResponsibleForObject(input))
				{
					return player.GetComponent<Player>();
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Matches on GetPlayerNumber; returns null when no tagged player has that number.
		/// </summary>
		static Player GetPlayerByNumber(int idx)
		{
			var players = TagSystem.AllGameObjectsForTag("player");
			foreach(var player in players)
			{
				Player p = player.GetComponent<Player>();
				if(p.GetPlayerNumber() == idx)
				{
					return p;
				}
			}
			
			return null;
		}
		
		static CommandExecutor GetExecutor()
		{
			var exObj = TagSystem.GameObjectForTag("console");
			return exObj.GetComponent<CommandExecutor>();
		}
	}
}
