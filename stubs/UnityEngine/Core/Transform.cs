// Stand-in for Unity's Transform and RectTransform (hierarchy, sibling order, local/world maths, anchored rects), so SevenUI builds and runs without the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal static readonly List<Transform> roots = new();
    // Bumped by every change that can move a rect, so RectTransform.rect can be cached between changes.
    internal static int version;

    internal Transform m_Parent;
    internal List<Transform> children = new();
    internal Vector3 m_LocalPosition;
    Quaternion m_LocalRotation = Quaternion.identity;
    Vector3 m_LocalScale = Vector3.one;

    protected Transform() { }

    /// <summary>
    /// Unlike Unity, which logs a warning when a RectTransform's parent is set through this
    /// property, the stub just calls SetParent with worldPositionStays true.
    /// </summary>
    public Transform parent { get => m_Parent; set => SetParent(value, true); }

    public Transform root
    {
        get
        {
            var t = this;
            while (t.m_Parent is not null) t = t.m_Parent;
            return t;
        }
    }

    public int childCount => children.Count;
    public int hierarchyCount => root.Count();
    public Transform GetChild(int index) => children[index];
    /// <summary>
    /// Enumerates a copy of the child list taken when the enumeration starts, so children added or
    /// moved during a foreach do not change it. Unity's enumerator reads the live children by index
    /// instead.
    /// </summary>
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public virtual Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; version++; } }
    public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; version++; } }
    public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; version++; } }

    public Vector3 position
    {
        get { var m = World; return new(m.x, m.y, m.z); }
        set => localPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
        set => localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }

    /// <summary>
    /// Multiplies scales axis by axis and ignores rotation. A child turned 90° about z under a
    /// parent scaled (2,1,1) gets (2,1,1) here. Unity derives lossyScale from the world matrix and
    /// gives about (1,2,1).
    /// </summary>
    public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

    // Local-to-world matrix and its inverse, cached until anything in the scene moves.
    Affine world, inverse;
    int worldVersion = -1, inverseVersion = -1;

    Affine World
    {
        get
        {
            if (worldVersion == version) return world;
            var local = Affine.TRS(localPosition, m_LocalRotation, m_LocalScale);
            world = m_Parent is null ? local : m_Parent.World * local;
            worldVersion = version;
            return world;
        }
    }

    Affine Inverse
    {
        get
        {
            if (inverseVersion != version) { inverse = World.Inverse(); inverseVersion = version; }
            return inverse;
        }
    }

    public Vector3 TransformPoint(Vector3 p) => World.Point(p);
    public Vector3 InverseTransformPoint(Vector3 p) => Inverse.Point(p);
    public Vector3 TransformVector(Vector3 v) => World.Vector(v);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p is not null && p.IsChildOf(this) || ReferenceEquals(p, m_Parent) && p is not null) return;
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        bool before = m_GameObject.activeInHierarchy;
        Attach(p);
        if (worldPositionStays)
        {
            rotation = rot;
            var ps = p is null ? Vector3.one : p.lossyScale;
            localScale = new(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            position = pos;
        }
        if (before != m_GameObject.activeInHierarchy) Refresh();
    }

    internal void Detach()
    {
        version++;
        if (m_Parent is null)
        {
            int i = roots.LastIndexOf(this);
            if (i >= 0) roots.RemoveAt(i);
            return;
        }
        m_Parent.children.Remove(this);
        m_Parent = null;
    }

    // Detaches, then becomes p's last child (or a root).
    internal void Attach(Transform p)
    {
        Detach();
        if (p is null) { roots.Add(this); return; }
        m_Parent = p;
        p.children.Add(this);
    }

    int Count()
    {
        int n = 1;
        foreach (var c in children) n += c.Count();
        return n;
    }

    List<Transform> Siblings => m_Parent?.children ?? roots;
    public int GetSiblingIndex() => Siblings.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        var list = Siblings;
        list.Remove(this);
        list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        version++;
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public bool IsChildOf(Transform p)
    {
        for (var t = this; t is not null; t = t.m_Parent)
            if (ReferenceEquals(t, p)) return true;
        return false;
    }

    public Transform Find(string path)
    {
        var t = this;
        foreach (var part in path.Split('/'))
        {
            Transform next = null;
            foreach (var c in t.children)
                if (c.m_GameObject.name == part) { next = c; break; }
            if ((t = next) is null) return null;
        }
        return t;
    }

    // Awake/OnEnable/OnDisable for every component below, after an activity change.
    internal void Refresh()
    {
        foreach (var c in m_GameObject.components.ToArray()) Messages.Refresh(c);
        foreach (var child in children.ToArray())
            if (ReferenceEquals(child.m_Parent, this)) child.Refresh();
    }

    internal void Gather(List<GameObject> into)
    {
        into.Add(m_GameObject);
        foreach (var c in children) c.Gather(into);
    }

    internal void Collect<T>(bool includeInactive, List<T> into, bool first) =>
        Collect(includeInactive, m_Parent is null || m_Parent.m_GameObject.activeInHierarchy, into, first);

    bool Collect<T>(bool includeInactive, bool parentActive, List<T> into, bool first)
    {
        bool active = parentActive && m_GameObject.m_Active;
        if (!active && !includeInactive) return false;
        foreach (var c in m_GameObject.components)
            if (c is T t && !c.destroyed)
            {
                into.Add(t);
                if (first) return true;
            }
        foreach (var child in children)
            if (child.Collect(includeInactive, active, into, first)) return true;
        return false;
    }

    // Gives this transform's place, children and local values to the RectTransform replacing it.
    internal void HandOver(RectTransform rect)
    {
        var list = Siblings;
        list[list.IndexOf(this)] = rect;
        rect.m_Parent = m_Parent;
        rect.children = children;
        foreach (var c in children) c.m_Parent = rect;
        CopyTo(rect);
        MarkDestroyed();
        version++;
    }

    internal virtual void CopyTo(Transform t)
    {
        version++;
        t.m_LocalPosition = m_LocalPosition;
        t.m_LocalRotation = m_LocalRotation;
        t.m_LocalScale = m_LocalScale;
    }
}

