// Stand-in helpers that build the game's screens in code (the game loads them from prefabs), for SevenUI's build and example.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

internal static partial class UiBuild
{
    static readonly Dictionary<string, Sprite> sprites = new();
    static TMP_FontAsset font;

    public static RectTransform Node(string name, Transform parent, params System.Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        if (parent) rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = new Vector2(100f, 100f);
        foreach (var type in components) go.AddComponent(type);
        return rect;
    }

    public static RectTransform Place(this RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 sizeDelta)
    {
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = anchoredPosition;
        rect.sizeDelta = sizeDelta;
        return rect;
    }

    public static RectTransform Stretch(this RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }

    public static HGTextMeshProUGUI Text(string name, Transform parent, string text, float size, TextAlignmentOptions alignment = TextAlignmentOptions.Left)
    {
        var label = Node(name, parent).gameObject.AddComponent<HGTextMeshProUGUI>();
        label.font = GameFont;
        label.fontSize = size;
        label.alignment = alignment;
        label.text = text;
        return label;
    }

    public static Image Image(string name, Transform parent, Color color, Sprite sprite = null, Image.Type type = UnityEngine.UI.Image.Type.Simple)
    {
        var image = Node(name, parent).gameObject.AddComponent<Image>();
        image.sprite = sprite;
        image.type = type;
        image.color = color;
        return image;
    }

    public static Sprite Sprite(string name)
    {
        if (sprites.TryGetValue(name, out var sprite) && sprite) return sprite;
        // Every name gets the same plain white 32-by-32 texture with an 8-pixel slicing border on
        // each side, so the game's art never shows. Only the Image colour tints it.
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = name };
        for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++) texture.SetPixel(x, y, Color.white);
        texture.Apply(false, false);
        sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(8, 8, 8, 8));
        sprite.name = name;
        return sprites[name] = sprite;
    }

    public static TMP_FontAsset GameFont
    {
        get
        {
            if (font) return font;
            // The font carries the game font's name and nothing more: its atlas is a blank
            // 64-by-64 texture and no glyphs are added to it.
            font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = "tmpBombDropshadow";
            font.atlasTextures = new[] { new Texture2D(64, 64, TextureFormat.Alpha8, false) { name = "tmpBombDropshadow Atlas" } };
            font.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "tmpBombDropshadow Material" };
            font.material.SetTexture("_MainTex", font.atlasTexture);
            return font;
        }
    }
}
