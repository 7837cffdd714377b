// Stand-in for the LookingGlass mod, so SevenUI's paths for it run without the mod: its config, its stats card in each HUD's
// right info bar, the held count on picker options and each held item's stats in its tooltip.
using System.Collections.Generic;
using BepInEx;
using LookingGlass.ItemStatsNameSpace;
using LookingGlass.StatsDisplay;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LookingGlass;

[BepInPlugin("droppod.lookingglass", "LookingGlass", "1.11.0")]
public class LookingGlassPlugin : BaseUnityPlugin
{
    private readonly Dictionary<HUD, TextMeshProUGUI> cards = new Dictionary<HUD, TextMeshProUGUI>();

    private void Awake()
    {
        Config.Bind("Misc", "Full Description in Hud", true, "Shows full item descriptions, with stats, in the HUD's pickers and inspect panels.");
        ItemInventoryDisplay.onDisplayUpdated += WriteItemStats;
    }

    // The game's event is static, so it outlives the plug-in unless dropped here.
    private void OnDestroy() => ItemInventoryDisplay.onDisplayUpdated -= WriteItemStats;

    // Each shown item's tooltip body becomes its description with its stats for the held count.
    private static void WriteItemStats(ItemInventoryDisplay display, Inventory inventory)
    {
        var master = inventory ? inventory.GetComponent<CharacterMaster>() : null;
        foreach (var icon in display.itemIcons)
            icon.tooltipProvider.overrideBodyText = ItemStats.GetItemDescription(ItemCatalog.GetItemDef(icon.itemIndex), icon.itemCount, master, false, false);
    }

    private void Update()
    {
        foreach (var hud in HUD.readOnlyInstanceList)
        {
            if (!hud) continue;
            if ((!cards.TryGetValue(hud, out var label) || !label) && (label = AddCard(hud.transform)))
                cards[hud] = label;
            var master = hud.targetMaster;
            if (label)
            {
                var text = StatsDisplayDefinitions.Text(master);
                if (label.text != text) label.text = text;
            }
            foreach (var panel in hud.GetComponentsInChildren<PickupPickerPanel>())
                ShowQuantities(panel, master);
        }
    }

    // The "PlayerStats" card goes at the end of the RightInfoBar, wherever it sits under the HUD.
    private static TextMeshProUGUI AddCard(Transform root)
    {
        Transform bar = null;
        foreach (var node in root.GetComponentsInChildren<Transform>(true))
            if (node.name == "RightInfoBar") { bar = node; break; }
        if (!bar) return null;
        var card = Node("PlayerStats", bar);
        card.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        var stack = card.gameObject.AddComponent<VerticalLayoutGroup>();
        stack.padding = new RectOffset(8, 8, 4, 4);
        stack.childControlWidth = stack.childControlHeight = true;
        var label = Node("Label", card).gameObject.AddComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<LayoutElement>();
        label.fontSize = 14f;
        return label;
    }

    // LookingGlass puts the held count of an option's item on its button.
    private static void ShowQuantities(PickupPickerPanel panel, CharacterMaster master)
    {
        var options = panel.pickupOptions;
        if (options == null || panel.buttonAllocator == null) return;
        var buttons = panel.buttonAllocator.elements;
        for (int i = 0; i < options.Length && i < buttons.Count; i++)
        {
            var node = buttons[i].transform.Find("LG_Quantity");
            var quantity = node ? node.GetComponent<TextMeshProUGUI>() : null;
            if (!quantity)
            {
                var rect = Node("LG_Quantity", buttons[i].transform);
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 0f);
                rect.sizeDelta = new Vector2(40f, 20f);
                quantity = rect.gameObject.AddComponent<TextMeshProUGUI>();
                quantity.fontSize = 14f;
                quantity.alignment = TextAlignmentOptions.BottomRight;
            }
            var pickup = PickupCatalog.GetPickupDef(options[i].pickup.pickupIndex);
            int held = pickup != null && master && master.inventory ? master.inventory.GetItemCountPermanent(pickup.itemIndex) : 0;
            var text = held > 0 ? "x" + held : "";
            if (quantity.text != text) quantity.text = text;
        }
    }

    private static RectTransform Node(string name, Transform parent)
    {
        var node = new GameObject(name, typeof(RectTransform));
        node.transform.SetParent(parent, false);
        return (RectTransform)node.transform;
    }
}
