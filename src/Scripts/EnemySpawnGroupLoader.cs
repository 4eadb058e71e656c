/*
 * Reads each file named in the index's "sets" array, relative to path, into an EnemySpawnGroup. It
 * records the group's source file and registers it in the catalog, where a later group with the
 * same name replaces an earlier one.
 */
using TinyJSON;

using UnityEngine;

using Alsatix.Monocles;
using System.IO;

public class EnemySpawnGroupLoader : BaseLoader
{
	public static void LoadSets(Variant indexObj, string baseModName, string modName, string path)
	{
		var sets = indexObj ["sets"] as ProxyArray;
		foreach(Variant entry in sets)
		{
			var file = entry.ToString ();
			LoadGroup (path, file);
		}
	}

	public static EnemySpawnGroup LoadGroup(string path, string file)
	{
		var fullpath = Path.Combine (path, file);
		var root = ReadJsonFile (fullpath);
		var group = root.Make<EnemySpawnGroup> ();
		group.source = fullpath;
		Catalog<EnemySpawnGroup>.Add (group);
		return group;
	}
}
