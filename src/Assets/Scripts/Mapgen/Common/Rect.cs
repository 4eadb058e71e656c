/*
 * An axis-aligned rectangle with inclusive corners A and B. Width and Height are corner distances,
 * so a rect built with width 5 reports Width 4. ContainsPoint tests the strict interior, and
 * Overlaps does not count rects that only share an edge line.
 */
using System;

namespace Mapgen.Common {
	public class Rect {
		public Rect(int x, int y, int w, int h) {
			A = new Point (x, y);
			// B is the last covered tile: x 2 with w 5 gives B.X 6.
			B = new Point (x + w - 1, y + h - 1);
		}

		public Rect(Point a, Point b) {
			A = a;
			B = b;
		}

		public Rect(Rect toCopy) {
			A = new Point (toCopy.A);
			B = new Point (toCopy.B);
		}
		public int Width{ get { return Math.Abs (B.X - A.X); } }
		public int Height{ get { return Math.Abs (B.Y - A.Y); } }
		public int Area{ get { return Width * Height; } }

		public Point GetCenter() {
			int cX = A.X + Width / 2;
			int cY = A.Y + Height / 2;
			return new Point (cX, cY);
		}

		public bool ContainsPoint(Point p) {
			// Border points are excluded: any point with X equal to A.X or B.X is outside.
			return p.X > A.X && p.X < B.X && p.Y > A.Y && p.Y < B.Y;
		}

		/// <summary>
		/// Compares the span of both rects together with the sum of their sizes: X spans 0..4 and
		/// 4..8 give span 8 against a sum of 8, so no overlap; 0..4 and 3..7 give 7 &lt; 8, so they
		/// overlap.
		/// </summary>
		public bool Overlaps(Rect toCheck) {
			int minX = Min (A.X, B.X, toCheck.A.X, toCheck.B.X);
			int minY = Min (A.Y, B.Y, toCheck.A.Y, toCheck.B.Y);
			int maxX = Max (A.X, B.X, toCheck.A.X, toCheck.B.X);
			int maxY = Max (A.Y, B.Y, toCheck.A.Y, toCheck.B.Y);

			int diffWidth = Math.Abs (maxX - minX);
			int diffHeight = Math.Abs (maxY - minY);

			return diffWidth < Width + toCheck.Width && diffHeight < Height + toCheck.Height;
		}
			
		public bool IsCorner(Point p) {
			return (p.X == A.X || p.X == B.X) && (p.Y == A.Y || p.Y == B.Y);
		}

		private int Min(params int[] values) {
			int min = values[0];
			foreach (int i in values) {
				if (i < min) {
					min = i;
				}
			}
			return min;
		}

		private int Max(params int[] values) {
			int max = values [0];
			foreach (int i in values) {
				if (i > max) {
					max = i;
				}
			}
			return max;
		}

		/// <summary>
		/// Picks a point inset wallRange tiles from every side; A.X 0, B.X 9 and wallRange 1 give X
		/// in 1..8.
		/// </summary>
		public Point GetRandomPosition(Random rand, int wallRange) {
			int x = A.X + wallRange;
			int y = A.Y + wallRange;
			int width = (B.X - A.X) - (2 * wallRange) + 1;
			int height = (B.Y - A.Y) - (2 * wallRange) + 1;
			return new Point (x + rand.Next () % width, y + rand.Next () % height);

		}


		/// <summary>
		/// Chooses one of four sides at random and returns a point one tile inside it; with A.X 0
		/// and B.X 10, X falls in 1..8.
		/// </summary>
		public Point GetRandomPositionAlongBoundary(Random rand) {
			int dir = rand.Next (0, 4);
			switch (dir) {
			case 0: {
					int x = A.X + 1 + rand.Next (0, B.X - A.X - 2);
					int y = B.Y - 1;
					return new Point (x, y);
				}
			case 1: {
					int x = A.X + 1 + rand.Next (0, B.X - A.X - 2);
					int y = A.Y + 1;
					return new Point (x, y);
				}
			case 2: {
					int x = B.X - 1;
					int y = A.Y + 1 + rand.Next (0, B.Y - A.Y - 2);
					return new Point (x, y);
				}
			case 3: {
					int x = A.X + 1;
					int y = A.Y + 1 + rand.Next (0, B.Y - A.Y - 2);
					return new Point (x, y);
				}
			}

			return this.GetCenter ();
		}

		public override string ToString ()
		{
			return string.Format ("[Rect: A={0}, B={1}]", A, B);
		}

		public Point A;
		public Point B;

	}
}
