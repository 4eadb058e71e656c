/*
 * Picks a roof tile for a wall cell based on which of its four neighbours are walls. It builds a
 * 4-bit mask and looks it up in a list of mask-to-tile entries.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Vizier
{
	[System.Serializable]
	public class RoofTiler
	{
		public int BackWall = 0;
		public List<RoofTile> Tiles;

		public int GetTile(int x, int y, MapLayer source)
		{
			// Cells that are not walls get -1, meaning no roof tile.
			if (source.GetTile(x, y) != TileType.Wall)
				return -1;

			int mask = GenerateMask(x, y, source);
			return TileForMask(mask);
		}

		public int GenerateMask(int x, int y, MapLayer source)
		{
			int mask = 0;
			// Bits: 1 for a wall at y+1, 2 at y-1, 4 at x-1, 8 at x+1. Walls at y+1 and x+1 give a
			// mask of 9.
			mask += (source.GetTile(x, y + 1) == TileType.Wall) ? 0x1 : 0x0;
			mask += ((source.GetTile(x, y - 1) == TileType.Wall) ? 0x1 : 0x0) << 1;
			mask += ((source.GetTile(x - 1, y) == TileType.Wall) ? 0x1 : 0x0) << 2;
			mask += ((source.GetTile(x + 1, y) == TileType.Wall) ? 0x1 : 0x0) << 3;
			return mask;
		}

		public int GetBackWall()
		{
			return BackWall;
		}

		private int TileForMask(int mask)
		{
			// The first entry with a matching mask wins; a mask with no entry gives -1.
			foreach (RoofTile roofTile in Tiles)
			{
				if (roofTile.Mask == mask)
					return roofTile.Tile;
			}
			return -1;
		}
	}

}
