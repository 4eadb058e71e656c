/*
 * Holds one layer's tile ids in a flat array and records which cells changed, so a renderer can
 * redraw them. Tiles are copied from a map layer's decoration hints when the layer is created.
 * RegisterAnimatedTiles then finds every cell whose id belongs to a tileset animation. SetTile and
 * UpdateAnimatedTiles both add changed indices to a shared dirty buffer, which Tilemap reads with
 * GetDirtyTiles and empties with ClearDirtyFlag.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Vizier
{
	/// <summary>
	/// Tracks one cell's progress through an AnimatedTile sequence.
	/// </summary>
	public class TileAnimationState
	{
		public AnimatedTile Animation;
		public int AnimIndex = 0;
		public float CurrentTime = 0.0f;
		public int TileIndex = 0;

		/// <summary>
		/// Returns true at most once per call and keeps the leftover time: with TimePerTile 0.5 and
		/// two calls of 0.3 s, the second call returns true with 0.1 s left.
		/// </summary>
		public bool Update(float delta)
		{
			CurrentTime += delta;
			bool needUpdate = CurrentTime >= Animation.TimePerTile;
			if (needUpdate)
				CurrentTime -= Animation.TimePerTile;
			return needUpdate;
		}

		public int Advance()
		{
			// Wraps around: in a three-tile sequence, index 2 advances to 0.
			AnimIndex = (AnimIndex + 1) % Animation.Tiles.Count;
			return Animation.Tiles[AnimIndex];
		}
	}

	[System.Serializable]
	public class TilemapLayer
	{
		public int Width, Height;
		public float Offset;
		public string Name;
		public bool IsDirty { get; private set; }
		public bool IsAdditive = false;
		public bool IsRoof = false;
		private List<TileAnimationState> _animatedTiles;
		private int _dirtyTileCount;
		private int[] _dirtyTiles;
		private MapLayer _layer;
		private readonly Tilemap _parent;
		private int[] _tiles;

		public TilemapLayer(Tilemap parent)
		{
			_parent = parent;
		}

		/// <summary>
		/// Needs the tileset's animation dictionary, built by Tileset.OnLoad, to be ready. Ids with
		/// no entry stay static.
		/// </summary>
		public void RegisterAnimatedTiles()
		{
			_animatedTiles = new List<TileAnimationState>();
			// One slot per cell, which is at least as many as the animated cells, so a single
			// animation pass fits.
			_dirtyTiles = new int[_tiles.Length];
			Dictionary<int, AnimatedTile> animationDictionary = GetParent().Tileset.GetAnimatedTileDict();

			for (int i = 0; i < _tiles.Length; i++)
			{
				if (!animationDictionary.ContainsKey(_tiles[i]))
					continue;

				TileAnimationState state = new TileAnimationState();
				state.TileIndex = i;
				state.CurrentTime = 0.0f;
				state.Animation = animationDictionary[_tiles[i]];
				// Starts the sequence at the cell's own id, so a cell placed on the second frame
				// continues from there.
				state.AnimIndex = state.Animation.Tiles.IndexOf(_tiles[i]);
				_animatedTiles.Add(state);
			}
		}

		public void CreateWallLayer(MapLayer source)
		{
			_layer = source;
			IsAdditive = false;
			Width = source.Width;
			Height = source.Height;
			Offset = source.Offset;
			Name = source.Name;

			_tiles = new int[Width*Height];
			for(int i = 0; i < _tiles.Length; i++)
			{
				// Walls take their decoration hint; every other cell becomes -1, meaning no tile.
				if (source.Tiles[i] == TileType.Wall)
					_tiles[i] = source.DecorationHints.Hints[i];
				else _tiles[i] = -1;
			}

			RegisterAnimatedTiles();
		}

		public void CreateExplicitLayer(MapLayer source)
		{
			_layer = source;
			IsAdditive = false;
			Width = source.Width;
			Height = source.Height;
			Offset = source.Offset;
			Name = source.Name;

			_tiles = new int[Width*Height];
			for (int i = 0; i < _tiles.Length; i++)
			{
				_tiles[i] = source.DecorationHints.Hints[i];
			}

			RegisterAnimatedTiles();
		}
		
		public int GetTileOffset(int x, int y)
		{
            // Row-major order: with Width 20, cell (3,2) is at 3 + 2*20 = 43.
            return x + (y*Width);
		}

		public int GetTile(int x, int y)
		{
			return _tiles[GetTileOffset(x, y)];
		}

		public void SetTile(int x, int y, int value)
		{
            _tiles[GetTileOffset(x, y)] = value;
			// keeps room for the animated tiles that the next update adds
			if (_dirtyTileCount + _animatedTiles.Count >= _dirtyTiles.Length)
				System.Array.Resize(ref _dirtyTiles, _dirtyTiles.Length + _tiles.Length);
			// Setting the same cell twice before a clear records its index twice.
			_dirtyTiles[_dirtyTileCount++] = GetTileOffset(x, y);
			IsDirty = true;
		}

		public void ClearDirtyFlag()
		{
			IsDirty = false;
			// Only the count is reset; old entries stay in the buffer but fall outside the valid
			// range.
			_dirtyTileCount = 0;
		}

		public Tileset GetTileset()
		{
			return _parent.Tileset;
		}

		public Tilemap GetParent()
		{
			return _parent;
		}

		public MapLayer GetMapLayer()
		{
			return _layer;
		}

		public void UpdateAnimatedTiles(float delta)
		{
			for (int i = 0; i < _animatedTiles.Count; i++)
			{
				TileAnimationState current = _animatedTiles[i];
				if (current.Update(delta))
				{	
					int next = current.Advance();
					_tiles[current.TileIndex] = next;
					// There is no size check here; the room comes from SetTile's reserve and the
					// initial buffer size.
					_dirtyTiles[_dirtyTileCount] = current.TileIndex;
					_dirtyTileCount++;
				}
			}

			// Stays true when SetTile added entries, even if no animation stepped.
			IsDirty = _dirtyTileCount > 0;
		}

		public int[] GetDirtyTiles(out int count)
		{
			count = _dirtyTileCount;
			// Returns the internal buffer itself. Only the first count entries are valid, and only
			// until ClearDirtyFlag or the next change.
			return _dirtyTiles;
		}

		public int GetTileAtIndex(int idx)
		{
			return _tiles[idx];
		}
	}
}
