// Stand-in for BepInEx's configuration, so SevenUI builds and runs without the mod loader: a real <GUID>.cfg file, written and read back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration;

public class ConfigDefinition
{
    public string Section { get; }
    public string Key { get; }

    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }
}

public abstract class ConfigEntryBase
{
    public ConfigFile ConfigFile { get; internal set; }
    public ConfigDefinition Definition { get; internal set; }
    public string Description { get; internal set; }
    public abstract Type SettingType { get; }
    public abstract object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => Serialize(BoxedValue);
    /// <summary>
    /// Text that fails to parse throws here, whereas BepInEx's SetSerializedValue logs a warning
    /// and keeps the old value.
    /// </summary>
    public void SetSerializedValue(string text) => BoxedValue = Deserialize(text, SettingType);

    internal static string Serialize(object value) => value switch
    {
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value?.ToString() ?? "",
    };

    internal static object Deserialize(string text, Type type)
    {
        text = text.Trim();
        if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
        if (type.IsEnum) return Enum.Parse(type, text, true);
        // Only enums, KeyboardShortcut and IConvertible types convert here; BepInEx's converter
        // also reads types such as Color and Vector3.
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // A value the file holds in a wrong form is ignored, as BepInEx does.
    internal static bool TryDeserialize(string text, Type type, out object value)
    {
        try { value = Deserialize(text, type); return true; }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
        {
            value = null;
            return false;
        }
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T value;

    public event EventHandler SettingChanged;

    internal ConfigEntry(T defaultValue, T value)
    {
        DefaultValue = defaultValue;
        this.value = value;
    }

    public override Type SettingType => typeof(T);
    public override object DefaultValue { get; }

    public T Value
    {
        get => value;
        set
        {
            if (Serialize(value) == Serialize(this.value)) return;
            this.value = value;
            ConfigFile.Save();
            // Listeners get EventArgs.Empty here, whereas BepInEx passes SettingChangedEventArgs
            // naming the changed entry.
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigFile
{
    private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
    // Values in the file that no Bind has claimed yet: kept and written back, as BepInEx does.
    private readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();
    private readonly BepInPlugin owner;

    public string ConfigFilePath { get; }

    public ConfigFile(string configPath, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = configPath;
        owner = ownerMetadata;
        Reload();
    }

    public ConfigEntryBase this[string section, string key] =>
        entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var found = this[section, key];
        if (found != null)
            return found as ConfigEntry<T> ?? throw new ArgumentException($"{section}/{key} is bound as {found.SettingType}");
        var value = defaultValue;
        if (orphans.TryGetValue((section, key), out var text))
        {
            orphans.Remove((section, key));
            if (ConfigEntryBase.TryDeserialize(text, typeof(T), out var stored)) value = (T)stored;
        }
        var entry = new ConfigEntry<T>(defaultValue, value) { ConfigFile = this, Definition = new ConfigDefinition(section, key), Description = description };
        entries.Add(entry);
        Save();
        return entry;
    }

    public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
    {
        entry = this[section, key] as ConfigEntry<T>;
        return entry != null;
    }

    /// <summary>Reads the file again; bound entries take its values (raising SettingChanged where they differ).</summary>
    public void Reload()
    {
        if (!File.Exists(ConfigFilePath)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(ConfigFilePath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int split = line.IndexOf('=');
            if (split < 0) continue;
            string key = line.Substring(0, split).Trim(), text = line.Substring(split + 1).Trim();
            var entry = this[section, key];
            if (entry == null) orphans[(section, key)] = text;
            else if (ConfigEntryBase.TryDeserialize(text, entry.SettingType, out var stored)) entry.BoxedValue = stored;
        }
    }

    public void Save()
    {
        var text = new StringBuilder();
        text.Append("## Settings file was created by plugin ").Append(owner.Name).Append(" v").Append(owner.Version).Append('\n');
        text.Append("## Plugin GUID: ").Append(owner.GUID).Append('\n');
        var rows = entries.Select(e => (e.Definition.Section, e.Definition.Key, Entry: e, Text: (string)null))
            .Concat(orphans.Select(o => (Section: o.Key.Item1, Key: o.Key.Item2, Entry: (ConfigEntryBase)null, Text: o.Value)));
        // Sections are written in the order their entries were bound here, whereas BepInEx writes
        // them sorted by name.
        foreach (var section in rows.GroupBy(r => r.Section))
        {
            text.Append("\n[").Append(section.Key).Append("]\n");
            foreach (var row in section)
            {
                text.Append('\n');
                if (row.Entry == null)
                {
                    text.Append(row.Key).Append(" = ").Append(row.Text).Append('\n');
                    continue;
                }
                foreach (var line in (row.Entry.Description ?? "").Split('\n'))
                    text.Append("## ").Append(line).Append('\n');
                text.Append("# Setting type: ").Append(row.Entry.SettingType.Name).Append('\n');
                text.Append("# Default value: ").Append(ConfigEntryBase.Serialize(row.Entry.DefaultValue)).Append('\n');
                text.Append(row.Key).Append(" = ").Append(row.Entry.GetSerializedValue()).Append('\n');
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

public struct KeyboardShortcut
{
    private static KeyCode[] allKeys;
    private readonly KeyCode[] modifiers;

    public KeyCode MainKey { get; }
    public IEnumerable<KeyCode> Modifiers => modifiers ?? Array.Empty<KeyCode>();

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        MainKey = mainKey;
        this.modifiers = modifiers ?? Array.Empty<KeyCode>();
    }

    /// <summary>True in the frame the main key goes down while exactly its modifiers are held.</summary>
    public bool IsDown()
    {
        if (MainKey == KeyCode.None || !Input.GetKeyDown(MainKey)) return false;
        var self = this;
        allKeys ??= (KeyCode[])Enum.GetValues(typeof(KeyCode));
        return self.Modifiers.All(Input.GetKey)
            && allKeys.All(k => k == self.MainKey || self.Modifiers.Contains(k) || !Input.GetKey(k));
    }

    /// <summary>"F8", or "F8 + LeftControl" with modifiers; "None" when empty.</summary>
    public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

    internal static KeyboardShortcut Deserialize(string text)
    {
        // Only '+' separates keys here, and a bad name throws. BepInEx's Deserialize also splits
        // on spaces, commas, semicolons and bars, and for a bad name logs an error and gives an
        // empty shortcut.
        var keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
        return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
    }
}