public class RectTransform : Transform
{
    Vector2 m_AnchorMin = new(0.5f, 0.5f), m_AnchorMax = new(0.5f, 0.5f), m_AnchoredPosition, m_SizeDelta = new(100, 100), m_Pivot = new(0.5f, 0.5f);
    Rect cachedRect;
    int cachedVersion = -1;

    protected RectTransform() { }

    static Vector2 Set(ref Vector2 field, Vector2 value) { version++; return field = value; }
    public Vector2 anchorMin { get => m_AnchorMin; set => Set(ref m_AnchorMin, value); }
    public Vector2 anchorMax { get => m_AnchorMax; set => Set(ref m_AnchorMax, value); }
    public Vector2 pivot { get => m_Pivot; set => Set(ref m_Pivot, value); }
    public Vector2 anchoredPosition { get => m_AnchoredPosition; set => Set(ref m_AnchoredPosition, value); }
    public Vector2 sizeDelta { get => m_SizeDelta; set => Set(ref m_SizeDelta, value); }

    public Vector2 offsetMin
    {
        get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
        set
        {
            var change = value - offsetMin;
            sizeDelta = m_SizeDelta - change;
            anchoredPosition = m_AnchoredPosition + Vector2.Scale(change, Vector2.one - m_Pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
        set
        {
            var change = value - offsetMax;
            sizeDelta = m_SizeDelta + change;
            anchoredPosition = m_AnchoredPosition + Vector2.Scale(change, m_Pivot);
        }
    }

    Rect ParentRect => m_Parent is RectTransform p ? p.rect : Rect.zero;

    public Rect rect
    {
        get
        {
            if (cachedVersion == version) return cachedRect;
            var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
            cachedRect = new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            cachedVersion = version;
            return cachedRect;
        }
    }

    // The point in the parent's rect that anchoredPosition is measured from.
    Vector2 AnchorReference
    {
        get
        {
            var p = ParentRect;
            var a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return p.position + Vector2.Scale(p.size, a);
        }
    }

    public override Vector3 localPosition
    {
        get { var r = AnchorReference + m_AnchoredPosition; return new(r.x, r.y, m_LocalPosition.z); }
        set { anchoredPosition = (Vector2)value - AnchorReference; m_LocalPosition.z = value.z; }
    }

    void GetLocalCorners(Vector3[] fourCornersArray)
    {
        var r = rect;
        fourCornersArray[0] = new(r.xMin, r.yMin);
        fourCornersArray[1] = new(r.xMin, r.yMax);
        fourCornersArray[2] = new(r.xMax, r.yMax);
        fourCornersArray[3] = new(r.xMax, r.yMin);
    }

    /// <summary>
    /// Throws on a null array or one shorter than four, whereas Unity logs an error and returns
    /// without writing.
    /// </summary>
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        GetLocalCorners(fourCornersArray);
        for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
    }

    internal override void CopyTo(Transform t)
    {
        base.CopyTo(t);
        if (t is not RectTransform r) return;
        r.m_AnchorMin = m_AnchorMin; r.m_AnchorMax = m_AnchorMax; r.m_AnchoredPosition = m_AnchoredPosition;
        r.m_SizeDelta = m_SizeDelta; r.m_Pivot = m_Pivot;
        version++;
    }
}

// Rows [a b c x; d e f y; g h i z] of an affine map.
struct Affine
{
    public float a, b, c, d, e, f, g, h, i, x, y, z;

