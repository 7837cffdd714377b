// Stand-in host API: what the game does when the player opens its screens, so the example and tests can drive SevenUI without the game.
using System;
using System.Linq;
using RoR2.UI;
using UnityEngine;

namespace RoR2;

public static partial class GameHost
{
    private static HUD Hud => HUD.readOnlyInstanceList.FirstOrDefault(hud => hud);

    public static void TogglePause()
    {
        if (PauseScreenController.instancesList.Count > 0) ScreenBuild.Close(PauseScreenController.instancesList[0].gameObject);
        else ScreenBuild.PauseScreen();
    }

    // The quit-run dialog, as the host of a run sees it.
    public static SimpleDialogBox OpenDialog()
    {
        SimpleDialogBox box = ScreenBuild.Dialog("QUIT_RUN_CONFIRM_DIALOG_HEADER", "QUIT_RUN_CONFIRM_DIALOG_BODY_HOST");
        box.AddActionButton(() => { }, "DIALOG_OPTION_YES");
        box.AddActionButton(() => { }, "CANCEL");
        return box;
    }

    // Points at the item's icon in the HUD's item bar, or at the equipment slot while it holds the equipment; the pointer
    // leaves everything when neither is held.
    public static TooltipController Hover(string item)
    {
        ItemIndex index = ItemCatalog.FindItemIndex(item);
        EquipmentIndex equipment = EquipmentCatalog.FindEquipmentIndex(item);
        Transform bar = Hud ? Hud.transform.Find("MainContainer/MainUIArea/SpringCanvas/TopCenterCluster") : null;
        ItemInventoryDisplay display = bar ? bar.GetComponentInChildren<ItemInventoryDisplay>(true) : null;
        ItemIcon icon = display ? display.itemIcons.FirstOrDefault(i => i && i.itemIndex == index) : null;
        EquipmentIcon slot = Hud && equipment != EquipmentIndex.None && Player.inventory.currentEquipmentIndex == equipment ? Hud.equipmentIcons[0] : null;
        RectTransform target = icon ? icon.rectTransform : slot ? (RectTransform)slot.transform : null;
        MPEventSystem events = MPEventSystem.For(target ? target : Hud);
        events.PointAt(target ? Center(target) : new Vector2(-1e5f, -1e5f));
        return events.currentTooltip;
    }

    // The pointer rests on scoreboard row `row` (1 = the first): on that item's icon, its "equipment" or "key" slot, or the row (at its player's name).
    public static void PointAtScoreboard(int row, string target = null) => AtScoreboard(row, target, false);

    // A click on scoreboard row `row`'s item icon, or on its "allies" summary.
    public static void ClickScoreboard(int row, string target) => AtScoreboard(row, target, true);

    // The plug-in's allies summary on a row (the game's rows have none), found by its object's name.
    private const string AlliesSummary = "SevenUIAlliesSummary";

    private static void AtScoreboard(int row, string target, bool click)
    {
        if (!Hud || !Hud.scoreboardPanel.activeInHierarchy) throw new InvalidOperationException("the scoreboard is not open");
        ScoreboardStrip[] strips = Hud.scoreboardPanel.GetComponentsInChildren<ScoreboardStrip>(false);
        if (row < 1 || row > strips.Length) throw new ArgumentException($"no row {row}: the scoreboard has {strips.Length}");
        ScoreboardStrip strip = strips[row - 1];
        ItemIndex item = ItemCatalog.FindItemIndex(target ?? "");
        Transform part = target switch
        {
            null => strip.nameLabel.transform,
            "equipment" => strip.equipmentIcon.displayRoot.activeInHierarchy ? strip.equipmentIcon.transform : null,
            "key" => strip.keyItemIcon.displayRoot.activeInHierarchy ? strip.keyItemIcon.transform : null,
            "allies" => strip.GetComponentsInChildren<Transform>(false).FirstOrDefault(t => t.name == AlliesSummary),
            _ when item == ItemIndex.None => throw new ArgumentException($"unknown item {target}"),
            _ => strip.itemInventoryDisplay.itemIcons.FirstOrDefault(icon => icon && icon.itemIndex == item && icon.isActiveAndEnabled)?.transform,
        };
        if (!part) throw new InvalidOperationException($"row {row} shows no {target}");
        MPEventSystem events = MPEventSystem.For(part);
        Vector2 at = Center((RectTransform)part);
        GameObject hit = events.PointAt(at);
        if (!hit || !hit.transform.IsChildOf(target == null ? strip.transform : part))
            throw new InvalidOperationException($"row {row}'s {target ?? "name"} does not take the pointer: it lands on {(hit ? hit.name : "nothing")}");
        if (click) events.Click(at);
    }

