/*
 * Each icon is a signed distance function over design space, rasterized once into a 128-pixel
 * white texture whose alpha is antialiased coverage. The properties draw a sprite through Draw on
 * first read and cache it. Every shape except the corner is a union of boxes: StrokesDistance
 * takes the minimum of rotated boxes from StrokeDistance, ListDistance the minimum of axis-aligned
 * ones, and both end in BoxDistance.
 */
using UnityEngine;

namespace SevenUI;

// Glyphs the font lacks (▤▦☰▼▶…) are drawn from geometry rather than taken from a font. The shapes
// follow the Lucide set. Their coordinates are relative to a 24-unit box with its origin in the top
// left corner and the y axis pointing down.
internal static class FlatIcons
{
    private const int TextureSize = 128;
    /// <summary>
    /// The texture spans 36 design units, about 3.56 pixels each, and design space starts 3 units
    /// in, so x and y run from -3 to 33.
    /// </summary>
    private const float Grid = 36f;
    private const float DesignOffset = 3f;
    private const float PixelsPerUnit = 100f;

    // half the width of a chevron stroke, and half that of a check mark or cross
    private const float ChevronHalfWidth = 1.25f;
    private const float MarkHalfWidth = 2.4f;

    public const float GridPerDesign = 1.2f;

    public const string ScoreboardName = "SevenUIScoreboardIcon";
    public const string SprintName = "SevenUISprintIcon";
    public const string DescendName = "SevenUIDescendIcon";
    public const string ArrowName = "SevenUIArrowIcon";
    public const string DownName = "SevenUIDownIcon";
    public const string CheckName = "SevenUICheckIcon";
    public const string CrossName = "SevenUICrossIcon";
    public const string CornerName = "SevenUICornerIcon";

    // list-ordered: three lines with bullets
    private static readonly Rect[] ListParts =
    {
        new(10f, 7f, 16f, 2f), new(10f, 14f, 16f, 2f), new(10f, 21f, 12f, 2f),
        new(4f, 6f, 4f, 4f), new(4f, 13f, 4f, 4f), new(4f, 20f, 4f, 4f)
    };

    // each pair of design-space points is one stroke
    private static readonly Vector2[] ChevronStrokes =
    {
        new(7f, 8f), new(14f, 15f), new(14f, 15f), new(7f, 22f),
        new(16f, 8f), new(23f, 15f), new(23f, 15f), new(16f, 22f)
    };

    private static readonly Vector2[] DescendStrokes =
    {
        new(8f, 7f), new(15f, 14f), new(15f, 14f), new(22f, 7f),
        new(8f, 16f), new(15f, 23f), new(15f, 23f), new(22f, 16f)
    };

    private static readonly Vector2[] ArrowStrokes =
    {
        new(3f, 15f), new(26f, 15f),
        new(20f, 9f), new(26f, 15f), new(26f, 15f), new(20f, 21f)
    };

    private static readonly Vector2[] DownStrokes =
    {
        new(9f, 12f), new(15f, 18f), new(15f, 18f), new(21f, 12f)
    };

    private static readonly Vector2[] CheckStrokes =
    {
        new(7.9f, 15.5f), new(13.1f, 20.5f), new(13.1f, 20.5f), new(22.4f, 9.5f)
    };

    private static readonly Vector2[] CrossStrokes =
    {
        new(9.5f, 9.5f), new(20.5f, 20.5f), new(20.5f, 9.5f), new(9.5f, 20.5f)
    };

    /// <summary>
    /// Unity's bool conversion treats a destroyed sprite as false, so a destroyed icon is drawn
    /// again on its next read.
    /// </summary>
    private static Sprite scoreboard, sprint, descend, arrow, down, check, cross, corner;

    // negative distances are inside the shape, in design units
    public static Sprite Scoreboard => scoreboard ? scoreboard : scoreboard = Draw(ScoreboardName, ListDistance);

    public static Sprite Sprint => sprint
        ? sprint : sprint = Draw(SprintName, point => StrokesDistance(point, ChevronStrokes, ChevronHalfWidth));

    public static Sprite Descend => descend
        ? descend : descend = Draw(DescendName, point => StrokesDistance(point, DescendStrokes, ChevronHalfWidth));

    public static Sprite Arrow => arrow
        ? arrow : arrow = Draw(ArrowName, point => StrokesDistance(point, ArrowStrokes, ChevronHalfWidth));

