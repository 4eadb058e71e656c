/*
 * Loads relics: each file in the index's "relics" array becomes a Relic, tagged with its path,
 * added to the relic catalog and scanned for resources. Validate checks every catalogued relic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TinyJSON;

namespace Alsatix.Monocles
{
    public class RelicLoader : BaseLoader
    {
        public static void LoadCollection(Variant indexObj, string baseModName, string modName, string path)
        {
            // A value here that is not an array casts to null, and the loop then throws.
            ProxyArray relicFiles = indexObj["relics"] as ProxyArray;
            foreach (var file in relicFiles)
            {
                var fileName = file.ToString();
                LoadRelic(path, fileName, baseModName);
            }
        }

        private static void LoadRelic(string path, string file, String baseModName)
        {
            string filePath = Path.Combine(path, file);
            var variant = ReadJsonFile(filePath);
            // Relic names keep their file value, and no mod prefix is added.
            Relic relic = variant.Make<Relic>();
            relic.source = filePath;
            Catalog<Relic>.Add(relic);
            FindAndLoadResources(variant, baseModName, path);
        }

        public static void Validate(List<ValidationError> errors)
        {
            List<Relic> relics = Catalog<Relic>.GetAllEntries();

            foreach (Relic relic in relics)
            {
                relic.Validate(errors);
            }

        }

    }
}
