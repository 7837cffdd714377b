// Stand-in for LookingGlass's stats display, so SevenUI's stats grid runs without the mod: the card's text, a title line and
// "Name: Value" lines computed from the player's body and inventory.
using System.Globalization;
using System.Text;
using LookingGlass.ItemStatsNameSpace;
using RoR2;

namespace LookingGlass.StatsDisplay;

public static class StatsDisplayDefinitions
{
    public static string floatPrecision = "0.##";

    internal static string Text(CharacterMaster master)
    {
        var text = new StringBuilder("<size=115%>Stats</size>");
        var body = master ? master.GetBody() : null;
        if (!body) return text.ToString();
        var inventory = master.inventory;
        Line(text, "Level", Number(body.level));
        if (body.healthComponent)
            Line(text, "Health", Number(body.healthComponent.combinedHealth) + "/" + Number(body.healthComponent.fullCombinedHealth));
        Line(text, "Regen", Number(body.regen) + " hp/s");
        Line(text, "Attack Speed", Percent(1f + ItemStats.Value("Syringe", "Attack Speed", inventory)));
        Line(text, "Block Chance", Percent(ItemStats.Value("Bear", "Block Chance", inventory)));
        Line(text, "Luck", Number(ItemStats.Value("Clover", "Rerolls", inventory)));
        Line(text, "Cooldown Reduction", Percent(inventory ? 1f - inventory.CalculateEquipmentCooldownScale() : 0f));
        int items = 0;
        if (inventory)
            foreach (var index in inventory.itemAcquisitionOrder) items += inventory.GetItemCountPermanent(index);
        Line(text, "Items", items.ToString(CultureInfo.InvariantCulture));
        return text.ToString();
    }

    private static void Line(StringBuilder text, string name, string value) =>
        text.Append('\n').Append(name).Append(": <color=#FFFFFF>").Append(value).Append("</color>");

    internal static string Number(float value) => value.ToString(floatPrecision, CultureInfo.InvariantCulture);
    internal static string Percent(float share) => Number(share * 100f) + "%";
}