    public static PickupPickerPanel OpenPicker(params string[] items)
    {
        PickupPickerPanel panel = ScreenBuild.Picker<PickupPickerPanel>(Hud.transform, "OptionPickerPanel(Clone)");
        panel.pickerController = new GameObject("OptionPickup").AddComponent<PickupPickerController>();
        panel.buttonContainer.parent.Find("Label").GetComponent<TMPro.TMP_Text>().text = Language.GetString("PICKUP_PICKER_HEADER");
        panel.SetPickupOptions(items.Select(item => Option(PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(item)))).ToArray());
        return panel;
    }

    // The drone scrapper, offering the player's drone allies: each scraps into the scrap of its tier, one more per upgrade.
    public static DroneScrapperPickerPanel OpenScrapper()
    {
        DroneScrapperPickerPanel panel = ScreenBuild.Picker<DroneScrapperPickerPanel>(Hud.transform, "DroneScrapperPickerPanel(Clone)", true);
        panel.transform.Find("MainPanel/Juice/Label").GetComponent<TMPro.TMP_Text>().text = Language.GetString("DRONE_SCRAPPER_PICKER_HEADER");
        MinionOwnership.MinionGroup group = MinionOwnership.MinionGroup.FindGroup(Player.netId);
        panel.droneOptions = (group == null ? Enumerable.Empty<MinionOwnership>() : group.members.Take(group.memberCount))
            .Select(member => member.GetComponent<CharacterMaster>())
            .Where(master => DroneOf(master))
            .Select(master => new DroneScrapperPickerPanel.DroneOption
            {
                master = master,
                scrap = PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(Scraps[Mathf.Clamp(DroneOf(master).tier, 1, 3) - 1])),
                scrapCount = 1 + master.inventory.GetItemCountEffective(DLC3Content.Items.DroneUpgradeHidden),
            }).ToArray();
        panel.SetPickupOptions(panel.droneOptions
            .Select(option => Option(PickupCatalog.FindPickupIndex(DroneOf(option.master).droneIndex))).ToArray());
        return panel;
    }

    public static Transform Screen(string name) => name switch
    {
        "hud" => Hud ? Hud.transform : null,
        "pause" => PauseScreenController.instancesList.FirstOrDefault()?.transform,
        "dialog" => SimpleDialogBox.instancesList.LastOrDefault()?.transform,
        "tooltip" => MPEventSystem.instance.currentTooltip ? MPEventSystem.instance.currentTooltip.transform : null,
        "picker" => Hud ? Hud.GetComponentsInChildren<PickupPickerPanel>().FirstOrDefault(panel => panel.GetType() == typeof(PickupPickerPanel))?.transform : null,
        "scrapper" => Hud ? Hud.GetComponentInChildren<DroneScrapperPickerPanel>()?.transform : null,
        _ => null,
    };

    // The screen point at a rect's centre: the HUD's canvas is an overlay, drawn without a camera.
    private static Vector2 Center(RectTransform rect) => RectTransformUtility.WorldToScreenPoint(null, rect.TransformPoint(rect.rect.center));

    private static readonly string[] Scraps = { "ScrapWhite", "ScrapGreen", "ScrapRed" };

    private static DroneDef DroneOf(CharacterMaster master)
    {
        CharacterBody body = master ? master.GetBody() : null;
        return body ? DroneCatalog.GetDroneDef(DroneCatalog.GetDroneIndexFromBodyIndex(body.bodyIndex)) : null;
    }

    private static PickupPickerController.Option Option(PickupIndex pickup) => new() { pickup = new UniquePickup(pickup) };
}
