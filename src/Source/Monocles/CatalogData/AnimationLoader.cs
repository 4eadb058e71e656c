/*
 * Collects animation descriptions during mod loading and builds the SpriteAnimation assets from
 * them in one later pass. AnimationReference and its frames are plain serializable data decoded
 * from JSON. Clear must run first, because it creates the reference list and empties the
 * SpriteAnimation catalog; AddReference then queues entries, and CreateAnimations turns each
 * queued reference into a registered SpriteAnimation.
 */
using System;
using System.Collections.Generic;

using TinyJSON;

using UnityEngine;

namespace Alsatix.Monocles
{
	[Serializable]
	public class AnimationFrameReference
	{
		public float Duration;
		public string Message;
		public string SFX;
		public string SpriteName;
	}


	[Serializable]
	public class AnimationReference
	{
		public List<AnimationFrameReference> Frames;
		public string MaterialName;
		public string Name;
		public bool RandomizeStartingFrame;
		public SpriteAnimationType Type;
	}

	public class AnimationCatalog
	{
		private static List<AnimationReference> _references;

		public static void Clear()
		{
			_references = new List<AnimationReference>();
			Catalog<SpriteAnimation>.Clear();
		}

		public static void AddReference(AnimationReference toAdd)
		{
			_references.Add (toAdd);
		}

		/// <summary>
		/// Queued references stay in the list after this runs, so a second call builds them again
		/// and, through the catalog, replaces the same-named animations.
		/// </summary>
		public static void CreateAnimations()
		{
			Debug.Log ("Creating " + _references.Count + " animations");
			var startTime = System.DateTime.Now;

			foreach (var reference in _references) {
				var anim = ScriptableObject.CreateInstance<SpriteAnimation> ();
				anim.LoadInfo (reference);
				Catalog<SpriteAnimation>.Add (anim);
			}

			var endTime = System.DateTime.Now;
			var duration = endTime - startTime;
			Debug.LogFormat ("Time spent creating animations: {0}", duration);
		}
	}

}
