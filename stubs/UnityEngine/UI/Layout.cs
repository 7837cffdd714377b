// Stand-in for Unity's auto layout (layout elements, groups, fitters, LayoutUtility, LayoutRebuilder, the canvas scaler),
// so SevenUI builds and runs without the engine.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public interface ILayoutElement
{
    void CalculateLayoutInputHorizontal();
    void CalculateLayoutInputVertical();
    float minWidth { get; }
    float preferredWidth { get; }
    float flexibleWidth { get; }
    float minHeight { get; }
    float preferredHeight { get; }
    float flexibleHeight { get; }
    int layoutPriority { get; }
}

public interface ILayoutIgnorer
{
    bool ignoreLayout { get; }
}

public interface ILayoutController
{
    void SetLayoutHorizontal();
    void SetLayoutVertical();
}

// Controls its own rect (fitters); runs before the groups on the same object.
public interface ILayoutSelfController : ILayoutController { }

public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
{
    public bool ignoreLayout { get; set; }
    public float minWidth { get; set; } = -1;
    public float minHeight { get; set; } = -1;
    public float preferredWidth { get; set; } = -1;
    public float preferredHeight { get; set; } = -1;
    public float flexibleWidth { get; set; } = -1;
    public float flexibleHeight { get; set; } = -1;
    public int layoutPriority { get; set; } = 1;
    public void CalculateLayoutInputHorizontal() { }
    public void CalculateLayoutInputVertical() { }
}

public static class LayoutUtility
{
    public static float GetMinSize(RectTransform rect, int axis) => GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight);
    public static float GetPreferredSize(RectTransform rect, int axis) =>
        Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
    public static float GetFlexibleSize(RectTransform rect, int axis) => GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);

    // The enabled layout element with the highest priority that sets the property (>= 0) wins; a tie takes the larger value.
    static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
    {
        float value = 0;
        int priority = int.MinValue;
        foreach (var c in rect.GetComponents<Component>())
        {
            if (c is not ILayoutElement e || !Live(c)) continue;
            float v = property(e);
            if (v < 0) continue;
            if (e.layoutPriority > priority) (value, priority) = (v, e.layoutPriority);
            else if (e.layoutPriority == priority && v > value) value = v;
        }
        return value;
    }

    internal static bool Live(Component c) => c is not Behaviour b || b.isActiveAndEnabled;
}

public static class LayoutRebuilder
{
    // Every Host.LayoutUpdate lays out all enabled groups and fitters, so a marked rect is recomputed before the next render anyway.
    public static void MarkLayoutForRebuild(RectTransform rect) { }

    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => Run(layoutRoot);

    // Lays out every enabled controller (under limit, or everywhere): each from its root, the topmost rect reached through
    // parents with enabled groups; outer roots first, so inner ones see their final size. Per root: sizes children before
    // parents, then placement parents before children, the horizontal axis before the vertical.
    internal static void Run(RectTransform limit)
    {
        var roots = new List<RectTransform>();
        if (limit) roots.Add(limit);
        foreach (var c in UiLoop.controllers.ToArray())
        {
            if (!c || !c.isActiveAndEnabled || c.transform is not RectTransform t || limit && !t.IsChildOf(limit)) continue;
            while (t != limit && t.parent is RectTransform parent && Group(parent)) t = parent;
            if (!roots.Contains(t)) roots.Add(t);
        }
        roots.Sort((a, b) => Depth(a).CompareTo(Depth(b)));
        foreach (var root in roots)
            for (int axis = 0; axis < 2; axis++)
            {
                Calculate(root, axis);
                Place(root, axis);
            }
    }

    static int Depth(Transform t)
    {
        int depth = 0;
        for (; t.parent; t = t.parent) depth++;
        return depth;
    }

    internal static LayoutGroup Group(Transform t) =>
        t.GetComponent<LayoutGroup>() is LayoutGroup g && g.isActiveAndEnabled ? g : null;

    static void Calculate(RectTransform rect, int axis)
    {
        if (!rect.gameObject.activeInHierarchy) return;
        if (Group(rect))
            for (int i = 0; i < rect.childCount; i++)
                if (rect.GetChild(i) is RectTransform child) Calculate(child, axis);
        foreach (var c in rect.GetComponents<Component>())
            if (c is ILayoutElement e && LayoutUtility.Live(c))
                if (axis == 0) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical();
    }

