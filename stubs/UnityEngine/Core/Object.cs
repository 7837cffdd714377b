// Stand-in for Unity's Object, ScriptableObject and Resources, so SevenUI builds and runs without the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { HideAndDontSave = 61 }

public class Object
{
    static int nextId;
    // Every live object, in creation order (a destroyed one leaves a null slot, compacted now and then).
    static readonly List<Object> live = new();
    static int holes;
    internal static readonly List<Object> pendingDestroy = new();

    int id;
    string m_Name = "";
    internal bool destroyed;

    public Object() => Register();

    internal void Register()
    {
        id = ++nextId;
        live.Add(this);
    }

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

    // Scene objects go; assets (textures, materials, fonts, ScriptableObjects) outlive a reset, as they outlive a scene load.
    internal static void ResetAll()
    {
        var all = live.ToArray();
        foreach (var o in all)
            if (o is GameObject go && go.transform.parent is null) DestroyImmediate(go);
        foreach (var o in all) if (o is GameObject or Component) o.MarkDestroyed();
        live.RemoveAll(o => o.destroyed);
        pendingDestroy.Clear();
        holes = 0;
    }
}

// Instantiate: a GameObject tree is copied with its components, references into the original remapped to the copies;
// other objects are copied field by field (arrays and lists copied, so the copy can change them alone).
static class Clone
{
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

    sealed class ByReference : IEqualityComparer<object>
    {
        public new bool Equals(object a, object b) => ReferenceEquals(a, b);
        public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }

    internal static Object Make(Object original)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, object>(new ByReference());
        GameObject go = original as GameObject ?? (original as Component)?.gameObject;
        if (go is null)
        {
            var single = (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(original.GetType());
            single.Register();
            map[original] = single;
            CopyFields(original, single, map);
            single.name = original.name + "(Clone)";
            return single;
        }
        var copy = go.CopyTree(map);
        copy.name = go.name + "(Clone)";
        foreach (var pair in map.ToArray())
            if (pair.Key is Component c && c is not Transform) CopyFields(c, pair.Value, map);
        copy.Activate();
        return (Object)map[original];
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

    static void CopyFields(object from, object to, Dictionary<object, object> map)
    {
        foreach (var f in Fields(from.GetType()))
            f.SetValue(to, Map(f.GetValue(from), map));
    }

    // Objects inside the copy become their copies, other Objects stay shared; arrays, lists and [Serializable]
    // classes and structs are copied (each once, so cycles hold); events are not.
    static object Map(object v, Dictionary<object, object> map)
    {
        if (v is null or string or Type or Delegate) return v is Delegate ? null : v;
        if (map.TryGetValue(v, out var done)) return done;
        if (v is Object) return v;
        var type = v.GetType();
        object copy;
        if (v is Array a)
        {
            var arr = (Array)a.Clone();
            map[v] = arr;
            for (int i = 0; i < arr.Length; i++) arr.SetValue(Map(arr.GetValue(i), map), i);
            return arr;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(type);
            map[v] = list;
            foreach (var e in (IList)v) list.Add(Map(e, map));
            return list;
        }
        if (!type.IsSerializable || type.IsPrimitive || type.IsEnum) return v;
        copy = Activator.CreateInstance(type, true);
        if (!type.IsValueType) map[v] = copy;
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
