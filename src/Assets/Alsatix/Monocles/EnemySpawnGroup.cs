/*
 * Describes one pool of enemy types loaded from mod data. It picks one entry by a weighted roll
 * and spawns that entry's prefab into a map. After TinyJSON decodes a group, OnLoad sums the entry
 * chances into MaxRoll, and GenerateChanceBased uses that sum as the exclusive upper bound of its
 * roll. SpawnEnemy creates the instance through the network layer or through plain Unity
 * instantiation, then applies loop-based difficulty and a random facing. GenerateCountForArea
 * separately turns an area and the group's Density into an enemy count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TinyJSON;
using UnityEngine;
using Mapgen.Common;
using Alsatix.Networking;

namespace Alsatix.Monocles {
    [Serializable]
    public class EnemySpawnGroup : ICatalogEntry, IModResource {
        public List<SpawnGroupEntry> Entries;
        public EnemyGenerationDensity Density;
        public GenerationType Type;
        public int Chance;
        public int SpawnPointRequirementBuffer;

        /// <summary>
        /// Not read from data. OnLoad rebuilds it after decoding, and AddEntry raises it only for
        /// Weighted entries.
        /// </summary>
        [Exclude]
        public int MaxRoll;
        public string Name;

        public string source;

        public EnemySpawnGroup()
        {
            Entries = new List<SpawnGroupEntry>();
            MaxRoll = 0;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetModFile()
        {
            return source;
        }

        /// <summary>
        /// Checks every rule and keeps going after a failure, so one call can add several errors: a
        /// missing name, an empty entry list, and one error for each entry whose EnemyType has no
        /// prefab in EnemyCatalog. Returns true only when none were added.
        /// </summary>
        public bool Validate(List<ValidationError> errors)
        {
            bool hasErrors = false;

            if(string.IsNullOrEmpty(Name)) {
                hasErrors = true;
                errors.Add(new ValidationError(this, "Missing/invalid name"));
            }

            if(Entries.Count == 0) {
                hasErrors = true;
                errors.Add(new ValidationError(this, "No entries in set"));
            }

            foreach (var entry in Entries)
            {
                if (EnemyCatalog.GetPrefabByName(entry.EnemyType) == null)
                {
                    hasErrors = true;
                    errors.Add(new ValidationError(this, "Can't find enemy type: " + entry.EnemyType));
                }
            }

            return !hasErrors;
        }

        /// <summary>
        /// Runs after decoding because MaxRoll is excluded from the data. It sums Chance over every
        /// entry, whatever its GenerationType.
        /// </summary>
        [AfterDecode]
        public void OnLoad()
        {
            MaxRoll = 0;
            foreach (var item in Entries)
            {
                MaxRoll += item.Chance;
            }
        }

        public void AddEntry(SpawnGroupEntry toAdd)
        {
            Entries.Add(toAdd);
            // Only Weighted entries widen the roll range here. Entries of other types are stored
            // but add nothing to MaxRoll.
            switch (toAdd.GenerationType)
            {
                case GenerationType.Weighted:
                    MaxRoll += toAdd.Chance;
                    break;
            }
        }

        public void Reset()
        {
            
        }

        public void Generate(System.Random rand, GameObject parent, Point pos, int playerCount)
        {
            GenerateChanceBased(rand, parent, pos, playerCount);
        }

        /// <summary>
        /// Walks the entries in list order, subtracting each Chance until the roll falls inside
        /// one. With chances 3, 5 and 2, MaxRoll is 10. A roll of 6 passes the first entry (6 ≥ 3,
        /// leaving 3) and lands on the second (3 &lt; 5).
        /// </summary>
        private GameObject GenerateChanceBased(System.Random rand, GameObject parent, Point pos, int playerCount)
        {
            int roll = rand.Next(MaxRoll);
            GameObject toSpawn = null;
            foreach (var item in Entries)
            {
                if(roll < item.Chance)
                {
                    toSpawn = EnemyCatalog.GetPrefabByName(item.EnemyType);
                    break;
                }
                roll -= item.Chance;
            }

            return SpawnEnemy(parent, playerCount, pos, toSpawn, rand);
        }

        private GameObject SpawnEnemy(GameObject parent, int playerCount, Point pos, GameObject toSpawn, System.Random rand)
        {
            GameObject instance = null;
            Enemy enemy = null;
            if (NetworkManager.IsNetworkedGame)
            {
                instance = NetworkManager.Instantiate(toSpawn, new Vector3(pos.X + 0.5f, pos.Y), Quaternion.identity, Vector3.one);
            }
            else
            {
                instance = GameObject.Instantiate(toSpawn, new Vector3(pos.X + 0.5f, pos.Y), Quaternion.identity);
            }
            // The instance takes the parent's Unity layer and is parented under that layer's tag
            // plus "_enemies", for example "level_0_enemies".
            var mb = instance.GetComponent<MonocleBehavior>();
            mb.CallSetLayerRecursively(parent.layer);
            mb.CallSetParent(Zone.ToTag(parent.layer) + "_enemies");
            enemy = instance.GetComponent<Enemy>();
            if (enemy != null)
            {
                enemy.CallModifyDifficulty(PersistentGameInfo.Instance.LoopCount);
                // rand.Next() is never negative, so the modulo gives 0 or 1 and the x facing
                // becomes -1 or +1.
                enemy.CallUpdateFacing((-1 + 2 * (rand.Next() % 2)), 0);
                enemy.SetInitialDelay();
            }
            // Reapplies the half-tile offset as a local position after CallSetParent, so it holds
            // relative to the instance's parent.
            instance.transform.localPosition = new Vector3(pos.X + 0.5f, pos.Y);
            return instance;
        }
        
        /// <summary>
        /// Density selects a Base and Variance pair from info, or from the base settings when info
        /// is null. The multiplier is Base plus Variance times a draw in [0, 1). With Base 0.02,
        /// Variance 0.01 and a draw of 0.5, an area of 400 gives (int)(0.025 × 400) = 10. The
        /// result is never below 5, even for zero area.
        /// </summary>
        public int GenerateCountForArea(int area, System.Random rand, EnemyDensityInfo info)
        {
            var densityMult = 0.05f;
            if(info == null)
            {
                info = EnemyDensityInfo.GetBaseSettings();
            }
            switch (Density)
            {
                case EnemyGenerationDensity.Low:
                    densityMult = info.Low.Base + info.Low.Variance * (float)rand.NextDouble();
                    break;
                case EnemyGenerationDensity.Medium:
                    densityMult = info.Medium.Base + info.Medium.Variance * (float)rand.NextDouble();
                    break;
                case EnemyGenerationDensity.High:
                    densityMult = info.High.Base + info.High.Variance * (float)rand.NextDouble();
                    break;
                default:
                    densityMult = info.Default.Base + info.Default.Variance * (float)rand.NextDouble();
                    break;
            }

            int value = (int)(densityMult * area);
            value = Mathf.Max(value, 5);
            return value;
        }
    }
}
