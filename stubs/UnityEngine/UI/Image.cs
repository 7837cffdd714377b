// Stand-in for Unity's Image and RawImage, so SevenUI builds and runs without the engine.
namespace UnityEngine.UI;

public class Image : MaskableGraphic, ILayoutElement
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    Sprite m_Sprite;
    Type m_Type;
    bool m_PreserveAspect;
    float m_FillAmount = 1, m_PixelsPerUnitMultiplier = 1;

    public Sprite sprite { get => m_Sprite; set { if (ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); } }
    public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetAllDirty(); } }
    public bool preserveAspect { get => m_PreserveAspect; set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
    public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

    public float pixelsPerUnitMultiplier
    {
        get => m_PixelsPerUnitMultiplier;
        set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); SetAllDirty(); }
    }

    // Sprite pixels per canvas unit (the canvas's reference is 100 pixels per unit).
    public float pixelsPerUnit => (m_Sprite ? m_Sprite.pixelsPerUnit : 100) / 100f;

    /// <summary>
    /// Tiled is grouped with Sliced here, so a tiled image with borders draws as nine quads with a
    /// stretched middle, where Unity repeats the sprite's centre across the rect.
    /// </summary>
    bool Bordered => m_Sprite && (m_Type == Type.Sliced || m_Type == Type.Tiled) && m_Sprite.border != Vector4.zero;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        var r = rectTransform.rect;
        var c = (Color32)color;
        if (Bordered)
        {
            Sliced(vh, r, c);
            return;
        }
        var s = m_Sprite ? m_Sprite.rect : default;
        if (m_PreserveAspect && s.height > 0 && r.height > 0)
        {
            float aspect = s.width / s.height, pivotX = rectTransform.pivot.x, pivotY = rectTransform.pivot.y;
            if (aspect > r.width / r.height)
            {
                float h = r.width / aspect;
                r = new Rect(r.x, r.y + (r.height - h) * pivotY, r.width, h);
            }
            else
            {
                float w = r.height * aspect;
                r = new Rect(r.x + (r.width - w) * pivotX, r.y, w, r.height);
            }
        }
        if (m_Type == Type.Filled)
        {
            // Horizontal fill from the left edge.
            if (m_FillAmount <= 0) return;
            // Unity's filled image picks a fill method and origin (horizontal, vertical or
            // radial); this stub has neither and only narrows the quad from the left.
            r = new Rect(r.x, r.y, r.width * m_FillAmount, r.height);
        }
        vh.AddQuad(r, c);
    }

    // Nine quads: the sprite's borders keep their size (shrunk when the rect is smaller), the middle stretches.
    void Sliced(VertexHelper vh, Rect r, Color32 c)
    {
        var border = m_Sprite.border;
        float scale = pixelsPerUnit * m_PixelsPerUnitMultiplier;
        float left = border.x / scale, bottom = border.y / scale, right = border.z / scale, top = border.w / scale;
        if (left + right > r.width && left + right > 0) { float k = r.width / (left + right); left *= k; right *= k; }
        if (bottom + top > r.height && bottom + top > 0) { float k = r.height / (bottom + top); bottom *= k; top *= k; }
        float[] xs = { r.xMin, r.xMin + left, r.xMax - right, r.xMax };
        float[] ys = { r.yMin, r.yMin + bottom, r.yMax - top, r.yMax };
        for (int x = 0; x < 3; x++)
            for (int y = 0; y < 3; y++)
                if (xs[x + 1] > xs[x] && ys[y + 1] > ys[y])
                    vh.AddQuad(Rect.MinMaxRect(xs[x], ys[y], xs[x + 1], ys[y + 1]), c);
    }

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }
    public virtual float minWidth => 0;
    public virtual float minHeight => 0;
    public virtual float flexibleWidth => -1;
    public virtual float flexibleHeight => -1;
    public virtual int layoutPriority => 0;

    public virtual float preferredWidth =>
        !m_Sprite ? 0 : (Bordered ? m_Sprite.border.x + m_Sprite.border.z : m_Sprite.rect.width) / pixelsPerUnit;

    public virtual float preferredHeight =>
        !m_Sprite ? 0 : (Bordered ? m_Sprite.border.y + m_Sprite.border.w : m_Sprite.rect.height) / pixelsPerUnit;
}

public class RawImage : MaskableGraphic
{
    Texture m_Texture;

    public Texture texture
    {
        get => m_Texture;
        set { if (ReferenceEquals(m_Texture, value)) return; m_Texture = value; SetVerticesDirty(); }
    }
}
