/*
 * Loads loot tables from the files listed under the index's "tables" key and validates every
 * registered table.
 */
using TinyJSON;

using UnityEngine;
using System.Collections.Generic;
using Alsatix.Monocles;

public class LootTableLoader : BaseLoader
{

	public static void LoadTables(Variant indexObj, string baseModName, string modName, string path)
	{
		foreach (Variant file in indexObj["tables"]  as ProxyArray)
		{
			var fileName = file.ToString ();
			LoadTable (path, fileName);
		}
	}

	private static void LoadTable(string path, string file)
	{
		var pathToUse = System.IO.Path.Combine (path, file);
		var root = ReadJsonFile (pathToUse);
		var lootTable = root.Make<LootTable> ();
		lootTable.source = pathToUse;
		Catalog<LootTable>.Add (lootTable);
	}

	/// <summary>
	/// Table validation looks up loot and other tables by name, so every loot collection and table
	/// must be loaded before this runs; errors from all tables collect in the one list.
	/// </summary>
	public static void Validate(List<ValidationError> errors)
	{
		// loot tables
		var entries = Catalog<LootTable>.GetAllEntries ();
		foreach (var entry in entries ) {
			entry.Validate (errors);
		}
	}
}
