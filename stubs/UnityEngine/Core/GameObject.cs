// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour with their messages, so SevenUI builds and runs without the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Holds one required type only; Unity's attribute also takes two or three types, in m_Type1 and
/// m_Type2.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
}

public sealed class GameObject : Object
{
    [ThreadStatic] internal static GameObject constructing;
    static readonly Dictionary<Type, bool> wantsRect = new();

    internal readonly List<Component> components = new();
    internal Transform m_Transform;
    internal bool m_Active = true;

    public GameObject(string name) : this(name, Type.EmptyTypes) { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        m_Transform = (Transform)Create(components.Any(WantsRect) ? typeof(RectTransform) : typeof(Transform));
        this.components.Add(m_Transform);
        Transform.roots.Add(m_Transform);
        foreach (var t in components) AddComponent(t);
    }

    public Transform transform => m_Transform;
    public int layer { get; set; }
    public bool activeSelf => m_Active;

    public bool activeInHierarchy
    {
        get
        {
            for (var t = m_Transform; t is not null; t = t.parent)
                if (!t.m_GameObject.m_Active) return false;
            return true;
        }
    }

    public void SetActive(bool value)
    {
        if (m_Active == value) return;
        bool before = activeInHierarchy;
        m_Active = value;
        if (before != activeInHierarchy) m_Transform.Refresh();
    }

    // Whether a component type is or requires a RectTransform (the only component the stand-ins require).
    static bool WantsRect(Type type)
    {
        lock (wantsRect)
        {
            if (wantsRect.TryGetValue(type, out var known)) return known;
            return wantsRect[type] = typeof(RectTransform).IsAssignableFrom(type)
                || type.GetCustomAttributes(typeof(RequireComponent), true).Any(r => ((RequireComponent)r).m_Type0 == typeof(RectTransform));
        }
    }

    Component Create(Type type)
    {
        var outer = constructing;
        constructing = this;
        try { return (Component)Activator.CreateInstance(type, true); }
        finally { constructing = outer; }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        // Only a RectTransform requirement is met before the component is made; any other type
        // named by RequireComponent is not added here, whereas Unity adds every required
        // component.
        if (WantsRect(componentType)) MakeRect();
        if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
        var c = Create(componentType);
        components.Add(c);
        Messages.Refresh(c);
        return c;
    }

    void MakeRect()
    {
        if (m_Transform is RectTransform) return;
        var rect = (RectTransform)Create(typeof(RectTransform));
        m_Transform.HandOver(rect);
        components[0] = m_Transform = rect;
    }

    public T GetComponent<T>()
    {
        foreach (var c in components)
            if (c is T t && !c.destroyed) return t;
        return default;
    }

    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive)
    {
        var list = new List<T>(1);
        m_Transform.Collect(includeInactive, list, true);
        return list.Count > 0 ? list[0] : default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var list = new List<T>();
        GetComponentsInChildren(includeInactive, list);
        return list.ToArray();
    }

    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
    {
        result.Clear();
        m_Transform.Collect(includeInactive, result, false);
    }

    // Nearest on self or an ancestor; like the engine, objects inactive in the hierarchy are skipped.
    public T GetComponentInParent<T>()
    {
        for (var t = m_Transform; t is not null; t = t.parent)
            if (t.m_GameObject.activeInHierarchy && t.m_GameObject.GetComponent<T>() is T found) return found;
        return default;
    }

    internal override void DestroyNow()
    {
        if (destroyed) return;
        var tree = new List<GameObject>();
        m_Transform.Gather(tree);
        m_Transform.Detach();
        foreach (var go in tree)
            foreach (var c in go.components.ToArray())
                if (c.running) { c.running = false; Messages.Send(c, Messages.OnDisable); }
        foreach (var go in tree)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.awoken && !c.destroyed) Messages.Send(c, Messages.OnDestroy);
                c.MarkDestroyed();
            }
            go.MarkDestroyed();
        }
    }

    internal GameObject CopyTree(Dictionary<object, object> map)
    {
        var copy = new GameObject(name) { m_Active = m_Active, layer = layer };
        if (m_Transform is RectTransform) copy.MakeRect();
        m_Transform.CopyTo(copy.m_Transform);
        map[this] = copy;
        map[m_Transform] = copy.m_Transform;
        foreach (var c in components)
        {
            if (c is Transform || c.destroyed) continue;
            var cc = copy.Create(c.GetType());
            if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
            copy.components.Add(cc);
            map[c] = cc;
        }
        foreach (var child in m_Transform.children)
            child.m_GameObject.CopyTree(map).m_Transform.Attach(copy.m_Transform);
        return copy;
    }

    internal void Activate() => m_Transform.Refresh();
}

