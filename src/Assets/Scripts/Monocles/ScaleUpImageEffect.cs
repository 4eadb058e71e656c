/*
 * Renders the camera into a point-filtered texture FixedHeight pixels tall, with width matching
 * the screen's aspect, then stretches it across the whole screen in OnGUI; OnDestroy releases the
 * texture. With a 1920×1080 screen and FixedHeight 270 the texture is 480×270.
 */
using UnityEngine;

public class ScaleUpImageEffect : MonoBehaviour
{
    public int _height;
    public RenderTexture _tex;
    public int _width;
    public int FixedHeight;

    // Use this for initialization
    private void Start()
    {
        _height = FixedHeight;
        _width = (int) (Screen.width*((float) _height/Screen.height));
        _tex = new RenderTexture(_width, _height, 32, RenderTextureFormat.ARGB32);
        _tex.filterMode = FilterMode.Point;
        _tex.anisoLevel = 0;
        GetComponent<Camera>().targetTexture = _tex;
    }

    private void OnDestroy()
    {
        Destroy(_tex);
    }

    private void OnGUI()
    {
        if (_tex)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _tex);
        }
    }
}
