/*
 * Animates Light: intensity sweeps back and forth across IntensityRange at IntensitySpeed per
 * second, and once MinFlickerDelay has passed each frame may, with probability FlickerChance,
 * start a coroutine that switches the light's range to FlickerRange for FlickerTime seconds. While
 * a flicker runs, Update returns early, so the intensity sweep and the delay counter pause.
 */
using System.Collections;
using UnityEngine;

public class FlickerEffect : MonoBehaviour
{
    private bool _flickering;
    private bool _intensityFlipped;
    private float _sinceLastFlicker;
    public float FlickerChance;
    public float FlickerRange;
    public float FlickerTime;
    public Vector2 IntensityRange;
    public float IntensitySpeed;
    public Light Light;
    public float MinFlickerDelay;

    private void Start()
    {
        // Random start values put separate instances out of phase; Range(0, 2) on ints returns 0
        // or 1, so the starting direction is a coin flip.
        _sinceLastFlicker = Random.Range(0.0f, MinFlickerDelay);
        Light.intensity = Random.Range(IntensityRange.x, IntensityRange.y);
        _intensityFlipped = Random.Range(0, 2)%2 == 0;
    }

    private void Update()
    {
        if (_flickering)
        {
            return;
        }

        UpdateLightIntensity();

        // enforce the minimum time between flickering
        if (_sinceLastFlicker < MinFlickerDelay)
        {
            _sinceLastFlicker += Time.deltaTime;
            return;
        }

        // Checked once per frame, so the flicker rate depends on frame rate.
        if (Random.Range(0.0f, 1.0f) <= FlickerChance)
        {
            StartCoroutine(Flicker());
        }
    }

    private IEnumerator Flicker()
    {
        _flickering = true;
        var startRange = Light.range;
        Light.range = FlickerRange;
        // The delay counts from the start of a flicker but only advances after it ends, since
        // Update returns while flickering.
        _sinceLastFlicker = 0.0f;
        yield return new WaitForSeconds(FlickerTime);
        Light.range = startRange;
        _flickering = false;
    }

    private void UpdateLightIntensity()
    {
        var intensity = Light.intensity;
        if (!_intensityFlipped)
        {
            intensity += Time.deltaTime*IntensitySpeed;
            if (intensity >= IntensityRange.y)
            {
                intensity = IntensityRange.y;
                _intensityFlipped = true;
            }
        } else
        {
            intensity -= Time.deltaTime*IntensitySpeed;
            if (intensity <= IntensityRange.x)
            {
                intensity = IntensityRange.x;
                _intensityFlipped = false;
            }
        }
        Light.intensity = intensity;
    }
}
