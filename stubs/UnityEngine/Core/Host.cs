// Stand-in for Unity's player loop (Host, driven by the host program), Time, Input, KeyCode and Screen, so SevenUI builds and runs without the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Host
{
    internal const float FrameTime = 1f / 60f;
    public static event Action LayoutUpdate;
    public static event Action GraphicUpdate;
    public static event Action Resetting;

    // One frame: Time, Update/LateUpdate, the canvases' turn, then deferred destroys.
    public static void RunFrame()
    {
        Time.Advance();
        Input.BeginFrame();
        Messages.RunFrame();
        Canvas.DriveAll();
        LayoutUpdate?.Invoke();
        Canvas.RaiseWillRender();
        GraphicUpdate?.Invoke();
        while (Object.pendingDestroy.Count > 0)
        {
            var batch = Object.pendingDestroy.ToArray();
            Object.pendingDestroy.Clear();
            foreach (var o in batch) Object.DestroyImmediate(o);
        }
        Input.EndFrame();
    }

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) RunFrame();
    }

    public static void Press(params KeyCode[] keys) => Input.Press(keys);

    public static void SetScreenSize(int width, int height)
    {
        if (width <= 0 || height <= 0) throw new ArgumentException($"screen size {width}x{height} is not positive");
        Screen.width = width;
        Screen.height = height;
        Canvas.DriveAll();
    }

    public static void Reset()
    {
        Object.ResetAll();
        Messages.runners.Clear();
        Transform.roots.Clear();
        Time.Reset();
        Input.Reset();
        Screen.width = 1920;
        Screen.height = 1080;
        RenderTexture.active = null;
        Canvas.ClearEvent();
        Resetting?.Invoke();
    }
}

public static class Time
{
    public static int frameCount { get; private set; }
    /// <summary>
    /// Every frame lasts exactly 1/60 s here; in Unity deltaTime is the measured time of the last
    /// frame.
    /// </summary>
    public static float deltaTime => frameCount > 0 ? Host.FrameTime : 0;
    // from the frame count, so the clock does not drift with float sums
    public static float time => frameCount * Host.FrameTime;
    public static float unscaledTime => time;

    internal static void Advance() => frameCount++;
    internal static void Reset() => frameCount = 0;
}

public static class Input
{
    static readonly HashSet<KeyCode> pressed = new(), held = new();

    public static bool GetKey(KeyCode key) => held.Contains(key);
    /// <summary>
    /// Both answers come from the same set, filled by Press only for the next frame, so GetKey and
    /// GetKeyDown agree; in Unity GetKey stays true while a key is held, and GetKeyDown only in the
    /// frame it goes down.
    /// </summary>
    public static bool GetKeyDown(KeyCode key) => held.Contains(key);

    internal static void Press(KeyCode[] keys) => pressed.UnionWith(keys);

    internal static void BeginFrame()
    {
        held.Clear();
        held.UnionWith(pressed);
        pressed.Clear();
    }

    internal static void EndFrame() => held.Clear();
    internal static void Reset() { pressed.Clear(); held.Clear(); }
}

public static class Screen
{
    public static int width { get; internal set; } = 1920;
    public static int height { get; internal set; } = 1080;
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
    F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    Mouse0 = 323, Mouse1, Mouse2,
}
