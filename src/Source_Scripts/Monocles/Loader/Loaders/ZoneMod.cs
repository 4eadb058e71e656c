/*
 * Loads zone definitions from mod JSON and registers them in catalogs. LoadModData maps the index
 * onto a ZoneModInfo and prefixes its name with the base mod name. It then loads tilesets, enemy
 * spawn groups, spawn level sets and map generators from the paths the zone lists, each resolved
 * against the mod path, before cataloguing the zone and loading the index's resources. Validate
 * later walks every catalogued zone and collects all errors in one shared list.
 */
using System;
using System.Collections.Generic;
using Mapgen.Level;
using Alsatix.Monocles.Gen2;
using TinyJSON;
using UnityEngine;
using Vizier;

namespace Alsatix.Monocles
{
    public class ZoneLoader : BaseLoader
    {
        public static void LoadModData(Variant indexObj, string baseModName, string modName, string path)
        {
            var zone = indexObj.Make<ZoneModInfo>();
            // An empty or missing name stays empty so Validate can report it. Otherwise, for
            // example, base mod core and name forest become core-forest.
            zone.name = string.IsNullOrEmpty(zone.name) ? "" : $"{baseModName}-{zone.name}";

            LoadTilesets(zone, baseModName, modName, path);
            LoadSpawnGroups(zone, baseModName, modName, path);
            LoadSpawnLevelSets(zone, baseModName, modName, path);
            LoadMapGenerators(zone, baseModName, modName, path);

            Catalog<ZoneModInfo>.Add(zone);

            FindAndLoadResources(indexObj, baseModName, path);
        }

        /// <summary>
        /// Each tileset path is relative to the mod path, but the tileset's own resources resolve
        /// against the tileset file's directory. OnLoad runs after the name is prefixed and before
        /// the tileset is catalogued.
        /// </summary>
        static void LoadTilesets(ZoneModInfo zone, string baseModName, string modName, string path)
        {
            foreach (var tilesetPath in zone.Tilesets)
            {
                var fullTilesetPath = System.IO.Path.Combine(path, tilesetPath);
                var tilesetJson = ReadJsonFile(fullTilesetPath);

                var tileset = tilesetJson.Make<Tileset>();
                tileset.source = fullTilesetPath;

                tileset.Name = $"{baseModName}-{tileset.Name}";
                FindAndLoadResources(tilesetJson, baseModName, System.IO.Path.GetDirectoryName(fullTilesetPath));
                tileset.OnLoad();

                zone.TilesetAssets.Add(tileset);
                Catalog<Tileset>.Add(tileset);
            }
        }

        /// <summary>
        /// A null or empty path list leaves the asset list as the constructor made it. Otherwise
        /// that list is replaced by a new one before filling.
        /// </summary>
        static void LoadSpawnGroups(ZoneModInfo zone, string baseModName, string modName, string path)
        {
            if (zone.EnemySpawnGroups == null)
            {
                return;
            }

            if (zone.EnemySpawnGroups.Count == 0)
            {
                return;
            }

            zone.EnemySpawnGroupAssets = new List<EnemySpawnGroup>();
            foreach (var spawnGroupPath in zone.EnemySpawnGroups)
            {
                var group = EnemySpawnGroupLoader.LoadGroup(path, spawnGroupPath);
                group.Name = $"{baseModName}-{group.Name}";
                Catalog<EnemySpawnGroup>.Add(group);
                Debug.LogFormat("Loaded Spawn Group: {0}", group.Name);

                zone.EnemySpawnGroupAssets.Add(group);
            }
        }

        static void LoadSpawnLevelSets(ZoneModInfo zone, string baseModName, string modName, string path)
        {
            if (zone.EnemySpawnLevelSets == null)
            {
                return;
            }

            if (zone.EnemySpawnLevelSets.Count == 0)
            {
                return;
            }

            zone.EnemySpawnLevelSetAssets = new List<EnemySpawnLevelSet>();
            foreach (var levelSetPath in zone.EnemySpawnLevelSets)
            {
                var levelSet = EnemySpawnLevelSetLoader.LoadSet(path, levelSetPath);
                levelSet.Name = $"{baseModName}-{levelSet.Name}";
                Debug.LogFormat("Loaded Level Set: {0}", levelSet.Name);
                Catalog<EnemySpawnLevelSet>.Add(levelSet);

                zone.EnemySpawnLevelSetAssets.Add(levelSet);
            }
        }

