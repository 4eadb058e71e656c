/*
 * An objective that is met once every enemy in a spawned group is dead. During generation,
 * ApplyToMap picks a count and one spawn point per random cell, excluding the start and end cells.
 * It stores both under "count" and "spawn_points" and can carve floor circles around the points.
 * SpawnRequiredObjects later reads those keys back, spawns the enemies and places a ring of
 * indicators around the map's ending position. CheckForCompletion unlocks one indicator per dead
 * enemy, updates the text with the remaining count and completes the objective when none remain.
 */
using System;
using System.Collections.Generic;
using Mapgen;
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class KillSetOfMonstersObjective : Objective
    {
        private List<GameObject> _enemies;

        private List<GameObject> _indicators;

        public int ClearSpaceRadius;

        public GameObject EnemyToSpawn;

        public GameObject IndicatorToSpawn;
        public int MaxSpawnCount;

        public int MinSpawnCount;

        public override ObjectiveCreationData ApplyToMap(Map m, System.Random rand, ZoneInfo info,
            Vizier.Autotiler tiler)
        {
            var ocd = new ObjectiveCreationData();

            // The upper bound of System.Random.Next is exclusive. Example: Min 3 and Max 6 give 3,
            // 4 or 5, and equal bounds give MinSpawnCount.
            var count = rand.Next(MinSpawnCount, MaxSpawnCount);
            var spawnPoints = GenerateSpawnPoints(count, m, rand, info);
            ocd.Data["count"] = count;
            ocd.Data["spawn_points"] = spawnPoints;

            if (ClearSpaceRadius > 0)
            {
                foreach (var point in spawnPoints)
                {
                    ClearCircleAround(point, ClearSpaceRadius, m);
                }
            }


            return ocd;
        }

        /// <summary>
        /// Edits only Layers[0] and never touches the outermost border tiles. The distance test is
        /// strict. Example with radius 2: cells at distance 0, 1 and 1.41 become floor, but the
        /// cell two tiles straight out does not.
        /// </summary>
        private void ClearCircleAround(Vector3 point, int radius, Map m)
        {
            var layer = m.Layers[0];

            var rx = Mathf.FloorToInt(point.x);
            var ry = Mathf.FloorToInt(point.y);
            for (var x = rx - radius; x <= rx + radius; ++x)
            {
                for (var y = ry - radius; y <= ry + radius; ++y)
                {
                    var dist = Mathf.Sqrt((rx - x) * (rx - x) + (ry - y) * (ry - y));
                    if (x > 0 && x < m.Width - 1 && y > 0 && y < m.Height - 1)
                    {
                        if (dist < radius)
                        {
                            layer.SetTile(x, y, TileType.Floor);
                        }
                    }
                }
            }
        }

        public override void SpawnRequiredObjects(Map m, System.Random rand, ZoneInfo info, Vizier.Autotiler tiler,
            ObjectiveCreationData data)
        {
            // These casts must match the types stored in ApplyToMap: a boxed int and a
            // List<Vector3>.
            var count = (int)data.Data["count"];
            var spawnPoints = (List<Vector3>)data.Data["spawn_points"];
            PlaceSpawns(spawnPoints, m);
            PlaceIndicators(count, m);
            CallSetObjectiveText(string.Format("Vanquish {0} {1}.", count,
                EnemyToSpawn.GetComponent<Enemy>().VisibleName));
        }

        /// <summary>
        /// Takes one point per cell in shuffled order, so enemies land in different cells while the
        /// list lasts. Each iteration reads workingList[idx], so count has to fit within the
        /// available cells. The 0.5 offset puts each point at a tile's center.
        /// </summary>
        private List<Vector3> GenerateSpawnPoints(int count, Map m, System.Random rand, ZoneInfo info)
        {
            var spawnPoints = new List<Vector3>();
            var workingList = new List<Cell>(m.Cells);
            workingList.Remove(m.StartCell);
            workingList.Remove(m.EndCell);
            workingList.Shuffle(rand);
            for (var idx = 0; idx < count; ++idx)
            {
                if (spawnPoints.Count == count)
                {
                    break;
                }

                var validPoints = workingList[idx].GetValidPoints(m, 1, 1);
                // A cell with no valid point is dropped. If that leaves idx equal to the list
                // length, the list is rebuilt and reshuffled, so a cell used earlier can be picked
                // again.
                while (validPoints.Count == 0)
                {
                    workingList.Remove(workingList[idx]);
                    if (idx == workingList.Count)
                    {
                        workingList = new List<Cell>(m.Cells);
                        workingList.Remove(m.StartCell);
                        workingList.Remove(m.EndCell);
                        workingList.Shuffle(rand);
                    }

                    validPoints = workingList[idx].GetValidPoints(m, 1, 1);
                }

                var pointIdx = rand.Next(0, validPoints.Count);
                var chosenPoint = validPoints[pointIdx];

                spawnPoints.Add(new Vector3(chosenPoint.X + 0.5f, chosenPoint.Y + 0.5f));
            }

            return spawnPoints;
        }

        private void PlaceSpawns(List<Vector3> spawnPoints, Map m)
        {
            _enemies = new List<GameObject>();
            var playerCount = GetPlayerCount();
            foreach (var p in spawnPoints)
            {
                _enemies.Add(SpawnEnemy(m.Layer, playerCount, p, EnemyToSpawn));
            }
        }

        /// <summary>
        /// Spaces the indicators evenly on a circle of radius 3. Example with count 4: offsets
        /// (3,0), (0,3), (-3,0) and (0,-3). SpawnGeneric then shifts each one by another 0.5.
        /// </summary>
        private void PlaceIndicators(int count, Map m)
        {
            _indicators = new List<GameObject>();
            var ePos = m.EndingPosition;
            var radius = 3;
            for (var idx = 0; idx < count; ++idx)
            {
                var angle = Mathf.PI * 2 * ((float)idx / count);
                var pos = new Vector3(ePos.X, ePos.Y) +
                          new Vector3(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
                var spawned = SpawnGeneric(IndicatorToSpawn, pos, m, m.Layer);
                _indicators.Add(spawned);
            }
        }

        /// <summary>
        /// Destroyed Unity objects compare equal to null, which is how deaths are detected. The
        /// backwards walk keeps RemoveAt safe. The text is only rewritten when at least one enemy
        /// was removed. Requires PlaceSpawns to have filled _enemies.
        /// </summary>
        public override bool CheckForCompletion()
        {
            if (_complete)
            {
                return true;
            }

            var changed = false;
            for (var x = _enemies.Count - 1; x >= 0; --x)
            {
                if (_enemies[x] == null)
                {
                    LightNextIndicator();
                    _enemies.RemoveAt(x);
                    changed = true;
                }
            }

            if (changed)
            {
                CallSetObjectiveText(string.Format("Vanquish {0} {1}.", _enemies.Count,
                    EnemyToSpawn.GetComponent<Enemy>().VisibleName));
            }

            if (_enemies.Count == 0)
            {
                CallSetObjectiveText("Capital! Proceed to the exit & make one's getaway.");
                CallSetObjectiveComplete(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlocks the first still-locked indicator in placement order, and does nothing once all
        /// of them are unlocked.
        /// </summary>
        private void LightNextIndicator()
        {
            foreach (var i in _indicators)
            {
                var ui = i.GetComponent<UnlockIndicator>();
                if (ui.IsLocked())
                {
                    ui.CallSetIsLocked(false);
                    return;
                }
            }
        }
    }
}
