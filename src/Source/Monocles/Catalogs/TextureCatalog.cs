using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class TextureCatalog
	{
		public static readonly TextureCatalog Instance = new TextureCatalog ();

		private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D> ();

		public void Clear()
		{
			_textures.Clear ();
		}

		public void AddTexture(string baseModName, string path)
		{
			var texture = LoadTexture (path);
			texture.name = string.Format ("{0}-{1}", baseModName, Path.GetFileNameWithoutExtension (path));
			_textures [texture.name] = texture;
		}

		public static Texture2D LoadTexture(string path)
		{
			var texture = new Texture2D (2, 2);
			texture.LoadImage (File.ReadAllBytes (path));
			texture.filterMode = FilterMode.Point;
			return texture;
		}
	}
}
