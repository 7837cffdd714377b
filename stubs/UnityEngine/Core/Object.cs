// Stand-in for Unity's Object, ScriptableObject and Resources, so SevenUI builds and runs without the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public class Object
{
    static int nextId;
    // Every live object, in creation order (a destroyed one leaves a null slot, compacted now and then).
    static readonly List<Object> live = new();
    static int holes;
    internal static readonly List<Object> pendingDestroy = new();

    readonly int id = ++nextId;
    string m_Name = "";
    internal bool destroyed;

    public Object() => live.Add(this);

    public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => id;
    public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => id;

    static bool IsNull(Object o) => o is null || o.destroyed;
    public static implicit operator bool(Object o) => !IsNull(o);
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object obj)
    {
        if (obj) pendingDestroy.Add(obj);
    }

    public static void DestroyImmediate(Object obj)
    {
        if (obj) obj.DestroyNow();
    }

    internal virtual void DestroyNow() => MarkDestroyed();

    internal void MarkDestroyed()
    {
        if (destroyed) return;
        destroyed = true;
        holes++;
    }

    // Live instances of T (inactive ones included), in creation order.
    internal static List<T> Live<T>() where T : Object
    {
        if (holes > 64 && holes > live.Count / 2)
        {
            live.RemoveAll(o => o.destroyed);
            holes = 0;
        }
        var found = new List<T>();
        foreach (var o in live)
            if (o is T t && !t.destroyed) found.Add(t);
        return found;
    }

    public static T FindObjectOfType<T>() where T : Object => Live<T>().FirstOrDefault(o => o is not Component c || c.gameObject.activeInHierarchy);

    public static T Instantiate<T>(T original) where T : Object => (T)Clone.Make(original);

    internal static void ResetAll()
    {
        var all = live.ToArray();
        foreach (var o in all)
            if (o is GameObject go && go.transform.parent is null) DestroyImmediate(go);
        foreach (var o in all) o.MarkDestroyed();
        live.Clear();
        pendingDestroy.Clear();
        holes = 0;
    }

    internal virtual Object CloneShallow()
    {
        var copy = (Object)Activator.CreateInstance(GetType(), true);
        Clone.CopyFields(this, copy, null);
        copy.name = name + "(Clone)";
        return copy;
    }
}

// Instantiate: a GameObject tree is copied with its components, references into the original remapped to the copies;
// other objects are copied field by field (arrays and lists copied, so the copy can change them alone).
static class Clone
{
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

    internal static Object Make(Object original)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject go = original as GameObject ?? (original as Component)?.gameObject;
        if (go is null)
            return original.CloneShallow();
        var map = new Dictionary<Object, Object>();
        var copy = go.CopyTree(map);
        copy.name = go.name + "(Clone)";
        foreach (var pair in map)
            if (pair.Key is Component c && pair.Key is not Transform) CopyFields(c, pair.Value, map);
        copy.Activate();
        return map[original];
    }

    // Fields of Object, Component, Behaviour and Transform are the engine's bookkeeping, never copied.
    static FieldInfo[] Fields(Type type)
    {
        lock (fieldCache)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && !typeof(Transform).IsAssignableFrom(t); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[type] = list.ToArray();
        }
    }

    internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
    {
        foreach (var f in Fields(from.GetType()))
            f.SetValue(to, Map(f.GetValue(from), map));
    }

    // Objects inside the copied tree become their copies; arrays, lists and [Serializable] classes are copied; events are not.
    static object Map(object v, Dictionary<Object, Object> map)
    {
        switch (v)
        {
            case null or string or Type: return v;
            case Object o: return map != null && map.TryGetValue(o, out var c) ? c : o;
            case Delegate: return null;
            case Array a:
                var arr = (Array)a.Clone();
                for (int i = 0; i < arr.Length; i++) arr.SetValue(Map(arr.GetValue(i), map), i);
                return arr;
        }
        var type = v.GetType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(type);
            foreach (var e in (IList)v) list.Add(Map(e, map));
            return list;
        }
        if (!type.IsClass || !type.IsSerializable) return v;
        var copy = Activator.CreateInstance(type, true);
        CopyFields(v, copy, map);
        return copy;
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        Messages.Send(so, Messages.Awake);
        Messages.Send(so, Messages.OnEnable);
        return so;
    }

    internal override void DestroyNow()
    {
        if (destroyed) return;
        Messages.Send(this, Messages.OnDisable);
        Messages.Send(this, Messages.OnDestroy);
        MarkDestroyed();
    }
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>().ToArray();
}
