// Stand-in for Risk of Options' option types, so SevenUI builds without the mod: each holds the config entry it edits.
using BepInEx.Configuration;

namespace RiskOfOptions.Options;

public abstract class BaseOption
{
    public ConfigEntryBase Entry { get; }

    protected BaseOption(ConfigEntryBase entry) => Entry = entry;
}

public class CheckBoxOption : BaseOption
{
    public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry) { }
}

public class KeyBindOption : BaseOption
{
    public KeyBindOption(ConfigEntry<KeyboardShortcut> configEntry) : base(configEntry) { }
}
