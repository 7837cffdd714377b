/*
 * Turns font file bytes into a static TextMesh Pro font asset. Bake loads the face, adjusts its
 * vertical metrics with CenterOnCapitals, looks up a glyph for each code point in CharacterRanges,
 * and asks TryBake to pack those glyphs into one atlas, first at 1024 and then at 2048. TryBake
 * builds the asset, its glyph and character tables and, through MakeMaterial, its material;
 * RetargetMaterial reuses MakeMaterial to point another material at a font's atlas. Bake logs and
 * returns null when the face won't load or neither size fits.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace SevenUI;

// A static font asset is baked at runtime from a font file, into an Alpha8 distance field atlas
// with padding 6, drawn with a copy of the material it is given.
internal static class FontBaker
{
    // the sampling point size the face is loaded at
    private const int SamplingPointSize = 64;
    private const int AtlasPadding = 6;
    // the smaller atlas is the same shape and is kept for fonts that fit it
    private const int SmallAtlasSize = 1024;
    private const int LargeAtlasSize = 2048;

    public static TMP_FontAsset Bake(byte[] fontFile, string name, Material template)
    {
        var stopwatch = Stopwatch.StartNew();

        // The face loaded here stays current in the engine, and the glyph lookups and packing
        // below read it.
        FontEngine.InitializeFontEngine();
        var result = FontEngine.LoadFontFace(fontFile, SamplingPointSize);
        if (result != FontEngineError.Success)
        {
            SevenUIPlugin.Log.LogError($"Couldn't load the font {name}: {result}");
            return null;
        }

        var faceInfo = CenterOnCapitals(FontEngine.GetFaceInfo());

        var glyphIndexes = new List<uint>();
        var characters = new List<(uint c, uint glyphIndex)>();
        var seen = new HashSet<uint>();
        foreach (var (from, to) in CharacterRanges)
        {
            for (var c = from; c <= to; c++)
            {
                // Index 0 is the face's missing glyph, so unsupported code points are dropped.
                // Several code points can share one glyph: characters keeps every pair, while seen
                // keeps glyphIndexes free of duplicates.
                if (!FontEngine.TryGetGlyphIndex(c, out var glyphIndex) || glyphIndex == 0) continue;
                characters.Add((c, glyphIndex));
                if (seen.Add(glyphIndex)) glyphIndexes.Add(glyphIndex);
            }
        }

        // the smaller atlas is tried first, then the larger one
        foreach (var atlasSize in new[] { SmallAtlasSize, LargeAtlasSize })
        {
            var font = TryBake(name, faceInfo, glyphIndexes, characters, atlasSize, template);
            if (!font) continue;
            if (SevenUIPlugin.Settings.DebugLogging.Value)
                SevenUIPlugin.Log.LogInfo(
                    $"Baked {name}: {characters.Count} characters, {glyphIndexes.Count} glyphs, {atlasSize}x{atlasSize} atlas, {stopwatch.ElapsedMilliseconds} ms");
            return font;
        }

        SevenUIPlugin.Log.LogError(
            $"The glyphs of {name} don't fit a {LargeAtlasSize}x{LargeAtlasSize} atlas");
        return null;
    }

    // shifts the ascent and descent lines so the line box is centered on the capitals; a face
    // without a cap line is left as it is
    private static FaceInfo CenterOnCapitals(FaceInfo faceInfo)
    {
        if (faceInfo.capLine <= 0f) return faceInfo;
        // optical is how far the line box's midpoint sits above half the cap height. With ascent
        // 70, descent -20 and cap 44, the midpoint is 25 and half the cap is 22, so both lines
        // drop by 3.
        var optical = (faceInfo.ascentLine + faceInfo.descentLine) / 2f - faceInfo.capLine / 2f;
        faceInfo.ascentLine -= optical;
        faceInfo.descentLine -= optical;
        return faceInfo;
    }

    private static TMP_FontAsset TryBake(string name, FaceInfo faceInfo, List<uint> glyphIndexes,
        List<(uint c, uint glyphIndex)> characters, int atlasSize, Material template)
    {
        var texture = new Texture2D(atlasSize, atlasSize, TextureFormat.Alpha8, false)
        {
            name = name + " Atlas"
        };
        FontEngine.ResetAtlasTexture(texture);

        // The free list starts as the whole atlas; packing moves glyph rectangles from it into
        // used, and both lists are kept on the asset.
        var free = new List<GlyphRect> { new(0, 0, atlasSize - 1, atlasSize - 1) };
        var used = new List<GlyphRect>();
        var result = FontEngine.TryAddGlyphsToTexture(glyphIndexes, AtlasPadding,
            GlyphPackingMode.BestShortSideFit, free, used, GlyphRenderMode.SDFAA, texture,
            out var added);
        // false means not every glyph fit, so the texture is destroyed and Bake tries the next
        // size.
        if (result == false)
        {
            Object.Destroy(texture);
            return null;
        }
        texture.Apply(false, true);

        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = name;
        font.m_Version = "1.1.0";
        font.faceInfo = faceInfo;
        // Static population means the asset holds only the glyphs packed here.
        font.atlasPopulationMode = AtlasPopulationMode.Static;
        font.atlasWidth = atlasSize;
        font.atlasHeight = atlasSize;
        font.atlasPadding = AtlasPadding;
        font.atlasRenderMode = GlyphRenderMode.SDFAA;
        font.atlasTextures = new[] { texture };
        font.atlas = texture;
        font.freeGlyphRects = free;
        font.usedGlyphRects = used;

        var glyphsByIndex = new Dictionary<uint, Glyph>();
        foreach (var glyph in added)
        {
            // Only entries before the first null are taken.
            if (glyph == null) break;
            // The asset has one atlas texture, so every glyph points at index 0.
            glyph.atlasIndex = 0;
            font.glyphTable.Add(glyph);
            glyphsByIndex[glyph.index] = glyph;
        }

        foreach (var (c, glyphIndex) in characters)
        {
            // A code point is mapped only if its glyph was placed in the atlas.
            if (glyphsByIndex.TryGetValue(glyphIndex, out var glyph))
                font.characterTable.Add(new TMP_Character(c, font, glyph));
        }

        font.material = MakeMaterial(template, texture, name);
        // Builds the asset's lookups from the tables filled above, so it comes after them.
        font.ReadFontAssetDefinition();
        return font;
    }

    // a copy of a material pointed at another font's atlas texture
    public static Material RetargetMaterial(Material source, TMP_FontAsset font)
    {
        return MakeMaterial(source, font.atlasTexture, source.name + " (" + font.name + ")");
    }

    private static Material MakeMaterial(Material template, Texture2D atlas, string name)
    {
        // Fills ShaderUtilities' property IDs, which the calls below read.
        ShaderUtilities.GetShaderPropertyIDs();
        var material = new Material(template);
        material.name = name;
        material.SetTexture(ShaderUtilities.ID_MainTex, atlas);
        material.SetFloat(ShaderUtilities.ID_TextureWidth, atlas.width);
        material.SetFloat(ShaderUtilities.ID_TextureHeight, atlas.height);
        // 7 is AtlasPadding plus one, the gradient scale TextMesh Pro pairs with that padding, so
        // the two change together.
        material.SetFloat(ShaderUtilities.ID_GradientScale, 7f);
        return material;
    }

    /// <summary>
    /// Bounds are inclusive; a lone code point is given with equal bounds.
    /// </summary>
    private static readonly (uint from, uint to)[] CharacterRanges =
    {
        (0x0020, 0x007E),  // ASCII
        (0x00A0, 0x017F),  // Latin-1 Supplement and Latin Extended-A
        (0x2010, 0x2027),  // punctuation
        (0x2030, 0x2030),
        (0x2032, 0x2033),
        (0x20AC, 0x20AC),  // euro
        (0x2122, 0x2122),
        (0x2190, 0x2193),  // arrows
        (0x2212, 0x2212),
    };
}
