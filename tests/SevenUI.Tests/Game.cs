using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

// The engine, the game and the loader are static, as in the host: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SevenUI.Tests;

// What the host does before a test: a fresh engine, the plug-ins loaded by the chainloader, a run and its HUD.
internal static class Game
{
    public static HUD Hud { get; private set; }
    public static Transform Root => Hud.transform.root;
    public const string Spring = "MainContainer/MainUIArea/SpringCanvas/";
    public static string ConfigFile => Path.Combine(Paths.ConfigPath, SevenUIPlugin.PluginGUID + ".cfg");

    public static void Start(string config = null, params Type[] mods)
    {
        Host.Reset();
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "SevenUI.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Paths.ConfigPath);
        if (config != null) File.WriteAllText(ConfigFile, config);
        Chainloader.Load(new[] { typeof(SevenUIPlugin) }.Concat(mods).ToArray());
        GameHost.StartRun();
        Hud = GameHost.CreateHud();
        Host.RunFrames(3);
    }

    public static void Set(string section, string key, string value)
    {
        Chainloader.PluginInfos[SevenUIPlugin.PluginGUID].Instance.Config[section, key].SetSerializedValue(value);
        Host.RunFrames(2);
    }

    public static Transform Find(string path)
    {
        Transform found = Root.Find(path);
        Assert.True(found, "no object at " + path);
        return found;
    }

    // Where a rect lies on the screen, in pixels: the HUD's canvas is an overlay, drawn without a camera.
    public static Rect OnScreen(Transform rect)
    {
        var corners = new Vector3[4];
        ((RectTransform)rect).GetWorldCorners(corners);
        return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }

    // The first object of that name under the root, inactive ones included.
    public static Transform Named(string name, Transform under = null) =>
        (under ? under : Root).GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
}
