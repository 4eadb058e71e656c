/*
 * Draws a rectangular rug inside a cell's bounds, choosing edge, corner or centre pieces by
 * position. One overload writes tile ids straight into a TilemapLayer, which marks them dirty for
 * redrawing. The other writes decoration hints into a MapLayer, and only over floor. In both,
 * cells whose current value is listed in ToExclude are skipped.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Vizier
{
	[System.Serializable]
	public class RugInfo
	{
		public int Base = 0;
		/// <summary>
		/// The number of cells trimmed from every side of the cell bounds.
		/// </summary>
		public int inset = 0;
		public int N = 0;
		public int NE = 0;
		public int NW = 0;
		public int S = 0;
		public int SE = 0;
		public int SW = 0;
		public List<int> ToExclude;
		public int W = 0;
		public int E = 0;

		public void Draw(Cell cell, TilemapLayer baseLayer)
		{
			int x1 = cell.Bounds.A.X + inset;
			int x2 = cell.Bounds.B.X - inset;
			// The bottom row is trimmed by one extra cell: bounds (2,3)-(8,9) with inset 1 give x
			// from 3 to 7 and y from 5 to 8.
			int y1 = cell.Bounds.A.Y + inset + 1;
			int y2 = cell.Bounds.B.Y - inset;

			for(int x = x1; x <= x2; x++)
			{
				for(int y = y1; y <= y2; y++)
				{
					// Compared with the existing tile id here, but with the existing hint in the
					// MapLayer overload.
					if (ToExclude.Contains(baseLayer.GetTile(x, y)))
						continue;

					// Row y1 takes the south pieces, row y2 the north ones, and columns x1 and x2
					// the west and east ones. A one-row rug gets only south pieces, and a
					// one-column rug gets only west-side pieces.
					if(y == y1)
					{
						if(x == x1)
						{
							baseLayer.SetTile(x, y, SW);
						}
						else if (x == x2)
						{
							baseLayer.SetTile(x, y, SE);
						}
						else
						{
							baseLayer.SetTile(x, y, S);
						}
					}
					else if (y == y2)
					{
						if (x == x1)
						{
							baseLayer.SetTile(x, y, NW);
						}
						else if (x == x2)
						{
							baseLayer.SetTile(x, y, NE);
						}
						else
						{
							baseLayer.SetTile(x, y, N);
						}
					}
					else
					{
						if (x == x1)
						{
							baseLayer.SetTile(x, y, W);
						}
						else if (x == x2)
						{
							baseLayer.SetTile(x, y, E);
						}
						else
						{
							baseLayer.SetTile(x, y, Base);
						}
					}

				}
			}
		}

		public void Draw(Cell cell, MapLayer baseLayer)
		{
			int x1 = cell.Bounds.A.X + inset;
			int x2 = cell.Bounds.B.X - inset;
			int y1 = cell.Bounds.A.Y + inset + 1;
			int y2 = cell.Bounds.B.Y - inset;

			DecorationHints hints = baseLayer.DecorationHints;
			
			for (int x = x1; x <= x2; x++)
			{
				for (int y = y1; y <= y2; y++)
				{
					// Only floor is covered; walls and other tile types keep their hints.
					if (baseLayer.GetTile(x, y) != TileType.Floor)
						continue;

					// is there anything we can't replace?
					if (ToExclude.Contains(hints.GetHint(x, y)))
						continue;

					if (y == y1)
					{
						if (x == x1)
						{
							hints.SetHint(x, y, SW);
						}
						else if (x == x2)
						{
							hints.SetHint(x, y, SE);
						}
						else
						{
							hints.SetHint(x, y, S);
						}
					}
					else if (y == y2)
					{
						if (x == x1)
						{
							hints.SetHint(x, y, NW);
						}
						else if (x == x2)
						{
							hints.SetHint(x, y, NE);
						}
						else
						{
							hints.SetHint(x, y, N);
						}
					}
					else
					{
						if (x == x1)
						{
							hints.SetHint(x, y, W);
						}
						else if (x == x2)
						{
							hints.SetHint(x, y, E);
						}
						else
						{
							hints.SetHint(x, y, Base);
						}
					}
				}
			}
		}
	}
}
