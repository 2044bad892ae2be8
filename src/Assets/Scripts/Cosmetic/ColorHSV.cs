/*
 * Implicit conversions let a Color and a ColorHSV be assigned to each other, using the six-sector
 * hexcone model. Hue is a fraction of a full turn, so 0 and 1 are the same red.
 */
using UnityEngine;

//hue, saturation, value (0..1) and alpha; converts to and from Color
public struct ColorHSV
{
    public float h, s, v, a;

    public ColorHSV(float h, float s, float v, float a)
    {
        this.h = h;
        this.s = s;
        this.v = v;
        this.a = a;
    }

    public static implicit operator ColorHSV(Color c)
    {
        float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
        float delta = max - Mathf.Min(c.r, Mathf.Min(c.g, c.b));
        // Hue is first found in sixths of a turn. A red maximum gives -1..1, a green one 1..3 and
        // a blue one 3..5; grey (delta 0) takes hue 0.
        float hue = delta == 0 ? 0 : max == c.r ? (c.g - c.b) / delta : max == c.g ? (c.b - c.r) / delta + 2 : (c.r - c.g) / delta + 4;
        // Adding 1 before % 1 brings negative hues into 0..1. For magenta (1, 0, 1), red counts as
        // the maximum, so hue = -1, and (-1/6 + 1) % 1 = 5/6.
        return new ColorHSV((hue / 6 + 1) % 1, max == 0 ? 0 : delta / max, max, c.a);
    }

    public static implicit operator Color(ColorHSV c)
    {
        // Only the fractional part of h is used, so 1.25 and -0.75 both become 0.25, giving h6 =
        // 1.5, sector 1 and f = 0.5.
        float h6 = (c.h - Mathf.Floor(c.h)) * 6;
        // The % 6 folds a rounded h6 of exactly 6 back to sector 0.
        int sector = (int)h6 % 6;
        float f = h6 - (int)h6;
        float p = c.v * (1 - c.s), q = c.v * (1 - c.s * f), t = c.v * (1 - c.s * (1 - f));
        switch (sector)
        {
            case 0: return new Color(c.v, t, p, c.a);
            case 1: return new Color(q, c.v, p, c.a);
            case 2: return new Color(p, c.v, t, c.a);
            case 3: return new Color(p, q, c.v, c.a);
            case 4: return new Color(t, p, c.v, c.a);
            default: return new Color(c.v, p, q, c.a);
        }
    }
}
