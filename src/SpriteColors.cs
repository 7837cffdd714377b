/*
 * Gives each sprite's average artwork colour, caching results in a static dictionary keyed by
 * sprite. The first request blits the sprite's region into a small temporary render texture and
 * reads it back. It then averages the pixels with alpha as the weight, using the mean alpha as
 * opacity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// What a sprite's artwork averages out to, for controls that cannot keep the
    /// artwork and still have their own words over it.
    /// </summary>
    internal static class SpriteColors
    {
        /// <summary>
        /// The blit shrinks the region to 16 by 16, which is 256 samples.
        /// </summary>
        private const int SampleSize = 16;

        /// <summary>
        /// Never cleared, so each sprite is measured at most once per session.
        /// </summary>
        private static readonly Dictionary<Sprite, Color> Averages = new Dictionary<Sprite, Color>();

        /// <summary>
        /// The artwork's average colour, each pixel weighted by its own alpha, with the
        /// average alpha as opacity. Measured once per sprite.
        /// </summary>
        public static Color Average(Sprite sprite)
        {
            if (!sprite)
            {
                // A null sprite gives white and is not cached.
                return Color.white;
            }

            if (Averages.TryGetValue(sprite, out var cached))
            {
                return cached;
            }

            var result = Measure(sprite);
            Averages[sprite] = result;
            return result;
        }

        private static Color Measure(Sprite sprite)
        {
            var texture = sprite.texture;

            Rect region;
            try
            {
                region = sprite.textureRect;
            }
            catch (System.Exception)
            {
                // If textureRect throws, the whole texture is sampled instead.
                region = new Rect(0, 0, texture.width, texture.height);
            }

            var staging = RenderTexture.GetTemporary(SampleSize, SampleSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            var previous = RenderTexture.active;
            var pixels = new Texture2D(SampleSize, SampleSize, TextureFormat.RGBA32, false);
            try
            {
                // Scale and offset in UV terms select only the sprite's region.
                Graphics.Blit(texture, staging,
                    new Vector2(region.width / texture.width, region.height / texture.height),
                    new Vector2(region.x / texture.width, region.y / texture.height));

                // ReadPixels reads from the active render texture. The previous one is restored in
                // finally.
                RenderTexture.active = staging;
                pixels.ReadPixels(new Rect(0, 0, SampleSize, SampleSize), 0, 0);
                pixels.Apply(false);

                var samples = pixels.GetPixels32();

                float r = 0, g = 0, b = 0, coverage = 0;
                foreach (var p in samples)
                {
                    var a = p.a / 255f;
                    r += p.r / 255f * a;
                    g += p.g / 255f * a;
                    b += p.b / 255f * a;
                    coverage += a;
                }

                // A fully transparent region gives white.
                if (coverage <= 0)
                {
                    return Color.white;
                }

                // Example: half the samples opaque red and half fully transparent give pure red at
                // alpha 0.5.
                return new Color(r / coverage, g / coverage, b / coverage, coverage / samples.Length);
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(staging);
                Object.Destroy(pixels);
            }
        }
    }
}