public class Component : Object
{
    internal readonly GameObject m_GameObject;
    internal bool awoken, running, listed;

    /// <summary>
    /// A component made with new throws here; Unity only logs a warning for a MonoBehaviour made
    /// that way and leaves an unusable object.
    /// </summary>
    protected Component() => m_GameObject = GameObject.constructing ?? throw new InvalidOperationException("Components are made with GameObject.AddComponent.");

    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject.m_Transform;
    public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
    internal virtual bool Enabled => true;

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
    public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

    internal override void DestroyNow()
    {
        // Destroying a Transform silently does nothing here; Unity also refuses it, but logs an
        // error.
        if (destroyed || this is Transform) return;
        if (running) { running = false; Messages.Send(this, Messages.OnDisable); }
        if (awoken) Messages.Send(this, Messages.OnDestroy);
        m_GameObject.components.Remove(this);
        MarkDestroyed();
    }
}

public class Behaviour : Component
{
    internal bool m_Enabled = true;

    public bool enabled
    {
        get => m_Enabled;
        set
        {
            if (m_Enabled == value) return;
            m_Enabled = value;
            Messages.Refresh(this);
        }
    }

    // True from just before OnEnable to just before OnDisable, as in the engine.
    public bool isActiveAndEnabled => running;
    internal override bool Enabled => m_Enabled;
}

public class MonoBehaviour : Behaviour
{
}

// The engine's messages, found by name on the most derived declaration and cached per type; and the frame's behaviour list.
static class Messages
{
    /// <summary>
    /// There is no Start or FixedUpdate message here, so such methods are never called; Unity calls
    /// Start once before a behaviour's first Update, and FixedUpdate on the physics step.
    /// </summary>
    public const int Awake = 0, OnEnable = 1, OnDisable = 2, Update = 3, LateUpdate = 4, OnDestroy = 5;
    static readonly string[] names = { "Awake", "OnEnable", "OnDisable", "Update", "LateUpdate", "OnDestroy" };
    static readonly Dictionary<Type, Action<object>[]> cache = new();
    static readonly MethodInfo bind = typeof(Messages).GetMethod(nameof(Bind), BindingFlags.NonPublic | BindingFlags.Static);
    internal static readonly List<Component> runners = new();

    static Action<object>[] For(Type type)
    {
        lock (cache)
        {
            if (cache.TryGetValue(type, out var found)) return found;
            var handlers = new Action<object>[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var t = type; t != null && t != typeof(object) && handlers[i] == null; t = t.BaseType)
                {
                    var m = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) handlers[i] = (Action<object>)bind.MakeGenericMethod(t).Invoke(null, new object[] { m });
                }
            return cache[type] = handlers;
        }
    }

    static Action<object> Bind<T>(MethodInfo m)
    {
        var d = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), null, m);
        return o => d((T)o);
    }

    public static void Send(object target, int message) => For(target.GetType())[message]?.Invoke(target);

    // Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.
    public static void Refresh(Component c)
    {
        if (c.destroyed) return;
        bool active = c.m_GameObject.activeInHierarchy;
        if (active && !c.awoken)
        {
            c.awoken = true;
            Send(c, Awake);
            if (c.destroyed) return;
            active = c.m_GameObject.activeInHierarchy;
        }
        bool run = active && c.Enabled;
        if (run == c.running) return;
        c.running = run;
        if (run)
        {
            var h = For(c.GetType());
            if (!c.listed && (h[Update] ?? h[LateUpdate]) != null) { c.listed = true; runners.Add(c); }
            Send(c, OnEnable);
        }
        else Send(c, OnDisable);
    }

    // Update and LateUpdate for the behaviours enabled when the frame began.
    public static void RunFrame()
    {
        int n = runners.Count;
        for (int i = 0; i < n; i++)
            if (runners[i].running) Send(runners[i], Update);
        for (int i = 0; i < n; i++)
            if (runners[i].running) Send(runners[i], LateUpdate);
        runners.RemoveAll(c => !c.running && !(c.listed = false));
    }
}
