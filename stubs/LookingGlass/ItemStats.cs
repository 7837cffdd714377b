// Stand-in for LookingGlass's item stats, so SevenUI's description paths run without the mod: an item's description followed by
// stat lines computed from its stack count, in LookingGlass's text shape.
using System;
using System.Collections.Generic;
using System.Text;
using LookingGlass.StatsDisplay;
using RoR2;
using RoR2.Items;

namespace LookingGlass.ItemStatsNameSpace;

public static class ItemStats
{
    // Per item: each stat's label, style and value for a stack count; "%" values are shares shown as percentages.
    private static readonly Dictionary<string, (string label, string style, string unit, Func<int, float> value)[]> stats =
        new Dictionary<string, (string, string, string, Func<int, float>)[]>
        {
            ["Syringe"] = new[] { ("Attack Speed", "cIsDamage", "%", Linear(0.15f)) },
            ["Bear"] = new[] { ("Block Chance", "cIsHealing", "%", Hyperbolic(0.15f)) },
            ["BleedOnHit"] = new[] { ("Bleed Chance", "cIsDamage", "%", Linear(0.1f)) },
            ["PersonalShield"] = new[] { ("Shield", "cIsHealing", "%", Linear(0.08f)) },
            ["Missile"] = new[] { ("Missile Damage", "cIsDamage", "%", Linear(3f)) },
            ["ExecuteLowHealthElite"] = new[] { ("Execute Threshold", "cIsHealth", "%", Hyperbolic(0.13f)) },
            ["EquipmentMagazine"] = new[] { ("Extra Charges", "cIsUtility", "", Linear(1f)), ("Cooldown Reduction", "cIsUtility", "%", (Func<int, float>)(n => 1f - (float)Math.Pow(0.85, n))) },
            ["Behemoth"] = new[] { ("Radius", "cIsDamage", "m", (Func<int, float>)(n => 1.5f + 2.5f * n)) },
            ["Clover"] = new[] { ("Rerolls", "cIsUtility", "", Linear(1f)) },
            ["ExtraLife"] = new[] { ("Extra Lives", "cIsUtility", "", Linear(1f)) },
            ["BarrierOnOverHeal"] = new[] { ("Barrier", "cIsHealing", "%", Linear(0.5f)) },
            ["ExtraEquipment"] = new[] { ("Extra Equipment Sets", "cIsUtility", "", Linear(1f)) },
            ["Knurl"] = new[] { ("Bonus Health", "cIsHealing", "", Linear(40f)), ("Bonus Regen", "cIsHealing", " hp/s", Linear(1.6f)) },
            ["BeetleGland"] = new[] { ("Beetle Guards", "cIsDamage", "", Linear(1f)) },
            ["LunarDagger"] = new[] { ("Base Damage", "cIsDamage", "%", Linear(1f)), ("Health Reduction", "cIsHealth", "%", (Func<int, float>)(n => 1f - (float)Math.Pow(0.5, n))) },
            ["AutoCastEquipment"] = new[] { ("Cooldown Reduction", "cIsUtility", "%", (Func<int, float>)(n => 1f - 0.5f * (float)Math.Pow(0.85, n - 1))) },
            ["BleedOnHitVoid"] = new[] { ("Collapse Chance", "cIsDamage", "%", Linear(0.1f)) },
            ["MissileVoid"] = new[] { ("Missile Damage", "cIsDamage", "%", Linear(0.4f)) },
            ["ExtraLifeVoid"] = new[] { ("Extra Lives", "cIsUtility", "", Linear(1f)) },
        };

    private static Func<int, float> Linear(float perStack) => n => perStack * n;
    private static Func<int, float> Hyperbolic(float perStack) => n => 1f - 1f / (1f + perStack * n);

    public static string GetItemDescription(ItemDef item, int count, CharacterMaster master, bool withOneMore, bool forceNew)
    {
        var text = new StringBuilder(Language.GetString(item.descriptionToken));
        var inventory = master ? master.inventory : null;
        var corrupted = ItemCatalog.GetItemDef(ContagiousItemManager.GetTransformedItemIndex(item.itemIndex));
        if (corrupted && inventory && inventory.GetItemCountPermanent(corrupted) > 0)
            text.Append("\n\nHas been corrupted by: <style=cIsVoid>").Append(Language.GetString(corrupted.nameToken)).Append("</style>");
        int stacks = count + (withOneMore ? 1 : 0);
        if (stacks <= 0 || !stats.TryGetValue(item.name, out var lines)) return text.ToString();
        text.Append('\n');
        if (withOneMore) text.Append("\nWith one more stack, you will have:");
        foreach (var (label, style, unit, value) in lines)
            text.Append("\n<color=\"white\">").Append(label).Append(": </color><style=\"").Append(style).Append("\">")
                .Append(Format(value(stacks), unit)).Append("</style>");
        return text.ToString();
    }

    public static string GetEquipmentExtras(CharacterMaster master, EquipmentIndex equipmentIndex)
    {
        if (!master || !master.inventory || !EquipmentCatalog.GetEquipmentDef(equipmentIndex)) return null;
        int charges = 1 + master.inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex("EquipmentMagazine"));
        return "\nCharges: <style=\"cIsUtility\">" + charges + "</style>";
    }

    // A stat of the held stacks, for the stats card: 0 when none are held or the item has no such stat.
    internal static float Value(string item, string label, Inventory inventory)
    {
        int count = inventory ? inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex(item)) : 0;
        if (count > 0 && stats.TryGetValue(item, out var lines))
            foreach (var line in lines)
                if (line.label == label) return line.value(count);
        return 0f;
    }

    private static string Format(float value, string unit) =>
        unit == "%" ? StatsDisplayDefinitions.Percent(value) : StatsDisplayDefinitions.Number(value) + unit;
}
