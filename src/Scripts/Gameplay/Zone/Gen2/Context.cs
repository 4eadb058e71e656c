/*
 * Holds the state that generation steps share: the current map, two random sources and a
 * string-keyed data store whose keys are listed as constants. Steps read and write this store to
 * pass results to later steps.
 */
using System;
using System.Collections.Generic;
using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class Context
    {
        public const string PARAMS = "params";
        public const string INFO = "info";
        public const string OBJECTIVE_BAG = "objective_bag";
        public const string OBJECTIVE = "objective";
        public const string OBJECTIVE_DATA = "objective_data";
        public const string LAYER = "layer";
        public const string MAP_OBJECT = "map_object";
        public const string AUTOTILER = "autotiler";
        public const string TILEMAP = "tilemap";

        private int _seed;

        /// <summary>
        /// This source is drawn from by the steps that run only on the authority, such as the
        /// enemy, prop and objective steps.
        /// </summary>
        public Random AuthRand;

        public Dictionary<string, object> Data;

        public Map Map;

        public Random Rand;

        /// <summary>
        /// Must be called before any step reads data, because it creates both random sources and
        /// the dictionary. Calling it again wipes all stored data. Both sources start from the same
        /// seed, so they give the same sequence until their use diverges.
        /// </summary>
        public void SetSeed(int seed)
        {
            _seed = seed;
            UnityEngine.Debug.LogFormat("Spawning zone with seed: {0}", _seed);
            Rand = new Random(seed);
            AuthRand = new Random(seed);
            Data = new Dictionary<string, object>();
        }

        public bool HasData(string id)
        {
            return Data.ContainsKey(id);
        }

        /// <summary>
        /// A missing key returns the type's default (null for classes, 0 for numbers) instead of
        /// throwing. A stored value of an incompatible type throws on the cast.
        /// </summary>
        public T GetData<T>(string id)
        {
            return (Data.ContainsKey(id)) ? (T) Data[id] : default(T);
        }
    }
}
