/*
 * Helpers over the four compass directions: a fixed list of all four, a random pick, and the
 * reverse of a direction.
 */
using System;
using System.Collections.Generic;

namespace Mapgen.Common
{
    public class DirUtils
    {
        public readonly static List<Direction> All;
        static DirUtils()
        {
            All = new List<Direction>();
            All.Add(Direction.North);
            All.Add(Direction.South);
            All.Add(Direction.East);
            All.Add(Direction.West);
        }

        /// <summary>
        /// rand.Next() is never negative, so the remainder is 0 to 3 before the cast to Direction.
        /// </summary>
        public static Direction GetRandomDirection(Random rand)
        {
            return (Direction)(rand.Next() % 4);
        }

        /// <summary>
        /// Swaps North with South and East with West; any other value yields North.
        /// </summary>
        public static Direction GetOppositeDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.North:
                    return Direction.South;
                case Direction.South:
                    return Direction.North;
                case Direction.East:
                    return Direction.West;
                case Direction.West:
                    return Direction.East;
            }

            return Direction.North;
        }

    }
}