    static void Place(RectTransform rect, int axis)
    {
        if (!rect.gameObject.activeInHierarchy) return;
        var controllers = rect.GetComponents<Component>();
        foreach (bool self in new[] { true, false })
            foreach (var c in controllers)
                if (c is ILayoutController lc && lc is ILayoutSelfController == self && LayoutUtility.Live(c))
                    if (axis == 0) lc.SetLayoutHorizontal(); else lc.SetLayoutVertical();
        if (Group(rect))
            for (int i = 0; i < rect.childCount; i++)
                if (rect.GetChild(i) is RectTransform child) Place(child, axis);
    }

    internal static float Get(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
    internal static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);

    // Sets the rect's size on one axis, keeping its anchors.
    internal static void SetSize(RectTransform rect, int axis, float size)
    {
        var parentSize = rect.parent is RectTransform p ? Get(p.rect.size, axis) : 0;
        rect.sizeDelta = With(rect.sizeDelta, axis, size - parentSize * (Get(rect.anchorMax, axis) - Get(rect.anchorMin, axis)));
    }
}

[RequireComponent(typeof(RectTransform))]
public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
{
    readonly float[] totalMin = new float[2], totalPreferred = new float[2], totalFlexible = new float[2];
    protected readonly List<RectTransform> rectChildren = new();

    public RectOffset padding { get; set; } = new RectOffset();
    public TextAnchor childAlignment { get; set; }
    protected RectTransform rectTransform => (RectTransform)transform;

    public virtual float minWidth => totalMin[0];
    public virtual float preferredWidth => totalPreferred[0];
    public virtual float flexibleWidth => totalFlexible[0];
    public virtual float minHeight => totalMin[1];
    public virtual float preferredHeight => totalPreferred[1];
    public virtual float flexibleHeight => totalFlexible[1];
    public virtual int layoutPriority => 0;

    protected override void OnEnable() => UiLoop.controllers.Add(this);
    protected override void OnDisable() => UiLoop.controllers.Remove(this);

    // The active children that no enabled ILayoutIgnorer takes out, in sibling order.
    public virtual void CalculateLayoutInputHorizontal()
    {
        rectChildren.Clear();
        for (int i = 0; i < rectTransform.childCount; i++)
        {
            if (rectTransform.GetChild(i) is not RectTransform child || !child.gameObject.activeInHierarchy) continue;
            bool ignored = false;
            foreach (var c in child.GetComponents<Component>())
                ignored |= c is ILayoutIgnorer ignorer && LayoutUtility.Live(c) && ignorer.ignoreLayout;
            if (!ignored) rectChildren.Add(child);
        }
    }

    public abstract void CalculateLayoutInputVertical();
    public abstract void SetLayoutHorizontal();
    public abstract void SetLayoutVertical();

    protected float Padding(int axis) => axis == 0 ? padding.left + padding.right : padding.vertical;
    protected float Alignment(int axis) => axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;
    protected float TotalPreferred(int axis) => totalPreferred[axis];
    protected float TotalMin(int axis) => totalMin[axis];
    protected float TotalFlexible(int axis) => totalFlexible[axis];

    protected void SetLayoutInputForAxis(float min, float preferred, float flexible, int axis)
    {
        totalMin[axis] = min;
        totalPreferred[axis] = preferred;
        totalFlexible[axis] = flexible;
    }

    // Where content of this size starts on the axis (from the left or the top edge), by padding and childAlignment.
    protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
    {
        float surplus = LayoutRebuilder.Get(rectTransform.rect.size, axis) - requiredSpaceWithoutPadding - Padding(axis);
        return (axis == 0 ? padding.left : padding.top) + surplus * Alignment(axis);
    }

    // Anchors the child to the left (x) or top (y) edge, pos from that edge; size < 0 keeps its size.
    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size = -1)
    {
        if (size < 0) size = LayoutRebuilder.Get(rect.sizeDelta, axis);
        // Only this axis's anchor moves to its edge here; Unity sets both anchors to the
        // upper-left corner in one step.
        rect.anchorMin = LayoutRebuilder.With(rect.anchorMin, axis, axis);
        rect.anchorMax = LayoutRebuilder.With(rect.anchorMax, axis, axis);
        rect.sizeDelta = LayoutRebuilder.With(rect.sizeDelta, axis, size);
        float pivot = LayoutRebuilder.Get(rect.pivot, axis);
        rect.anchoredPosition = LayoutRebuilder.With(rect.anchoredPosition, axis, axis == 0 ? pos + size * pivot : -pos - size * (1 - pivot));
    }
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }
    public bool childForceExpandWidth { get; set; } = true;
    public bool childForceExpandHeight { get; set; } = true;
    public bool childControlWidth { get; set; } = true;
    public bool childControlHeight { get; set; } = true;

    void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
    {
        if (axis == 0 ? childControlWidth : childControlHeight)
        {
            min = LayoutUtility.GetMinSize(child, axis);
            preferred = LayoutUtility.GetPreferredSize(child, axis);
            flexible = LayoutUtility.GetFlexibleSize(child, axis);
        }
        else
        {
            min = preferred = LayoutRebuilder.Get(child.sizeDelta, axis);
            flexible = 0;
        }
        if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) flexible = Mathf.Max(flexible, 1);
    }

    protected void CalcAlongAxis(int axis, bool isVertical)
    {
        float pad = Padding(axis), min = pad, preferred = pad, flexible = 0;
        bool across = isVertical ^ (axis == 1);
        foreach (var child in rectChildren)
        {
            ChildSizes(child, axis, out var cMin, out var cPreferred, out var cFlexible);
            if (across)
            {
                min = Mathf.Max(cMin + pad, min);
                preferred = Mathf.Max(cPreferred + pad, preferred);
                flexible = Mathf.Max(cFlexible, flexible);
            }
            else
            {
                min += cMin + spacing;
                preferred += cPreferred + spacing;
                flexible += cFlexible;
            }
        }
        if (!across && rectChildren.Count > 0)
        {
            min -= spacing;
            preferred -= spacing;
        }
        SetLayoutInputForAxis(min, Mathf.Max(min, preferred), flexible, axis);
    }

    protected void SetChildrenAlongAxis(int axis, bool isVertical)
    {
        float size = LayoutRebuilder.Get(rectTransform.rect.size, axis);
        bool control = axis == 0 ? childControlWidth : childControlHeight;
        float alignment = Alignment(axis);
        // A controlled child gets the size; another keeps its own, aligned within it.
        void Put(RectTransform child, float pos, float space)
        {
            if (control) SetChildAlongAxis(child, axis, pos, space);
            else SetChildAlongAxis(child, axis, pos + (space - LayoutRebuilder.Get(child.sizeDelta, axis)) * alignment);
        }
        if (isVertical ^ (axis == 1))
        {
            float inner = size - Padding(axis);
            foreach (var child in rectChildren)
            {
                ChildSizes(child, axis, out var min, out var preferred, out var flexible);
                float space = Mathf.Clamp(inner, min, flexible > 0 ? size : preferred);
                Put(child, GetStartOffset(axis, space), space);
            }
            return;
        }
        float pos = axis == 0 ? padding.left : padding.top, perFlexible = 0, surplus = size - TotalPreferred(axis);
        if (surplus > 0)
        {
            if (TotalFlexible(axis) == 0) pos = GetStartOffset(axis, TotalPreferred(axis) - Padding(axis));
            else perFlexible = surplus / TotalFlexible(axis);
        }
        float lerp = TotalMin(axis) == TotalPreferred(axis) ? 0 : Mathf.Clamp01((size - TotalMin(axis)) / (TotalPreferred(axis) - TotalMin(axis)));
        foreach (var child in rectChildren)
        {
            ChildSizes(child, axis, out var min, out var preferred, out var flexible);
            float childSize = min + (preferred - min) * lerp + flexible * perFlexible;
            Put(child, pos, childSize);
            pos += childSize + spacing;
        }
    }
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        CalcAlongAxis(0, false);
    }

    public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
    public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
    public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        CalcAlongAxis(0, true);
    }

    public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
    public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
    public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
}

