// Stand-in for the game's item pickers (PickupPickerPanel with its buttons made per option, the drone scrapper's panel) and their builder, so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// Makes and drops elements under a container so there is one per entry, in order.
public partial class UIElementAllocator<T> where T : Component
{
    private readonly RectTransform container;
    private readonly Func<RectTransform, T> make;
    private readonly List<T> list = new();

    public UIElementAllocator(RectTransform container, Func<RectTransform, T> make)
    {
        (this.container, this.make) = (container, make);
        elements = list.AsReadOnly();
    }

    public ReadOnlyCollection<T> elements { get; }

    public void AllocateElements(int count)
    {
        for (; list.Count > count; list.RemoveAt(list.Count - 1)) UnityEngine.Object.Destroy(list[list.Count - 1].gameObject);
        while (list.Count < count) list.Add(make(container));
    }
}

public partial class PickupPickerPanel : MonoBehaviour
{
    public RectTransform buttonContainer;
    public GridLayoutGroup gridlayoutGroup;
    public int maxColumnCount = 5;
    public bool automaticButtonNavigation = true;
    public PickupPickerController pickerController;

    public PickupPickerController.Option[] pickupOptions { get; private set; }
    public UIElementAllocator<MPButton> buttonAllocator { get; internal set; }

    // A new array each time, as the game hands its options over; one button per option shows the pickup.
    public void SetPickupOptions(PickupPickerController.Option[] options)
    {
        pickupOptions = options;
        buttonAllocator.AllocateElements(options.Length);
        for (int i = 0; i < options.Length; i++)
        {
            MPButton button = buttonAllocator.elements[i];
            PickupDef pickup = PickupCatalog.GetPickupDef(options[i].pickup.pickupIndex);
            button.transform.Find("Icon").GetComponent<Image>().sprite = pickup?.GetIcon();
            TooltipProvider tooltip = button.GetComponent<TooltipProvider>();
            tooltip.titleToken = pickup?.nameToken ?? "";
            tooltip.bodyToken = pickup?.pickupToken ?? "";
            tooltip.titleColor = pickup?.baseColor ?? Color.white;
        }
    }
}

// The drone scrapper's picker: the game's picker panel, offering the player's drones.
public partial class DroneScrapperPickerPanel : PickupPickerPanel
{
    // Per option, in option order: the drone ally behind it and the scrap it turns into.
    public DroneOption[] droneOptions;

    public struct DroneOption
    {
        public CharacterMaster master;
        public PickupIndex scrap;
        public int scrapCount;
    }
}

internal static partial class ScreenBuild
{
    // A picker under the HUD's root, laid out MainPanel, then its juice, then the button grid; one that scrolls has a
    // scroll view in the grid's place, its viewport clipping the grid, which grows with its rows as its content.
    internal static T Picker<T>(Transform hudRoot, string name, bool scrolls = false) where T : PickupPickerPanel
    {
        RectTransform rect = UiBuild.Node(name, hudRoot).Stretch();
        T panel = rect.gameObject.AddComponent<T>();
        RectTransform main = UiBuild.Image("MainPanel", rect, new Color(0.1f, 0.11f, 0.14f, 0.95f)).rectTransform
            .Place(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(520f, 420f));
        RectTransform juice = UiBuild.Node("Juice", main).Stretch();
        UiBuild.Text("Label", juice, "", 28f, TextAlignmentOptions.Center).rectTransform
            .Place(new Vector2(0f, 1f), Vector2.one, new Vector2(0f, -24f), new Vector2(0f, 40f));
        UiBuild.Image("Decoration", juice, new Color(1f, 1f, 1f, 0.1f), UiBuild.Sprite("texUIHighlightBoxOutline"), Image.Type.Sliced).rectTransform.Stretch();
        RectTransform legend = UiBuild.Image("SubmenuLegend", juice, new Color(0f, 0f, 0f, 0.5f)).rectTransform
            .Place(Vector2.zero, new Vector2(1f, 0f), new Vector2(0f, -20f), new Vector2(0f, 32f));
        legend.gameObject.AddComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
        UiBuild.Text("Hint", legend, "Select", 16f);
        RectTransform cancel = UiBuild.Image("CancelButton", juice, new Color(0.3f, 0.3f, 0.35f, 1f)).rectTransform
            .Place(new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-80f, 30f), new Vector2(140f, 36f));
        cancel.gameObject.AddComponent<HGButton>().onClick.AddListener(() => UnityEngine.Object.Destroy(rect.gameObject));
        UiBuild.Text("CancelText", cancel, "Cancel", 18f, TextAlignmentOptions.Center).rectTransform.Stretch();

        RectTransform grid = UiBuild.Node(scrolls ? "ScrollView" : "ButtonContainer", juice)
            .Place(new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -200f), new Vector2(460f, 280f));
        if (scrolls)
        {
            ScrollRect scroll = grid.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = UiBuild.Node("Viewport", grid, typeof(RectMask2D)).Stretch();
            scroll.content = grid = UiBuild.Node("ButtonContainer", scroll.viewport).Place(new Vector2(0f, 1f), Vector2.one, Vector2.zero, Vector2.zero);
            grid.pivot = new Vector2(0.5f, 1f);
            grid.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        panel.buttonContainer = grid;
        panel.gridlayoutGroup = grid.gameObject.AddComponent<GridLayoutGroup>();
        panel.gridlayoutGroup.cellSize = new Vector2(80f, 80f);
        panel.gridlayoutGroup.spacing = new Vector2(6f, 6f);
        panel.gridlayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        panel.gridlayoutGroup.constraintCount = panel.maxColumnCount;
        panel.buttonAllocator = new UIElementAllocator<MPButton>(panel.buttonContainer, OptionButton);
        return panel;
    }

    private static MPButton OptionButton(RectTransform container)
    {
        HGButton button = Button(null, container, 80f, 80f);
        button.gameObject.AddComponent<TooltipProvider>();
        UiBuild.Image("Icon", button.transform, Color.white).rectTransform.Place(Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-12f, -12f));
        return button;
    }
}
