/*
 * Maps tile ids to shadow tile ids through a list searched in order, returning -1 when a tile has
 * no shadow.
 */
using System;
using System.Collections.Generic;

namespace Vizier
{
	[Serializable]
	public class ShadowMap
	{
		public int Shadow;
		public int Tile;
	}

	[Serializable]
	public class ShadowTiler
	{
		public List<ShadowMap> Shadows;

		public int GetShadow(int tile)
		{
			foreach (ShadowMap shadow in Shadows)
			{
				if (shadow.Tile == tile)
					return shadow.Shadow;
			}
			return -1;
		}
	}
}
