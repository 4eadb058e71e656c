using System.Collections.Generic;

namespace Vizier
{
	public class AnimatedTile
	{
		public List<int> Tiles;
		public float TimePerTile;
	}
}
