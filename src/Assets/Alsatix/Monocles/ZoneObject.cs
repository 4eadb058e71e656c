/*
 * Links a zone to its per-layer map objects and finds the Map or MapObject for a given Unity
 * layer.
 */
using System.Collections.Generic;
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class ZoneObject : MonoBehaviour
	{
		public Zone Zone;
        public List<MapObject> MapObjects;
        
		/// <summary>
		/// Linear search that returns the first floor whose Layer matches, or null when none does.
		/// </summary>
		public Map GetMapForLayer( int layer )
		{
			foreach ( Map floor in Zone.Floors )
			{
				if ( floor.Layer == layer )
				{
					return floor;
				}
			}

			return null;
		}

        /// <summary>
        /// Matches on the GameObject's Unity layer rather than on the Map's Layer field, and
        /// returns null when nothing matches.
        /// </summary>
        public MapObject GetMapObjectForLayer(int layer)
        {
            foreach (var item in MapObjects)
            {
                if(item.gameObject.layer == layer)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
