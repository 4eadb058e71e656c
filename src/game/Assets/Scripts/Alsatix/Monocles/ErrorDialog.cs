using System;
using Alsatix.Networking;
using UnityEngine.SceneManagement;

namespace Alsatix.Monocles
{
    public class ErrorDialog : UnityEngine.MonoBehaviour
    {
        public UILabel Details;

        public void SetMessage(string txt)
        {
            Details.text = txt;
        }

        /// <summary>
        ///     Close the current error dialog by returning to the title
        /// </summary>
        public void OnClose()
        {
            // Set before LoadScene so the flag is in place when the title scene loads.
            NetworkManager.InLevelLoad = true;
            SceneManager.LoadScene("title_screen");
            // Unity defers Destroy to the end of the frame.
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
