/*
 * Picks a prop prefab at random, weighted by each entry's Chance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class PropGenerator : ScriptableObject 
    {
        [Serializable]
        public class PropGeneratorEntry
        {
            public float Chance;
            public GameObject PropPrefab;
        }

        public List<PropGeneratorEntry> Entries; 

        /// <summary>
        /// The roll lies in [0, sum of chances). With chances 1 and 3 the range is 4, and a roll of
        /// 2.5 passes the first entry (2.5 &gt; 1, leaving 1.5) and picks the second. The final
        /// return covers rounding leftovers; with an empty Entries list it throws.
        /// </summary>
        public GameObject GetProp(System.Random rand)
        {
            float max = 0.0f;
            foreach (PropGeneratorEntry prefab in Entries)
            {
                max += prefab.Chance;
            }

            double roll = rand.NextDouble() * max;

            for (int i = 0; i < Entries.Count; i++)
            {
                if (roll <= Entries[i].Chance)
                {
                    return Entries[i].PropPrefab;
                }
                roll -= Entries[i].Chance;
            }
            
            return Entries[Entries.Count - 1].PropPrefab;
        }
    }
}
