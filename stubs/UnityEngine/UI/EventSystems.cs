// Stand-in for Unity's event system (UnityEngine.EventSystems), so SevenUI builds and runs without the engine.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems;

public class UIBehaviour : MonoBehaviour
{
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }
    public virtual bool IsActive() => isActiveAndEnabled;
}

public interface IEventSystemHandler { }
public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

// No handler reads the event data.
public class BaseEventData { }
public class PointerEventData : BaseEventData { }

// Also plays the input module's part: the host points, clicks and presses arrow keys or Return through it.
public class EventSystem : UIBehaviour
{
    readonly List<GameObject> hovered = new();
    GameObject selected;

    public GameObject currentSelectedGameObject => selected;

    public void SetSelectedGameObject(GameObject target)
    {
        if (selected == target) return;
        var old = selected;
        selected = target;
        var data = new BaseEventData();
        if (old) Send<IDeselectHandler>(old, h => h.OnDeselect(data));
        if (target) Send<ISelectHandler>(target, h => h.OnSelect(data));
    }

    // Stand-in only: moves the pointer to a screen pixel; exit/enter go to the objects it left and entered
    // (the hit graphic's object and its ancestors). Returns the topmost raycast target under it, or null.
    public GameObject PointAt(Vector2 screenPoint)
    {
        var hit = Raycast(screenPoint);
        var chain = new List<GameObject>();
        for (var t = hit ? hit.transform : null; t; t = t.parent) chain.Add(t.gameObject);
        var data = new PointerEventData();
        foreach (var old in hovered.ToArray())
            if (old && !chain.Contains(old)) Send<IPointerExitHandler>(old, h => h.OnPointerExit(data));
        foreach (var now in chain)
            if (!hovered.Contains(now)) Send<IPointerEnterHandler>(now, h => h.OnPointerEnter(data));
        hovered.Clear();
        hovered.AddRange(chain);
        return hit ? hit.gameObject : null;
    }

    // Stand-in only: a click at a screen pixel; the nearest interactable Button at or above the hit is selected and pressed.
    public bool Click(Vector2 screenPoint)
    {
        var hit = PointAt(screenPoint);
        for (var t = hit ? hit.transform : null; t; t = t.parent)
            if (t.GetComponent<Button>() is Button button && button.IsActive() && button.IsInteractable())
            {
                SetSelectedGameObject(button.gameObject);
                button.onClick.Invoke();
                return true;
            }
        return false;
    }

    protected virtual void Update()
    {
        if (!selected || selected.GetComponent<Selectable>() is not Selectable from) return;
        var to = Input.GetKeyDown(KeyCode.LeftArrow) ? from.FindSelectableOnLeft()
            : Input.GetKeyDown(KeyCode.RightArrow) ? from.FindSelectableOnRight()
            : Input.GetKeyDown(KeyCode.UpArrow) ? from.FindSelectableOnUp()
            : Input.GetKeyDown(KeyCode.DownArrow) ? from.FindSelectableOnDown() : null;
        if (to) SetSelectedGameObject(to.gameObject);
        else if (Input.GetKeyDown(KeyCode.Return) && from is Button button && button.IsActive() && button.IsInteractable())
            button.onClick.Invoke();
    }

    // Topmost enabled raycast-target graphic containing the point, on a canvas that has an enabled GraphicRaycaster.
    static Graphic Raycast(Vector2 screenPoint)
    {
        Graphic best = null;
        List<int> bestOrder = null;
        foreach (var g in UiLoop.graphics)
        {
            if (!g.raycastTarget || !g.IsActive() || g.canvas is not Canvas canvas) continue;
            if (canvas.GetComponent<GraphicRaycaster>() is not GraphicRaycaster caster || !caster.isActiveAndEnabled) continue;
            if (!CanvasGroups.Allow(g.transform, group => group.blocksRaycasts)) continue;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, screenPoint, null, out var p)) continue;
            var r = g.rectTransform.rect;
            if (p.x < r.xMin || p.x > r.xMax || p.y < r.yMin || p.y > r.yMax || Clipped(g.transform, screenPoint)) continue;
            var order = DrawOrder(g.transform);
            if (best == null || Later(order, bestOrder)) (best, bestOrder) = (g, order);
        }
        return best;
    }

    // A RectMask2D at or above the graphic lets the pointer reach it only inside the mask's rect.
    static bool Clipped(Transform t, Vector2 screenPoint)
    {
        for (; t; t = t.parent)
            if (t.GetComponent<RectMask2D>() is RectMask2D mask && !mask.IsRaycastLocationValid(screenPoint, null)) return true;
        return false;
    }

    static List<int> DrawOrder(Transform t)
    {
        var path = new List<int>();
        for (; t; t = t.parent) path.Insert(0, t.GetSiblingIndex());
        return path;
    }

    static bool Later(List<int> a, List<int> b)
    {
        for (int i = 0; i < Math.Min(a.Count, b.Count); i++)
            if (a[i] != b[i]) return a[i] > b[i];
        return a.Count > b.Count;
    }

    internal static void Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
    {
        foreach (var c in target.GetComponents<Component>())
            if (c is T handler && (c is not Behaviour b || b.isActiveAndEnabled)) call(handler);
    }
}

static class CanvasGroups
{
    // False when an enabled CanvasGroup at or above t (up to one ignoring its parents) refuses.
    public static bool Allow(Transform t, Func<CanvasGroup, bool> allows)
    {
        for (; t; t = t.parent)
            foreach (var group in t.GetComponents<CanvasGroup>())
            {
                if (!group.enabled) continue;
                if (!allows(group)) return false;
                if (group.ignoreParentGroups) return true;
            }
        return true;
    }
}
