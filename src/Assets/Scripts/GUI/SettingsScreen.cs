/*
 * Settings scene controller: it fills the video settings controls at start, and the back button
 * saves the settings before loading the title screen.
 */
namespace Alsatix.Monocles
{
    using Alsatix.Networking;

    using UnityEngine;

    public class SettingsScreen : MonoBehaviour
    {
        public VideoSettings Video;

        public GameObject InputPrefab;

        void Start()
        {
            //initialize the UI lists
            Video.InitializeValues();
        }

        public void OnBackButton()
        {
            GameSettings.Save();
            NetworkManager.LoadLevel("title_screen");
        }
    }
}
