/*
 * Builds the flat UI sprites on first read and caches each in a static field, making a new one
 * when the cached sprite is null or destroyed. White and BarrierFill wrap Unity's built-in white
 * texture; the rest paint small textures pixel by pixel and then call Apply, which uploads them
 * and drops the readable copy. Outline, Rounded and TopStrip carry sprite borders so a sliced
 * image keeps their edges at a fixed size while the middle stretches. LunarCoin is drawn from
 * signed distances, and the three hatch sprites all come from MakeHatch with different names and
 * colors.
 */
using UnityEngine;

namespace SevenUI;

internal static class FlatSprite
{
    /// <summary>
    /// With a 2-pixel border on each side, the 8-pixel texture leaves a clear middle 4 pixels wide.
    /// </summary>
    private const int OutlineTextureSize = 8;
    private const int OutlineBorder = 2;
    private const float PixelsPerUnit = 100f;

    // The Lunar Coin's shape, in the units of its 16-unit grid: a ring and a crescent inside it.
    private const int CoinTextureSize = 64;
    private const float CoinGrid = 16f;
    private const float CoinMiddle = CoinGrid / 2f;
    private const float CoinRingRadius = 6.6f;
    private const float CoinRingHalfWidth = 0.8f;
    private const float CrescentRadius = 3.9f;
    private const float CrescentBiteX = 9.9f;
    private const float CrescentBiteY = 9.6f;
    private const float CrescentBiteRadius = 3.3f;

    // the corner radius of the rounded sprite, in pixels
    public const int RoundedRadius = 6;
    /// <summary>
    /// Twice the radius plus a 2-pixel middle, which is the part the slicing stretches.
    /// </summary>
    private const int RoundedTextureSize = 14;
    private const int TopStripTextureHeight = 8;
    private const int TopStripHeight = 6;
    private const int HatchTextureSize = 10;

    private static Sprite white, barrierFill, hatch, protectionHatch, tintedProtectionHatch;
    public const string ProtectionHatchName = "SevenUIProtectionHatch";
    public const string TintedProtectionHatchName = "SevenUIProtectionHatchTinted";

    private static Sprite outline, topStrip, rounded, lunarCoin;

    public static Sprite White
    {
        get
        {
            if (white) return white;
            var texture = Texture2D.whiteTexture;
            white = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            white.name = "SevenUIFlat";
            return white;
        }
    }

    /// <summary>
    /// A separate sprite on the same white texture as White, so the two differ only by name.
    /// </summary>
    public static Sprite BarrierFill
    {
        get
        {
            if (barrierFill) return barrierFill;
            var texture = Texture2D.whiteTexture;
            barrierFill = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            barrierFill.name = "SevenUIBarrierFill";
            return barrierFill;
        }
    }

