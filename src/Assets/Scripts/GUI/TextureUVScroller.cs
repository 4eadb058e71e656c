/*
 * Scrolls a texture's UV rectangle and cycles its alpha along a curve every frame.
 */
using UnityEngine;

public class TextureUVScroller : MonoBehaviour
{
    [Header("Scrolling")]
    public UITexture ToScroll;

    public Vector2 Speed;

    [Header("Alpha")]
    public AnimationCurve AlphaCurve;

    public float AlphaSpeed;

    float _alphaTime;

    void Update()
    {
        UpdateScroll();
        UpdateAlpha();
    }

    void UpdateScroll()
    {
        var uv = ToScroll.uvRect;
        // Speed gives the seconds per full pass: a Speed.x of 4 adds 0.25 per second and wraps
        // after 4 seconds. A value of 0 stops that axis and a negative value reverses it.
        if (Speed.x != 0f)
            uv.x += 1f / Speed.x * Time.deltaTime;
        uv.x = Mathf.Repeat(uv.x, 1f);
        if (Speed.y != 0f)
            uv.y += 1f / Speed.y * Time.deltaTime;
        uv.y = Mathf.Repeat(uv.y, 1f);
        ToScroll.uvRect = uv;
    }

    void UpdateAlpha()
    {
        // AlphaSpeed likewise gives the seconds for one pass through the curve's 0 to 1 range,
        // which then repeats from 0.
        _alphaTime += 1f / AlphaSpeed * Time.deltaTime;
        _alphaTime = Mathf.Repeat(_alphaTime, 1f);
        float alpha = AlphaCurve.Evaluate(_alphaTime);

        var col = ToScroll.color;
        col.a = alpha;
        ToScroll.color = col;
    }
}
