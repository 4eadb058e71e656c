/*
 * Models a rectangular room for the join-room generator: its size, an origin that stays null until
 * placement, and the doors it shares. Door tiles sit one tile outside a wall and never opposite a
 * corner. GetPotentialOrigins inverts this, listing every origin at which the room would hold a
 * given door tile on its bDir side. Each side carries at most one door, which the direction
 * helpers enforce by reading both the A and B ends of every door.
 */
using System;
using System.Collections.Generic;
using Mapgen.Common;

namespace Mapgen.Generators.JoinRoom {
    public class Room {
        public List<Door> Doors;
        public int Height;
        public int Id;
        /// <summary>
        /// Null means not yet placed, which HasOrigin, Overlaps and the generator's searches all
        /// rely on.
        /// </summary>
        public Point Origin;

        public int Width;

        public Room(int id, int w, int h) {
            Id = id;
            Width = w;
            Height = h;
            Doors = new List<Door>();
        }

        public bool HasOrigin() {
            return Origin != null;
        }

        /// <summary>
        /// Slides the room along the door so the door lines up with every non-corner column or row
        /// of the bDir wall. With Width 5, door (10,4) and bDir North, start is (10,5) - (3,0) =
        /// (7,5), giving origins at x 7, 8 and 9. The door then sits at column 3, 2 or 1 of the
        /// room.
        /// </summary>
        public List<Point> GetPotentialOrigins(Point p, Direction bDir) {
            var ret = new List<Point>();
            var wallLength = GetWallLength(bDir);
            var wallOffset = GetWallOffset(bDir);
            var inc = new Point(0, 0);
            switch (bDir) {
                case Direction.North:
                case Direction.South:
                    inc.X = 1;
                    break;

                case Direction.East:
                case Direction.West:
                    inc.Y = 1;
                    break;
            }

            var start = p - wallOffset;
            switch (bDir) {
                case Direction.North:
                case Direction.South:
                    start -= new Point(Width - 2, 0);
                    break;

                case Direction.East:
                case Direction.West:
                    start -= new Point(0, Height - 2);
                    break;
            }

            // Yields wallLength - 2 origins, one for each non-corner position.
            for (int i = 1; i < wallLength - 1; i++) {
                ret.Add(start);
                start += inc;
            }

            return ret;
        }

        public bool HasAvailableDoors() {
            foreach (var door in Doors) {
                if (door.A == null || door.B == null) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks one door with an unset end and sets its P on every call, so the position is
        /// re-rolled each time. Origin must already be set. Returns null when every door is joined.
        /// </summary>
        public Door GetAvailableDoor(Random rand) {
            var avail = new List<Door>(Doors);
            foreach (var door in Doors) {
                if (door.A != null && door.B != null) {
                    avail.Remove(door);
                }
            }

            if (avail.Count == 0) {
                return null;
            }

            var ret = avail[rand.Next() % avail.Count];
            ret.P = Origin + GetWallOffset(ret.ADir) + GetRandomDoorPos(ret.ADir, rand);
            return ret;
        }

        /// <summary>
        /// North and West sit at -1 and South and East at the size, so each offset points to the
        /// tile just outside that wall.
        /// </summary>
        private Point GetWallOffset(Direction dir) {
            switch (dir) {
                case Direction.North:
                    return new Point(0, -1);

                case Direction.South:
                    return new Point(0, Height);

                case Direction.East:
                    return new Point(Width, 0);

                case Direction.West:
                    return new Point(-1, 0);
            }

            return new Point();
        }

        /// <summary>
        /// Gives an offset from 1 to Width-2 (or Height-2), skipping both corners. This needs the
        /// wall to be at least 3 long.
        /// </summary>
        private Point GetRandomDoorPos(Direction dir, Random rand) {
            switch (dir) {
                case Direction.North:
                case Direction.South:
                    return new Point(1 + rand.Next() % (Width - 2), 0);

                case Direction.East:
                case Direction.West:
                    return new Point(0, 1 + rand.Next() % (Height - 2));
            }

            return new Point();
        }

        /// <summary>
        /// A side counts as used whether this room is the A or the B end of the door on it. Returns
        /// Invalid when all four sides are taken.
        /// </summary>
        public Direction GetAvailableDoorDirection(Random rand) {
            var avail = new List<Direction> { Direction.North, Direction.South, Direction.East, Direction.West };
            foreach (var door in Doors) {
                if (door.A == this) {
                    avail.Remove(door.ADir);
                }

                if (door.B == this) {
                    avail.Remove(door.BDir);
                }
            }

            if (avail.Count == 0) {
                return Direction.Invalid;
            }

            return avail[rand.Next() % avail.Count];
        }

        public bool CanGenerateDoor() {
            var avail = new List<Direction> { Direction.North, Direction.South, Direction.East, Direction.West };
            foreach (var door in Doors) {
                if (door.A == this) {
                    avail.Remove(door.ADir);
                }

                if (door.B == this) {
                    avail.Remove(door.BDir);
                }
            }

            return avail.Count > 0;
        }

        /// <summary>
        /// Removes only the first door found on that side.
        /// </summary>
        public void RemoveDoorForDirection(Direction dir) {
            for (int i = 0; i < Doors.Count; i++) {
                if ((Doors[i].A == this && Doors[i].ADir == dir)
                    || (Doors[i].B == this && Doors[i].BDir == dir)) {
                    Doors.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Rooms overlap when their combined box is no larger than their summed sizes, so merely
        /// touching edges also counts. Rooms at (0,0) 4x3 and (4,0) 2x3 give 6 &lt;= 6, which
        /// counts as an overlap. Shifting the second room to x=5 gives 7 &gt; 6, leaving the
        /// one-tile gap where a door sits.
        /// </summary>
        public bool Overlaps(Room r) {
            if (!HasOrigin() || !r.HasOrigin()) {
                return false;
            }

            //x1, y1, w1, h1
            var a1 = Origin;
            var a2 = Origin + new Point(Width, Height);
            //x2, y2, w2, h2
            var b1 = r.Origin;
            var b2 = r.Origin + new Point(r.Width, r.Height);

            var mins = new Point(a1.X < b1.X ? a1.X : b1.X, a1.Y < b1.Y ? a1.Y : b1.Y);
            var maxs = new Point(a2.X > b2.X ? a2.X : b2.X, a2.Y > b2.Y ? a2.Y : b2.Y);
            var w3 = maxs.X - mins.X;
            var h3 = maxs.Y - mins.Y;
            return (w3 <= Width + r.Width && !(h3 > Height + r.Height));
        }

        public int GetWallLength(Direction d) {
            switch (d) {
                case Direction.North:
                case Direction.South:
                    return Width;

                case Direction.East:
                case Direction.West:
                    return Height;
            }

            return 0;
        }

        /// <summary>
        /// Orders rooms by door count, most doors first.
        /// </summary>
        public static int SortByDoorCount(Room a, Room b) {
            if (a.Doors.Count > b.Doors.Count) {
                return -1;
            }

            if (b.Doors.Count > a.Doors.Count) {
                return 1;
            }

            return 0;
        }

        public override string ToString() {
            string ret = "[Room id: {0}, size: {1}x{2} origin: {3}]";
            ret = string.Format(ret, Id, Width, Height, Origin);
            foreach (var door in Doors) {
                ret += string.Format("\n\t{0}", door);
            }

            return ret;
        }
    }
}
