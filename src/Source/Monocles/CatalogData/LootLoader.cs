/*
 * Loads each loot file listed under the index's "entries" key into the Loot catalog. It then loads
 * that file's own "resources" block, resolving paths against the index's directory. Validate
 * checks every registered loot entry.
 */
using System.Collections.Generic;

using TinyJSON;

using UnityEngine;

namespace Alsatix.Monocles
{
	public class LootLoader : BaseLoader
	{
		public static void LoadCollection(Variant indexObj, string baseModName, string modName, string path)
		{
			var entries = indexObj ["entries"] as ProxyArray; 
			foreach (Variant entry in entries) {
				var file = entry.ToString ();
				LoadLoot (path, file, baseModName);
			}
		}

		private static void LoadLoot(string path, string file, string baseModName)
		{
			var fullpath = System.IO.Path.Combine (path, file);
			var root = ReadJsonFile (fullpath);
			var loot = root.Make<Loot> ();
			loot.source = fullpath;
			Catalog<Loot>.Add (loot);

			FindAndLoadResources (root, baseModName, path);
		}

		public static void Validate(List<ValidationError> errors)
		{
			var entries = Catalog<Loot>.GetAllEntries ();
			foreach (var entry in entries) {
				entry.Validate (errors);
			}
		}
	}

}
