using System.Collections.Generic;
using UnityEngine;
using Powers;
using Alsatix.Networking;

namespace Alsatix.Monocles { 
	/// <summary>
	/// <para>Serves as an action to "start the creation of the beam". The beam is created for
	/// the parent and stored in context under BeamName. If a beam is already stored under that
	/// name, the node succeeds without creating another one.</para>
	/// </summary>
	public class CreateBeam : Node {
		/// <summary>
		/// <para>Indicates if we should animate a beam or create it as a single image.</para>
		/// </summary>
		public bool Animated;

		/// <summary>
		/// <para>The name of the .json file that has the animations of what the beam should look like.
		/// It should contain three named animations, one for the start, one for the looping body, and
		/// one for the end of the beam.</para>
		/// </summary>
		public string BeamAsset;

		/// <summary>
		/// <para>The amount of damage that the beam should do if it hits a valid target.</para>
		/// </summary>
		public int BeamDamage;

		/// <summary>
		/// <para>The sprite that should be used to show the end of the beam when in static
		/// mode.</para>
		/// </summary>
		public string BeamEndCapAsset;

		/// <summary>
		/// <para>The name of the particle effect that should be played when the beam is in its static
		/// mode.</para>
		/// </summary>
		public string BeamEndParticles;

		/// <summary>
		/// <para>The name to give to the beam once it's created.</para>
		/// </summary>
		public string BeamName;

		/// <summary>
		/// <para>The sprite that should be used to show the origin of the beam when in static
		/// mode.</para>
		/// </summary>
		public string BeamStartCapAsset;

        /// <summary>
        /// <para>The sounds effect that the beam should play when it is first initiated.</para>
        /// </summary>
        public string BeamSFX;

		/// <summary>
		/// <para>The maximum length the beam should target.</para>
		/// </summary>
		public float MaxBeamLength;

		/// <summary>
		/// <para>The name of the parent creating the beam.</para>
		/// </summary>
		public string ParentName;

		/// <summary>
		/// <para>The tags that the beam should hit.</para>
		/// </summary>
		public List<string> TagsToHit;

		/// <summary>
		/// <para>The x offset from the parent we should spawn/emit the beam from.</para>
		/// </summary>
		public float XOffset;

		/// <summary>
		/// <para>The y offset from the parent we should spawn/emit the beam from.</para>
		/// </summary>
		public float YOffset;

		/// <summary>
		/// TagsToHit gets a new list, so each clone owns its own copy of the tags.
		/// </summary>
		public override Node Clone() {
			return new CreateBeam { 
				Animated = Animated,
				ParentName = ParentName,
				BeamName = BeamName,
				BeamAsset = BeamAsset,
				BeamStartCapAsset = BeamStartCapAsset,
				BeamEndCapAsset = BeamEndCapAsset,
				BeamEndParticles = BeamEndParticles,
                BeamDamage = BeamDamage,
				MaxBeamLength = MaxBeamLength,
				TagsToHit = new List<string>(TagsToHit),
				XOffset = XOffset,
                YOffset = YOffset,
                BeamSFX = BeamSFX
			};
		}
		
		/// <summary>
		/// The node succeeds on its first tick either way. At most one beam is created per BeamName
		/// key in this context, and later CreateBeam nodes with the same name reuse it.
		/// </summary>
		public override ReturnState Tick(Context c) {
			if (_finished) {
				return _finalState;
			}

			// Any existing entry under BeamName, whatever it holds, stops a second beam from being
			// created.
			if (c.HasValue(BeamName)) {
				return SetFinalState(ReturnState.Success);
			}

			var beam = CreateBeamObject(c);
			c.Set(BeamName, beam);
			return SetFinalState(ReturnState.Success);
		}

		/// <summary>
		/// Spawns the beam, then attaches it to the parent by UniqueTag. It then builds its visuals
		/// from the asset settings and offsets. Last, it moves it onto the parent's layer and gives
		/// it the hit tags, owner and damage.
		/// </summary>
		private Beam CreateBeamObject(Context c) {
			var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            GameObject go = null;
            var beamPrefab = NetworkManager.FindPrefab("BeamPrefab");

            // Networked games spawn through NetworkManager. Otherwise the prefab is instantiated
            // locally at the world origin with no rotation, and CallCreateBeam places it from the
            // parent offsets.
            if (NetworkManager.IsNetworkedGame) {
                go = NetworkManager.Instantiate(beamPrefab);
            } else {
			    go = GameObject.Instantiate(beamPrefab, Vector3.zero, Quaternion.identity);
            }
			var beam = go.GetComponent<Beam>();
			beam.CallSetParent(parent.UniqueTag);
			beam.CallCreateBeam(Animated, BeamAsset, BeamStartCapAsset, BeamEndCapAsset, BeamEndParticles,
				XOffset, YOffset, MaxBeamLength, BeamSFX); 
			beam.CallSetLayerRecursively(parent.gameObject.layer);
			beam.TagsToHit = TagsToHit;
            beam.Owner = parent;
            beam.BeamDamage = BeamDamage;
			return beam;
		}
	}
}