    // a two pixel outline at the fixed border widths; the texture is deliberately tiny, because
    // the content in the middle stretches and only the border stays the same size
    public static Sprite Outline
    {
        get
        {
            if (outline) return outline;
            var texture = new Texture2D(OutlineTextureSize, OutlineTextureSize, TextureFormat.RGBA32, false)
            {
                name = "SevenUIOutline",
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            for (var row = 0; row < OutlineTextureSize; row++)
            {
                for (var column = 0; column < OutlineTextureSize; column++)
                {
                    // Row and column 0 are the bottom-left pixel, so these tests mark the two
                    // outermost pixels on every side.
                    var onBorder = column < OutlineBorder || row < OutlineBorder
                                   || column >= OutlineTextureSize - OutlineBorder
                                   || row >= OutlineTextureSize - OutlineBorder;
                    texture.SetPixel(column, row, onBorder ? Color.white : Color.clear);
                }
            }
            texture.Apply(false, true);
            // The border vector is left, bottom, right, top in pixels and matches the painted
            // frame, so slicing never stretches the white edge.
            outline = Sprite.Create(texture, new Rect(0f, 0f, OutlineTextureSize, OutlineTextureSize),
                new Vector2(0.5f, 0.5f), PixelsPerUnit, 0u, SpriteMeshType.FullRect,
                new Vector4(OutlineBorder, OutlineBorder, OutlineBorder, OutlineBorder));
            outline.name = "SevenUIOutline";
            return outline;
        }
    }

    // a rounded rectangle, sliced so the corners keep their radius as the rectangle stretches
    public static Sprite Rounded
    {
        get
        {
            if (rounded) return rounded;
            var size = RoundedTextureSize;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "SevenUIRounded",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            // edge is where the right and top arcs begin; pixel centers between 6 and edge lie in
            // no corner.
            var edge = size - RoundedRadius;
            for (var row = 0; row < size; row++)
            {
                for (var column = 0; column < size; column++)
                {
                    var x = column + 0.5f;
                    var y = row + 0.5f;
                    // dx and dy measure how far a pixel center lies outside the central square
                    // from 6 to 8, and coverage ends half a pixel past radius 6. The corner pixel
                    // at (0.5, 0.5) is 7.78 away and clear; the one at (0.5, 7.5) is 5.5 away and
                    // fully covered.
                    var dx = Mathf.Max(RoundedRadius - x, x - edge, 0f);
                    var dy = Mathf.Max(RoundedRadius - y, y - edge, 0f);
                    var coverage = Mathf.Clamp01(RoundedRadius + 0.5f - Mathf.Sqrt(dx * dx + dy * dy));
                    texture.SetPixel(column, row, new Color(1f, 1f, 1f, coverage));
                }
            }
            texture.Apply(false, true);
            rounded = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f),
                PixelsPerUnit, 0u, SpriteMeshType.FullRect,
                new Vector4(RoundedRadius, RoundedRadius, RoundedRadius, RoundedRadius));
            rounded.name = "SevenUIRounded";
            return rounded;
        }
    }

    public static Sprite LunarCoin
    {
        get
        {
            if (lunarCoin) return lunarCoin;

            var texture = new Texture2D(CoinTextureSize, CoinTextureSize, TextureFormat.RGBA32, true)
            {
                name = "SevenUILunarCoin",
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            // Four pixels per coin unit; rows count up from the bottom, so the bite center sits
            // above and to the right of the middle.
            var pixelsPerCoinUnit = CoinTextureSize / CoinGrid;
            for (var row = 0; row < CoinTextureSize; row++)
            {
                for (var column = 0; column < CoinTextureSize; column++)
                {
                    var x = (column + 0.5f) / pixelsPerCoinUnit;
                    var y = (row + 0.5f) / pixelsPerCoinUnit;
                    var radius = Distance(x, y, CoinMiddle, CoinMiddle);
                    // Negative within 0.8 of radius 6.6, which is a band from 5.8 to 7.4.
                    var ring = Mathf.Abs(radius - CoinRingRadius) - CoinRingHalfWidth;
                    // Inside the inner disc and outside the bite disc. The bite reaches the
                    // middle: (8, 8) is 2.48 from the bite center, giving 0.82 and a clear pixel,
                    // while (6, 6) gives -1.07 and is filled.
                    var crescent = Mathf.Max(
                        radius - CrescentRadius,
                        CrescentBiteRadius - Distance(x, y, CrescentBiteX, CrescentBiteY));
                    // The minimum joins the two shapes; multiplying by 4 turns units into pixels
                    // for a one-pixel edge ramp.
                    var coverage = Mathf.Clamp01(0.5f - Mathf.Min(ring, crescent) * pixelsPerCoinUnit);
                    texture.SetPixel(column, row, new Color(1f, 1f, 1f, coverage));
                }
            }
            texture.Apply(true, true);
            lunarCoin = Sprite.Create(texture, new Rect(0f, 0f, CoinTextureSize, CoinTextureSize),
                new Vector2(0.5f, 0.5f), PixelsPerUnit);
            lunarCoin.name = "SevenUILunarCoin";
            return lunarCoin;
        }
    }

    private static float Distance(float x, float y, float toX, float toY)
    {
        var dx = x - toX;
        var dy = y - toY;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    // a fixed white strip along the top, above a stretchable transparent area
    public static Sprite TopStrip
    {
        get
        {
            if (topStrip) return topStrip;
            var size = TopStripTextureHeight;
            var texture = new Texture2D(1, size, TextureFormat.RGBA32, false)
            {
                name = "SevenUITopStrip",
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            for (var row = 0; row < size; row++)
                texture.SetPixel(0, row, row >= TopStripTextureHeight - TopStripHeight ? Color.white : Color.clear);
            texture.Apply(false, true);
            // Only the top border is set, so the six white rows keep their height while the two
            // clear rows stretch.
            topStrip = Sprite.Create(texture, new Rect(0f, 0f, 1f, size), new Vector2(0.5f, 0.5f),
                PixelsPerUnit, 0u, SpriteMeshType.FullRect, new Vector4(0f, 0f, 0f, TopStripHeight));
            topStrip.name = "SevenUITopStrip";
            return topStrip;
        }
    }

    public static Sprite Hatch
    {
        get
        {
            if (hatch) return hatch;
            return hatch = MakeHatch("SevenUIHatch", Palette.CurseStripe, Palette.CurseGap);
        }
    }

    public static Sprite ProtectionHatch
    {
        get
        {
            if (protectionHatch) return protectionHatch;
            return protectionHatch = MakeHatch(ProtectionHatchName, Palette.ProtectionStripe,
                Palette.ProtectionGap);
        }
    }

    // the protection pattern drawn with a white stripe, so it can be tinted in place; the gaps keep
    // their brightness relative to the stripe
    public static Sprite TintedProtectionHatch
    {
        get
        {
            if (tintedProtectionHatch) return tintedProtectionHatch;
            return tintedProtectionHatch = MakeHatch(TintedProtectionHatchName, Color.white,
                ProtectionGapShade);
        }
    }

    private static Color ProtectionGapShade
    {
        get
        {
            // With stripe and gap grayscales of 0.6 and 0.3 the factor is 0.5, so a tint
            // multiplied over the sprite leaves the gap at half the stripe's value. It is read
            // once, when TintedProtectionHatch is first drawn.
            var factor = Palette.ProtectionGap.grayscale / Palette.ProtectionStripe.grayscale;
            return new Color(factor, factor, factor, 1f);
        }
    }

    private static Sprite MakeHatch(string name, Color stripeColor, Color gapColor)
    {
        var size = HatchTextureSize;
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            name = name,
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Repeat
        };
        for (var row = 0; row < size; row++)
        {
            for (var column = 0; column < size; column++)
            {
                // Adding size keeps the value non-negative before the modulo. Pixels on one
                // column-minus-row diagonal match, and half of each row is stripe: column 3, row 7
                // gives 6, a gap. The pattern repeats every 10 pixels both ways, so Repeat
                // wrapping tiles it without seams.
                var stripe = (column - row + size) % size < 5;
                texture.SetPixel(column, row, stripe ? stripeColor : gapColor);
            }
        }
        texture.Apply(false, true);
        var sprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f),
            PixelsPerUnit, 0u, SpriteMeshType.FullRect);
        sprite.name = name;
        return sprite;
    }
}
