using UnityEngine;

public class HSVColor
{
    /// <summary>
    ///     Converts an HSV values to RGB - with some caveats.
    ///     h: 0 - 360
    ///     s: 0 - 1
    ///     v: 0 - 1
    /// </summary>
    /// <param name="h">Hue</param>
    /// <param name="s">Saturation</param>
    /// <param name="v">Value</param>
    /// <returns>A color equivalent to the HSV value</returns>
    public static Color HSVToRGB(float h, float s, float v)
    {
        // Zero saturation gives a gray with every channel at v.
        if (s == 0f)
        {
            return new Color(v, v, v, 1f);
        }
        h /= 60f;
        var i = Mathf.FloorToInt(h);
        var f = h - i;
        var x = v*(1 - s);
        var y = v*(1 - s*f);
        var z = v*(1 - s*(1 - f));
        // For h 90, s 1, v 1 the sector is 1 and f is 0.5, giving (0.5, 1, 0).
        switch (i)
        {
            case 0:
            // An h of exactly 360 gives sector 6, treated as sector 0.
            case 6:
                return new Color(v, z, x, 1f);
            case 1:
                return new Color(y, v, x, 1f);
            case 2:
                return new Color(x, v, z, 1f);
            case 3:
                return new Color(x, y, v, 1f);
            case 4:
                return new Color(z, x, v, 1f);
            default:
                return new Color(v, x, y, 1f);
        }
    }
}
