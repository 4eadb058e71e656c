/*
 * Plain data classes describing a tile map: the map with its layers and tilesets, layers holding
 * tile ids or placed objects, and string-valued custom properties. Lookups by name or type scan
 * linearly and return the first match or null.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Mapgen.Common
{
	public class TMXObject {
		public string name;
		public int height;
		public string type;
		public bool visible;
		public int width;
		public int x;
		public int y;
		public CustomObjectProperties properties;
	}

	public class CustomObjectProperties {
		public string pivot_x;
		public string pivot_y;

		/// <summary>
		/// Unset pivot strings leave that axis at 0; the invariant culture makes "0.5" parse the
		/// same on every locale.
		/// </summary>
		public UnityEngine.Vector2 GetPivot() {
			UnityEngine.Vector2 result = UnityEngine.Vector2.zero;
			if (pivot_x != null) {
				result.x = float.Parse (pivot_x, CultureInfo.InvariantCulture);
			}
			if (pivot_y != null) {
				result.y = float.Parse (pivot_y, CultureInfo.InvariantCulture);
			}
			return result;
		}
	}


	public class TMXLayer {
		public int[] data;
		public int height;
		public string name;
		public TMXObject[] objects;
		public float opacity;
		public TMXLayerType type;
		public bool visible;
		public int width;
		public int x;
		public int y;

		public int GetTile(int tx, int ty) {
			// Row 0 of data is the top row while ty 0 is the bottom: with height 10 and width 8,
			// (2, 0) reads index 2 + 9 * 8 = 74.
			return data [tx + ((height - ty - 1) * width)];
		}

		public TMXObject FindObject(string name) {
			foreach (TMXObject o in objects) {
				if (o.name == name) {
					return o;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns an empty list, not null, when nothing matches.
		/// </summary>
		public List<TMXObject> FindObjectsOfType(string type) {
			List<TMXObject> result = new List<TMXObject> (objects.Length);
			foreach (TMXObject o in objects) {
				if (o.type == type) {
					result.Add (o);
				}
			}
			return result;
		}

	}

	public class CustomTileProperties {
		public string spawn;
		public string type;
	}

	public class TMXTileset {
		public int firstgid;
		public string image;
		public int imageheight;
		public int imagewidth;
		public int margin;
		public string name;
		public int spacing;
		public int tileheight;
		public Dictionary<string, CustomTileProperties> tileproperties;
		public int tilewidth;
	}

	public class TMXMapData {
		public int height;
		public TMXLayer[] layers;
		public string name;
		public Dictionary<string, string> properties;
		public int tileheight;
		public TMXTileset[] tilesets;
		public int tilewidth;
		public int version;
		public int width;

		public TMXLayer FindLayer(string name) {
			foreach( TMXLayer layer in layers) {
				if (layer.name == name) {
					return layer;
				}
			}
			return null;
		}
	}


}
