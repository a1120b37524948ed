// Stand-in for the game engine's types that the plugin uses: no registry serves the engine, so
// this holds only what the plugin calls. The frame loop is the host's: it sets
// Time.unscaledDeltaTime before each Update.
using System;

namespace UnityEngine
{
    // The engine's component base; the loader's plugin base derives from it.
    public class MonoBehaviour
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static bool operator ==(Color x, Color y) =>
            x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;

        public static bool operator !=(Color x, Color y) => !(x == y);

        // t is clamped to 0..1, so the result always lies between the two colors.
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t,
                x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        // Hue, saturation and value, each 0..1.
        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b));
            float delta = max - Math.Min(c.r, Math.Min(c.g, c.b));
            v = max;
            s = max > 0f ? delta / max : 0f;
            if (delta <= 0f) h = 0f;
            else if (max == c.r) h = (c.g - c.b) / delta;
            else if (max == c.g) h = 2f + (c.b - c.r) / delta;
            else h = 4f + (c.r - c.g) / delta;
            h /= 6f;
            if (h < 0f) h += 1f;
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            float sector = (h - MathF.Floor(h)) * 6f;
            int i = (int)sector % 6;
            float f = sector - (int)sector;
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }
    }

    public static class Mathf
    {
        public static float Max(float x, float y) => Math.Max(x, y);
        public static int Min(int x, int y) => Math.Min(x, y);
    }

    public static class Time
    {
        // Seconds since the last frame, whatever the game's time scale; set by the host's frame loop.
        public static float unscaledDeltaTime { get; set; }
    }
}
