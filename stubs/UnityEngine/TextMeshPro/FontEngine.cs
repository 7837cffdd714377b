// Stand-in for Unity's FontEngine, so SevenUI builds and runs without the engine: faces are read with
// StbTrueTypeSharp (character map) and from the font's own head/hhea/hmtx/loca/glyf tables (metrics and glyph
// boxes); glyphs are packed into the atlas by a shelf packer, not rasterised.
using System;
using System.Collections.Generic;
using StbTrueTypeSharp;

namespace UnityEngine.TextCore.LowLevel;

public enum FontEngineError { Success = 0, Invalid_File_Format = 2 }
public enum GlyphPackingMode { BestShortSideFit }
public enum GlyphRenderMode { SDFAA = 4169 }

public static class FontEngine
{
    private static StbTrueType.stbtt_fontinfo face;
    private static byte[] data;
    private static int pointSize;
    private static float scale;

    /// <summary>
    /// Does nothing and reports success. Unity's call initialises the native font library.
    /// </summary>
    public static FontEngineError InitializeFontEngine() => FontEngineError.Success;

    public static FontEngineError LoadFontFace(byte[] sourceFontFile, int pointSize)
    {
        face?.Dispose();
        face = null;
        data = sourceFontFile;
        // StbTrueType reads the table directory unchecked, so the bytes are checked to be a TrueType font first.
        if (!IsTrueType() || pointSize <= 0) return FontEngineError.Invalid_File_Format;
        face = StbTrueType.CreateFont(sourceFontFile, 0);
        if (face == null) return FontEngineError.Invalid_File_Format;
        FontEngine.pointSize = pointSize;
        scale = pointSize / (float)U16(face.head + 18);
        return FontEngineError.Success;
    }

    private static bool IsTrueType()
    {
        // Fonts with CFF outlines or without all seven tables listed below come back as
        // Invalid_File_Format here, though Unity's FontEngine loads CFF-based OpenType fonts.
        if (data == null || data.Length < 12 || (S32(0) != 0x00010000 && S32(0) != 0x74727565)) return false;
        var tables = U16(4);
        if (12 + 16 * tables > data.Length) return false;
        var needed = new HashSet<string> { "cmap", "head", "hhea", "hmtx", "loca", "glyf", "maxp" };
        for (var i = 0; i < tables; i++)
        {
            var at = 12 + 16 * i;
            if ((long)(uint)S32(at + 8) + (uint)S32(at + 12) > data.Length) return false;
            needed.Remove(System.Text.Encoding.ASCII.GetString(data, at, 4));
        }
        return needed.Count == 0;
    }

    public static FaceInfo GetFaceInfo()
    {
        if (face == null) return default;
        float ascent = S16(face.hhea + 4) * scale, descent = S16(face.hhea + 6) * scale;
        var cap = TryGetGlyphIndex('H', out var h) && Box((int)h, out _, out _, out _, out var top) ? top * scale : 0f;
        return new FaceInfo
        {
            pointSize = pointSize, ascentLine = ascent, descentLine = descent, capLine = cap,
            lineHeight = ascent - descent + S16(face.hhea + 8) * scale,
        };
    }

    public static bool TryGetGlyphIndex(uint unicode, out uint glyphIndex)
    {
        glyphIndex = face == null ? 0u : (uint)Math.Max(0, StbTrueType.stbtt_FindGlyphIndex(face, (int)unicode));
        return glyphIndex != 0;
    }

    public static void ResetAtlasTexture(Texture2D texture)
    {
        for (var y = 0; y < texture.height; y++)
            for (var x = 0; x < texture.width; x++)
                texture.SetPixel(x, y, Color.clear);
    }

    // Shelves from the bottom of the free area, tallest glyphs first; each box keeps `padding` empty pixels around it.
    public static bool TryAddGlyphsToTexture(List<uint> glyphIndexes, int padding, GlyphPackingMode packingMode,
        List<GlyphRect> freeGlyphRects, List<GlyphRect> usedGlyphRects, GlyphRenderMode renderMode, Texture2D texture, out Glyph[] glyphs)
    {
        // Unlike Unity, no glyph is rendered into the texture, and packingMode and renderMode are
        // ignored. Only the glyph rects and the free and used lists change.
        glyphs = new Glyph[glyphIndexes.Count];
        if (face == null) return false;
        var pending = new List<Glyph>();
        foreach (var index in glyphIndexes) pending.Add(MakeGlyph(index));
        pending.Sort((a, b) => b.glyphRect.height.CompareTo(a.glyphRect.height));

        int width = 0, height = 0, y = 0, x = 0, shelf = 0, n = 0;
        foreach (var r in freeGlyphRects) { width = Math.Max(width, r.x + r.width); height = Math.Max(height, r.y + r.height); }
        foreach (var r in usedGlyphRects) y = Math.Max(y, r.y + r.height);
        freeGlyphRects.Clear();
        foreach (var glyph in pending)
        {
            var box = glyph.glyphRect;
            if (box.width > 0 && box.height > 0)
            {
                int w = box.width + 2 * padding, h = box.height + 2 * padding;
                if (x + w > width) { freeGlyphRects.Add(new GlyphRect(x, y, width - x, shelf)); y += shelf; x = shelf = 0; }
                if (w > width || y + h > height) return false;
                glyph.glyphRect = new GlyphRect(x + padding, y + padding, box.width, box.height);
                usedGlyphRects.Add(new GlyphRect(x, y, w, h));
                x += w;
                shelf = Math.Max(shelf, h);
            }
            glyphs[n++] = glyph;
        }
        freeGlyphRects.Add(new GlyphRect(x, y, width - x, shelf));
        freeGlyphRects.Add(new GlyphRect(0, y + shelf, width, Math.Max(0, height - y - shelf)));
        return true;
    }

    private static Glyph MakeGlyph(uint index)
    {
        int longMetrics = U16(face.hhea + 34), g = (int)index;
        float advance = U16(face.hmtx + 4 * Math.Min(g, longMetrics - 1)) * scale;
        var metrics = new GlyphMetrics { horizontalAdvance = advance };
        var rect = default(GlyphRect);
        if (Box(g, out var x0, out var y0, out var x1, out var y1))
        {
            metrics = new GlyphMetrics
            {
                width = (x1 - x0) * scale, height = (y1 - y0) * scale,
                horizontalBearingX = x0 * scale, horizontalBearingY = y1 * scale, horizontalAdvance = advance,
            };
            rect = new GlyphRect(0, 0, (int)Math.Ceiling(metrics.width), (int)Math.Ceiling(metrics.height));
        }
        return new Glyph { index = index, metrics = metrics, glyphRect = rect };
    }

    // The glyph's bounding box in font units from its glyf header; false for a glyph without outline.
    private static bool Box(int glyph, out int x0, out int y0, out int x1, out int y1)
    {
        x0 = y0 = x1 = y1 = 0;
        if (face.glyf == 0 || glyph >= face.numGlyphs) return false;
        int start, end;
        if (face.indexToLocFormat == 0) { start = U16(face.loca + 2 * glyph) * 2; end = U16(face.loca + 2 * glyph + 2) * 2; }
        else { start = S32(face.loca + 4 * glyph); end = S32(face.loca + 4 * glyph + 4); }
        if (start >= end) return false;
        var at = face.glyf + start;
        x0 = S16(at + 2); y0 = S16(at + 4); x1 = S16(at + 6); y1 = S16(at + 8);
        return true;
    }

    private static int U16(int at) => data[at] << 8 | data[at + 1];
    private static int S16(int at) => (short)U16(at);
    private static int S32(int at) => U16(at) << 16 | U16(at + 2);
}