    public static Affine TRS(Vector3 t, Quaternion q, Vector3 s)
    {
        float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z, wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
        return new Affine
        {
            a = (1 - 2 * (yy + zz)) * s.x, b = 2 * (xy - wz) * s.y, c = 2 * (xz + wy) * s.z,
            d = 2 * (xy + wz) * s.x, e = (1 - 2 * (xx + zz)) * s.y, f = 2 * (yz - wx) * s.z,
            g = 2 * (xz - wy) * s.x, h = 2 * (yz + wx) * s.y, i = (1 - 2 * (xx + yy)) * s.z,
            x = t.x, y = t.y, z = t.z,
        };
    }

    public Vector3 Vector(Vector3 p) => new(a * p.x + b * p.y + c * p.z, d * p.x + e * p.y + f * p.z, g * p.x + h * p.y + i * p.z);
    public Vector3 Point(Vector3 p) => new(a * p.x + b * p.y + c * p.z + x, d * p.x + e * p.y + f * p.z + y, g * p.x + h * p.y + i * p.z + z);

    public static Affine operator *(Affine m, Affine n)
    {
        var t = m.Point(new Vector3(n.x, n.y, n.z));
        return new Affine
        {
            a = m.a * n.a + m.b * n.d + m.c * n.g, b = m.a * n.b + m.b * n.e + m.c * n.h, c = m.a * n.c + m.b * n.f + m.c * n.i,
            d = m.d * n.a + m.e * n.d + m.f * n.g, e = m.d * n.b + m.e * n.e + m.f * n.h, f = m.d * n.c + m.e * n.f + m.f * n.i,
            g = m.g * n.a + m.h * n.d + m.i * n.g, h = m.g * n.b + m.h * n.e + m.i * n.h, i = m.g * n.c + m.h * n.f + m.i * n.i,
            x = t.x, y = t.y, z = t.z,
        };
    }

    // A flattened (zero-scale) map has no inverse: everything maps to the origin.
    public Affine Inverse()
    {
        float det = a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        if (Mathf.Abs(det) < 1e-12f) return default;
        float k = 1 / det;
        var r = new Affine
        {
            a = (e * i - f * h) * k, b = (c * h - b * i) * k, c = (b * f - c * e) * k,
            d = (f * g - d * i) * k, e = (a * i - c * g) * k, f = (c * d - a * f) * k,
            g = (d * h - e * g) * k, h = (b * g - a * h) * k, i = (a * e - b * d) * k,
        };
        var t = r.Vector(new Vector3(x, y, z));
        r.x = -t.x; r.y = -t.y; r.z = -t.z;
        return r;
    }
}
