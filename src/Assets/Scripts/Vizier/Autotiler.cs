/*
 * Holds serializable per-zone tiling data. The Autotiler asset wraps an AutotilerInfo, which holds
 * transition and door prefabs plus an InteriorDesigner of rugs and props.
 * PropCollection.CreateProps places props in two passes. The first pass randomly places a large
 * centre prop and small wall props in each cell. The second pass places every entry in the map's
 * spawn list. CreatePropAt spawns over the network or locally, offsets sorting orders by height
 * and puts props under the layer's prop container. RandomTile picks a tile index by weighted
 * chance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mapgen;
using Mapgen.Common;

namespace Vizier
{
	/// <summary>
	/// Autotiler: A replacement for the Tileset system. 
	/// </summary>
	public class Autotiler : ScriptableObject
	{
		public AutotilerInfo Info;
	}

    [Serializable]
	public class AutotilerInfo
	{
		public string ZoneName;

	    public InteriorDesigner InteriorDesigner;

	    // Transitions
	    public GameObject ZoneTransitionPrefab;
	    public GameObject ShopTransitionPrefab;

	    public GameObject FrontDoorPrefab;
	    public GameObject SideDoorPrefab;

	    public GameObject EntrancePrefab;
	    public GameObject ShopTablePrefab;
	    public GameObject VictoryTransitionPrefab;
	}

	[Serializable]
	public class InteriorDesigner
	{
	    public List<RugInfo> Rugs;

	    public PropCollection Props;

	    public float RugChance;
	}

	[Serializable]
	public class PropCollection
	{
	    public Alsatix.Monocles.PropGenerator LargeProps;
	    public Alsatix.Monocles.PropGenerator SmallProps;

	    public GameObject KeyPrefab;

	    public void CreateProps(Map map, System.Random rand, GameObject parent) {
	        // cell based
	        DoCellBasedPropGeneration(map, rand, parent);
	        // map required
	        DoMapRequiredPropGeneration(map, rand, parent);
	    }

	    private void DoCellBasedPropGeneration(Map map, System.Random rand, GameObject parent) {
	        foreach (var cell in map.Cells) {
                // Large prop should go near center
                if (LargeProps != null && rand.NextDouble() > 0.33f && !cell.ExtraInfo.ContainsKey("no_large_props")) {
                    PlaceCenterTable(cell, map, rand, parent);
                }

                // Small props should get scattered next to walls
                var nearWallPoints = cell.GetPointsNearWall(map);
                nearWallPoints.Shuffle(rand);

                // This is a third of the near-wall points, rounded down: 10 points give 3 small
                // props, and fewer than 3 give none.
                var smallPropCount = nearWallPoints.Count / 3;
                for (var i = 0; i < smallPropCount; i++) {
                    if (nearWallPoints.Count == 0)
                        break;

                    var point = nearWallPoints[0];
                    nearWallPoints.RemoveAt(0);

                    // The prop is rolled before a point is checked, so the roll is spent even when
                    // no usable point remains.
                    var prop = SmallProps.GetProp(rand);

                    // Skip points next to a connection so entrances stay clear
                    var success = true;
                    // Points next to a connection are thrown away, not put back. Each slot uses up
                    // at least one point, so fewer than smallPropCount props may be placed.
                    while (cell.AdjacentToConnection(point)) {
                        if (nearWallPoints.Count == 0) {
                            success = false;
                            break;
                        }

                        point = nearWallPoints[0];
                        nearWallPoints.RemoveAt(0);
                    }

                    if (!success)
                        continue;


                    CreatePropAt(prop.name, point, map, parent);
                }
            }
	    }

	    private void DoMapRequiredPropGeneration(Map map, System.Random rand, GameObject parent) {
	        foreach (var spawn in map.SpawnList) {
                // Every spawn list entry is placed, after the random props.
                CreatePropAt(spawn.PropName, spawn.Location, map, parent);
            }
        }
	    
        void PlaceCenterTable(Cell cell, Map map, System.Random rand, GameObject parent)
        {
            var area = cell.GetArea();

            // The ratio is the longer side over the shorter one: a 12-by-4 cell gives 3, which
            // fails the ratio < 3 test.
            var ratio = (cell.Bounds.Width / cell.Bounds.Height);
            if (cell.Bounds.Height > cell.Bounds.Width)
                ratio = cell.Bounds.Height / cell.Bounds.Width;

            // The large prop is placed only in cells with area above 30 that are neither the start
            // nor the end cell.
            if (area > 30 && ratio < 3 && cell != map.StartCell && cell != map.EndCell)
            {
                var center = cell.GetCenter();
                var largeTable = LargeProps.GetProp(rand);
                CreatePropAt(largeTable.name, center, map, parent);
            }
        }

        public static GameObject CreatePropAt(string prefab, Point pos, Map map, GameObject parent)
        {
            // Converts a grid point to world space by shifting x by half a cell, so point (3, 7)
            // spawns at (3.5, 7, 0).
            var worldPos = new Vector3(pos.X + 0.5f, pos.Y);
            return CreatePropAt(prefab, worldPos, map, parent);
        }

        public static GameObject CreatePropAt(string prefab, Vector3 pos, Map map, GameObject parent)
        {
            GameObject spawned = null;

            if (Alsatix.Networking.NetworkManager.IsNetworkedGame) {
                spawned = Alsatix.Networking.NetworkManager.Instantiate(prefab, pos, Quaternion.identity);
            } else {
                spawned = Alsatix.Networking.NetworkManager.SpawnLocalObject(prefab, pos, Quaternion.identity);
            }

            var renderers = spawned.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                // The height-based offset is added to each renderer's own order, which keeps the
                // prefab's children in their relative order.
                var order = Alsatix.Monocles.Actor.CalculateSortOrder(map, pos.y);
                r.sortingOrder += order;
            }

            var props = spawned.GetComponentsInChildren<Alsatix.Monocles.Prop>();
            foreach (var p in props)
            {
                p.CallSetLayerRecursively(parent.layer);
                // Each prop takes the parent's layer and is parented under the container named
                // after that layer plus "_props".
                p.CallSetParent(Alsatix.Monocles.Zone.ToTag(parent.layer) + "_props");

                p.UpdatePropMask(30, map);
            }

            // pos is applied as a local position, relative to the spawned object's parent.
            spawned.transform.localPosition = pos;
            return spawned;
        }
	}

	[Serializable]
	public class RandomTileChances
	{
		public int Chance;
		public int Tile;
	}

    [Serializable]
    public class RandomTile
	{
		public TileType Type;

	    public int DefaultTile;
		public List<RandomTileChances> Choices;

		private int _max = 0;

	    /// <summary>
	    /// The sum of all Chance values, cached in _max on first read. While that sum is zero (no
	    /// choices, or every chance zero), it is recomputed on every read.
	    /// </summary>
	    public int Max
	    {
	        get
	        {
	            if (_max == 0)
	            {
	                foreach (var c in Choices)
	                {
	                    _max += c.Chance;
	                }
	            }
	            return _max;
	        }
	    }

	    /// <summary>
	    /// Draws num in [0, Max) and walks the choices, subtracting each chance. With chances 5 and
	    /// 3, Max is 8, and num 6 skips the first choice, becomes 1 and returns the second tile.
	    /// DefaultTile comes back only when Choices is empty or every chance is zero.
	    /// </summary>
	    public int GetTile(System.Random rand)
		{
			var num = rand.Next(0, Max);
			foreach (var c in Choices) {
				if (num < c.Chance)
					return c.Tile;
				num -= c.Chance;
			}

			return DefaultTile;
		}
	}

	[Serializable]
	public class RoofTile
	{
		public int Mask;
		public int Tile;
	}
}
