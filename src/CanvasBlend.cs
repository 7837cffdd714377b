using UnityEngine;

namespace SevenUI
{
    using UnityEngine.UI;

    // Adjusts a translucent tint's alpha so that, blended in linear color space, it matches
    // the luminance it would have over the given backdrop.
    internal static class CanvasBlend
    {
        public static Color HeaderStrip => Over(Palette.HeaderStrip, ScoreboardStyler.CanvasBoard);

        public static Color Over(Color tint, Color backdrop)
        {
            // Opaque or fully transparent tints, and gamma colour space, pass through unchanged.
            if (QualitySettings.activeColorSpace != ColorSpace.Linear || tint.a <= 0f || tint.a >= 1f) return tint;
            var opaque = new Color(tint.r, tint.g, tint.b, 1f);
            var lerped = Color.Lerp(backdrop, opaque, tint.a);
            var low = Luminance(backdrop.linear);
            var high = Luminance(opaque.linear);
            if (Mathf.Approximately(high, low)) return tint;
            // For example, backdrop 0.01, opaque 0.5 and lerped 0.2 give an alpha of 0.19 / 0.49 ≈
            // 0.39.
            var blend = Mathf.Clamp01((Luminance(lerped.linear) - low) / (high - low));
            return new Color(tint.r, tint.g, tint.b, blend);
        }

        static float Luminance(Color color)
        {
            return 0.2126f * color.r + 0.7152f * color.g + 0.0722f * color.b;
        }
    }
}
