/*
 * Stores one grid of tile types in a flat row-major array, every tile Empty at first, with
 * decoration hints of the same size. Reads outside the grid return Empty and writes there are
 * dropped, so AddWalls can scan neighbours of edge tiles without bounds checks.
 */
namespace Mapgen.Common
{
	public class MapLayer
	{
		public MapLayer (int width, int height)
		{
			Width = width;
			Height = height;
			Tiles = new TileType[Width * Height];
			DecorationHints = new DecorationHints (width, height);
			for (int i = 0; i < Tiles.Length; i++) {
				Tiles [i] = TileType.Empty;
			}
		}

		/// <summary>
		/// Row-major: in a layer 10 wide, (3, 2) maps to index 23.
		/// </summary>
		private int GetTileIndex(int x, int y) {
			return y * Width + x;
		}

		public TileType GetTile(int x, int y) {
			if (x < 0 || y < 0 || x >= Width || y >= Height) {
				return TileType.Empty;
			}
			return Tiles [GetTileIndex (x, y)];
		}

		public void SetTile(int x, int y, TileType tile) {
			if (x < 0 || y < 0 || x >= Width || y >= Height) {
				return;
			}
			Tiles [GetTileIndex(x, y)] = tile;
		}

		/// <summary>
		/// Walls placed during this scan are not content, so they never cause more walls; only
		/// Empty tiles next to real content change.
		/// </summary>
		public void AddWalls() {
			for (int x = 0; x < Width; x++) {
				for (int y = 0; y < Height; y++) {
					if (GetTile (x, y) != TileType.Empty) {
						continue;
					}
					if (ShouldBeWall (x, y)) {
						SetTile (x, y, TileType.Wall);
					}
				}
			}
		}

		/// <summary>
		/// Diagonal neighbours count too, so the outer corners of content get walls.
		/// </summary>
		private bool ShouldBeWall(int x, int y) {
			for (int i = -1; i <= 1; i++) {
				for (int j = -1; j <= 1; j++) {
					if (i == 0 && j == 0) {
						continue;
					}
					if (IsContentTile (GetTile (x + i, y + j))) {
						return true;
					}
				}
			}

			return false;
		}

		private bool IsContentTile(TileType type) {
			switch (type) {
			case TileType.Empty:
				return false;
			case TileType.Wall:
				return false;
			case TileType.SecretWall:
				return false;
			default:
				return true;
			}
		}
		/// <summary>
		/// Sort comparison that puts layers with the larger Offset first.
		/// </summary>
		static public int SortByOffset(MapLayer a, MapLayer b) {
			if (a.Offset > b.Offset) {
				return -1;
			} else if (b.Offset > a.Offset) {
				return 1;
			}
			return 0;
		}
		public int Width{
			get;
			private set;
		}
		public int Height{
			get;
			private set;
		}
		public TileType[] Tiles;
		public DecorationHints DecorationHints;
		public string Name;
		public float Offset;
	}
}
