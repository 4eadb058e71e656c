/*
 * Plays the assigned particle system on start and destroys the whole GameObject once the system's
 * duration has elapsed.
 */
using UnityEngine;


namespace Alsatix.Monocles {
	public class AutoDestructParticles : MonoBehaviour {

		public ParticleSystem Particles;
		
		private void Start () {
			Particles.Play();
			Destroy(gameObject, Particles.duration);
		}

	}
}
