/*
 * Loads an enemy mod's resources from its index and validates every behavior tree in the catalog,
 * whichever loader registered it.
 */
using System.Collections.Generic;

using Powers;
using TinyJSON;

namespace Alsatix.Monocles
{
	public class EnemyLoader : BaseLoader
	{


		public static void LoadModData (Variant indexObj, string baseModName, string modName, string path)
		{
			BaseLoader.FindAndLoadResources (indexObj, baseModName, path);
		}

		public static void Validate(List<ValidationError> errors)
		{
			// enemies
			var entries = Catalog<BehaviorTree>.GetAllEntries ();
			foreach (var entry in entries) {
				entry.Validate (errors);
			}
		}

	}

}
