/*
 * A rectangular region of a map, with its links to neighbouring cells and a string-keyed bag of
 * extra values. Its point helpers answer placement questions inside the bounds, such as how close
 * a position is to a connection's points or to a wall. They also find which floor tiles are free
 * for placing things, using the map's exclusion layer and topmost tiles.
 */
using System;
using System.Collections.Generic;

namespace Mapgen.Common
{
    public class Cell
    {
        public int Id;
        public Rect Bounds;
        public List<Connection> Connections = new List<Connection>();
        public Dictionary<string,object> ExtraInfo = new Dictionary<string, object> ();

        public Point GetCenter()
        {
            return Bounds.GetCenter();
        }

        /// <summary>
        /// Asks each connection for the cell on its far side; null when no connection reaches the
        /// given cell.
        /// </summary>
        public Connection GetConnectionTo(Cell cell)
        {
            foreach (Connection c in Connections)
            {
                Cell other =c.GetOtherCell(this);
                if (other == cell)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// The distance is truncated to an int, so any distance from 1 up to but not including 2
        /// counts as adjacent.
        /// </summary>
        public bool AdjacentToConnection(Point p)
        {
            foreach (Connection c in Connections)
            {
                foreach (Point cp in c.Points)
                {
                    int dist = (int)Point.Distance(p, cp);

                    if (dist == 1)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps drawing positions within the bounds, inset by wallRange through GetRandomPosition,
        /// until no connection point lies closer than connectionRange. With no connections the
        /// first draw is returned.
        /// </summary>
        public Point GetRandomPointAwayFromConnection(System.Random rand, int connectionRange, int wallRange)
        {
            Point p = Bounds.GetRandomPosition(rand, wallRange);
            
            while (true)
            {
                bool checkPassed = true;

                foreach (Connection c in Connections)
                {
                    foreach (Point cp in c.Points)
                    {
                        float dist = Point.Distance(p, cp);
                        if (dist < connectionRange)
                        {
                            checkPassed = false;
                            break;
                        }
                    }
                }

                if (checkPassed)
                    break;

                p = Bounds.GetRandomPosition(rand, wallRange);
            }

            return p;
        }

        public int GetArea()
        {
            return Bounds.Area;
        }

        /// <summary>
        /// Scans the bounds inclusive of both corners, inset by wallRange on each side, and keeps
        /// floor tiles that are not excluded and not within range of a wall or connection point.
        /// With wallRange 2 and bounds from (0,0) to (10,10), x and y each run from 2 to 8.
        /// </summary>
        public List<Point> GetValidPoints(Map map, int connectionRange, int wallRange)
        {
            List<Point> ret = new List<Point>();

            for (int x = Bounds.A.X + wallRange; x <= Bounds.B.X - wallRange; ++x)
            {
                for (int y = Bounds.A.Y + wallRange; y <= Bounds.B.Y - wallRange; ++y)
                {
                    if (map.IsTileExcluded(x, y))
                        continue;

                    // Too close to a wall
                    if (IsNearWall(x, y, map, wallRange))
                        continue;

                    // Too close to a connection
                    if (IsNearConnection(x, y, connectionRange))
                        continue;

                    TileType topTile = map.GetTopmostTile(x, y);

                    if (topTile != TileType.Floor)
                        continue;

                    ret.Add(new Point(x, y));
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks the square of side 2 * checkRange + 1 for any connection point. A range of 0
        /// returns false at once, even if (x, y) is itself a connection point.
        /// </summary>
        public bool IsNearConnection(int x, int y, int checkRange)
        {
            if (checkRange == 0)
                return false;

            for (int i = x - checkRange; i <= x + checkRange; ++i)
            {
                for (int j = y - checkRange; j <= y + checkRange; ++j)
                {
                    Point temp = new Point(i, j);
                    foreach (Connection c in Connections)
                    {
                        if (c.Points.Contains(temp))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only TileType.Wall counts, so a HalfHighWall does not make a point near a wall; a range
        /// of 0 likewise returns false.
        /// </summary>
        public bool IsNearWall(int x, int y, Map map, int checkRange)
        {
            if (checkRange == 0)
                return false;

            for (int i = x - checkRange; i <= x + checkRange; ++i)
            {
                for (int j = y - checkRange; j <= y + checkRange; ++j)
                {
                    if (map.GetTopmostTile(i, j) == TileType.Wall)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Floor tiles with a blocking tile among their four direct neighbours, which is the floor
        /// along the edge of the open space.
        /// </summary>
        public List<Point> GetPointsNearWall(Map map)
        {
            List<Point> ret = new List<Point>();
            for (int x = Bounds.A.X; x <= Bounds.B.X; ++x)
            {
                for (int y = Bounds.A.Y; y <= Bounds.B.Y; ++y)
                {
                    if (map.GetTopmostTile(x, y) == TileType.Floor && map.IsWallAdjacent(x, y, false))
                    {
                        ret.Add(new Point(x, y));
                    }
                }
            }

            return ret;
        }

    }
}
