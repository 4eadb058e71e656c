using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Component that listens for the game quitting to clean up any left-over game state
    /// </summary>
	public class QuitListener : MonoBehaviour
	{
        /// <summary>
        /// Notification that the game is about to quit
        /// </summary>
		void OnApplicationQuit()
		{
            // Reset this so we load the appropriate scenes
            NetworkManager.InLevelLoad = true;
		}
	}
}
