/*
 * Registers the plugin's settings with Risk of Options. Enabled checks whether BepInEx loaded a
 * plugin with that GUID. Register sets the mod's description and an icon read from an embedded
 * resource, then adds a checkbox for each listed boolean setting and a key binding for DumpKey.
 * Enabled touches only BepInEx types, and the Risk of Options types are needed only once Register
 * runs.
 */
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;
using Sprite = UnityEngine.Sprite;

namespace SevenUI
{
    /// <summary>
    /// Optional integration with Risk of Options: every setting becomes an editable
    /// control under the mod's own page. Kept here so the plugin still runs without
    /// the library — the file is only loaded when Risk of Options is installed.
    /// </summary>
    internal static class RiskOfOptionsCompat
    {
        public const string GUID = "com.rune580.riskofoptions";

        const string IconResource = "SevenUI.icon.png";

        /// <summary>
        /// True only when the chainloader has a plugin registered under this GUID.
        /// </summary>
        public static bool Enabled => Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>Kept out of line so the Risk of Options types are only resolved when this runs.</summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void Register(PluginConfig settings)
        {
            ModSettingsManager.SetModDescription("Restyles the HUD: the Barlow font, flat translucent panels, and flat bars.");

            // If the resource is missing or cannot be decoded, the mod is listed without an icon.
            var icon = LoadIcon();
            if (icon)
                ModSettingsManager.SetModIcon(icon);

            // Options are shown in the order they are added here.
            ModSettingsManager.AddOption(new CheckBoxOption(settings.BarlowFont));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.MonospaceDamageNumbers));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.FlatPanels));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.TightMargins));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.ScoreboardBesideRunInfo));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.EquipmentDeck));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.RestyleItemPickers));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.CompactAllyCards));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.GroupAllyCards));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.LevelHud));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.ScoreboardDetailPanel));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.ScoreboardTabs));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.ScoreboardAllies));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.RestylePauseMenu));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.RestyleTooltips));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.TimerHundredths));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.ShowHealthRegen));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugLogging));
            ModSettingsManager.AddOption(new KeyBindOption(settings.DumpKey));
        }

        static Sprite LoadIcon()
        {
            var bytes = UiFactory.ReadResource(IconResource);
            if (bytes == null)
                return null;

            // The 2×2 size is only a starting size: LoadImage resizes the texture to the image it
            // decodes.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // A failed decode gives no icon instead of a blank texture.
            if (!ImageConversion.LoadImage(texture, bytes))
                return null;

            // The sprite covers the whole texture, with its pivot at the center.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
