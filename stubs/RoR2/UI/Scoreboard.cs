// Stand-in for the game's scoreboard (ScoreboardController, a ScoreboardStrip per player, the item inspect panel) and its builder, so SevenUI builds and runs without the game.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// Keeps a strip per player under Container/StripContainer and opens the inspect panel on a clicked item.
public partial class ScoreboardController : MonoBehaviour
{
    public RectTransform stripContainer;
    public InspectPanelController inspectPanel;
    public readonly List<ScoreboardStrip> strips = new();
    private readonly HashSet<ItemIcon> watched = new();

    private void Update()
    {
        var players = PlayerCharacterMasterController.instances;
        while (strips.Count > players.Count)
        {
            Destroy(strips[strips.Count - 1].gameObject);
            strips.RemoveAt(strips.Count - 1);
        }
        while (strips.Count < players.Count) strips.Add(ScreenBuild.Strip(stripContainer));
        for (int i = 0; i < players.Count; i++)
        {
            strips[i].SetMaster(players[i] ? players[i].master : null);
            foreach (ItemIcon icon in strips[i].itemInventoryDisplay.itemIcons)
                if (icon && watched.Add(icon)) icon.OnItemClicked += () => inspectPanel.Show(PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(icon.itemIndex)));
        }
        watched.RemoveWhere(icon => !icon);
    }
}

public partial class ScoreboardStrip : MonoBehaviour
{
    public TMP_Text nameLabel, moneyText, itemCountText;
    public RawImage classIcon;
    public ItemInventoryDisplay itemInventoryDisplay;
    public EquipmentIcon equipmentIcon;
    public KeyItemIcon keyItemIcon;
    public Image nameFocusHighlight;

    public CharacterMaster master { get; private set; }

    public void SetMaster(CharacterMaster newMaster)
    {
        if (master == newMaster) return;
        master = newMaster;
        Inventory inventory = master ? master.inventory : null;
        itemInventoryDisplay.SetSubscribedInventory(inventory);
        equipmentIcon.targetInventory = inventory;
        keyItemIcon.targetInventory = inventory;
    }

    private void Update()
    {
        CharacterBody body = master ? master.GetBody() : null;
        nameLabel.text = master ? master.playerCharacterMasterController.GetDisplayName() : "";
        moneyText.text = master ? "$" + master.money : "";
        itemCountText.text = master && master.inventory ? master.inventory.itemAcquisitionOrder.Count.ToString() : "0";
        classIcon.texture = body ? body.portraitIcon : null;
        // Lit while the keyboard or gamepad selection is on this row.
        GameObject selected = MPEventSystem.For(this).currentSelectedGameObject;
        nameFocusHighlight.color = selected && selected.transform.IsChildOf(transform) ? Color.white : new Color(0f, 0f, 0f, 0f);
    }
}

// The item inspect panel; the fields keep the game's names, as the plug-in reads them by reflection.
public partial class InspectPanelController : MonoBehaviour
{
    public Image InspectVisual;
    private GameObject InspectPanel;
    private TMP_Text InspectTitleText;
    private LanguageTextMeshController InspectDescription, InspectFlavor;
    private GameObject Sidecar;
    private object SidecarStoredInfo;

    internal void Init(GameObject panel, TMP_Text title, LanguageTextMeshController description, LanguageTextMeshController flavor, GameObject sidecar)
    {
        (InspectPanel, InspectTitleText, InspectDescription, InspectFlavor, Sidecar) = (panel, title, description, flavor, sidecar);
        sidecar.GetComponentInChildren<HGButton>(true).onClick.AddListener(() => Show(SidecarStoredInfo as PickupDef));
    }

    public void Show(PickupDef pickup)
    {
        InspectPanel.SetActive(pickup != null);
        if (pickup == null) return;
        ItemDef item = ItemCatalog.GetItemDef(pickup.itemIndex);
        InspectTitleText.text = Language.GetString(pickup.nameToken);
        InspectTitleText.color = pickup.baseColor;
        InspectDescription.token = item ? item.descriptionToken : pickup.pickupToken;
        InspectFlavor.token = pickup.pickupToken;
        InspectVisual.sprite = pickup.GetIcon();
    }
}

internal static partial class ScreenBuild
{
    private static readonly Color Panel = new(0.08f, 0.09f, 0.11f, 0.95f), Slot = new(0.2f, 0.21f, 0.25f, 1f);

