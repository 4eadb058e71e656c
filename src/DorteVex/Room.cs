/*
 * Grows a rectangular room outward from a single origin point. Each of its four walls is a list of
 * points. Expand pushes one wall out a step, lengthens the two walls beside it so the corners stay
 * joined, then recomputes the bounding rect from all wall points. Callers can test a step in
 * advance with GetExpansionTestBounds and Overlaps, pick a random still-open direction, and retire
 * directions with MarkDirectionFinished. Rooms compare equal and hash by Id alone.
 */
using Mapgen.Common;
using System.Collections.Generic;

namespace Mapgen.DorteVex {
    public class Room {
        private readonly Rect _bounds;
        private readonly List<Direction> _expansionDirections;
        public List<Door> Doors;
        public int Id;
        public Point Origin;
        public Dictionary<Direction, Wall> Walls;

        /// <summary>
        /// Every wall starts as the single origin point. initialExp rounds of expanding all four
        /// sides follow. With origin (0,0) and initialExp 1, the walls end up spanning (-1,-1) to
        /// (1,1), a 3x3 square.
        /// </summary>
        public Room(int id, Point origin, int initialExp) {
            Id = id;
            Origin = origin;
            _bounds = new Rect(origin, origin);
            _expansionDirections = new List<Direction>();
            _expansionDirections.AddRange(DirUtils.All);
            Doors = new List<Door>();
            CreateWalls(initialExp);
        }

        /// <summary>
        /// Returns a new Rect built from the bounds, so callers do not hold the room's own field.
        /// </summary>
        public Rect GetBounds() {
            return new Rect(_bounds);
        }

        public bool ContainsPoint(Point p) {
            return _bounds.ContainsPoint(p);
        }

        public bool IsCorner(Point p) {
            return _bounds.IsCorner(p);
        }

        /// <summary>
        /// Neighbouring walls are extended in the same direction the wall moves, adding the new
        /// corner point. For example, after North moves to y-1, West and East each gain a point at
        /// that y. An Invalid direction changes no wall but still refreshes the bounds.
        /// </summary>
        public void Expand(Direction dir) {
            switch (dir) {
                case Direction.North:
                    Walls[Direction.North].MoveWallOut();
                    Walls[Direction.West].Extend(new Point(0, -1));
                    Walls[Direction.East].Extend(new Point(0, -1));
                    break;
                case Direction.South:
                    Walls[Direction.South].MoveWallOut();
                    Walls[Direction.West].Extend(new Point(0, 1));
                    Walls[Direction.East].Extend(new Point(0, 1));
                    break;
                case Direction.East:
                    Walls[Direction.East].MoveWallOut();
                    Walls[Direction.North].Extend(new Point(1, 0));
                    Walls[Direction.South].Extend(new Point(1, 0));
                    break;
                case Direction.West:
                    Walls[Direction.West].MoveWallOut();
                    Walls[Direction.North].Extend(new Point(-1, 0));
                    Walls[Direction.South].Extend(new Point(-1, 0));
                    break;
            }

            UpdateBounds();
        }

        private void CreateWalls(int exp) {
            Walls = new Dictionary<Direction, Wall>();
            foreach (var item in DirUtils.All) {
                var newWall = new Wall(Origin, item);
                Walls[item] = newWall;
            }

            for (int i = 0; i < exp; i++) {
                Expand(Direction.North);
                Expand(Direction.South);
                Expand(Direction.East);
                Expand(Direction.West);
            }
        }

        /// <summary>
        /// Takes the min and max over every wall point. Each wall always holds at least its
        /// starting point, so points[0] exists.
        /// </summary>
        private void UpdateBounds() {
            var points = new List<Point>();
            foreach (var dir in DirUtils.All) {
                var wall = Walls[dir];
                points.AddRange(wall.Points);
            }

            var a = new Point(points[0]);
            var b = new Point(points[0]);
            foreach (var p in points) {
                if (p.X < a.X) {
                    a.X = p.X;
                }

                if (p.Y < a.Y) {
                    a.Y = p.Y;
                }

                if (p.X > b.X) {
                    b.X = p.X;
                }

                if (p.Y > b.Y) {
                    b.Y = p.Y;
                }
            }

            _bounds.A = a;
            _bounds.B = b;
        }

        public bool Overlaps(Room toCheck) {
            return Overlaps(toCheck._bounds);
        }

        public bool Overlaps(Rect toCheck) {
            return _bounds.Overlaps(toCheck);
        }

        /// <summary>
        /// Returns Direction.Invalid once every direction has been marked finished.
        /// </summary>
        public Direction GetPotentialExpansionDirection(System.Random rand) {
            if (_expansionDirections.Count > 0) {
                return _expansionDirections[rand.Next() % _expansionDirections.Count];
            }

            return Direction.Invalid;
        }

        /// <summary>
        /// Grows the current bounds by one step toward dir, with North decreasing Y. The result can
        /// be checked with Overlaps before calling Expand. Invalid returns the bounds unchanged.
        /// </summary>
        public Rect GetExpansionTestBounds(Direction dir) {
            var test = new Rect(_bounds);
            switch (dir) {
                case Direction.North:
                    test.A.Y--;
                    break;
                case Direction.South:
                    test.B.Y++;
                    break;
                case Direction.East:
                    test.B.X++;
                    break;
                case Direction.West:
                    test.A.X--;
                    break;
            }

            return test;
        }

        public void MarkDirectionFinished(Direction dir) {
            _expansionDirections.Remove(dir);
        }

        public void AddDoor(Door toAdd) {
            Doors.Add(toAdd);
        }

        /// <summary>
        /// Equality and hash use Id only, so two rooms with the same Id match in lists and
        /// dictionaries whatever their bounds.
        /// </summary>
        public override bool Equals(object obj) {
            var r = obj as Room;
            if (r != null) {
                return Id == r.Id;
            }

            return false;
        }

        public override int GetHashCode() {
            return Id;
        }

        public override string ToString() {
            return string.Format("[Room Id: {0} Bounds: {1}]", Id, _bounds);
        }
    }
}
