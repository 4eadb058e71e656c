using TinyJSON;

using UnityEngine;

using Alsatix.Monocles;
using System.IO;

public class EnemySpawnGroupLoader : BaseLoader
{
	public static void LoadSets(Variant indexObj, string baseModName, string modName, string path)
	{
		var sets = indexObj ["sets"] as ProxyArray;;
		foreach(Variant entry in sets)
		{
			var set = entry.ToString ();
			LoadGroup (path, set);
		}
	}

	public static EnemySpawnGroup LoadGroup(string path, string file)
	{
		var fullpath = Path.Combine (path, file);
		var root = ReadJsonFile (fullpath);
		var set = root.Make<EnemySpawnGroup> ();
		set.source = fullpath;
		Catalog<EnemySpawnGroup>.Add (set);
		return set;
	}
}