public class GridLayoutGroup : LayoutGroup
{
    // Cells always fill rows from the upper left: nothing sets another corner or axis.
    public enum Corner { UpperLeft }
    public enum Axis { Horizontal }
    public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

    public Corner startCorner { get; set; }
    public Axis startAxis { get; set; }
    public Vector2 cellSize { get; set; } = new Vector2(100, 100);
    public Vector2 spacing { get; set; }
    public Constraint constraint { get; set; }
    int m_ConstraintCount = 2;
    public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

    int Count => rectChildren.Count;
    static int Ceil(int n, int per) => n <= 0 ? 0 : (n - 1) / per + 1;

    // How many cells fit across the rect on the axis (at least one).
    int Fit(int axis)
    {
        float step = LayoutRebuilder.Get(cellSize, axis) + LayoutRebuilder.Get(spacing, axis);
        if (step <= 0) return int.MaxValue;
        float room = LayoutRebuilder.Get(rectTransform.rect.size, axis) - Padding(axis) + LayoutRebuilder.Get(spacing, axis) + 0.001f;
        return Mathf.Max(1, Mathf.FloorToInt(room / step));
    }

    void Input(int axis, int minCells, int preferredCells)
    {
        float cell = LayoutRebuilder.Get(cellSize, axis), gap = LayoutRebuilder.Get(spacing, axis);
        SetLayoutInputForAxis(Padding(axis) + (cell + gap) * minCells - gap, Padding(axis) + (cell + gap) * preferredCells - gap, -1, axis);
    }

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        int min = 1, preferred = Mathf.CeilToInt(Mathf.Sqrt(Count));
        if (constraint == Constraint.FixedColumnCount) min = preferred = constraintCount;
        else if (constraint == Constraint.FixedRowCount) min = preferred = Ceil(Count, constraintCount);
        Input(0, min, preferred);
    }

    public override void CalculateLayoutInputVertical()
    {
        int rows = constraint == Constraint.FixedColumnCount ? Ceil(Count, constraintCount)
            : constraint == Constraint.FixedRowCount ? constraintCount
            : Ceil(Count, Fit(0));
        Input(1, rows, rows);
    }

    public override void SetLayoutHorizontal() => Arrange(0);
    public override void SetLayoutVertical() => Arrange(1);

    /// <summary>
    /// Each axis is positioned in its own pass here; Unity's grid only sizes the cells in the
    /// horizontal pass and positions both axes in the vertical pass.
    /// </summary>
    void Arrange(int axis)
    {
        int n = Count;
        if (n == 0) return;
        int columns, rows;
        if (constraint == Constraint.FixedColumnCount) rows = Ceil(n, columns = constraintCount);
        else if (constraint == Constraint.FixedRowCount) columns = Ceil(n, rows = constraintCount);
        else (columns, rows) = (Fit(0), Fit(1));
        int used = axis == 0 ? Mathf.Clamp(columns, 1, n) : Mathf.Clamp(rows, 1, Ceil(n, columns));
        float cell = LayoutRebuilder.Get(cellSize, axis), gap = LayoutRebuilder.Get(spacing, axis);
        float start = GetStartOffset(axis, used * cell + (used - 1) * gap);
        for (int i = 0; i < n; i++)
            SetChildAlongAxis(rectChildren[i], axis, start + (cell + gap) * (axis == 0 ? i % columns : i / columns), cell);
    }
}

