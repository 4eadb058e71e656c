/*
 * A link between two cells made of a list of points, with helpers to find the cell on the other
 * side and a spawn position along the link.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Mapgen.Common
{
    public class Connection
    {
        public Cell A;
        public Cell B;
        public List<Point> Points = new List<Point>();

        /// <summary>
        /// Compares the first two points, so at least two are needed; equal Y means the points run
        /// horizontally.
        /// </summary>
        public bool Horizontal
        {
            get { return Points[0].Y == Points[1].Y; }
        }

        public Cell GetOtherCell(Cell firstCell)
        {
            if (A == firstCell)
                return B;
            else if (B == firstCell)
                return A;

            return null;
        }

        /// <summary>
        /// Horizontal links use the smaller X of the first and last points; vertical links use the
        /// smaller Y of the first two points.
        /// </summary>
        public Point GetSpawnLocation()
        {
            Point p = new Point();

            if (Horizontal)
            {
                p.X = System.Math.Min(Points[0].X, Points[Points.Count - 1].X);
                p.Y = Points[0].Y;
            }
            else
            {
                p.X = Points[0].X;
                p.Y = System.Math.Min(Points[0].Y, Points[1].Y);
            }

            return p;
        }

    }
}
