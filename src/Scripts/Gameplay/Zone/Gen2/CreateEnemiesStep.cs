/*
 * Fills every cell of the current map except the start cell with enemy groups, and does so only on
 * the authority. Groups come from a bag built by the named spawn level set, so group types cycle
 * before they repeat. All random choices use the authority random source. Each group's count is
 * scaled by the density info and capped by the cell's valid spawn points.
 */
using Mapgen;
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles.Gen2
{
    public class CreateEnemiesStep : Step
    {
        public EnemyDensityInfo DensityInfo;
        /// <summary>
        /// This name is looked up in the spawn level set catalog; an unknown name makes the step
        /// fail.
        /// </summary>
        public string SpawnLevelSet;

        public CreateEnemiesStep() : this(0)
        {
        }

        public CreateEnemiesStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            // Other peers skip the step but report success, so generation carries on.
            if (!gen.IsAuthority())
            {
                return true;
            }

            var mapObject = ctx.GetData<MapObject>("map_object");
            var parent = mapObject.EnemyRoot;
            var spawnSet = Catalog<EnemySpawnLevelSet>.GetEntryByName(SpawnLevelSet);
            if (spawnSet == null)
            {
                return false;
            }

            var numPlayers = PersistentGameInfo.Instance.NumPlayers;
            GenerateEnemies(ctx, spawnSet, parent, numPlayers);
            return true;
        }

        private void GenerateEnemies(Context ctx,  EnemySpawnLevelSet set, GameObject parent, int playerCount)
        {
            var bag = set.CreateBag();

            var map = ctx.Map;
            foreach (var cell in map.Cells)
            {
                // The start cell never receives enemies.
                if (map.StartCell == cell)
                {
                    continue;
                }

                // A group is drawn even for a cell that is later skipped for having no spawn
                // points, and that draw still advances the bag and the random source.
                var groupInfo = bag.Grab(ctx.AuthRand);
                var possibleSpawns = cell.GetValidPoints(map, groupInfo.SpawnPointRequirementBuffer, 1);
                var numToSpawn = groupInfo.GenerateCountForArea(possibleSpawns.Count, ctx.AuthRand, DensityInfo);
                // The count is capped at the number of points. E.g. a generated count of 8 in a
                // cell with 5 valid points spawns 5 enemies, each at a different point.
                numToSpawn = Mathf.Min(numToSpawn, possibleSpawns.Count);

                if (possibleSpawns.Count == 0)
                    continue;
                // Shuffling and then taking the first numToSpawn entries picks distinct random
                // points.
                possibleSpawns.Shuffle(ctx.AuthRand);
                for (var i = 0; i < numToSpawn; ++i)
                {
                    var loc = possibleSpawns[i];
                    groupInfo.Generate(ctx.AuthRand, parent, loc, playerCount);
                }
            }
        }
    }
}
