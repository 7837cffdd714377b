// Stand-in for TextMeshPro's text components, so SevenUI builds and runs without TextMeshPro: text is measured and
// laid out from its rich text, size, style and font (see TextLayout) when measured, forced, or rebuilt on the canvases' turn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

/// <summary>
/// Only Bold, Italic and UpperCase are kept, with TextMeshPro's values. Its other styles, such as
/// Underline, LowerCase and SmallCaps, are absent.
/// </summary>
[Flags]
public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, UpperCase = 16 }

/// <summary>
/// Only Overflow and Ellipsis exist here. TextMeshPro's other modes, such as Masking, Truncate and
/// Page, have no counterpart.
/// </summary>
public enum TextOverflowModes { Overflow, Ellipsis }

// Low byte: horizontal (1 left, 2 centre, 4 right); next: vertical (1 top, 2 middle, 4 bottom, 8 baseline, 16 midline).
public enum TextAlignmentOptions
{
    TopLeft = 0x101, Top = 0x102, TopRight = 0x104, Left = 0x201, Center = 0x202, Right = 0x204,
    BottomLeft = 0x401, BottomRight = 0x404, BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804,
    MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004,
}

public abstract class TMP_Text : MaskableGraphic, ILayoutElement
{
    public string m_text = "";
    // True from SetText until the text is laid out; an assigned text is current at once.
    public bool m_IsTextBackingStringDirty;

    private TMP_FontAsset m_font;
    private Material m_sharedMaterial;
    private float m_fontSize = 36f, m_fontSizeMin = 18f, m_fontSizeMax = 72f, m_characterSpacing, m_lineSpacing;
    private bool m_enableAutoSizing, m_enableWordWrapping = true, m_richText = true;
    private FontStyles m_fontStyle;
    private TextAlignmentOptions m_alignment = TextAlignmentOptions.TopLeft;
    private TextOverflowModes m_overflowMode;
    private Vector4 m_margin;

    public event Action<TMP_TextInfo> OnPreRenderText;

    public virtual string text
    {
        get => m_text;
        set
        {
            if (m_text == value) return;
            m_text = value;
            Changed();
        }
    }

    public void SetText(StringBuilder sourceText)
    {
        text = sourceText.ToString();
        m_IsTextBackingStringDirty = true;
    }

    // A new font takes its own material until another is set, as the old one samples another atlas.
    public TMP_FontAsset font
    {
        get => m_font;
        set { if (m_font != value) m_sharedMaterial = null; Set(ref m_font, value); }
    }
    public virtual Material fontSharedMaterial { get => m_sharedMaterial ? m_sharedMaterial : m_font ? m_font.material : null; set => m_sharedMaterial = value; }
    public override Material material { get => fontSharedMaterial; set => fontSharedMaterial = value; }
    public TMP_SpriteAsset spriteAsset { get; set; }
    public float fontSize { get => m_fontSize; set => Set(ref m_fontSize, value); }
    public float fontSizeMin { get => m_fontSizeMin; set => Set(ref m_fontSizeMin, value); }
    public float fontSizeMax { get => m_fontSizeMax; set => Set(ref m_fontSizeMax, value); }
    public bool enableAutoSizing { get => m_enableAutoSizing; set => Set(ref m_enableAutoSizing, value); }
    public FontStyles fontStyle { get => m_fontStyle; set => Set(ref m_fontStyle, value); }
    public float characterSpacing { get => m_characterSpacing; set => Set(ref m_characterSpacing, value); }
    public float lineSpacing { get => m_lineSpacing; set => Set(ref m_lineSpacing, value); }
    public TextAlignmentOptions alignment { get => m_alignment; set => Set(ref m_alignment, value); }
    public Vector4 margin { get => m_margin; set => Set(ref m_margin, value); }
    public bool enableWordWrapping { get => m_enableWordWrapping; set => Set(ref m_enableWordWrapping, value); }
    public TextOverflowModes overflowMode { get => m_overflowMode; set => Set(ref m_overflowMode, value); }
    public bool richText { get => m_richText; set => Set(ref m_richText, value); }

