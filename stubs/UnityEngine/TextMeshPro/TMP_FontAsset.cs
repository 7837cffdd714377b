// Stand-in for TextMeshPro's font and sprite assets, so SevenUI builds and runs without TextMeshPro.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace TMPro;

public enum AtlasPopulationMode { Static }

public class TMP_Asset : ScriptableObject
{
    public Material material;
}

public class TMP_SpriteAsset : TMP_Asset { }

public class TMP_Character
{
    public uint unicode;
    public uint glyphIndex;
    public Glyph glyph;

    /// <summary>
    /// The fontAsset argument is ignored, and a null glyph gives glyph index 0. TextMeshPro instead
    /// keeps the asset as the character's text asset and reads glyph.index directly, so a null
    /// glyph throws there.
    /// </summary>
    public TMP_Character(uint unicode, TMP_FontAsset fontAsset, Glyph glyph)
    {
        this.unicode = unicode;
        this.glyph = glyph;
        glyphIndex = glyph?.index ?? 0;
    }
}

public struct TMP_FontWeightPair
{
    public TMP_FontAsset regularTypeface;
    public TMP_FontAsset italicTypeface;
}

public class TMP_FontAsset : TMP_Asset
{
    public string m_Version;
    public Texture2D atlas;
    public FaceInfo faceInfo { get; set; }
    public AtlasPopulationMode atlasPopulationMode { get; set; }
    public int atlasWidth { get; set; }
    public int atlasHeight { get; set; }
    public int atlasPadding { get; set; }
    public GlyphRenderMode atlasRenderMode { get; set; }
    public Texture2D[] atlasTextures { get; set; }
    public Texture2D atlasTexture => atlasTextures != null && atlasTextures.Length > 0 ? atlasTextures[0] : atlas;
    public List<GlyphRect> freeGlyphRects { get; set; }
    public List<GlyphRect> usedGlyphRects { get; set; }
    public List<Glyph> glyphTable { get; } = new();
    public List<TMP_Character> characterTable { get; } = new();
    // Index = weight / 100; [4] is regular (400), [7] bold (700).
    public TMP_FontWeightPair[] fontWeightTable { get; } = new TMP_FontWeightPair[10];
    public List<TMP_FontAsset> fallbackFontAssetTable { get; set; }

    private Dictionary<uint, TMP_Character> characters;

    public void ReadFontAssetDefinition()
    {
        var glyphs = new Dictionary<uint, Glyph>();
        foreach (var glyph in glyphTable) glyphs[glyph.index] = glyph;
        characters = new Dictionary<uint, TMP_Character>();
        foreach (var character in characterTable)
        {
            if (glyphs.TryGetValue(character.glyphIndex, out var glyph)) character.glyph = glyph;
            if (character.glyph != null) characters[character.unicode] = character;
        }
    }

    // A glyph-less asset (the game's own fonts here) has no tables: every character is drawn by share of the size.
    internal bool HasGlyphs => characterTable.Count > 0;

    internal Glyph Find(uint unicode)
    {
        if (characters == null) ReadFontAssetDefinition();
        return characters.TryGetValue(unicode, out var character) ? character.glyph : null;
    }
}

public static class ShaderUtilities
{
    public static int ID_MainTex, ID_TextureWidth, ID_TextureHeight, ID_GradientScale, ID_UnderlayColor, ID_UnderlayOffsetX,
        ID_UnderlayOffsetY, ID_UnderlayDilate, ID_UnderlaySoftness, ID_OutlineWidth, ID_OutlineSoftness, ID_FaceDilate;
    public static string Keyword_Underlay = "UNDERLAY_ON", Keyword_Outline = "OUTLINE_ON", Keyword_Glow = "GLOW_ON";

    static ShaderUtilities() => GetShaderPropertyIDs();

    public static void GetShaderPropertyIDs()
    {
        ID_MainTex = Shader.PropertyToID("_MainTex");
        ID_TextureWidth = Shader.PropertyToID("_TextureWidth");
        ID_TextureHeight = Shader.PropertyToID("_TextureHeight");
        ID_GradientScale = Shader.PropertyToID("_GradientScale");
        ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
        ID_UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");
        ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
        ID_UnderlayDilate = Shader.PropertyToID("_UnderlayDilate");
        ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");
        ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        ID_OutlineSoftness = Shader.PropertyToID("_OutlineSoftness");
        ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
    }
}