    public static ScoreboardController Scoreboard(HUD hud, RectTransform parent)
    {
        RectTransform board = UiBuild.Node("ScoreboardPanel", parent);
        board.Stretch();
        board.offsetMin = new Vector2(350f, 180f);
        board.offsetMax = new Vector2(-350f, -140f);
        ScoreboardController controller = board.gameObject.AddComponent<ScoreboardController>();

        RectTransform container = UiBuild.Node("Container", board, typeof(VerticalLayoutGroup)).Stretch();
        Column(container, 8f, TextAnchor.UpperCenter);
        RectTransform header = UiBuild.Node("HeaderGroup", container, typeof(HorizontalLayoutGroup), typeof(LayoutElement));
        header.GetComponent<LayoutElement>().preferredHeight = 32f;
        foreach (string column in new[] { "Player", "Gold", "Key", "Equipment", "Items" })
            UiBuild.Text(column + "Header", header, column, 20f);
        controller.stripContainer = UiBuild.Node("StripContainer", container, typeof(VerticalLayoutGroup));
        controller.stripContainer.gameObject.AddComponent<Image>().color = Panel;
        Column(controller.stripContainer, 4f, TextAnchor.UpperLeft).padding = new RectOffset(10, 10, 10, 10);

        RectTransform inspect = UiBuild.Node("InspectPanel", container, typeof(VerticalLayoutGroup));
        Column(inspect, 0f, TextAnchor.UpperLeft);
        RectTransform area = UiBuild.Node("InspectPanelArea", inspect, typeof(VerticalLayoutGroup));
        Column(area, 0f, TextAnchor.UpperCenter);
        RectTransform inspection = UiBuild.Node("InspectionPanel", area, typeof(VerticalLayoutGroup));
        inspection.gameObject.AddComponent<Image>().color = Panel;
        Column(inspection, 0f, TextAnchor.UpperLeft).padding = new RectOffset(12, 12, 12, 12);
        RectTransform box = UiBuild.Node("HorizontalBox", inspection, typeof(HorizontalLayoutGroup));
        var row = box.GetComponent<HorizontalLayoutGroup>();
        row.spacing = 12f;
        row.childControlWidth = row.childControlHeight = true;
        row.childForceExpandWidth = row.childForceExpandHeight = false;
        RectTransform iconContainer = UiBuild.Node("InspectIconContainer", box, typeof(VerticalLayoutGroup), typeof(LayoutElement));
        iconContainer.GetComponent<LayoutElement>().preferredWidth = iconContainer.GetComponent<LayoutElement>().preferredHeight = 96f;
        Column(iconContainer, 0f, TextAnchor.MiddleCenter);
        RectTransform visualBack = UiBuild.Node("InspectVisualBackground", iconContainer, typeof(VerticalLayoutGroup));
        visualBack.gameObject.AddComponent<Image>().color = Slot;
        Column(visualBack, 0f, TextAnchor.MiddleCenter).padding = new RectOffset(8, 8, 8, 8);
        Image visual = UiBuild.Image("InspectVisual", visualBack, Color.white);
        visual.preserveAspect = true;
        RectTransform texts = UiBuild.Node("InspectDescriptionContainer", box, typeof(VerticalLayoutGroup), typeof(LayoutElement));
        texts.GetComponent<LayoutElement>().flexibleWidth = 1f;
        Column(texts, 4f, TextAnchor.UpperLeft);
        TMP_Text title = UiBuild.Text("InspectTitle", texts, "", 24f);
        LanguageTextMeshController description = UiBuild.Text("InspectDescription", texts, "", 18f).gameObject.AddComponent<LanguageTextMeshController>();
        LanguageTextMeshController flavor = UiBuild.Text("InspectFlavor", texts, "", 16f).gameObject.AddComponent<LanguageTextMeshController>();

        RectTransform sidecar = UiBuild.Node("InspectSidecar", board).Place(new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(70f, 60f), new Vector2(120f, 120f));
        RectTransform sidecarBack = UiBuild.Image("SidecarItemBackground", sidecar, Panel).rectTransform.Stretch();
        sidecarBack.gameObject.AddComponent<HGButton>();
        RectTransform sidecarBox = UiBuild.Node("HorizontalBox", sidecarBack).Stretch();
        RectTransform sidecarIcons = UiBuild.Node("SidecarIconContainer", sidecarBox).Stretch();
        UiBuild.Image("SidecarVisualBackground", sidecarIcons, Slot).rectTransform.Stretch();

        controller.inspectPanel = board.gameObject.AddComponent<InspectPanelController>();
        controller.inspectPanel.InspectVisual = visual;
        controller.inspectPanel.Init(inspect.gameObject, title, description, flavor, sidecar.gameObject);
        inspect.gameObject.SetActive(false);
        return controller;
    }

