using System;

namespace Mapgen.Common {
	[Serializable]
	public class Point {
		public Point() {
		}

		public Point(int x, int y) {
			X = x;
			Y = y;
		}

		public Point(Point toCopy) {
			X = toCopy.X;
			Y = toCopy.Y;
		}

		public static float Distance(Point a, Point b) {
			int dx = a.X - b.X;
			int dy = a.Y - b.Y;
			return (float)Math.Sqrt (dx * dx + dy * dy);
		}

		public static Point operator +(Point a, Point b) {
			return new Point (a.X + b.X, a.Y + b.Y);
		}

		public static Point operator -(Point a, Point b) {
			return new Point (a.X - b.X, a.Y - b.Y);
		}

		public static Point operator -(Point a) {
			return new Point (-a.X, -a.Y);
		}

		public static Point operator +(Point a, int v) {
			return new Point (a.X + v, a.Y + v);
		}

		public override bool Equals(object obj) {
			Point p = obj as Point;
			return p != null && p.X == X && p.Y == Y;
		}

		public override int GetHashCode() {
			return X * 31 + Y;
		}

		public override string ToString() {
			return string.Format ("({0}, {1})", X, Y);
		}

		public int X;
		public int Y;
	}
}
