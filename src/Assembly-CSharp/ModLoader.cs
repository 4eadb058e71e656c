/*
 * Finds mod folders under a Mods directory in the working directory, reads every index.json inside
 * each one, and routes it by its mod_type to the matching loader, which fills the shared static
 * catalogs. LoadAllMods clears the catalogs, loads all types, bakes sprites, builds animations and
 * can then validate. ReloadSpecificMods clears and reloads a single type. Validate gathers errors
 * from the type loaders and the sprite animations into one list and logs them. The zone list is
 * read from a file once and cached until a full or zone reload resets it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TinyJSON;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class ModLoader
    {
        /// <summary>
        /// Cache for GetZoneList, where null means the file has not been read yet. LoadAllMods and
        /// a zone reload reset it so the file is read again.
        /// </summary>
        private static List<string> _zoneList;

        /// <summary>
        /// Checked by LoadAllMods; when false, the validation pass and its logging are skipped.
        /// </summary>
        public static bool ShouldValidate = true;
        /// <summary>
        /// On the first call, reads Mods/base/zones/available_zones.json as a JSON list of strings
        /// and caches it. Each call returns a fresh copy, so a caller can change its list without
        /// touching the cache. A missing file throws from File.ReadAllText.
        /// </summary>
        public static List<String> GetZoneList()
        {
            if (_zoneList == null)
            {
                string zoneListFile = "base/zones/available_zones.json";
                string zoneListPath = Path.Combine(GetModPath(), zoneListFile);
                var zonefileContents = File.ReadAllText(zoneListPath);
                _zoneList = JSON.Load(zonefileContents).Make<List<string>>();
            }
            return new List<string>(_zoneList);
        }

        /// <summary>
        /// Reloads one mod type in place: clears only the catalogs that type fills, then rescans
        /// every mod but loads only index files whose mod_type equals type. An unrecognized type
        /// matches no case, so nothing is cleared or loaded and only the timing is logged.
        /// </summary>
        public static void ReloadSpecificMods(string type)
        {
            var startTime = DateTime.Now;
            switch (type)
            {
                case "loot_table_collection":
                    Catalog<LootTable>.Clear();
                    LoadMods("loot_table_collection");
                    break;
                case "loot_collection":
                    Catalog<Loot>.Clear();
                    LoadMods("loot_collection");
                    break;
                case "relic_collection":
                    Catalog<Relic>.Clear();
                    LoadMods("relic_collection");
                    break;
                case "sound_effect_collection":
                    // Clips are destroyed and the clip cache emptied before the catalog is
                    // cleared, so the cache holds nothing from before the reload.
                    SoundEffectLoader.DestroyAllClips();
                    Catalog<Auditory.SoundEffect>.Clear();
                    LoadMods("sound_effect_collection");
                    break;
                case "particle_collection":
                    Catalog<ParticleData>.Clear();
                    LoadMods("particle_collection");
                    break;
                case "enemy_collection":
                    // No catalog is cleared for this type; LoadMod only hands its index to the
                    // resource finder.
                    LoadMods("enemy_collection");
                    break;
                case "zone":
                    // A zone reload also drops the cached zone list and the spawn groups, so the
                    // next GetZoneList call rereads the file.
                    _zoneList = null;
                    Catalog<ZoneModInfo>.Clear();
                    Catalog<EnemySpawnGroup>.Clear();
                    LoadMods("zone");
                    break;
                case "enemy":
                    Catalog<Powers.BehaviorTree>.Clear();
                    LoadMods("enemy");
                    break;
                case "item_collection":
                    Catalog<Item>.Clear();
                    LoadMods("item_collection");
                    break;
            }
            var endTime = DateTime.Now;
            Debug.Log("Time spent loading mods: " + (endTime - startTime));
        }

        /// <summary>
        /// Set to true only at the very end of LoadAllMods, after loading, baking and the optional
        /// validation.
        /// </summary>
        public static bool AreModsLoaded = false;

        /// <summary>
        /// Full rebuild: the catalogs below and the zone cache are emptied first so nothing from an
        /// earlier load lingers, then every mod type is loaded.
        /// </summary>
        public static void LoadAllMods()
        {
            var startTime = DateTime.Now;

            // Get rid of all existing data.
            JSON.Decodes.Clear();
            SpriteCatalog.Instance.Clear();
            TextureCatalog.Instance.Clear();
            AnimationCatalog.Clear();

            Catalog<Loot>.Clear();
            Catalog<LootTable>.Clear();
            Catalog<EnemySpawnGroup>.Clear();
            Catalog<Relic>.Clear();
            Catalog<Auditory.SoundEffect>.Clear();
            Catalog<ParticleData>.Clear();
            Catalog<ZoneModInfo>.Clear();
            Catalog<Powers.BehaviorTree>.Clear();
            Catalog<Item>.Clear();
            _zoneList = null;

            Debug.Log(GetModPath());

            // Baking and animation building run once, after every mod has been read, rather than
            // once per mod.
            LoadMods();
            BakeSprites();
            AnimationCatalog.CreateAnimations();
            // endTime is taken before validation, so the logged time covers loading, baking and
            // animation building only.
            var endTime = DateTime.Now;

            if (ShouldValidate)
            {
                Validate();
            }
            Debug.Log("Time spent loading mods: " + (endTime - startTime));

            AreModsLoaded = true;
        }

        /// <summary>
        /// Logs dir, then each immediate subdirectory. At depth 1 it returns right after logging,
        /// so nothing deeper is printed, though the child list is still fetched first.
        /// </summary>
        private static void PrintDirectories(string dir, int depth = 0)
        {
            var dirs = Directory.GetDirectories(dir);
            Debug.LogErrorFormat("Dir: {0}", dir);
            if(depth > 0)
            {
                return;
            }
            foreach (var d in dirs)
            {
                PrintDirectories(d, depth + 1);
            }
        }

        /// <summary>
        /// Loads each top-level mod folder in turn. A null typeToLoad loads every type; otherwise
        /// only index files of that type are loaded.
        /// </summary>
        private static void LoadMods(string typeToLoad = null)
        {
            List<string> modDirs = GetModDirectories();
            foreach (var dir in modDirs)
            {
                LoadMod(dir, typeToLoad);
            }
        }

        /// <summary>
        /// Calls Bake on the sprite catalog, then logs how many sprites it created and how long it
        /// took.
        /// </summary>
        private static void BakeSprites()
        {
            DateTime bakeStart = DateTime.Now;
            SpriteCatalog.Instance.Bake();
            Debug.Log("Packed " + SpriteCatalog.Instance.CreatedSprites.Count + " sprites");
            DateTime bakeEnd = DateTime.Now;
            TimeSpan totalTime = bakeEnd - bakeStart;
            Debug.LogFormat("Time spent loading baking sprites: {0}", totalTime);
        }

        /// <summary>
        /// Loads one mod folder. The folder name without extension becomes the mod name passed to
        /// the loaders, so Mods/base gives "base" and Mods/my.mod gives "my". Every index.json at
        /// any depth is a separate collection, and its directory is the base path for the files it
        /// lists.
        /// </summary>
        private static void LoadMod(string baseDir, string typeToLoad = null)
        {
            var baseModName = Path.GetFileNameWithoutExtension(baseDir);
            Debug.Log("Checking mod: " + baseModName);
            var indexFiles = Directory.GetFiles(baseDir, "index.json", SearchOption.AllDirectories);
            foreach (var file in indexFiles)
            {
                var filePath = Path.GetDirectoryName(file);
                // Nothing here catches exceptions, so a read or parse failure propagates out of
                // LoadMod and LoadMods and skips the remaining index files and mods.
                var indexObj = JSON.Load(File.ReadAllText(file));
                // mod_type picks the loader; when typeToLoad is null or empty, every index passes
                // the filter below.
                var type = indexObj["mod_type"].ToString();

                if (!String.IsNullOrEmpty(typeToLoad) && !type.Equals(typeToLoad))
                {
                    continue;
                }

                var name = indexObj["name"].ToString();
                DateTime startTime = DateTime.Now;

                // An unknown mod_type matches no case and loads nothing, but its time is still
                // logged.
                switch (type)
                {
                    case "weapon":
                        WeaponLoader.LoadWeaponMod(indexObj, baseModName, name, filePath);
                        break;
                    case "loot_table_collection":
                        LootTableLoader.LoadTables(indexObj, baseModName, name, filePath);
                        break;
                    case "loot_collection":
                        LootLoader.LoadCollection(indexObj, baseModName, name, filePath);
                        break;
                    case "relic_collection":
                        RelicLoader.LoadCollection(indexObj, baseModName, name, filePath);
                        break;
                    case "sound_effect_collection":
                        SoundEffectLoader.LoadCollection(indexObj, baseModName, name, filePath);
                        break;
                    case "particle_collection":
                        ParticleLoader.LoadCollection(indexObj, baseModName, name, filePath);
                        break;
                    case "enemy_collection":
                        // enemy_collection has no loader of its own; the index object itself goes
                        // to the base resource finder.
                        BaseLoader.FindAndLoadResources(indexObj, baseModName, filePath);
                        break;
                    case "zone":
                        ZoneLoader.LoadModData(indexObj, baseModName, name, filePath);
                        break;
                    case "enemy":
                        EnemyLoader.LoadModData(indexObj, baseModName, name, filePath);
                        break;
                    case "item_collection":
                        ItemLoader.LoadCollection(indexObj, baseModName, name, filePath);
                        break;
                }

                DateTime endTime = DateTime.Now;
                TimeSpan totalTime = endTime - startTime;
                Debug.LogFormat("Time spent loading {0}: {1}", name, totalTime);
            }
        }

        /// <summary>
        /// Registers each type that mod JSON is decoded into, including the List forms used, with
        /// the JSON library's AOT support. This keeps the decoding code available on platforms
        /// compiled ahead of time.
        /// </summary>
        private void LoadModTypes()
        {
            JSON.SupportTypeForAOT<Auditory.SFXType>();
            JSON.SupportTypeForAOT<Auditory.SoundEffect>();
            JSON.SupportTypeForAOT<Mapgen.CellularAutomata.BoardEntry>();
            JSON.SupportTypeForAOT<Mapgen.CellularAutomata.Rule>();
            JSON.SupportTypeForAOT<Mapgen.CellularAutomata.Ruleset>();
            JSON.SupportTypeForAOT<Mapgen.Common.MapParameters>();
            JSON.SupportTypeForAOT<Mapgen.Common.TMXLayerType>();
            JSON.SupportTypeForAOT<Mapgen.Common.TMXObject>();
            JSON.SupportTypeForAOT<Mapgen.Common.TMXLayer>();
            JSON.SupportTypeForAOT<Mapgen.Common.CustomTileProperties>();
            JSON.SupportTypeForAOT<Mapgen.Common.TMXTileset>();
            JSON.SupportTypeForAOT<Mapgen.Common.TMXMapData>();
            JSON.SupportTypeForAOT<Powers.BehaviorTree>();
            JSON.SupportTypeForAOT<Powers.Node>();
            JSON.SupportTypeForAOT<AnimationFrameReference>();
            JSON.SupportTypeForAOT<AnimationReference>();
            JSON.SupportTypeForAOT<Attachment>();
            JSON.SupportTypeForAOT<AttachmentType>();
            JSON.SupportTypeForAOT<EffectModifiesOptions>();
            JSON.SupportTypeForAOT<EffectStatOptions>();
            JSON.SupportTypeForAOT<EmitterType>();
            JSON.SupportTypeForAOT<EnemyGenerationDensity>();
            JSON.SupportTypeForAOT<EnemySpawnGroup>();
            JSON.SupportTypeForAOT<SpawnGroupEntry>();
            JSON.SupportTypeForAOT<GenerationType>();
            JSON.SupportTypeForAOT<GradientData.GradientAlphaData>();
            JSON.SupportTypeForAOT<GradientData.GradientColorData>();
            JSON.SupportTypeForAOT<GradientData>();
            JSON.SupportTypeForAOT<Loot>();
            JSON.SupportTypeForAOT<LootTable>();
            JSON.SupportTypeForAOT<LootTableEntry>();
            JSON.SupportTypeForAOT<LootTableEntryType>();
            JSON.SupportTypeForAOT<LootType>();
            JSON.SupportTypeForAOT<ParticleAngularForceType>();
            JSON.SupportTypeForAOT<ParticleAngularVelocityType>();
            JSON.SupportTypeForAOT<ParticleColorType>();
            JSON.SupportTypeForAOT<ParticleData>();
            JSON.SupportTypeForAOT<ParticleEmitter>();
            JSON.SupportTypeForAOT<ParticleEmitType>();
            JSON.SupportTypeForAOT<ParticleForceType>();
            JSON.SupportTypeForAOT<ParticleHeadingBasis>();
            JSON.SupportTypeForAOT<ParticleRotationType>();
            JSON.SupportTypeForAOT<ParticleScaleType>();
            JSON.SupportTypeForAOT<ParticleSpriteType>();
            JSON.SupportTypeForAOT<Relic>();
            JSON.SupportTypeForAOT<RelicEffect>();
            JSON.SupportTypeForAOT<StatusEffect>();
            JSON.SupportTypeForAOT<StatusEffectType>();
            JSON.SupportTypeForAOT<ZoneLayer>();
            JSON.SupportTypeForAOT<ZoneModInfo>();
            JSON.SupportTypeForAOT<SpriteAnimationType>();
            JSON.SupportTypeForAOT<Boolean>();
            JSON.SupportTypeForAOT<List<Mapgen.CellularAutomata.Rule>>();
            JSON.SupportTypeForAOT<List<Powers.Node>>();
            JSON.SupportTypeForAOT<List<AnimationFrameReference>>();
            JSON.SupportTypeForAOT<List<Attachment>>();
            JSON.SupportTypeForAOT<List<Gen2.Step>>();
            JSON.SupportTypeForAOT<List<SpawnGroupEntry>>();
            JSON.SupportTypeForAOT<List<LootTableEntry>>();
            JSON.SupportTypeForAOT<List<RelicEffect>>();
            JSON.SupportTypeForAOT<List<int>>();
            JSON.SupportTypeForAOT<List<string>>();
            JSON.SupportTypeForAOT<List<Vizier.RoofTile>>();
            JSON.SupportTypeForAOT<List<Vizier.ShadowMap>>();
            JSON.SupportTypeForAOT<Int32>();
            JSON.SupportTypeForAOT<Single>();
            JSON.SupportTypeForAOT<String[]>();
            JSON.SupportTypeForAOT<String>();
            JSON.SupportTypeForAOT<UnityEngine.Color>();
            JSON.SupportTypeForAOT<UnityEngine.Vector2>();
            JSON.SupportTypeForAOT<UnityEngine.Vector3>();
            JSON.SupportTypeForAOT<Vizier.RoofTile>();
            JSON.SupportTypeForAOT<Vizier.RoofTiler>();
            JSON.SupportTypeForAOT<Vizier.ShadowMap>();
            JSON.SupportTypeForAOT<Vizier.ShadowTiler>();
            JSON.SupportTypeForAOT<Vizier.Tileset>();
            JSON.SupportTypeForAOT<Gen2.AddEffectStep>();
            JSON.SupportTypeForAOT<Gen2.ApplyObjectiveToMapStep>();
            JSON.SupportTypeForAOT<Gen2.Context>();
            JSON.SupportTypeForAOT<Gen2.CreateCellularAutomataBossMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateCellularAutomataMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateCollisionLayerIfNecessaryStep>();
            JSON.SupportTypeForAOT<Gen2.CreateEnemiesStep>();
            JSON.SupportTypeForAOT<Gen2.CreateDorteVexBossMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateDorteVexMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateHubMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateHubTransitions>();
            JSON.SupportTypeForAOT<Gen2.CreateObjectiveStep>();
            JSON.SupportTypeForAOT<Gen2.CreatePropsStep>();
            JSON.SupportTypeForAOT<Gen2.CreateRoofLayerIfNecessaryStep>();
            JSON.SupportTypeForAOT<Gen2.CreateSectionedMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateShadowLayerIfNecessaryStep>();
            JSON.SupportTypeForAOT<Gen2.CreateShopMapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateTilemapStep>();
            JSON.SupportTypeForAOT<Gen2.CreateWallLayerIfNecessaryStep>();
            JSON.SupportTypeForAOT<Gen2.CreateZoneTransitionsStep>();
            JSON.SupportTypeForAOT<Gen2.DecorateFloorStep>();
            JSON.SupportTypeForAOT<Gen2.DecorateWithColumnsStep>();
            JSON.SupportTypeForAOT<Gen2.DecorateWithRugsStep>();
            JSON.SupportTypeForAOT<Gen2.ExcludeRegionAroundStart>();
            JSON.SupportTypeForAOT<Gen2.FinalizeMapStep>();
            JSON.SupportTypeForAOT<Gen2.Generator>();
            JSON.SupportTypeForAOT<Gen2.Phase>();
            JSON.SupportTypeForAOT<Gen2.PopulateShopStep>();
            JSON.SupportTypeForAOT<Gen2.RemoveVestigialObjectsStep>();
            JSON.SupportTypeForAOT<Gen2.SelectAutotiler>();
            JSON.SupportTypeForAOT<Gen2.SelectBossObjectiveStep>();
            JSON.SupportTypeForAOT<Gen2.SelectObjectiveStep>();
            JSON.SupportTypeForAOT<Gen2.SetLayerStep>();
            JSON.SupportTypeForAOT<Gen2.SetParametersStep>();
        }


        /// <summary>
        /// Runs each loader's Validate into one shared list, then checks each SpriteAnimation in
        /// its catalog. It logs the total and each error as a warning, and returns the list so
        /// callers can inspect it.
        /// </summary>
        public static List<ValidationError> Validate()
        {
            List<ValidationError> errorList = new List<ValidationError>();
            SoundEffectLoader.Validate(errorList);
            ParticleLoader.Validate(errorList);
            LootTableLoader.Validate(errorList);
            LootLoader.Validate(errorList);
            RelicLoader.Validate(errorList);
            ZoneLoader.Validate(errorList);
            EnemyLoader.Validate(errorList);
            // Sprite animations are checked straight from their catalog, because no loader's
            // Validate covers them here.
            foreach(var spriteAnimation in Catalog<SpriteAnimation>.GetAllEntries())
            {
                spriteAnimation.Validate(errorList);
            }
            Debug.Log("Validation results: " + errorList.Count + " errors.");

            foreach(var err in errorList)
            {
                Debug.LogWarning(err);
            }

            return errorList;
        }

        /// <summary>
        /// The Mods folder under the working directory; all mod content and the zone list are read
        /// from here.
        /// </summary>
        private static string GetModPath()
        {
            return Path.Combine(GetPathRoot(), "Mods");
        }

        /// <summary>
        /// The process's current working directory, so mod paths depend on where the game is
        /// started from.
        /// </summary>
        public static string GetPathRoot()
        {
            return Environment.CurrentDirectory;

        }

        /// <summary>
        /// Lists only the top-level folders of the Mods directory, and each one is loaded as one
        /// mod. A missing Mods directory makes Directory.GetDirectories throw.
        /// </summary>
        private static List<string> GetModDirectories()
        {
            string modDirPath = GetModPath();
            Debug.LogFormat("Dir {0}", modDirPath);
            string[] modDirectories = Directory.GetDirectories(GetModPath());
            Debug.LogFormat("Dirs found: {0}", modDirectories == null ? 0 : modDirectories.Length);
            foreach (string dir in modDirectories)
            {
                Debug.LogFormat("\t{0}", dir);
            }
            return new List<string>(modDirectories);
        }

    }
}
