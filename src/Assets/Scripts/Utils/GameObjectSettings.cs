/*
 * Keeps its GameObject alive across scene loads when DontDestroy is set.
 */
using UnityEngine;

namespace Alsatix.Monocles {
	public class GameObjectSettings : MonoBehaviour {
		public bool DontDestroy;

		void Start() {
			if(DontDestroy) {
				GameObject.DontDestroyOnLoad(this.gameObject);
			}
		}
	}
}
