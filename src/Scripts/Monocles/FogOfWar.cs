/*
 * Tracks a 105 by 45 grid of fog cells and shows it as a texture on a quad one local unit per
 * cell. Each Update demotes last frame's Active cells to Seen, marks Active every cell within
 * eight cells of any object tagged "player", then paints Active cells transparent and Seen cells
 * half-transparent black; Unseen cells keep the opaque black from creation.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public class FogOfWar : MonoBehaviour
    {
        private FogState[] _fog;
		private readonly int _height = 45;
		private readonly int _width =  105;
		public Texture2D FogTexture;
		public Material Material;

        private void Start()
        {
			_fog = new FogState[_width * _height];
			for(var i = 0; i < _width * _height; i++)
			{
				_fog[i] = FogState.Unseen;
			}
			CreateDefaultTexture();
			CreateMesh();
        }

        private void Update()
        {
            UpdateFog();
			UpdateTexture();
        }
		
		private void UpdateFog()
		{
			for(var i = 0; i < _width * _height; i++)
			{
				switch(_fog[i])
				{
					case FogState.Active:
						_fog[i] = FogState.Seen;
						break;
					default:
						break;
				}
			}
			var players = BetterTags.TagSystem.AllGameObjectsForTag("player");
			foreach(var player in players)
			{
				Vector3 pos = player.transform.position;
				// Casting truncates, so a player at (10.7, 3.2) lands in cell (10, 3), index 10 +
				// 3 × 105 = 325.
				int playerPosX = (int) pos.x;
				int playerPosY = (int) pos.y;
				_fog[playerPosX + playerPosY * _width] = FogState.Active;
			
				var radiusToConsider = 8;
				var radiusSquared = radiusToConsider * radiusToConsider;
				for(var j = -radiusToConsider; j <= radiusToConsider; j++)
				{
					var ySquared = j*j;
					var cellY = playerPosY + j;
					// Off-grid rows and columns are skipped, so near an edge only the in-grid part
					// of the circle lights.
					if(cellY < 0 || cellY >= _height)
					{
						continue;
					}
					for(var k = -radiusToConsider; k <= radiusToConsider; k++)
					{
						var cellX = playerPosX + k;
						if(cellX < 0 || cellX >= _width)
						{
							continue;
						}
						// A squared distance of at most 64 counts: offset (8, 0) gives 64 and is
						// lit, (6, 6) gives 72 and is not.
						var distSquared = k*k + ySquared;
						if(distSquared <= radiusSquared)
						{
							_fog[cellX + cellY * _width] = FogState.Active;
						}
					}
				}
			}
		}
		
		private void UpdateTexture()
		{
			var blank = new Color(0,0,0,0);
			var dim = new Color(0,0,0,0.5f);
			for(var j = 0; j < _height; j++)
			{
				var heightOffset = j * _width;
				for(var i = 0; i < _width; i++)
				{
					var offset = heightOffset + i;
					switch(_fog[offset])
					{
						case FogState.Active:
							FogTexture.SetPixel(i, j, blank);
							break;
						case FogState.Seen:
							FogTexture.SetPixel(i,j, dim );
							break;
					}
				}
			}
			// Uploads every SetPixel change, including the initial black fill, which
			// CreateDefaultTexture leaves unapplied.
			FogTexture.Apply();
		}
		
		private void CreateDefaultTexture()
		{
			FogTexture = new Texture2D(_width,_height,TextureFormat.ARGB32, false, false);
			var black = new Color(0,0,0,1);

			for(var xPos = 0; xPos < _width; xPos++)
			{
				for(var yPos = 0; yPos < _height; yPos++)
				{
					FogTexture.SetPixel(xPos,yPos, black);
				}
			}
			Material.mainTexture = FogTexture;
		}

		private void CreateMesh()
		{
			var meshFilter = gameObject.AddComponent<MeshFilter>();
			var renderer = gameObject.AddComponent<MeshRenderer>();
			renderer.sortingLayerName = "Fog";
			var mesh = new Mesh();
			var verts = new Vector3[4];
			var uvs = new Vector2[4];
			var triangles = new int[6];
			for(var i = 0; i < 4; i++)
			{
				// Corners for i = 0 to 3 are (0,0), (w,0), (0,h), (w,h) with matching UV corners,
				// so texel (x, y) covers cell (x, y).
				verts[i].x = ((i % 2) == 0) ? 0 : _width;
				verts[i].y = ((i / 2) == 0) ? 0 : _height;
				uvs[i].x = ((i % 2) == 0) ? 0 : 1;
				uvs[i].y = ((i / 2) == 0) ? 0 : 1;
			}
			triangles[0] = 0;
			triangles[1] = 1;
			triangles[2] = 2;
			triangles[3] = 2;
			triangles[4] = 1;
			triangles[5] = 3;
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			meshFilter.mesh = mesh;
			renderer.material = Material;
		}
		
    }
}
