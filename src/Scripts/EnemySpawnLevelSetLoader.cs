/*
 * Reads each file named in the index's "sets" array, relative to path, into an EnemySpawnLevelSet.
 * It records the set's Source file and registers it in the catalog, where a later set with the
 * same name replaces an earlier one.
 */
using TinyJSON;

using UnityEngine;

using Alsatix.Monocles;
using System.IO;

public class EnemySpawnLevelSetLoader : BaseLoader
{
	public static void LoadSets(Variant indexObj, string baseModName, string modName, string path)
	{
		var sets = indexObj ["sets"] as ProxyArray;
		foreach(Variant entry in sets)
		{
			var file = entry.ToString ();
			LoadSet (path, file);
		}
	}

	public static EnemySpawnLevelSet LoadSet(string path, string file)
	{
		var fullpath = Path.Combine (path, file);
		var root = ReadJsonFile (fullpath);
		var set = root.Make<EnemySpawnLevelSet> ();
		set.Source = fullpath;
		Catalog<EnemySpawnLevelSet>.Add (set);
		return set;
	}
}
