/*
 * One side of a growing room, kept as an ordered list of points. MoveWallOut shifts every point
 * one step outward, with north being negative Y. Extend adds a point after the last one for a
 * positive offset, or before the first for a negative one, so the list stays sorted along the
 * wall.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Mapgen.DorteVex {
    public class Wall {
        public Direction Dir;
        public bool Frozen;
        public List<Point> Points;

        public Wall(Point origin, Direction dir) {
            Dir = dir;
            Frozen = false;
            Points = new List<Point>();
            Points.Add(new Point(origin));
        }

        public Point GetIncrement() {
            switch (Dir) {
                case Direction.North:
                    return new Point(0, -1);
                case Direction.South:
                    return new Point(0, 1);
                case Direction.East:
                    return new Point(1, 0);
                case Direction.West:
                    return new Point(-1, 0);
                default:
                case Direction.Invalid:
                    return new Point();
            }
        }


        public void MoveWallOut() {
            var increment = GetIncrement();
            for (int i = 0; i < Points.Count; i++) {
                Points[i] = Points[i] + increment;
            }
        }

        /// <summary>
        /// Only the sign decides which end grows. For example, (0,-1) on points [(0,0)] inserts
        /// (0,-1) at the front, and (0,1) then appends (0,1) after the last point.
        /// </summary>
        public void Extend(Point offset) {
            if (offset.X > 0 || offset.Y > 0) {
                var last = Points[Points.Count - 1];
                var newp = new Point(last.X + offset.X, last.Y + offset.Y);
                Points.Add(newp);
            } else {
                var first = Points[0];
                var newp = new Point(first.X + offset.X, first.Y + offset.Y);
                Points.Insert(0, newp);
            }
        }
    }
}
