/*
 * Lists spawn groups by name with a copy count for each, and expands them into a Bag of
 * EnemySpawnGroup references.
 */
using Alsatix.Monocles.Gen2;
using System;
using System.Collections.Generic;

namespace Alsatix.Monocles
{
    [Serializable]
    public class SpawnLevelSetEntry
    {
        public string GroupName;
        public int BagCount;
    }

    [Serializable]
    public class EnemySpawnLevelSet : ICatalogEntry, IModResource
    {
        public string Name;
        public string Source;
        public List<SpawnLevelSetEntry> Entries;

        public string GetName()
        {
            return Name;
        }

        public string GetModFile()
        {
            return Source;
        }

        /// <summary>
        /// Returns at the first unknown GroupName, so each call adds at most one error.
        /// </summary>
        public bool Validate(List<ValidationError> errors)
        {
            foreach (var item in Entries)
            {
                if(Catalog<EnemySpawnGroup>.ContainsKey(item.GroupName) == false)
                {
                    errors.Add(new ValidationError(this, "Can't find spawn group: " + item.GroupName));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each group is added BagCount times, so entries A×2 and B×1 give [A, A, B]; a BagCount of
        /// zero or less adds nothing. The same group reference is repeated. Names are looked up
        /// with no check, so Validate is expected to have passed.
        /// </summary>
        public Bag<EnemySpawnGroup> CreateBag()
        {
            var groups = new List<EnemySpawnGroup>();
            foreach (var item in Entries)
            {
                var group = Catalog<EnemySpawnGroup>.GetEntryByName(item.GroupName);
                for (int i = 0; i < item.BagCount; i++)
                {
                    groups.Add(group);
                }
            }

            return new Bag<EnemySpawnGroup>(groups);
        }
    }
    
}