        /// <summary>
        /// Generators are attached to the zone only; unlike tilesets, they are not catalogued and
        /// their names are not prefixed.
        /// </summary>
        static void LoadMapGenerators(ZoneModInfo zone, string baseModName, string modName, string path)
        {
            foreach (var generatorPath in zone.MapGenerators)
            {
                var fullGeneratorPath = System.IO.Path.Combine(path, generatorPath);
                var generatorJson = ReadJsonFile(fullGeneratorPath);

                var generator = generatorJson.Make<Alsatix.Monocles.Gen2.Generator>();
                zone.MapGeneratorAssets.Add(generator);
            }
        }

        /// <summary>
        /// Appends every catalogued zone's errors to the one list passed in.
        /// </summary>
        public static void Validate(List<ValidationError> errors)
        {
            var zones = Catalog<ZoneModInfo>.GetAllEntries();
            foreach (var zone in zones)
            {
                zone.Validate(errors);
            }
        }
    }

    /// <summary>
    /// Each string list holds relative paths read from JSON, and the matching Assets list holds the
    /// objects ZoneLoader builds from them.
    /// </summary>
    [System.Serializable]
    public class ZoneModInfo: ICatalogEntry, IModResource
    {
        public string name;

        public List<EnemySpawnGroup> EnemySpawnGroupAssets;
        public List<string> EnemySpawnGroups;

        public List<EnemySpawnLevelSet> EnemySpawnLevelSetAssets;
        public List<string> EnemySpawnLevelSets;

        public List<Alsatix.Monocles.Gen2.Generator> MapGeneratorAssets;

        public List<string> MapGenerators;

        public string Identifier;
        public string VisibleName;
        public string LevelPrefix;
        public string LevelSprite;
        
        public bool ShowLevelIntro;
        public Color BackgroundColor;

        public List<string> Objectives;
        public string BossObjective;
        public string ZoneMusic;

        public string source;

        public List<Tileset> TilesetAssets;
        public List<string> Tilesets;

        public ZoneModInfo()
        {
            Tilesets = new List<string>();
            TilesetAssets = new List<Tileset>();
            
            EnemySpawnGroups = new List<string>();
            EnemySpawnGroupAssets = new List<EnemySpawnGroup>();

            EnemySpawnLevelSets = new List<string>();
            EnemySpawnLevelSetAssets = new List<EnemySpawnLevelSet>();

            MapGenerators = new List<string>();
            MapGeneratorAssets = new List<Alsatix.Monocles.Gen2.Generator>();
        }

        public string GetName() => name;
        public string GetModFile() => source;

        /// <summary>
        /// Keeps checking after a failure, so one call can add several errors; it returns true only
        /// if no check failed. Null tilesets are reported here, while spawn groups and level sets
        /// are checked only when their path list is non-null.
        /// </summary>
        public bool Validate(List<ValidationError> errors)
        {
            var valid = true;
            if (string.IsNullOrEmpty(name))
            {
                valid = false;
                errors.Add(new ValidationError(this, "Missing name property"));
            }

            foreach (var tileset in TilesetAssets)
            {
                if (tileset == null)
                {
                    valid = false;
                    errors.Add(new ValidationError(this, "Invalid tileset"));
                    continue;
                }
                if (!tileset.Validate(errors))
                {
                    valid = false;
                }
            }

            if (MapGeneratorAssets.Count == 0)
            {
                valid = false;
                errors.Add(new ValidationError(this, "Missing map generator"));
            }

            if (EnemySpawnGroups != null)
            {
                foreach (var group in EnemySpawnGroupAssets)
                {
                    if (!group.Validate(errors))
                    {
                        valid = false;
                    }
                }
            }

            if (EnemySpawnLevelSets != null)
            {
                foreach (var set in EnemySpawnLevelSetAssets)
                {
                    if (!set.Validate(errors))
                    {
                        valid = false;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Returns the first generator. With none, the list index throws, a case Validate reports
        /// as a missing map generator.
        /// </summary>
        public Alsatix.Monocles.Gen2.Generator GetDefaultMapGenerator()
        {
            return MapGeneratorAssets[0];
        }

        /// <summary>
        /// Searches the global tileset catalog, not this zone's TilesetAssets, so the name must
        /// include the base mod prefix, for example core-caves.
        /// </summary>
        public Tileset FindTileset(string tilesetName)
        {
            return Catalog<Tileset>.GetEntryByName(tilesetName);
        }
    }
}
