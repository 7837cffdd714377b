// Stand-in for the Risk of Options mod, so SevenUI builds and runs without it: it records each mod's options page for the host to read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions;

[BepInPlugin("com.rune580.riskofoptions", "Risk Of Options", "2.8.2")]
public class RiskOfOptionsPlugin : BaseUnityPlugin
{
}

/// <summary>One mod's page in the options menu, in the order the mod filled it.</summary>
public class ModPage
{
    public string Guid, Name, Description;
    public Sprite Icon;
    public readonly List<BaseOption> Options = new List<BaseOption>();
}

public static class ModSettingsManager
{
    private static readonly Dictionary<string, ModPage> pages = new Dictionary<string, ModPage>();

    static ModSettingsManager() => Host.Resetting += pages.Clear;

    /// <summary>The pages by the GUID of the mod that filled them.</summary>
    public static IReadOnlyDictionary<string, ModPage> Pages => pages;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetModDescription(string description) => Page(Assembly.GetCallingAssembly()).Description = description;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetModIcon(Sprite icon) => Page(Assembly.GetCallingAssembly()).Icon = icon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddOption(BaseOption option) => Page(Assembly.GetCallingAssembly()).Options.Add(option);

    // As the real mod does, the calling assembly's plug-in names the page.
    private static ModPage Page(Assembly caller)
    {
        var metadata = caller.GetTypes().Select(t => t.GetCustomAttribute<BepInPlugin>()).FirstOrDefault(m => m != null)
            ?? throw new InvalidOperationException($"{caller.GetName().Name} holds no BepInEx plug-in");
        if (!pages.TryGetValue(metadata.GUID, out var page))
            pages[metadata.GUID] = page = new ModPage { Guid = metadata.GUID, Name = metadata.Name };
        return page;
    }
}
