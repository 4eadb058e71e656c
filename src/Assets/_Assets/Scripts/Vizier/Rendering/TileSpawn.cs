/*
 * Spawns a named object on a tile with a given chance, centred horizontally on the tile at the
 * configured depth.
 */
using Alsatix.Monocles;
using UnityEngine;
using Alsatix.Networking;

namespace Vizier
{
	[System.Serializable]
	public class TileSpawn
	{
		public int TileId = 0;
		public float Chance = 1.0f;
		public string ToSpawn;
		public float ZOffset = 0.0f;

		public GameObject Spawn(int x, int y)
		{
			float roll = Random.Range(0.0f, 1.0f);
			// A Chance of 1 or more always spawns. Otherwise the roll must not exceed Chance, so
			// Chance 0.25 with a roll of 0.6 spawns nothing.
			if (Chance < 1.0f && Chance < roll)
				return null;

			GameObject spawned = NetworkManager.SpawnLocalObject(ToSpawn);

			Vector3 pos = spawned.transform.position;
			pos.x = x + 0.5f;
			pos.y = y;
			pos.z = ZOffset;
			spawned.transform.position = pos;

			return spawned;
		}

	}
}
