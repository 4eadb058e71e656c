/*
 * Collects the candidate tiles where a door between rooms A and B could go, ignoring duplicates.
 * GetDoorLocation and GetLength both reduce the tiles to their bounding box and treat it as a
 * straight run. The run is vertical when every X is equal, otherwise horizontal along the smallest
 * Y.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Mapgen.DorteVex {
    public class PotentialDoor {
        public Room A;
        public Room B;
        public List<Point> PossibleLocations;

        public PotentialDoor(Room a, Room b) {
            A = a;
            B = b;
            PossibleLocations = new List<Point>();
        }

        public void AddPossibleLocation(Point toAdd) {
            if (!PossibleLocations.Contains(toAdd)) {
                PossibleLocations.Add(toAdd);
            }
        }

        /// <summary>
        /// PossibleLocations must hold at least one tile, since the index is taken modulo its
        /// count.
        /// </summary>
        public Point GetRandomLocation(System.Random rand) {
            return PossibleLocations[rand.Next() % PossibleLocations.Count];
        }

        /// <summary>
        /// Picks three tiles centred on the middle of the run. For tiles at X=4 with Y from 2 to 8,
        /// mid is 2 + 6/2 = 5, giving (4,4), (4,5) and (4,6). A run shorter than three tiles still
        /// yields three points, reaching past its ends.
        /// </summary>
        public List<Point> GetDoorLocation() {
            Point min = new Point(int.MaxValue, int.MaxValue);
            Point max = new Point(int.MinValue, int.MinValue);
            foreach (var p in PossibleLocations) {
                if (p.X < min.X) {
                    min.X = p.X;
                }

                if (p.Y < min.Y) {
                    min.Y = p.Y;
                }

                if (p.X > max.X) {
                    max.X = p.X;
                }

                if (p.Y > max.Y) {
                    max.Y = p.Y;
                }
            }

            List<Point> ret = new List<Point>();
            if (min.X == max.X) {
                int mid = min.Y + (max.Y - min.Y) / 2;
                ret.Add(new Point(min.X, mid - 1));
                ret.Add(new Point(min.X, mid));
                ret.Add(new Point(min.X, mid + 1));
            } else {
                int mid = min.X + (max.X - min.X) / 2;
                ret.Add(new Point(mid - 1, min.Y));
                ret.Add(new Point(mid, min.Y));
                ret.Add(new Point(mid + 1, min.Y));
            }

            return ret;
        }

        /// <summary>
        /// Returns the span between the run's end tiles, not the tile count: Y from 2 to 8 gives 6.
        /// </summary>
        public int GetLength() {
            Point min = new Point(int.MaxValue, int.MaxValue);
            Point max = new Point(int.MinValue, int.MinValue);
            foreach (var p in PossibleLocations) {
                if (p.X < min.X) {
                    min.X = p.X;
                }

                if (p.Y < min.Y) {
                    min.Y = p.Y;
                }

                if (p.X > max.X) {
                    max.X = p.X;
                }

                if (p.Y > max.Y) {
                    max.Y = p.Y;
                }
            }

            if (min.X == max.X) {
                return max.Y - min.Y;
            }

            return max.X - min.X;
        }

        public override string ToString() {
            return string.Format("[PotentialDoor A: {0} B: {1} Num PL: {2}]", A.Id, B.Id, PossibleLocations.Count);
        }
    }
}
