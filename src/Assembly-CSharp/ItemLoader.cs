/*
 * Reads the item files a mod index lists, builds an Item from each, prefixes its name with the mod
 * folder name, adds it to the item catalog and passes its JSON on for resource loading; Validate
 * checks every catalogued item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TinyJSON;

namespace Alsatix.Monocles
{
    public class ItemLoader : BaseLoader
    {
        public static void LoadCollection(Variant indexObj, string baseModName, string modName, string path)
        {
            ProxyArray itemFiles = indexObj["items"] as ProxyArray;
            foreach (var file in itemFiles)
            {
                var fileName = file.ToString();
                LoadItem(path, fileName, baseModName);
            }
        }

        private static void LoadItem(string path, string file, String baseModName)
        {
            // File names in the index are relative to the index file's own directory.
            string filePath = Path.Combine(path, file);
            var variant = ReadJsonFile(filePath);
            Item item = variant.Make<Item>();
            // A mod folder "base" and an item named "sword" give "base-sword".
            item.Name = string.Format("{0}-{1}", baseModName, item.Name);
            item.source = filePath;
            Catalog<Item>.Add(item);
            FindAndLoadResources(variant, baseModName, path);
        }

        public static void Validate(List<ValidationError> errors)
        {
            List<Item> items = Catalog<Item>.GetAllEntries();

            foreach (Item item in items)
            {
                item.Validate(errors);
            }

        }

    }
}
