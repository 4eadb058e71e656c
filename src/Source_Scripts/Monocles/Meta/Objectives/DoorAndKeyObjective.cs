/*
 * Objective that places a key pickup and a barrier door during map generation, and completes once
 * the door object is gone. ApplyToMap picks a random leaf cell for the key and the end cell's
 * first connection for the door, storing both under string keys in ObjectiveCreationData.
 * SpawnRequiredObjects reads them back and spawns both objects on the map's layer, and
 * CheckForCompletion then watches the spawned door.
 */
using System;
using System.Linq;
using Assets.Scripts.Utility;
using Mapgen.Common;
using UnityEngine;
using Alsatix.Networking;
using Alsatix.Monocles;
using Vizier;
using Connection = Mapgen.Common.Connection;

namespace Alsatix.Monocles
{
    public class DoorAndKeyObjective : Objective
    {
        GameObject _spawnedDoor;
        public string KeyPrefab;

        protected override void Start()
        {
            base.Start();

            CallSetObjectiveText("Find the keygun and destroy the barrier door.");
        }

        /// <summary>
        /// Relies on Unity's null comparison: a destroyed door compares equal to null. Before
        /// CreateDoor runs the field is also null, so completion only means something after
        /// SpawnRequiredObjects.
        /// </summary>
        public override bool CheckForCompletion()
        {
            if (_complete)
            {
                return true;
            }

            if (_spawnedDoor == null)
            {
                CallSetObjectiveComplete(true);
                CallSetObjectiveText("Capital! Proceed to the exit & make one's getaway.");
                return true;
            }

            return false;
        }
        
        public override ObjectiveCreationData ApplyToMap(Map m, System.Random rand, ZoneInfo info,
            Vizier.Autotiler tiler)
        {
            var data = new ObjectiveCreationData();

            GetDoorAndKeyPositions(m, rand, info, tiler, data);

            return data;
        }

        public override void SpawnRequiredObjects(Map m, System.Random rand, ZoneInfo info, Autotiler tiler,
            ObjectiveCreationData data)
        {
            // Keys and types must match what GetDoorAndKeyPositions stored: a Point under
            // key_location and a Connection under locked_door.
            var key = (Point) data.Data["key_location"];
            var door = (Connection) data.Data["locked_door"];

            CreateKey(m, m.Layer, key);
            CreateDoor(door, m, info, tiler);
        }

        void GetDoorAndKeyPositions(Map map, System.Random rand, ZoneInfo info, Autotiler tiler,
            ObjectiveCreationData data)
        {
            var graph = new MapGraph();
            graph.AddMap(map);

            // Get order of paths
            var paths = graph.GetPaths(null);
            paths.Sort((a, b) => b.Count.CompareTo(a.Count));

            // Choose a different location to put the key
            var leafCells = map.GetLeafCells(true);
            // The upper bound of Next is exclusive, so any leaf cell can be chosen.
            var key = leafCells[rand.Next(0, leafCells.Count)];
            key.ExtraInfo["no_large_props"] = true;
            data.Data["key_location"] = key.GetCenter();

            var endingCell = map.EndCell;
            var doorCon = endingCell.Connections[0];
            data.Data["locked_door"] = doorCon;
        }

        void CreateKey(Map map, int layer, Point mapPoint)
        {
            var spawned = SpawnProp("Loot Prefab", mapPoint, map, layer);

            var lootScript = spawned.GetComponent<LootPickup>();
            lootScript.CallSetLootInfo(KeyPrefab);

            var oldPos = new Vector3(mapPoint.X, mapPoint.Y);
            lootScript.CallSetLayerRecursively(layer);
            lootScript.CallSetLootDestination(oldPos, false);
            // The parent is found by the layer's zone tag followed by _props.
            lootScript.CallSetParent(Zone.ToTag(layer) + "_props");
        }

        void CreateDoor(Connection connection, Map map, ZoneInfo info, Autotiler tiler)
        {
            // Horizontal connections use the front door prefab shifted by (1.5, 0); others use the
            // side door prefab shifted by (0.5, 1) from the connection's spawn location.
            var doorObj = connection.Horizontal ? tiler.Info.FrontDoorPrefab : tiler.Info.SideDoorPrefab;

            var spawn = connection.GetSpawnLocation();
            var pos = new Vector3(spawn.X, spawn.Y, 0);
            pos += connection.Horizontal ? new Vector3(1.5f, 0) : new Vector3(.5f, 1);

            if (NetworkManager.IsNetworkedGame)
            {
                _spawnedDoor = NetworkManager.Instantiate(doorObj, pos, Quaternion.identity, Vector3.one);
            }
            else
            {
                _spawnedDoor = UnityEngine.Object.Instantiate(doorObj, pos, Quaternion.identity);
            }

            var doorScript = _spawnedDoor.GetComponent<Door>();

            doorScript.CallSetParent(Zone.ToTag(map.Layer) + "_props");
            doorScript.CallSetLayerRecursively(map.Layer);
        }
    }
}
