/*
 * Shows or hides the loading screen root and, in both cases, starts the transition-in of the
 * CameraIrisEffect on the object tagged "iris".
 */
using UnityEngine;

using BetterTags;

namespace Alsatix.Monocles
{
	public class LoadingScreen : MonoBehaviour
	{
		public GameObject Root;
		
		public void SetVisible( bool isVisible )
		{
			Root.SetActive(isVisible);
			
			CameraIrisEffect effect = TagSystem
						.GameObjectForTag("iris")
						.GetComponent<CameraIrisEffect>();
			
			effect.TransitionIn();
		}
	}
}
