using UnityEngine;

public class AudioSettings : MonoBehaviour
{
    // Needed references for settings
    public UISlider MasterVolume;

    /// <summary>
    /// Setup UI values when we start
    /// </summary>
    void Start()
    {
        // Slider starts at the stored value so the UI matches the setting.
        MasterVolume.value = GameSettings.MasterVolume;
    }

    /// <summary>
    /// Call when master volume is changed in UI
    /// </summary>
    public void OnVolumeChanged()
    {
        GameSettings.MasterVolume = MasterVolume.value;
        // Applied to AudioListener as well as stored, so the change is heard immediately.
        AudioListener.volume = MasterVolume.value;
    }
}