    // One player's row, laid out left to right as the game's strip prefab.
    internal static ScoreboardStrip Strip(RectTransform container)
    {
        RectTransform rect = UiBuild.Node("ScoreboardStrip", container, typeof(RawImage), typeof(LayoutElement));
        rect.GetComponent<RawImage>().color = new Color(1f, 1f, 1f, 0.05f);
        rect.GetComponent<LayoutElement>().preferredHeight = 84f;
        ScoreboardStrip strip = rect.gameObject.AddComponent<ScoreboardStrip>();
        RectTransform back = UiBuild.Image("LongBackground", rect, Panel).rectTransform.Stretch();
        var columns = back.gameObject.AddComponent<HorizontalLayoutGroup>();
        columns.padding = new RectOffset(10, 10, 10, 10);
        columns.spacing = 10f;
        columns.childControlWidth = columns.childControlHeight = true;
        columns.childForceExpandWidth = false;
        columns.childAlignment = TextAnchor.MiddleLeft;

        RectTransform classBack = Cell(UiBuild.Image("ClassBackground", back, Slot).rectTransform, 64f);
        strip.classIcon = UiBuild.Node("ClassIcon", classBack, typeof(RawImage)).Stretch().GetComponent<RawImage>();
        RectTransform nameObject = Cell(UiBuild.Node("NameObject", back), 240f);
        strip.nameLabel = UiBuild.Text("NameLabel", nameObject, "", 22f);
        strip.nameLabel.rectTransform.Stretch();
        strip.nameFocusHighlight = UiBuild.Image("NameFocusHighlight", nameObject, Color.clear, UiBuild.Sprite("texUIHighlightBoxOutline"), Image.Type.Sliced);
        strip.nameFocusHighlight.rectTransform.Stretch();
        RectTransform money = Cell(UiBuild.Node("TotalTextContainer", back), 110f);
        strip.moneyText = UiBuild.Text("MoneyText", money, "", 22f, TextAlignmentOptions.Right);
        strip.moneyText.rectTransform.Stretch();
        strip.itemCountText = UiBuild.Text("ItemCountText", money, "", 14f, TextAlignmentOptions.BottomRight);
        strip.itemCountText.rectTransform.Stretch();
        RectTransform keyBack = Cell(UiBuild.Image("KeyItemBackground", back, Slot).rectTransform, 64f);
        strip.keyItemIcon = UiBuild.KeyItemIcon(keyBack);
        RectTransform equipmentBack = Cell(UiBuild.Image("EquipmentBackground", back, Slot).rectTransform, 64f);
        strip.equipmentIcon = UiBuild.EquipmentIcon(equipmentBack);
        Cell(UiBuild.Image("PlayersBackground", back, Slot).rectTransform, 0f).gameObject.SetActive(false);
        RectTransform items = Cell(UiBuild.Image("ItemInventoryDisplay", back, new Color(0f, 0f, 0f, 0.3f)).rectTransform, 600f);
        items.GetComponent<LayoutElement>().flexibleWidth = 1f;
        strip.itemInventoryDisplay = UiBuild.ItemInventoryDisplay(items);
        return strip;
    }

    private static RectTransform Cell(RectTransform rect, float width)
    {
        var element = rect.gameObject.AddComponent<LayoutElement>();
        element.preferredWidth = width;
        element.preferredHeight = 64f;
        return rect;
    }

    private static VerticalLayoutGroup Column(RectTransform rect, float spacing, TextAnchor alignment)
    {
        var group = rect.GetComponent<VerticalLayoutGroup>();
        group.spacing = spacing;
        group.childAlignment = alignment;
        group.childControlWidth = group.childControlHeight = group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;
        return group;
    }
}
