/*
 * In-game settings panel: showing it reloads the video settings controls, and resuming saves the
 * settings before hiding it.
 */
namespace Alsatix.Monocles
{
    using UnityEngine;

    public class SettingsDialog : MonoBehaviour
    {
        public GameObject Root;

        public VideoSettings Video;

        public void OnResume()
        {
            GameSettings.Save();
            SetVisible(false);
        }

        public void OnShow()
        {
            SetVisible(true);
        }

        public void SetVisible(bool value)
        {
            Root.SetActive(value);

            // Runs on every show, so the resolution list is rebuilt each time.
            if (value)
            {
                Video.InitializeValues();
            }
        }
    }
}
