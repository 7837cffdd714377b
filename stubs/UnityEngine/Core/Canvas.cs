// Stand-in for Unity's Canvas, CanvasGroup, CanvasRenderer, Camera, RectTransformUtility and UIVertex, so SevenUI builds and runs without the engine.
using System;

namespace UnityEngine;

// Every canvas here is an overlay: no camera is ever made.
public enum RenderMode { ScreenSpaceOverlay }

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public static event Action willRenderCanvases;

    float m_ScaleFactor = 1;

    Canvas() => Drive();

    public Camera worldCamera { get; }
    public RenderMode renderMode { get; set; }

    // Nested canvases take the scale of their root canvas, as in the engine.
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
        if (destroyed || transform is not RectTransform rt || rootCanvas != this) return;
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
        foreach (var c in Live<Canvas>()) c.Drive();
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

// Never made (every canvas is an overlay); src only passes the null a canvas's worldCamera gives.
public class Camera : Behaviour
{
    public Rect pixelRect => new(0, 0, Screen.width, Screen.height);
}

// The camera is always null: an overlay canvas, where world units are screen pixels.
public static class RectTransformUtility
{
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

    // The screen point pushed along the view axis (+z) onto the rect's plane.
    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
    {
        worldPoint = Vector2.zero;
        Vector3 origin = screenPoint, normal = rect.rotation * Vector3.forward;
        if (Mathf.Abs(normal.z) < 1e-6f) return false;
        worldPoint = origin + Vector3.forward * (Vector3.Dot(normal, rect.position - origin) / normal.z);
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
    public Color32 color;
}
