/*
 * Describes a tileset catalog entry: special tile ids, roof and shadow tilers, and tile
 * animations. OnLoad maps every animated tile id to its animation so layers can look up which
 * cells animate. Validate only requires a name.
 */
using System.Collections.Generic;
using Alsatix.Monocles;

namespace Vizier
{
	public class AnimatedTile
	{
		public List<int> Tiles;
		/// <summary>
		/// Seconds per step, compared with the Time.deltaTime added up in TileAnimationState.
		/// </summary>
		public float TimePerTile;
	}

	[System.Serializable]
	public class Tileset : ICatalogEntry, IModResource
	{
		public string Name;
		public string source;
		public int EmptyTile;
		public int UnderCeilingFloorTile;
		public int UnderCeilingWallTile;
		public RoofTiler RoofTiler;
		public ShadowTiler ShadowMapper;
		public List<AnimatedTile> AnimatedTiles = new List<AnimatedTile>();
		private Dictionary<int, AnimatedTile> _animatedTileDict = new Dictionary<int, AnimatedTile>();

		public string GetName()
		{
			return Name;
		}

		public string GetModFile()
		{
			return source;
		}

		/// <summary>
		/// Must run after AnimatedTiles is filled and before any TilemapLayer registers animated
		/// tiles. An id shared by two animations maps to the later one in the list.
		/// </summary>
		public void OnLoad()
		{
			_animatedTileDict = new Dictionary<int, AnimatedTile>();
			foreach (AnimatedTile animation in AnimatedTiles)
			{
				foreach (int tile in animation.Tiles)
					_animatedTileDict[tile] = animation;
			}
		}

		public bool Validate(List<ValidationError> errors)
		{
			if (!string.IsNullOrEmpty(Name))
				return true;

			errors.Add(new ValidationError(this, "Missing name property"));
			return false;
		}

		public Dictionary<int, AnimatedTile> GetAnimatedTileDict()
		{
			return _animatedTileDict;
		}
	}
}