public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
{
    public enum FitMode { Unconstrained, MinSize, PreferredSize }

    public FitMode horizontalFit { get; set; }
    public FitMode verticalFit { get; set; }

    protected override void OnEnable() => UiLoop.controllers.Add(this);
    protected override void OnDisable() => UiLoop.controllers.Remove(this);

    public void SetLayoutHorizontal() => Fit(0, horizontalFit);
    public void SetLayoutVertical() => Fit(1, verticalFit);

    void Fit(int axis, FitMode mode)
    {
        if (mode == FitMode.Unconstrained) return;
        var rect = (RectTransform)transform;
        LayoutRebuilder.SetSize(rect, axis, mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis));
    }
}

// Scales its canvas with the screen, matching height: the canvas stays referenceResolution.y units high.
public class CanvasScaler : UIBehaviour
{
    Vector2 reference = new(800f, 600f);

    public Vector2 referenceResolution { get => reference; set { reference = value; Handle(); } }

    void Update() => Handle();

    void Handle()
    {
        var canvas = GetComponent<Canvas>();
        // Unity's CanvasScaler scales like this only in Scale With Screen Size mode with the match
        // set fully to height; its default mode keeps a constant pixel size, and its default match
        // is width.
        float scale = Screen.height / reference.y;
        if (canvas && canvas.scaleFactor != scale) canvas.scaleFactor = scale;
    }
}

// Only type-tested: nothing adds one.
public class AspectRatioFitter : UIBehaviour { }
