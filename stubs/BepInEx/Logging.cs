// Stand-in for BepInEx's logging, so SevenUI builds and runs without the mod loader: lines go to Logger.Lines and LogWritten.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging;

public static class Logger
{
    public static event Action<string> LogWritten;
    public static List<string> Lines { get; } = new List<string>();

    static Logger() => UnityEngine.Host.Resetting += Lines.Clear;

    internal static void Write(string level, string source, object data)
    {
        var line = $"[{level,-7}: {source}] {data}";
        Lines.Add(line);
        LogWritten?.Invoke(line);
    }
}

public class ManualLogSource
{
    public string SourceName { get; }

    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public void LogInfo(object data) => Logger.Write("Info", SourceName, data);
    public void LogWarning(object data) => Logger.Write("Warning", SourceName, data);
    public void LogError(object data) => Logger.Write("Error", SourceName, data);
}
