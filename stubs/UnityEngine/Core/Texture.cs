// Stand-in for Unity's textures, sprites, materials and shaders (Texture2D pixels, RenderTexture, Graphics.Blit, ImageConversion), so SevenUI builds and runs without the engine.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine;

public enum FilterMode { Point, Bilinear, Trilinear }
public enum TextureWrapMode { Repeat, Clamp }
public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }
public enum RenderTextureFormat { ARGB32 = 0 }
public enum RenderTextureReadWrite { sRGB = 2 }
public enum SpriteMeshType { FullRect, Tight }

// Pixels are kept bottom row first, as the engine indexes them.
public class Texture : Object
{
    internal int w, h;
    internal Color[] pixels = new Color[0];

    public virtual int width => w;
    public virtual int height => h;
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

    internal void Resize(int width, int height)
    {
        w = width;
        h = height;
        pixels = new Color[width * height];
    }

    Color Texel(int x, int y)
    {
        if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
        else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
        return pixels[y * w + x];
    }

    // Sampling at a normalised coordinate, by the filter mode.
    internal Color Sample(float u, float v)
    {
        if (w == 0 || h == 0) return Color.clear;
        float x = u * w - 0.5f, y = v * h - 0.5f;
        if (filterMode == FilterMode.Point) return Texel(Mathf.FloorToInt(x + 0.5f), Mathf.FloorToInt(y + 0.5f));
        int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
        float fx = x - x0, fy = y - y0;
        var bottom = Color.LerpUnclamped(Texel(x0, y0), Texel(x0 + 1, y0), fx);
        var top = Color.LerpUnclamped(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
        return Color.LerpUnclamped(bottom, top, fy);
    }
}

public class Texture2D : Texture
{
    static Texture2D white;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        format = textureFormat;
        Resize(width, height);
    }

    public TextureFormat format { get; }

    public static Texture2D whiteTexture
    {
        get
        {
            if (white) return white;
            white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
            for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
            return white;
        }
    }

    // An Alpha8 texture keeps only alpha (read back as white with that alpha).
    Color Store(Color c) => format == TextureFormat.Alpha8 ? new Color(1, 1, 1, Mathf.Clamp01(c.a)) : c;

    public void SetPixel(int x, int y, Color color)
    {
        // A coordinate outside the texture is dropped here; Unity clamps or repeats it by the wrap
        // mode instead.
        if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = Store(color);
    }

    public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);

    /// <summary>
    /// Both overloads are empty because sampling reads the pixel array directly; in Unity, Apply
    /// uploads SetPixel changes to the GPU, and makeNoLongerReadable drops the readable copy.
    /// </summary>
    public void Apply(bool updateMipmaps) { }
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

    // Copies a block of the active RenderTexture into this texture at (destX, destY).
    public void ReadPixels(Rect source, int destX, int destY)
    {
        var from = RenderTexture.active;
        // With no active RenderTexture this throws; Unity reads from the screen instead.
        if (!from) throw new InvalidOperationException("ReadPixels needs an active RenderTexture.");
        int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
        for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++)
            {
                int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                if (fx >= 0 && fy >= 0 && fx < from.w && fy < from.h && tx >= 0 && ty >= 0 && tx < w && ty < h)
                    pixels[ty * w + tx] = Store(from.pixels[fy * from.w + fx]);
            }
    }
}

public class RenderTexture : Texture
{
    public static RenderTexture active { get; set; }

    public RenderTexture(int width, int height, int depth) => Resize(width, height);

    /// <summary>
    /// A new texture is made on every call; Unity reuses a pooled one with matching settings when
    /// it can.
    /// </summary>
    public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
        new(width, height, depthBuffer) { name = "TempBuffer" };

    public static void ReleaseTemporary(RenderTexture temp) => Object.Destroy(temp);
}

public static class Graphics
{
    // Each destination pixel samples the source at its centre's uv * scale + offset.
    public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
    {
        for (int y = 0; y < dest.h; y++)
            for (int x = 0; x < dest.w; x++)
                dest.pixels[y * dest.w + x] = source.Sample((x + 0.5f) / dest.w * scale.x + offset.x, (y + 0.5f) / dest.h * scale.y + offset.y);
    }

}

public static class ImageConversion
{
    public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

    public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
    {
        ImageResult image;
        try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
        catch (Exception) { return false; }
        tex.Resize(image.Width, image.Height);
        var d = image.Data;
        for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
            {
                int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                tex.pixels[y * image.Width + x] = new Color32(d[i], d[i + 1], d[i + 2], d[i + 3]);
            }
        return true;
    }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Rect textureRect => rect;
    public float pixelsPerUnit { get; private set; }
    public Vector4 border { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
    {
        if (!texture) throw new ArgumentNullException(nameof(texture));
        if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            throw new ArgumentException("Could not create sprite: the rect lies outside the texture.");
        return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
    }
}

public class Shader : Object
{
    static readonly Dictionary<string, int> ids = new();
    static readonly Dictionary<string, Shader> found = new();

    public static int PropertyToID(string name)
    {
        lock (ids)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public static Shader Find(string name)
    {
        // Any name yields a shader here, created on first request; Unity's Shader.Find returns
        // null for a shader it cannot find.
        if (found.TryGetValue(name, out var s) && s) return s;
        return found[name] = new Shader { name = name };
    }
}

// A material has its shader's properties (TextMeshPro's distance-field shaders declare the ones below) and whatever was set on it.
public class Material : Object
{
    static readonly string[] DistanceField = ("_MainTex _FaceColor _FaceDilate _OutlineColor _OutlineWidth _OutlineSoftness _UnderlayColor "
        + "_UnderlayOffsetX _UnderlayOffsetY _UnderlayDilate _UnderlaySoftness _GradientScale _TextureWidth _TextureHeight").Split(' ');

    readonly Dictionary<int, object> props = new();

    public Material(Shader shader)
    {
        if (shader && shader.name.Contains("Distance Field"))
            foreach (var name in DistanceField) props[Shader.PropertyToID(name)] = null;
    }

    public Material(Material source)
    {
        if (source is null) return;
        name = source.name;
        props = new(source.props);
    }

    T Get<T>(string name) => props.TryGetValue(Shader.PropertyToID(name), out var v) && v is T t ? t : default;
    public bool HasProperty(int nameID) => props.ContainsKey(nameID);
    public Texture GetTexture(string name) => Get<Texture>(name);
    public void SetTexture(int nameID, Texture value) => props[nameID] = value;
    public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    public float GetFloat(string name) => Get<float>(name);
    public void SetFloat(int nameID, float value) => props[nameID] = value;
    public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    public void SetColor(int nameID, Color value) => props[nameID] = value;
    // Keywords switch shader variants, which nothing here draws or reads back.
    public void EnableKeyword(string keyword) { }
    public void DisableKeyword(string keyword) { }
}
