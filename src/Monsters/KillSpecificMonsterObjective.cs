/*
 * An objective to kill a single enemy spawned at the center of the map's end cell. ApplyToMap
 * stores that position under "pos", SpawnRequiredObjects spawns ToSpawn there and names it in the
 * text, and CheckForCompletion completes once the spawned object reads as null.
 */
using System;
using Mapgen;
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class KillSpecificMonsterObjective : Objective
    {
        private GameObject _spawnedMonster;

        public GameObject ToSpawn;

        public override ObjectiveCreationData ApplyToMap(Map m, System.Random rand, ZoneInfo info,
            Vizier.Autotiler tiler)
        {
            var ocd = new ObjectiveCreationData();
            ocd.Data["pos"] = GetSpawnPoint(m);
            return ocd;
        }

        public override void SpawnRequiredObjects(Map m, System.Random rand, ZoneInfo info, Vizier.Autotiler tiler,
            ObjectiveCreationData data)
        {
            var pos = (Vector3)data.Data["pos"];
            _spawnedMonster = SpawnEnemy(m.Layer, GetPlayerCount(), pos, ToSpawn);
            CallSetObjectiveText(string.Format("Vanquish {0}.", ToSpawn.GetComponent<Enemy>().VisibleName));
        }

        private Vector3 GetSpawnPoint(Map m)
        {
            var pos = m.EndCell.GetCenter();
            return new Vector3(pos.X, pos.Y);
        }

        public override bool CheckForCompletion()
        {
            if (_complete)
            {
                return true;
            }

            // Destroyed Unity objects compare equal to null. The field is also null before
            // SpawnRequiredObjects has run.
            if (_spawnedMonster == null)
            {
                CallSetObjectiveComplete(true);
                CallSetObjectiveText("Capital! Proceed to the exit & make one's getaway.");
                return true;
            }

            return false;
        }
    }
}
