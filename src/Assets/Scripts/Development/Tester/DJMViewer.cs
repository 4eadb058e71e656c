/*
 * Draws a player's DijkstraMap as a point-filtered texture on this object's renderer. SetPlayer
 * must be called first: it sizes the texture and the colors buffer to the map and stretches the
 * quad to the map's aspect ratio. Each frame, Update hides the renderer when there is no player or
 * when this is a networked client. Otherwise it redraws only when the map's ChangedFlag is set,
 * and clears that flag after uploading the pixels.
 */
using UnityEngine;
using Alsatix.Monocles;
using Alsatix.Networking;

public class DJMViewer : MonoBehaviour
{
	Texture2D tex;
	/// <summary>
	/// One entry per map cell in row-major order; the Set helpers fill it and SetPixels32 uploads
	/// it in one call.
	/// </summary>
	Color32[] colors;

	Player player;

	// Update is called once per frame
	void Update () {
		if (player != null) {
			if (NetworkManager.IsNetworkedGame && !NetworkManager.IsServer) {
				GetComponent<Renderer> ().enabled = false;
				return;
			}

			GetComponent<Renderer> ().enabled = true;

			UpdateForMap ();
		} else {
			GetComponent<Renderer> ().enabled = false;
		}
	}

	public void SetPlayer(Player p) {
		player = p;

		DijkstraMap map = p.PathingMap;
		tex = new Texture2D (map.GetWidth (), map.GetHeight (), TextureFormat.ARGB32, false);
		tex.filterMode = FilterMode.Point;
		tex.anisoLevel = 0;
		tex.wrapMode = TextureWrapMode.Clamp;

		colors = new Color32[map.GetWidth () * map.GetHeight ()];

		GetComponent<Renderer> ().material.mainTexture = tex;

		// Only x is scaled by width over height, so a 40-by-20 map gives aspect 2 and a 0.8 by 0.4
		// quad.
		float aspect = ((float)map.GetWidth() / map.GetHeight());

		Vector3 scale = new Vector3 (0.4f, 0.4f, 1.0f);
		scale.x *= aspect;
		transform.localScale = scale;
	}

	void ClearMap() {
		if (colors == null)
			return;

		for (int i = 0; i < colors.Length; i++) {
			colors [i].r = 0;
			colors [i].g = 0;
			colors [i].b = 0;
			colors [i].a = 255;
		}

		tex.SetPixels32 (colors);
		tex.Apply ();
	}

	void UpdateForMap() {
		DijkstraMap map = player.PathingMap;

		if (!map.ChangedFlag)
			return;
		
		int width = map.GetWidth ();
		int height = map.GetHeight ();

		for (int y = 0; y < height; y++) {
			// yw starts at the row's first index and goes up by one per column, so it always
			// equals y * width + x.
			int yw = y * width;
			for (int x = 0; x < width; x++) {
				float value = map.GetWeight (x, y);

				if (value == 0) {
					colors [yw].r = 255;
					colors [yw].g = 0;
					colors [yw].b = 255;
					colors [yw].a = 255;
				} else if (value == -1) {
					SetWall (yw);
				} else if (value > 255) {
					SetClear (yw);
				} else {
					// Weights from 1 to 255 fade from green toward red. Weight 10 gives v = 205,
					// which is red 50 and green 205. Weight 51 or more gives v = 0, which is pure
					// red.
					float v = Mathf.Max (0, 255 - value * 5);
					SetColor (yw, (byte)v);
				}

				yw++;
			}
		}

		tex.SetPixels32 (colors);
		tex.Apply ();

		map.ChangedFlag = false;
	}

	void SetWall(int idx) {
		colors [idx].r = 0;
		colors [idx].g = 0;
		colors [idx].b = 64;
		colors [idx].a = 128;
	}

	void SetClear(int idx) {
		colors [idx].r = 0;
		colors [idx].g = 0;
		colors [idx].b = 0;
		colors [idx].a = 255;
	}

	void SetColor(int idx, byte val) {
		colors [idx].r = (byte)(255 - val);
		colors [idx].g = val;
		colors [idx].b = 0;
		colors [idx].a = 255;
	}
}
