// Stand-in for BepInEx's plug-in base and attributes, so SevenUI builds and runs without the mod loader.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = new Version(Version);
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    public string DependencyGUID { get; }
    public DependencyFlags Flags { get; }

    public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
    {
        this.DependencyGUID = DependencyGUID;
        this.Flags = Flags;
    }
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; internal set; }
    public BaseUnityPlugin Instance { get; internal set; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    public ManualLogSource Logger { get; }
    public ConfigFile Config { get; }

    // As in BepInEx, the constructor reads the class's own metadata, so Logger and Config are ready in Awake.
    protected BaseUnityPlugin()
    {
        var metadata = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType()} has no BepInPlugin attribute");
        Logger = new ManualLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), metadata);
    }
}

public static class Paths
{
    /// <summary>
    /// The folder sits under the working directory here and can be set. In BepInEx it lies under
    /// the game's BepInEx folder and cannot be set from outside.
    /// </summary>
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}
