// Stand-in for Unity's ScrollRect and RectMask2D, so SevenUI builds and runs without the engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

// A scroll view: its content, moved within its viewport as the player scrolls (nothing here scrolls it).
[RequireComponent(typeof(RectTransform))]
public class ScrollRect : UIBehaviour
{
    public RectTransform content { get; set; }
    public RectTransform viewport { get; set; }
}

// Clips the graphics under it to its own rect, so the pointer reaches them only inside it.
[RequireComponent(typeof(RectTransform))]
public class RectMask2D : UIBehaviour
{
    public RectTransform rectTransform => (RectTransform)transform;

    // A disabled mask clips nothing.
    public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (!isActiveAndEnabled) return true;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, eventCamera, out var p)) return false;
        var r = rectTransform.rect;
        return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
    }
}
