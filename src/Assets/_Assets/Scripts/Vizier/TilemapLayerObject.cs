using System.Collections.Generic;
using Mapgen.Common;
using UnityEngine;

namespace Vizier
{
	/// <summary>
	/// Draws one TilemapLayer as a mesh of tile quads from a 16x16 tile atlas, or gives it colliders.
	/// </summary>
	public class TilemapLayerObject : MonoBehaviour
	{
		private const int TilesPerRow = 16;
		private Mesh _mesh;
		private Dictionary<int, int> _quadForTile;

		public TilemapLayer Layer { get; set; }

		public void Build(string sortLayer, int order, int unityLayer)
		{
			gameObject.layer = unityLayer;
			_mesh = CreateMesh(gameObject, Layer, sortLayer, order, out _quadForTile);
		}

		public void BuildWallLayer(string sortLayer, int unityLayer)
		{
			Build(sortLayer, 0, unityLayer);
		}

		public void BuildGroundLayer(string sortLayer, int order, int unityLayer, TilemapLayer shadow)
		{
			Build(sortLayer, order, unityLayer);

			GameObject shadowObject = new GameObject(shadow.Name);
			shadowObject.transform.parent = transform;
			shadowObject.layer = unityLayer;
			Dictionary<int, int> shadowQuads;
			CreateMesh(shadowObject, shadow, sortLayer, order + 1, out shadowQuads);
		}

		public void UpdateMeshTiles(int[] tiles, int count)
		{
			Vector2[] uv = _mesh.uv;
			for (int i = 0; i < count; i++)
			{
				int quad;
				if (_quadForTile.TryGetValue(tiles[i], out quad))
					SetQuadUV(uv, quad, Layer.GetTileAtIndex(tiles[i]));
			}
			_mesh.uv = uv;
		}

		public void CreateCollisionMesh(CollisionType type)
		{
			gameObject.layer = type == CollisionType.Full ? Layer.GetParent().gameObject.layer + 5 : LayerConstants.HALF_WALL_NUMBER;
			MapLayer source = Layer.GetMapLayer();
			for (int y = 0; y < source.Height; y++)
			{
				int x = 0;
				while (x < source.Width)
				{
					int start = x;
					while (x < source.Width && source.GetTile(x, y) != TileType.Empty)
						x++;

					if (x == start)
					{
						x++;
						continue;
					}

					BoxCollider box = gameObject.AddComponent<BoxCollider>();
					box.center = new Vector3((start + x) / 2.0f, y + 0.5f, 0);
					box.size = new Vector3(x - start, 1, 1);
				}
			}
		}

		private static Mesh CreateMesh(GameObject target, TilemapLayer layer, string sortLayer, int order, out Dictionary<int, int> quadForTile)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();
			List<int> tiles = new List<int>();
			quadForTile = new Dictionary<int, int>();

			for (int y = 0; y < layer.Height; y++)
			{
				for (int x = 0; x < layer.Width; x++)
				{
					int tile = layer.GetTile(x, y);
					if (tile == -1)
						continue;

					int v = vertices.Count;
					quadForTile[layer.GetTileOffset(x, y)] = tiles.Count;
					tiles.Add(tile);
					vertices.Add(new Vector3(x, y, 0));
					vertices.Add(new Vector3(x, y + 1, 0));
					vertices.Add(new Vector3(x + 1, y + 1, 0));
					vertices.Add(new Vector3(x + 1, y, 0));
					triangles.AddRange(new[] { v, v + 1, v + 2, v, v + 2, v + 3 });
				}
			}

			Vector2[] uv = new Vector2[vertices.Count];
			for (int i = 0; i < tiles.Count; i++)
				SetQuadUV(uv, i, tiles[i]);

			Mesh mesh = new Mesh();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uv;
			mesh.triangles = triangles.ToArray();
			target.AddComponent<MeshFilter>().mesh = mesh;

			MeshRenderer meshRenderer = target.AddComponent<MeshRenderer>();
			meshRenderer.sortingLayerName = sortLayer;
			meshRenderer.sortingOrder = order;
			return mesh;
		}

		private static void SetQuadUV(Vector2[] uv, int quad, int tile)
		{
			float size = 1.0f / TilesPerRow;
			float u = (tile % TilesPerRow) * size;
			float v = 1.0f - (tile / TilesPerRow + 1) * size;
			uv[quad * 4] = new Vector2(u, v);
			uv[quad * 4 + 1] = new Vector2(u, v + size);
			uv[quad * 4 + 2] = new Vector2(u + size, v + size);
			uv[quad * 4 + 3] = new Vector2(u + size, v);
		}
	}
}
