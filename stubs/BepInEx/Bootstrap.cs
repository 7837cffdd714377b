// Stand-in for BepInEx's chainloader, so SevenUI builds and runs without the mod loader: the host names the plug-ins to load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

    static Chainloader() => Host.Resetting += PluginInfos.Clear;

    /// <summary>Loads each plug-in type on its own GameObject, after the given plug-ins it depends on (hard or soft).</summary>
    public static void Load(params Type[] pluginTypes)
    {
        // Only the types passed in are loaded here, whereas BepInEx finds plug-ins by scanning its
        // plugins folder.
        var byGuid = pluginTypes.ToDictionary(t => Metadata(t).GUID);
        var visiting = new HashSet<string>();
        foreach (var guid in byGuid.Keys) Visit(guid, byGuid, visiting);
    }

    private static BepInPlugin Metadata(Type type) => type.GetCustomAttribute<BepInPlugin>()
        ?? throw new ArgumentException($"{type} has no BepInPlugin attribute");

    private static void Visit(string guid, Dictionary<string, Type> byGuid, HashSet<string> visiting)
    {
        if (PluginInfos.ContainsKey(guid) || !visiting.Add(guid)) return;
        var type = byGuid[guid];
        var metadata = Metadata(type);
        foreach (var dependency in type.GetCustomAttributes<BepInDependency>())
        {
            if (byGuid.ContainsKey(dependency.DependencyGUID)) Visit(dependency.DependencyGUID, byGuid, visiting);
            if (dependency.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(dependency.DependencyGUID))
            {
                log.LogError($"Could not load [{metadata.Name} {metadata.Version}] because it has missing dependencies: {dependency.DependencyGUID}");
                return;
            }
        }
        log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
        var info = new PluginInfo { Metadata = metadata };
        PluginInfos[guid] = info;
        // Each plug-in gets its own GameObject here, whereas BepInEx adds them all to its single
        // manager object.
        info.Instance = (BaseUnityPlugin)new GameObject(metadata.Name).AddComponent(type);
    }
}
