// Stand-in for Unity's UnityEvent family (UnityEngine.Events), so SevenUI builds and runs without the engine.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public abstract class UnityEventBase
{
    readonly List<(string method, UnityAction call)> persistent = new();

    // Stand-in only: what the editor serializes on the object; the game's builders register the game's calls here.
    public void AddPersistentListener(string methodName, UnityAction call = null) => persistent.Add((methodName, call));

    public int GetPersistentEventCount() => persistent.Count;
    public string GetPersistentMethodName(int index) => persistent[index].method;

    protected void InvokePersistent()
    {
        foreach (var (_, call) in persistent.ToArray()) call?.Invoke();
    }
}

public class UnityEvent : UnityEventBase
{
    readonly List<UnityAction> listeners = new();

    public void AddListener(UnityAction call) => listeners.Add(call);
    public void RemoveListener(UnityAction call) => listeners.Remove(call);

    public void Invoke()
    {
        InvokePersistent();
        foreach (var call in listeners.ToArray()) call();
    }
}
