using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace SevenUI;

/// <summary>
/// The full equipment description text for the detail panel, upgraded by LookingGlass's stack scaling.
/// </summary>
/// <remarks>
/// When the icon's tooltip override does not already carry the description, the text is rebuilt
/// from the def, with LookingGlass's own calculations reused through its public
/// <c>GetEquipmentExtras</c>; when its surfaces are absent the text stays plain.
/// </remarks>
internal static class EquipmentDescriptions
{
    /// <summary>LookingGlass's plugin GUID, as the menu also keys off it.</summary>
    private const string LookingGlassGUID = "droppod.lookingglass";

    /// <summary>Its tooltip logic, which computes the stack/level scaling.</summary>
    private const string ItemStatsType = "LookingGlass.ItemStatsNameSpace.ItemStats";

    /// <summary>The method returning the rebuilt equipment text for a master and an equipment.</summary>
    private const string ExtrasMethod = "GetEquipmentExtras";

    /// <summary>Where LookingGlass keeps its number format.</summary>
    private const string DefinitionsType = "LookingGlass.StatsDisplay.StatsDisplayDefinitions";

    /// <summary>The number format in question.</summary>
    private const string PrecisionField = "floatPrecision";

    /// <summary>What LookingGlass uses when there is no settings file yet.</summary>
    private const string DefaultPrecision = "0.##";

    /// <summary>The token stock gives a disabled equipment its name.</summary>
    private const string DisabledNameToken = "EQUIPMENT_DISABLED_NAME";

    /// <summary>Cooldown reduction is shown as a percentage.</summary>
    private const float Percent = 100f;

    /// <summary>
    /// This is set only once the plugin instance exists. Until then Find retries on each call.
    /// </summary>
    private static bool looked;
    private static MethodInfo extras;
    private static FieldInfo precision;
    private static bool failed;
    private static readonly Type[] ExtrasParameters = { typeof(CharacterMaster), typeof(EquipmentIndex) };

    /// <summary>
    /// The headline for the panel: the tooltip's title when it belongs to this equipment, otherwise its name.
    /// </summary>
    public static string Title(EquipmentDef equipment, TooltipProvider provider)
    {
        return Current(equipment, provider) ? provider.titleText : Language.GetString(equipment.nameToken);
    }

    /// <summary>
    /// Equipment body text for <paramref name="equipment"/>; <paramref name="icon"/> supplies its tooltip state.
    /// </summary>
    public static string Body(EquipmentDef equipment, EquipmentIcon icon)
    {
        TooltipProvider provider = icon.tooltipProvider;
        string description = Language.GetString(equipment.descriptionToken);
        string text = provider ? provider.overrideBodyText : null;
        // Without an override there is nothing to upgrade, so the plain description is returned.
        if (string.IsNullOrEmpty(text)) return description;
        // An override that starts with the description already carries whatever was added to it.
        if (text.StartsWith(description, StringComparison.Ordinal)) return text;
        // The result is null when LookingGlass is absent or failed, and that falls back to the
        // plain description.
        return WithStats(equipment, icon.targetInventory) ?? description;
    }

    private static bool Current(EquipmentDef equipment, TooltipProvider provider)
    {
        // The disabled-name token still counts as this equipment's tooltip.
        return provider && (provider.titleToken == equipment.nameToken || provider.titleToken == DisabledNameToken);
    }

    /// <summary>
    /// The description with its cooldown and item-extra scaling applied, or null when LookingGlass
    /// is unavailable or its surfaces have changed shape.
    /// </summary>
    private static string WithStats(EquipmentDef equipment, Inventory inventory)
    {
        if (!inventory || !Find()) return null;
        try
        {
            float scale = inventory.CalculateEquipmentCooldownScale();
            // A missing field, or a value that is not a string, falls back to LookingGlass's
            // default format.
            string format = precision?.GetValue(null) as string ?? DefaultPrecision;
            StringBuilder text = new StringBuilder(Language.GetString(equipment.descriptionToken));
            // Example: a 60 s cooldown at scale 0.75 reads "45s", with a base of 60 and a
            // reduction of 25%.
            text.Append("\n\nCooldown: <style=\"cIsUtility\">").Append((equipment.cooldown * scale).ToString(format, CultureInfo.CurrentCulture)).Append("s</style>");
            // Exact comparison: the base and reduction lines appear only when the scale differs
            // from 1.
            if (scale != 1f)
            {
                text.Append(" <style=\"cStack\">(Base: ").Append(equipment.cooldown)
                    .Append(")</style>\nCooldown Reduction: <style=\"cIsUtility\">")
                    .Append(((1f - scale) * Percent).ToString(format, CultureInfo.CurrentCulture))
                    .Append("%</style>");
            }
            CharacterMaster master = inventory.GetComponent<CharacterMaster>();
            // A null result from the method appends nothing.
            text.Append(extras.Invoke(null, new object[] { master, equipment.equipmentIndex }) as string);
            return text.ToString();
        }
        catch (Exception error)
        {
            // This is logged once per session, even though every later call fails the same way.
            if (!failed)
            {
                failed = true;
                // Reflection wraps the thrown exception, so the inner one is the informative part.
                SevenUIPlugin.Log.LogWarning($"LookingGlass's equipment stats failed, so the scoreboard shows the plain description: {error.InnerException ?? error}");
            }
            return null;
        }
    }

    private static bool Find()
    {
        if (looked) return extras != null;
        if (!Chainloader.PluginInfos.TryGetValue(LookingGlassGUID, out BepInEx.PluginInfo plugin) || !plugin.Instance) return false;
        looked = true;
        Assembly assembly = plugin.Instance.GetType().Assembly;
        // Exact parameter types keep an overload with a different signature from matching.
        extras = assembly.GetType(ItemStatsType)?.GetMethod(ExtrasMethod, BindingFlags.Public | BindingFlags.Static, null, ExtrasParameters, null);
        precision = assembly.GetType(DefinitionsType)?.GetField(PrecisionField, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        if (extras == null) SevenUIPlugin.Log.LogWarning($"LookingGlass has no {ItemStatsType}.{ExtrasMethod}, so the scoreboard shows the plain equipment description");
        return extras != null;
    }
}
