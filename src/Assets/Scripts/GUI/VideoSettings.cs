/*
 * Connects the resolution list and the fullscreen toggle to the screen. InitializeValues loads the
 * current state into them and ApplyChanges sets the screen from them.
 */
namespace Alsatix.Monocles
{
    using UnityEngine;

    public class VideoSettings : MonoBehaviour
    {
        public ResolutionList Resolutions;

        public UIToggle FullscreenToggle;

        void Start()
        {
        }

        public void ApplyChanges()
        {
            Resolution res = Resolutions.GetSelectedResolution();
            bool fullscreen = FullscreenToggle.value;
            // With no selection, the resolution stays the current one, so only the fullscreen
            // setting changes.
            Screen.SetResolution(res.width, res.height, fullscreen, res.refreshRate);
        }


        public void InitializeValues()
        {
            Resolutions.PopulateList();
            FullscreenToggle.value = Screen.fullScreen;
        }
    }
}
