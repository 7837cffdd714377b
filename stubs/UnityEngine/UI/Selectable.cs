// Stand-in for Unity's Selectable, Button, ColorBlock and Navigation, so SevenUI builds and runs without the engine.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public struct ColorBlock
{
    public Color normalColor { get; set; }
    public Color highlightedColor { get; set; }
    public Color pressedColor { get; set; }
    public Color selectedColor { get; set; }
    public Color disabledColor { get; set; }
    public float colorMultiplier { get; set; }
    public float fadeDuration { get; set; }

    public static ColorBlock defaultColorBlock => new()
    {
        normalColor = new Color32(255, 255, 255, 255),
        highlightedColor = new Color32(245, 245, 245, 255),
        pressedColor = new Color32(200, 200, 200, 255),
        selectedColor = new Color32(245, 245, 245, 255),
        disabledColor = new Color32(200, 200, 200, 128),
        colorMultiplier = 1,
        fadeDuration = 0.1f,
    };
}

public struct Navigation
{
    public enum Mode { Automatic = 3, Explicit = 4 }

    public Mode mode { get; set; }
    public Selectable selectOnUp { get; set; }
    public Selectable selectOnDown { get; set; }
    public Selectable selectOnLeft { get; set; }
    public Selectable selectOnRight { get; set; }
}

public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    bool m_Interactable = true, pointerInside, hasSelection;
    ColorBlock m_Colors = ColorBlock.defaultColorBlock;
    Graphic m_TargetGraphic;

    public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
    public ColorBlock colors { get => m_Colors; set { m_Colors = value; Transition(); } }
    public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; Transition(); } }
    public Image image { get => m_TargetGraphic as Image; set => targetGraphic = value; }
    public bool interactable { get => m_Interactable; set { m_Interactable = value; Transition(); } }

    public virtual bool IsInteractable() => m_Interactable && CanvasGroups.Allow(transform, group => group.interactable);

    protected override void OnEnable()
    {
        if (!UiLoop.selectables.Contains(this)) UiLoop.selectables.Add(this);
        if (!m_TargetGraphic) m_TargetGraphic = GetComponent<Graphic>();
        Transition();
    }

    protected override void OnDisable()
    {
        UiLoop.selectables.Remove(this);
        pointerInside = hasSelection = false;
        if (m_TargetGraphic) m_TargetGraphic.tint = Color.white;
    }

    // Colour tint: the state's colour times the multiplier, applied at once.
    void Transition()
    {
        if (!m_TargetGraphic || !isActiveAndEnabled) return;
        // This stub has no pressed state, so pressedColor is never shown; Unity's Selectable tints
        // with it while the pointer is held down.
        var c = !IsInteractable() ? m_Colors.disabledColor : hasSelection ? m_Colors.selectedColor
            : pointerInside ? m_Colors.highlightedColor : m_Colors.normalColor;
        float k = m_Colors.colorMultiplier;
        m_TargetGraphic.tint = new Color(c.r * k, c.g * k, c.b * k, c.a * k);
    }

    public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; Transition(); }
    public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; Transition(); }
    public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Transition(); }
    public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Transition(); }

    public virtual Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, -1, 0);
    public virtual Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, 1, 0);
    public virtual Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, 0, 1);
    public virtual Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, 0, -1);

    // Explicit: the set neighbour. Automatic: the interactable selectable whose centre lies
    // most squarely and closely that way on the screen plane.
    Selectable Find(Selectable explicitTarget, float dx, float dy)
    {
        if (navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
        // Distances are taken from this rect's centre; Unity's Selectable measures from the point
        // on its own rect's edge that faces the move, so close neighbours can score differently.
        var from = Center(this);
        Selectable best = null;
        float bestScore = 0;
        foreach (var s in UiLoop.selectables)
        {
            if (!s || s == this || !s.IsActive() || !s.IsInteractable()) continue;
            var to = Center(s);
            float x = to.x - from.x, y = to.y - from.y, dot = x * dx + y * dy;
            if (dot <= 0) continue;
            float score = dot / (x * x + y * y);
            if (score > bestScore) (best, bestScore) = (s, score);
        }
        return best;
    }

    static Vector3 Center(Selectable s) =>
        s.transform is RectTransform r ? r.TransformPoint(new Vector3(r.rect.center.x, r.rect.center.y, 0)) : s.transform.position;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick { get; set; } = new();
}
