// Stand-in host API: what the game does when the player opens its screens, so the example and tests can drive SevenUI without the game.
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
        Rect rect = target ? target.rect : default;
        events.PointAt(target ? RectTransformUtility.WorldToScreenPoint(null, target.TransformPoint(rect.center)) : new Vector2(-1e5f, -1e5f));
        return events.currentTooltip;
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

    private static readonly string[] Scraps = { "ScrapWhite", "ScrapGreen", "ScrapRed" };

    private static DroneDef DroneOf(CharacterMaster master)
    {
        CharacterBody body = master ? master.GetBody() : null;
        return body ? DroneCatalog.GetDroneDef(DroneCatalog.GetDroneIndexFromBodyIndex(body.bodyIndex)) : null;
    }

    private static PickupPickerController.Option Option(PickupIndex pickup) => new() { pickup = new UniquePickup(pickup) };
}