    public static Sprite Down => down
        ? down : down = Draw(DownName, point => StrokesDistance(point, DownStrokes, ChevronHalfWidth));

    public static Sprite Check => check
        ? check : check = Draw(CheckName, point => StrokesDistance(point, CheckStrokes, MarkHalfWidth));

    public static Sprite Cross => cross
        ? cross : cross = Draw(CrossName, point => StrokesDistance(point, CrossStrokes, MarkHalfWidth));

    /// <summary>
    /// x + y = 30 is the diagonal through the texture's bottom-left and top-right corners; dividing
    /// by √2 makes the value a true distance, negative on the top-left half, which is the half that
    /// gets filled.
    /// </summary>
    public static Sprite Corner => corner
        ? corner
        : corner = Draw(CornerName, point => (point.x + point.y + DesignOffset * 2f - Grid) / Mathf.Sqrt(2f));

    private static Sprite Draw(string name, Shape distance)
    {
        var texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, true)
        {
            name = name,
            filterMode = FilterMode.Trilinear,
            wrapMode = TextureWrapMode.Clamp
        };
        var pixelsPerGridUnit = TextureSize / Grid;
        for (var row = 0; row < TextureSize; row++)
        {
            for (var column = 0; column < TextureSize; column++)
            {
                // Texture rows count up from the bottom, so y is flipped into the y-down design
                // space.
                var point = new Vector2((column + 0.5f) / pixelsPerGridUnit - DesignOffset,
                    Grid - (row + 0.5f) / pixelsPerGridUnit - DesignOffset);
                // Coverage is 0.5 on the edge and ramps over one pixel: a pixel center half a
                // pixel inside gives 1, and half a pixel outside gives 0.
                var coverage = Mathf.Clamp01(0.5f - distance(point) * pixelsPerGridUnit);
                texture.SetPixel(column, row, new Color(1f, 1f, 1f, coverage));
            }
        }

        // Builds the mipmaps the trilinear filter samples and drops the readable copy.
        texture.Apply(true, true);
        var sprite = Sprite.Create(texture, new Rect(0f, 0f, TextureSize, TextureSize),
            new Vector2(0.5f, 0.5f), PixelsPerUnit);
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// Rect x and y are the minimum corner, so the first bar becomes a box centered at (18, 8) with
    /// half size (8, 1).
    /// </summary>
    private static float ListDistance(Vector2 point)
    {
        var distance = float.MaxValue;
        foreach (var part in ListParts)
            distance = Mathf.Min(distance, BoxDistance(point - part.center, part.size / 2f));
        return distance;
    }

    /// <summary>
    /// Points are read in pairs, so each array must hold an even count.
    /// </summary>
    private static float StrokesDistance(Vector2 point, Vector2[] strokes, float halfWidth = ChevronHalfWidth)
    {
        var distance = float.MaxValue;
        for (var index = 0; index < strokes.Length; index += 2)
            distance = Mathf.Min(distance, StrokeDistance(point, strokes[index], strokes[index + 1], halfWidth));
        return distance;
    }

    /// <summary>
    /// The point is moved into a frame centered on the stroke with x along it, which turns the
    /// stroke into a box reaching halfWidth past each end. The stroke (7, 8) to (14, 15) is about
    /// 9.90 long, so its box has half size (6.20, 1.25). The two ends must differ, as the direction
    /// divides by the length.
    /// </summary>
    private static float StrokeDistance(Vector2 point, Vector2 from, Vector2 to, float halfWidth)
    {
        var delta = to - from;
        var length = delta.magnitude;
        var along = delta / length;
        var relative = point - (from + to) / 2f;
        return BoxDistance(new Vector2(Vector2.Dot(relative, along), Vector2.Dot(relative, new Vector2(-along.y, along.x))),
            new Vector2(length / 2f + halfWidth, halfWidth));
    }

    /// <summary>
    /// Outside the box, the first term is the distance to the nearest edge or corner; inside, the
    /// second term is minus the distance to the nearest edge. With half size (8, 1), point (10, 0)
    /// gives 2 and the center gives -1.
    /// </summary>
    private static float BoxDistance(Vector2 point, Vector2 halfSize)
    {
        var delta = new Vector2(Mathf.Abs(point.x) - halfSize.x, Mathf.Abs(point.y) - halfSize.y);
        return Vector2.Max(delta, Vector2.zero).magnitude + Mathf.Min(Mathf.Max(delta.x, delta.y), 0f);
    }

    private delegate float Shape(Vector2 point);
}
