using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class SpriteCatalog
	{
		public static readonly SpriteCatalog Instance = new SpriteCatalog ();

		private readonly List<SpriteReference> _references = new List<SpriteReference> ();
		public readonly Dictionary<string, Sprite> CreatedSprites = new Dictionary<string, Sprite> ();

		public void Clear()
		{
			_references.Clear ();
			CreatedSprites.Clear ();
		}

		public void AddSprite(string baseModName, string path, Vector2 pivot)
		{
			_references.Add (new SpriteReference (baseModName, path, pivot));
		}

		public void Bake()
		{
			foreach (var reference in _references) {
				var texture = TextureCatalog.LoadTexture (reference.ImagePath);
				reference.Sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), reference.Pivot);
				reference.Sprite.name = reference.GetQualifiedName ();
				CreatedSprites [reference.GetQualifiedName ()] = reference.Sprite;
			}
			_references.Clear ();
		}

		public Sprite GetSprite(string name)
		{
			Sprite sprite;
			if (name == null || !CreatedSprites.TryGetValue (name, out sprite)) {
				return null;
			}
			return sprite;
		}
	}
}
