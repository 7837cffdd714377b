// Stand-in for Unity's TextCore glyph and face types, so SevenUI builds and runs without the engine.
namespace UnityEngine.TextCore;

public struct FaceInfo
{
    public float pointSize { get; set; }
    public float lineHeight { get; set; }
    public float ascentLine { get; set; }
    public float capLine { get; set; }
    public float descentLine { get; set; }
}

public struct GlyphMetrics
{
    public float width { get; set; }
    public float height { get; set; }
    public float horizontalBearingX { get; set; }
    public float horizontalBearingY { get; set; }
    public float horizontalAdvance { get; set; }
}

public struct GlyphRect
{
    public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    /// <summary>
    /// These are read-only here, unlike Unity's GlyphRect, whose x, y, width and height can also be
    /// set.
    /// </summary>
    public int x { get; }
    public int y { get; }
    public int width { get; }
    public int height { get; }
}

public class Glyph
{
    public uint index { get; set; }
    public GlyphMetrics metrics { get; set; }
    public GlyphRect glyphRect { get; set; }
    public int atlasIndex { get; set; }
}
