// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, VertexHelper, BaseMeshEffect, GraphicRaycaster),
// so SevenUI builds and runs without the engine.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

// The canvases' turn: layout on Host.LayoutUpdate, then every dirty graphic's mesh on Host.GraphicUpdate.
static class UiLoop
{
    public static readonly List<Graphic> graphics = new();
    public static readonly List<UIBehaviour> controllers = new();
    public static readonly List<Selectable> selectables = new();

    static UiLoop()
    {
        Host.LayoutUpdate += () => LayoutRebuilder.Run(null);
        Host.GraphicUpdate += RebuildGraphics;
        Host.Resetting += () => { graphics.Clear(); controllers.Clear(); selectables.Clear(); };
    }

    static void RebuildGraphics()
    {
        foreach (var g in graphics.ToArray())
        {
            if (!g || !g.IsActive()) continue;
            // A resized rect needs a new mesh too (what Unity's dimension-change callback does).
            var rect = g.rectTransform.rect;
            if (!g.verticesDirty && rect == g.builtRect) continue;
            g.verticesDirty = false;
            g.builtRect = rect;
            g.Rebuild();
        }
    }
}

public class VertexHelper
{
    // Stand-in only: the mesh as built, readable by tests.
    public readonly List<UIVertex> vertices = new();
    public readonly List<int> indices = new();

    public int currentVertCount => vertices.Count;

    public void Clear()
    {
        vertices.Clear();
        indices.Clear();
    }

    public void AddVert(Vector3 position, Color32 color, Vector2 uv0) =>
        vertices.Add(new UIVertex { position = position, color = color });

    public void AddTriangle(int idx0, int idx1, int idx2)
    {
        indices.Add(idx0);
        indices.Add(idx1);
        indices.Add(idx2);
    }

    public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
    public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;

    // Texture coordinates are not kept: nothing samples a texture here.
    internal void AddQuad(Rect position, Color32 color)
    {
        int first = currentVertCount;
        AddVert(new Vector3(position.xMin, position.yMin), color, default);
        AddVert(new Vector3(position.xMin, position.yMax), color, default);
        AddVert(new Vector3(position.xMax, position.yMax), color, default);
        AddVert(new Vector3(position.xMax, position.yMin), color, default);
        AddTriangle(first, first + 1, first + 2);
        AddTriangle(first + 2, first + 3, first);
    }
}

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : UIBehaviour
{
    static Material defaultUiMaterial;
    Color m_Color = Color.white;
    Material m_Material;
    internal bool verticesDirty = true;
    internal Rect builtRect;

    // Stand-in only: the mesh of the last rebuild (OnPopulateMesh, then the mesh effects).
    public readonly VertexHelper lastMesh = new();
    // Stand-in for the CanvasRenderer colour a Selectable's transition sets; drawn as color * tint.
    public Color tint = Color.white;

    public virtual Color color
    {
        get => m_Color;
        set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
    }

    public virtual Material defaultMaterial =>
        defaultUiMaterial ? defaultUiMaterial : defaultUiMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

    public virtual Material material
    {
        get => m_Material ? m_Material : defaultMaterial;
        set { if (ReferenceEquals(m_Material, value)) return; m_Material = value; SetVerticesDirty(); }
    }

    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => (RectTransform)transform;

    public Canvas canvas
    {
        get
        {
            for (var t = transform; t; t = t.parent)
                if (t.GetComponent<Canvas>() is Canvas c && c.isActiveAndEnabled) return c;
            return null;
        }
    }

    public virtual void SetVerticesDirty() => verticesDirty = true;
    public virtual void SetLayoutDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

    public virtual void SetAllDirty()
    {
        SetLayoutDirty();
        SetVerticesDirty();
    }

    protected override void OnEnable()
    {
        UiLoop.graphics.Add(this);
        SetAllDirty();
    }

    protected override void OnDisable()
    {
        UiLoop.graphics.Remove(this);
        SetLayoutDirty();
    }

    public virtual void Rebuild()
    {
        lastMesh.Clear();
        OnPopulateMesh(lastMesh);
        foreach (var effect in GetComponents<BaseMeshEffect>())
            if (effect.IsActive()) effect.ModifyMesh(lastMesh);
    }

    protected virtual void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        vh.AddQuad(rectTransform.rect, color);
    }
}

public abstract class MaskableGraphic : Graphic { }

public abstract class BaseMeshEffect : UIBehaviour
{
    public Graphic graphic => GetComponent<Graphic>();

    protected override void OnEnable() => Touch();
    protected override void OnDisable() => Touch();

    void Touch()
    {
        if (graphic is Graphic g) g.SetVerticesDirty();
    }

    public abstract void ModifyMesh(VertexHelper vh);
}

// Its presence (enabled) on a canvas lets the event system hit that canvas's graphics.
public class GraphicRaycaster : UIBehaviour { }
