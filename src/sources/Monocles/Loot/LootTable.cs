/*
 * Defines weighted loot tables in which each entry's Chance is a weight. A roll picks a random
 * point within the total weight and walks the entries in list order until the point falls inside
 * one. An entry can name a loot item, name another table to roll in turn with its own no-drop
 * modifier, or mean no drop, which yields NodropReplacement or null. The total, MaxRollValue,
 * isn't read from JSON; it is summed after decoding and kept current by AddEntry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TinyJSON;

namespace Alsatix.Monocles
{
	public class LootTableEntry
	{
		public int Chance;
		public string LootName;
		public LootTableEntryType Type;

		/// <summary>
		/// Scales the no-drop weight of the table this entry points to when that table is rolled; a
		/// value of 1 leaves it unchanged.
		/// </summary>
		public float NoDropModifier = 1f;
	}

	public class LootTable : ICatalogEntry, IModResource
	{

		public List<LootTableEntry> Entries;

		// when set this will override the no drop loot
		public string NodropReplacement;

		[Exclude]
		public int MaxRollValue;
		public string Name;

		public string source;

		public LootTable()
		{
			Entries = new List<LootTableEntry> ();
			MaxRollValue = 0;
		}

		public string GetName()
		{
			return Name;
		}

		public string GetModFile()
		{
			return source;
		}

		/// <summary>
		/// Checks every rule rather than stopping at the first failure, adding one error per
		/// problem. Only item and table entries are looked up, so all loot and tables must already
		/// be in the catalogs.
		/// </summary>
		public bool Validate(List<ValidationError> errors)
		{
			bool isValid = true;
			if (string.IsNullOrEmpty(Name)) 
			{
				isValid = false;
				errors.Add(new ValidationError(this, "invalid Name property"));
			}
			if (Entries.Count == 0) 
			{
				isValid = false;
				errors.Add(new ValidationError(this, "Loot tables must have at least one entry"));
			}

			foreach(var entry in Entries) 
			{
				switch (entry.Type) 
				{
				case LootTableEntryType.Item:
					var loot = Catalog<Loot>.GetEntryByName (entry.LootName);
					if (loot == null) 
					{
						isValid = false;
						errors.Add (new ValidationError (this, "Loot entry for " + entry.LootName + " is invalid"));
					}
					break;
				case LootTableEntryType.Table:
					var table = Catalog<LootTable>.GetEntryByName (entry.LootName);
					if (table == null) 
					{
						isValid = false;
						errors.Add (new ValidationError (this, "Loot entry for " + entry.LootName + " is invalid"));
					}
					break;
				}
			}


			return isValid;
		}

		[AfterDecode]
		private void OnLoad()
		{
			MaxRollValue = 0;
			foreach (var entry in Entries) {
				MaxRollValue += entry.Chance;
			}
		}

		public void AddEntry(LootTableEntry toAdd)
		{
			Entries.Add (toAdd);
			MaxRollValue += toAdd.Chance;
		}

		public LootTableEntry FindNodropEntry()
		{
			for (int i = 0; i < Entries.Count; i++) {
				if (Entries [i].Type == LootTableEntryType.NoDrop) {
					return Entries [i];
				}
			}

			return null;
		}

		public string Roll()
		{
			return Roll (1f);
		}

		/// <summary>
		/// The no-drop weight comes from the first NoDrop entry, scaled by the modifier; when the
		/// modifier isn't 1, the total is rebuilt from that weight plus the other entries. Example:
		/// NoDrop 50, A 30 and B 20 give a total of 100 at modifier 1. A roll of 60 passes NoDrop's
		/// 50, leaving 10, which lands in A. At modifier 0.5, the no-drop weight is 25 and the
		/// total is 75.
		/// </summary>
		public string Roll(float noDropModifier)
		{
			var max = (float)MaxRollValue;
			var nodropEntry = FindNodropEntry ();

			// calc nodrop value
			var nodropChance = 0f;
			if (nodropEntry != null) {
				nodropChance = noDropModifier * nodropEntry.Chance;
			}
			
			if (noDropModifier != 1f) {
				max = nodropChance;
				foreach (var entry in Entries) {
					if (entry.Type != LootTableEntryType.NoDrop) {
						max += entry.Chance;
					}
				}
			}

			var rolled = UnityEngine.Random.Range (0, max);

			foreach (var entry in Entries) {
				if (entry.Type == LootTableEntryType.NoDrop) {					
					if (rolled < nodropChance) {
						return GetLootForEntry (entry);
					} else {
						rolled -= nodropChance;
					}
				} else {
					if (rolled < entry.Chance) {
						return GetLootForEntry (entry);
					} else {
						rolled -= entry.Chance;
					}
				}
			}

			return null;
		}

		public string GetLootForEntry(LootTableEntry entry)
		{
			switch (entry.Type) {
			case LootTableEntryType.Table:
				var table = Catalog<LootTable>.GetEntryByName (entry.LootName);
				// Recurses into the named table, passing this entry's modifier.
				return table.Roll (entry.NoDropModifier);
			case LootTableEntryType.Item:
				return entry.LootName;
			case LootTableEntryType.NoDrop:
			default:
				if (NodropReplacement != null) {
					return NodropReplacement;
				}
				return null;	
			}
		}

		public void RollForAndSpawnLoot(GameObject parent, Vector3 pos, float spread)
		{
			// A null roll spawns nothing.
			var toSpawn = Roll ();
			if (toSpawn != null) {
				SpawnLootPickup (toSpawn, parent, pos, spread);
			}
		}

		public GameObject SpawnLootPickup(string toSpawn, GameObject parent, Vector3 pos, float spread)
		{
			GameObject lootGO;
			// Networked games instantiate the prefab through the network manager; otherwise it is
			// spawned locally. In both cases the prefab must carry a LootPickup.
			if (Networking.NetworkManager.IsNetworkedGame) {
				lootGO = Networking.NetworkManager.Instantiate ("Loot Prefab", pos, Quaternion.identity);
			} else {
				lootGO = Networking.NetworkManager.SpawnLocalObject ("Loot Prefab", pos, Quaternion.identity);
			}


			LootPickup loot = lootGO.GetComponent<LootPickup> ();
			InitLoot (parent, pos, spread, loot, toSpawn);
			return lootGO;
		}


		private void InitLoot(GameObject parent, Vector3 pos, float spread, LootPickup loot, string lootName)
		{
			var lootInfo = Catalog<Loot>.GetEntryByName (lootName);
			GameStats.LootSpawned (lootInfo);
			loot.CallSetLootInfo (lootName);
			loot.CallSetLayerRecursively (parent.layer);
			var zoneTag = Zone.ToTag (parent.layer);
			var zoneParent = zoneTag + "_props";
			loot.CallSetParent (zoneParent);

			// The normalised insideUnitCircle gives a direction on the unit circle with z of 0, so
			// a spread of 2 puts the destination exactly 2 units from pos before clamping.
			var randVector = (Vector3)UnityEngine.Random.insideUnitCircle.normalized;
			var dest = pos + randVector * spread;
			loot.CallSetLootDestination (dest, true);
		}


	}
}
