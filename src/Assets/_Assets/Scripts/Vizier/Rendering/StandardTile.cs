/*
 * Pairs a tile id with a map TileType.
 */
using Mapgen.Common;

namespace Vizier
{
	[System.Serializable]
	public class StandardTile
	{
		public int Tile;
		public TileType Type;
	}
}