    public float alpha
    {
        get => color.a;
        set { var c = color; c.a = value; color = c; }
    }

    public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
    public Bounds textBounds { get; private set; }

    // Unwrapped width; height wrapped at the rect's width (unless it has none). With auto-sizing both are measured at fontSizeMax.
    public float preferredWidth => GetPreferredValues(m_text).x;
    public float preferredHeight => GetPreferredValues(m_text, rectTransform.rect.width > 0f ? rectTransform.rect.width : float.PositiveInfinity, float.PositiveInfinity).y;
    public float minWidth => 0f;
    public float flexibleWidth => -1f;
    public float minHeight => 0f;
    public float flexibleHeight => -1f;
    public int layoutPriority => 0;
    public void CalculateLayoutInputHorizontal() { }
    public void CalculateLayoutInputVertical() { }

    public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

    public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

    public Vector2 GetPreferredValues(string text, float width, float height)
    {
        var wrap = m_enableWordWrapping ? width - m_margin.x - m_margin.z : float.PositiveInfinity;
        var layout = new TextLayout(this, text, m_enableAutoSizing ? m_fontSizeMax : m_fontSize, wrap);
        return new Vector2(layout.width + m_margin.x + m_margin.z, layout.height + m_margin.y + m_margin.w);
    }

    /// <summary>
    /// forceTextReparsing is ignored, because every Generate parses the text again anyway.
    /// </summary>
    public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
    {
        if (ignoreActiveState || IsActive()) Generate();
    }

    public override void Rebuild()
    {
        Generate();
        base.Rebuild();
    }

    /// <summary>
    /// Each visible character becomes a flat quad in one colour with default UVs, so no atlas or
    /// font material is sampled and rich-text colours are lost. TextMeshPro builds its own mesh
    /// with glyph UVs and per-character colours instead.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        Color32 drawn = color * tint;
        for (var i = 0; i < textInfo.characterCount; i++)
        {
            var c = textInfo.characterInfo[i];
            if (!c.isVisible) continue;
            var v = vh.currentVertCount;
            vh.AddVert(c.bottomLeft, drawn, default);
            vh.AddVert(c.topLeft, drawn, default);
            vh.AddVert(c.topRight, drawn, default);
            vh.AddVert(c.bottomRight, drawn, default);
            vh.AddTriangle(v, v + 1, v + 2);
            vh.AddTriangle(v + 2, v + 3, v);
        }
    }

    private void Generate()
    {
        var r = rectTransform.rect;
        var box = new Rect(r.xMin + m_margin.x, r.yMin + m_margin.w, r.width - m_margin.x - m_margin.z, r.height - m_margin.y - m_margin.w);
        var wrap = m_enableWordWrapping ? box.width : float.PositiveInfinity;
        var layout = new TextLayout(this, m_text, m_enableAutoSizing ? FitSize(box, wrap) : m_fontSize, wrap);
        if (m_overflowMode == TextOverflowModes.Ellipsis) layout.Ellipsize(box.width, box.height);
        textBounds = layout.Fill(textInfo, box, (int)m_alignment, out var min, out var max) ? new Bounds((min + max) / 2f, max - min) : default;
        m_IsTextBackingStringDirty = false;
        OnPreRenderText?.Invoke(textInfo);
    }

    // The largest size between fontSizeMin and fontSizeMax at which the text fits the box without breaking a word.
    private float FitSize(Rect box, float wrap)
    {
        bool Fits(float size)
        {
            var layout = new TextLayout(this, m_text, size, wrap);
            return !layout.brokeWord && layout.width <= box.width + 0.01f && layout.height <= box.height + 0.01f;
        }
        float low = m_fontSizeMin, high = m_fontSizeMax;
        if (Fits(high)) return high;
        if (!Fits(low)) return low;
        while (high - low > 0.05f)
        {
            var mid = (low + high) / 2f;
            if (Fits(mid)) low = mid;
            else high = mid;
        }
        return low;
    }

    private void Set<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        Changed();
    }

    private void Changed()
    {
        SetVerticesDirty();
        SetLayoutDirty();
    }
}

public class TextMeshProUGUI : TMP_Text { }
