// Stand-in for Unity's Canvas, CanvasGroup, CanvasRenderer, Camera, RectTransformUtility and UIVertex, so SevenUI builds and runs without the engine.
using System.Collections.Generic;

namespace UnityEngine;

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public delegate void WillRenderCanvases();
    public static event WillRenderCanvases willRenderCanvases;
    static readonly List<Canvas> all = new();

    RenderMode m_RenderMode;
    float m_ScaleFactor = 1;

    Canvas()
    {
        all.Add(this);
        Drive();
    }

    public Camera worldCamera { get; set; }

    // Nested canvases take the mode and scale of their root canvas, as in the engine.
    public RenderMode renderMode { get => rootCanvas.m_RenderMode; set { m_RenderMode = value; Drive(); } }
    public float scaleFactor { get => rootCanvas.m_ScaleFactor; set { m_ScaleFactor = value; Drive(); } }

    public Canvas rootCanvas
    {
        get
        {
            var top = this;
            for (var t = transform.parent; t is not null; t = t.parent)
                if (t.gameObject.GetComponent<Canvas>() is Canvas c) top = c;
            return top;
        }
    }

    // A root overlay canvas covers the screen: world units are screen pixels, origin bottom-left.
    void Drive()
    {
        if (destroyed || m_RenderMode != RenderMode.ScreenSpaceOverlay || transform is not RectTransform rt || rootCanvas != this) return;
        float s = m_ScaleFactor;
        var size = new Vector2(Screen.width / s, Screen.height / s);
        var half = new Vector2(0.5f, 0.5f);
        if (rt.anchorMin != Vector2.zero) rt.anchorMin = Vector2.zero;
        if (rt.anchorMax != Vector2.zero) rt.anchorMax = Vector2.zero;
        if (rt.pivot != half) rt.pivot = half;
        if (rt.sizeDelta != size) rt.sizeDelta = size;
        if (rt.localRotation != Quaternion.identity) rt.localRotation = Quaternion.identity;
        if (rt.lossyScale != new Vector3(s, s, s)) { var ps = rt.parent ? rt.parent.lossyScale : Vector3.one; rt.localScale = new(s / ps.x, s / ps.y, s / ps.z); }
        var centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        if (rt.position != centre) rt.position = centre;
    }

    internal static void DriveAll()
    {
        all.RemoveAll(c => c.destroyed);
        foreach (var c in all) c.Drive();
    }

    internal static void RaiseWillRender() => willRenderCanvases?.Invoke();
    internal static void ClearEvent() => willRenderCanvases = null;
}

public class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
    public bool ignoreParentGroups { get; set; }
}

public class CanvasRenderer : Component
{
}

// An orthographic camera looking down its forward axis, one world unit per pixel, the screen centred on it.
public class Camera : Behaviour
{
    public Rect pixelRect => new(0, 0, Screen.width, Screen.height);

    internal Vector2 ToScreen(Vector3 world)
    {
        var l = transform.InverseTransformPoint(world);
        return new(l.x + Screen.width / 2f, l.y + Screen.height / 2f);
    }

    internal Vector3 FromScreen(Vector2 screen) => transform.TransformPoint(new Vector3(screen.x - Screen.width / 2f, screen.y - Screen.height / 2f, 0));
}

public static class RectTransformUtility
{
    // No camera means an overlay canvas: world units are screen pixels.
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam ? cam.ToScreen(worldPoint) : (Vector2)worldPoint;

    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
    {
        worldPoint = Vector2.zero;
        Vector3 origin = cam ? cam.FromScreen(screenPoint) : (Vector3)screenPoint;
        Vector3 dir = cam ? cam.transform.rotation * Vector3.forward : Vector3.forward;
        Vector3 normal = rect.rotation * Vector3.forward;
        float denom = Vector3.Dot(normal, dir);
        if (Mathf.Abs(denom) < 1e-6f) return false;
        worldPoint = origin + dir * (Vector3.Dot(normal, rect.position - origin) / denom);
        return true;
    }

    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
        localPoint = rect.InverseTransformPoint(world);
        return true;
    }
}

public struct UIVertex
{
    public Vector3 position;
    public Vector4 uv0;
    public Color32 color;
}
