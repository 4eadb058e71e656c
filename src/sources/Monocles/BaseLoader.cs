/*
 * Holds the shared loading code for mod data. FindAndLoadResources reads an optional "resources"
 * object and passes each known key (sprites, animations, textures, behavior trees and sound
 * effects, in that order) to a loader. Each loader resolves file names against the given directory
 * and registers the results in the sprite, texture or entry catalogs. Animations are only queued
 * here as references, to be built later by AnimationCatalog.CreateAnimations. The remaining
 * helpers turn TinyJSON variants into arrays, enums and positions, and read a JSON file into a
 * variant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Auditory;
using Powers;

using TinyJSON;

using UnityEngine;

namespace Alsatix.Monocles
{
	public class BaseLoader
	{
		public static void FindAndLoadResources (Variant jo, string baseModName, string path)
		{
			var part = jo as ProxyObject;


			Variant variantResources;
			if (part.TryGetValue ("resources", out variantResources)) {
				LoadResources (variantResources, baseModName, path);
			}
		}

		/// <summary>
		/// Every key is optional: absent keys are skipped and unknown keys are ignored.
		/// </summary>
		protected static void LoadResources (Variant v, string baseModName, string path)
		{
			var obj = v as ProxyObject;
			Variant variantResource;
			if (obj.TryGetValue ("sprites", out variantResource)) {
				LoadSprites (variantResource, baseModName, path);
			}

			if (obj.TryGetValue ("animations", out variantResource)) {
				LoadAnimations (variantResource, baseModName, path);
			}

			if (obj.TryGetValue ("textures", out variantResource)) {
				LoadTextures (variantResource, baseModName, path);
			}

			if (obj.TryGetValue ("behavior_trees", out variantResource)) {
				LoadBehaviorTrees (variantResource, baseModName, path);
			}

			if (obj.TryGetValue ("sfx", out variantResource)) {
				LoadSoundEffects (variantResource, baseModName, path);
			}
		}

		protected static void LoadSoundEffects (Variant v, string baseModName, string path)
		{
			var list = v as ProxyArray;
			foreach (Variant variantFile in list) {
				var file = (string)variantFile;
				var filePath = Path.Combine (path, file);
				var root = ReadJsonFile (filePath);
                SoundEffect soundEffect = root.Make<SoundEffect>();
				soundEffect.source = filePath;
				// Clips load through the shared SoundEffectLoader.LoadedClips collection, with
				// paths relative to the mod directory.
				soundEffect.LoadSounds (path, SoundEffectLoader.LoadedClips); 
				Catalog<SoundEffect>.Add (soundEffect);
			}
		}

		protected static void LoadBehaviorTrees (Variant v, string baseModName, string path)
		{
			var list = v as ProxyArray;
			foreach (Variant variantFile in list) {
				var file = (string)variantFile;
				var filePath = Path.Combine (path, file);
				var treeJson = File.ReadAllText (filePath);
				var root = JSON.Load (treeJson);
				var tree = root.Make<BehaviorTree> ();
				tree.source = filePath;
				// The base mod name is prefixed so trees from different mods get distinct catalog
				// keys: mod "core" with tree "bat" becomes "core-bat".
				tree.name = string.Format ("{0}-{1}", baseModName, tree.name);
				Catalog<BehaviorTree>.Add (tree);
			}
		}

		protected static void LoadSprites (Variant v, string baseModName, string path)
		{
			var list = v as ProxyArray;
			// Each element is an object with a "Sprite" file name and an optional "Pivot"; without
			// a pivot, the sprite is centred at (0.5, 0.5).
			foreach (ProxyObject prop in list) {
				var sprite = prop ["Sprite"].ToString ();
				Variant pivotVariant;
				var pivot = new Vector2(0.5f, 0.5f);
				if (prop.TryGetValue ("Pivot", out pivotVariant)) {
					pivot = pivotVariant.Make<Vector2> ();
				}

				SpriteCatalog.Instance.AddSprite (baseModName, Path.Combine (path, sprite), pivot);
			}
		}

		protected static void LoadTextures (Variant v, string baseModName, string path)
		{
			var list = v as ProxyArray;
			foreach (Variant prop in list) {
				var texture = prop.ToString ();
				TextureCatalog.Instance.AddTexture (baseModName, Path.Combine (path, texture));
			}
		}

		protected static void LoadAnimations (Variant v, string baseModName, string path)
		{
			var list = v as ProxyArray;
			foreach (Variant variant in list) {
				var anim = variant.Make<AnimationReference> ();
				// Uses the same base-mod prefix as behavior trees, so lookups must use the
				// prefixed name.
				anim.Name = string.Format ("{0}-{1}", baseModName, anim.Name);
				AnimationCatalog.AddReference (anim);
			}
		}

		protected static T [] ReadArray<T>(Variant v) where T : struct
		{
			var list = v.Make <List<T>>();
			return list.ToArray();
		}

		/// <summary>
		/// Returns default(T) with a warning when T isn't an enum; Enum.Parse matches names
		/// case-sensitively and throws on an unknown name.
		/// </summary>
		protected static T ReadEnumType<T>(Variant v)
		{
			var type = typeof(T);
			if (!type.IsEnum) {
				Debug.LogWarning (type + " is not an enum");
				return default(T);
			}

			return (T)(Enum.Parse (typeof(T), v.ToString ()));
		}


		/// <summary>
		/// Expects an array of at least three numbers, read as x, y and z; any extra elements are
		/// ignored.
		/// </summary>
		protected static Vector3 ReadPosition(Variant v)
		{
			Vector3 position;
			var node = v as ProxyArray;
			position.x = (float)node [0];
			position.y = (float)node [1];
			position.z = (float)node [2];
			return position;
		}

		protected static Variant ReadJsonFile (string file)
		{
			var json = File.ReadAllText (file);
			return JSON.Load (json);
		}
	}
}
