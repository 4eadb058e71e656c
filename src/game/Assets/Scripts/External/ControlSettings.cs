using UnityEngine;

public class ControlSettings : MonoBehaviour
{
    // Needed references for settings
    public UISlider ScreenshakeSlider;
    public UISlider VibrationSlider;
    
    /// <summary>
    /// Setup UI values when we start
    /// </summary>
    void Start()
    {
        // Sliders load the stored values; the handlers below only store new values and apply
        // nothing here.
        ScreenshakeSlider.value = GameSettings.ScreenShake;
        VibrationSlider.value = GameSettings.Vibration;
    }

    /// <summary>
    /// Call when master screenshake is changed in UI
    /// </summary>
    public void OnScreenshakeChanged()
    {
        GameSettings.ScreenShake = ScreenshakeSlider.value;
    }

    /// <summary>
    /// Call when master vibration is changed in UI
    /// </summary>
    public void OnVibrationChanged()
    {
        GameSettings.Vibration = VibrationSlider.value;
    }
}
