/*
 * Shows or hides an interaction prompt together with its button indicator.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class InteractionDialog : MonoBehaviour
	{
		public GameObject Root;
		public GameObject ButtonIndicator;
		
		public void SetVisible( bool val )
		{
			Root.SetActive(val);
			ButtonIndicator.SetActive(val);
		}
	}
}
