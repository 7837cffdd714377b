/*
 * Checks the restyled HUD in a running game. Each test starts a game, acts on it (giving items,
 * adding allies, looking at a chest or opening a picker) and runs frames with Host.RunFrames. It
 * then finds objects by name and checks their colours, texts and on-screen rectangles. Several
 * tests then change a setting with Game.Set and check the game's own look at once, without running
 * more frames. The private properties look up the item bar, the HUD controller and the ally cards
 * again on every access, so they see objects rebuilt after a setting changes.
 */
using System.Linq;
using LookingGlass;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SevenUI.Tests;

public class ItemsAndPickersTests
{
    /// <summary>
    /// These are the two captions a picker can show above its stats. The theory at the end expects
    /// one of them, or none, depending on the panel's name and its controller.
    /// </summary>
    private const string OneMore = "With one more stack, you will have:", Less = "With one less stack, you will have:";

    /// <summary>
    /// Reads the TMP text of the object with this name under the given transform. If no such object
    /// exists, Game.Named gives null and this line throws a null reference.
    /// </summary>
    private static string Text(string name, Transform under) => Game.Named(name, under).GetComponent<TMP_Text>().text;

    /// <summary>
    /// The item bar is the ItemInventoryDisplay under the top centre cluster.
    /// </summary>
    private static ItemInventoryDisplay Bar => Game.Find(Game.Spring + "TopCenterCluster").GetComponentInChildren<ItemInventoryDisplay>();

    private static SevenUIController Controller => Game.Hud.GetComponent<SevenUIController>();

    /// <summary>
    /// GetComponentsInChildren without true skips inactive objects, so this returns only the cards
    /// that are shown, not cards folded away.
    /// </summary>
    private static AllyCardController[] Shown => Game.Hud.GetComponentsInChildren<AllyCardController>();

    [Fact]
    public void ItemIconsGetASlotWithTheTierStripAndAWhiteCount()
    {
        Game.Start();
        GameHost.GiveItem("Syringe", 3);
        GameHost.GiveItem("Missile");
        // The checks run only after a few frames, so they see the bar after the restyling has
        // updated it.
        Host.RunFrames(3);

        ItemIcon[] icons = Bar.itemIcons.ToArray();
        Image[] strips = icons.Select(i => Game.Named("TierStrip", i.transform).GetComponent<Image>()).ToArray();
        Assert.Equal(Palette.ItemSlot, Game.Named("SevenUIItemSlot", icons[0].transform).GetComponent<Image>().color);
        // The strips take the tier colour in the order the items were given: Syringe is Tier1 and
        // Missile is Tier2.
        Assert.Equal(new[] { GameColors.OfTier(ItemTier.Tier1, default), GameColors.OfTier(ItemTier.Tier2, default) }, strips.Select(s => s.color));
        Assert.All(strips, s => Assert.True(s.enabled));
        // Three syringes show "3", and the single missile shows an empty count.
        Assert.Equal(new[] { "3", "" }, icons.Select(i => i.stackText.text));
        Assert.Equal(Color.white, icons[0].stackText.color);
        // The game's own counter object stays in place, but its CanvasGroup makes it invisible.
        Assert.Equal(0f, Game.Named("Managed_Sprite_ItemCounter", icons[0].transform).GetComponent<CanvasGroup>().alpha);

        GameHost.GiveItem("Syringe");
        Host.RunFrames(2);
        // The same icon object is reused, and its count moves from 3 to 4 after two frames.
        Assert.Equal("4", icons[0].stackText.text);
        // Restyling on each update must not add a second ItemSlot. Including inactive children
        // also catches hidden duplicates.
        Assert.Single(icons[0].GetComponentsInChildren<ItemSlot>(true));

        // Off gives the game's counter back, the icons laid out in the narrower bar.
        Game.Set("Panels", "FlatPanels", "false");
        // Turning FlatPanels off hides the white count at once, with no frames run.
        Assert.False(icons[0].stackText.gameObject.activeSelf);
        // The first icon's left edge must match the bar's left edge to within one pixel.
        Assert.Equal(Game.OnScreen(Bar.transform).xMin, Game.OnScreen(icons[0].transform).xMin, 1);
    }

    [Fact]
    public void TopBarsTakeTheirShareOfTheScreenAndAnIconOffTheGridIsLaidOutAgain()
    {
        Game.Start();
        GameHost.GiveItem("Syringe");
        GameHost.GiveItem("Bear");
        Host.RunFrames(3);

        // The cluster takes 0.46875 of a 1920-wide screen, which is 900 pixels, to within one
        // pixel.
        Assert.Equal(1920f * 0.46875f, Game.OnScreen(Game.Find(Game.Spring + "TopCenterCluster")).width, 1);

        ItemInventoryDisplay bar = Bar;
        Vector3 scale = bar.itemIcons[1].transform.localScale;
        // Halving the first icon's scale makes it differ from its neighbour, as if some other code
        // had resized it.
        bar.itemIcons[0].transform.localScale = scale * 0.5f;
        // Something else resizes an icon, then adds a child: the bar is checked again.
        new GameObject("Other").AddComponent<RectTransform>().SetParent(bar.transform, false);
        Host.RunFrames(2);

        // After only the new child and two frames, the icon is back at its neighbour's scale.
        Assert.Equal(scale, bar.itemIcons[0].transform.localScale);
    }

    [Fact]
    public void AlliesOfOneKindShareOneFlatCardUnlessGroupingIsOff()
    {
        Game.Start();
        // Two drones of one kind and one of another give two grouped cards.
        GameHost.AddAlly("Drone1Body", 2);
        GameHost.AddAlly("Drone2Body");
        Host.RunFrames(3);

        Assert.Equal(2, Shown.Length);
        Assert.Equal(Palette.Panel, Shown[0].GetComponent<Image>().color);
        // The count label is a multiplication sign followed by the group size.
        Assert.Equal("×2", Text(AllyKindParts.CountName, Shown[0].transform));
        // The segments object has one child for each ally in the group.
        Assert.Equal(2, Game.Named(AllyKindParts.SegmentsName, Shown[0].transform).childCount);

        // With grouping off, the cards are rebuilt at once: three single cards, and no count label
        // anywhere.
        Game.Set("Panels", "GroupAllyCards", "false");
        Assert.Equal(3, Shown.Length);
        Assert.Null(Game.Named(AllyKindParts.CountName));
    }

    [Fact]
    public void SingleAlliesCompactWhenTheyDoNotFitThenFoldIntoAMoreRow()
    {
        // The config text given to Game.Start turns grouping off before the HUD is built.
        Game.Start("[Panels]\nGroupAllyCards = false\n");
        GameHost.AddAlly("Drone1Body", 12);
        Host.RunFrames(3);

        Assert.Equal(12, Shown.Length);
        // All twelve single cards are compact, at row height to within 0.01.
        Assert.All(Shown, card => Assert.Equal(AllyCompactCard.RowHeight, card.rectTransform.rect.height, 2));

        // Twelve more allies no longer fit, so some cards fold into the "more" row.
        GameHost.AddAlly("Drone2Body", 12);
        Host.RunFrames(3);
        Transform more = Game.Named(AllyMoreRow.Name + "0");
        Assert.True(more.gameObject.activeInHierarchy);
        Assert.Equal(AllyCompactCard.RowHeight, ((RectTransform)more).rect.height, 2);
        // The more row sits directly below the lowest shown card: its top edge equals the smallest
        // card bottom.
        Assert.Equal(Shown.Min(card => Game.OnScreen(card.transform).yMin), Game.OnScreen(more).yMax, 1);
        // The label counts the hidden allies. For example, with 20 of the 24 cards shown it reads
        // "+4 more".
        Assert.Equal("+" + (24 - Shown.Length) + " more", Text("Count", more));
        // At least one card stays shown and at least one is folded away.
        Assert.InRange(Shown.Length, 1, 23);

        Game.Set("Panels", "CompactAllyCards", "false");
        Assert.Equal(24, Shown.Length);
        // Unity's bool conversion makes this pass whether the row was destroyed or only
        // deactivated.
        Assert.False(more && more.gameObject.activeInHierarchy);
        // Full-size cards are more than 5 units taller than a compact row.
        Assert.All(Shown, card => Assert.True(card.rectTransform.rect.height > AllyCompactCard.RowHeight + 5f));
    }

    [Fact]
    public void PromptAndPickupNotificationAreRedrawnFlat()
    {
        Game.Start();
        // Looking at a chest raises the interaction prompt, and picking up a missile raises a
        // notification.
        GameHost.Look("Chest1");
        GameHost.Pickup("Missile");
        Host.RunFrames(3);

        Transform prompt = Game.Named(PromptPanel.PanelName);
        Assert.True(prompt.gameObject.activeInHierarchy);
        Assert.Equal("Open chest", Text("Action", prompt));
        Assert.Equal("$25", Text("Cost", prompt));
        // The game's own context backdrop is turned off while the flat prompt is drawn.
        Assert.False(Game.Named("ContextDisplay").GetComponent<RawImage>().enabled);

        Transform notice = Game.Named("GenericNotification(Clone)");
        // The notification strip takes the tier colour of the picked up item, Tier2 for the
        // missile.
        Assert.Equal(GameColors.OfTier(ItemTier.Tier2, default), Game.Named(PromptsStyler.NotificationStripName, notice).GetComponent<Image>().color);
        Assert.Equal("AtG Missile Mk. 1", Text("Title", notice));
        Assert.Equal(Palette.Text, Game.Named("Title", notice).GetComponent<TMP_Text>().color);
        // An ordinary pickup has no transformation arrow. Only a transformation notice, as in the
        // next test, shows one.
        Assert.Null(Game.Named(PromptsStyler.TransformationArrowName, notice));
    }

    [Fact]
    public void ATransformationNoticeShowsBothTilesWithAnArrowBetween()
    {
        Game.Start();
        GameHost.GiveItem("Missile");
        // Giving the void form while holding the missile produces a transformation notice.
        GameHost.GiveItem("MissileVoid");
        // The tiles' scale curves take 0.2 s to grow.
        Host.RunFrames(20);

        Transform notice = Game.Named("GenericNotification(Clone)");
        Transform arrow = Game.Named(PromptsStyler.TransformationArrowName, notice);
        Assert.True(arrow.gameObject.activeInHierarchy);
        Assert.NotNull(Game.Named(PromptsStyler.TransformationStripName, notice));
        // From left to right come the previous icon, the arrow and the new icon, none overlapping.
        Assert.True(Game.OnScreen(Game.Named("PreviousIcon", notice)).xMax <= Game.OnScreen(arrow).xMin);
        Assert.True(Game.OnScreen(arrow).xMax <= Game.OnScreen(Game.Named("Icon", notice)).xMin);
    }

    [Fact]
    public void ItemPickerShowsCardsAndTurningItOffRestoresTheGamesPicker()
    {
        Game.Start();
        PickupPickerPanel panel = GameHost.OpenPicker("Syringe", "Missile");
        Host.RunFrames(3);

        // Each button in the container carries its own card child, in the order of the options.
        Transform[] cards = panel.buttonContainer.Cast<Transform>().Select(b => b.Find("SevenUIPickerCard")).ToArray();
        Assert.Equal(new[] { "Soldier's Syringe", "AtG Missile Mk. 1" }, cards.Select(c => Text("Name", c)));
        Assert.Equal(GameColors.OfTier(ItemTier.Tier2, default), Game.Named("TierStrip", cards[1]).GetComponent<Image>().color);
        // The controller tracks exactly one restyled picker, this panel.
        Assert.Single(Controller.Pickers.Panels);

        Game.Set("Panels", "RestyleItemPickers", "false");
        Assert.Null(Game.Named("SevenUIPickerCard", panel.transform));
        // Turning the setting off removes the cards and gives the buttons back their 80 by 80
        // size.
        Assert.Equal(new Vector2(80f, 80f), ((RectTransform)panel.buttonContainer.GetChild(0)).rect.size);
    }

    [Fact]
    public void DroneScrapperShowsAGridAndTheExchangeStripAndIsStyledOnce()
    {
        Game.Start();
        // One drone holding an upgrade and an item, plus 21 more drones, makes 22 drones for the
        // scrapper.
        GameHost.AddAlly("Drone1Body");
        GameHost.GiveItem("DroneUpgradeHidden", 1, "ally");
        GameHost.GiveItem("Syringe", 1, "ally");
        GameHost.AddAlly("Drone2Body", 21);
        Host.RunFrames(2);
        DroneScrapperPickerPanel panel = GameHost.OpenScrapper();
        Host.RunFrames(3);

        // The drone scrapper uses grid slots, not the item picker's cards.
        Assert.Null(Game.Named("SevenUIPickerCard", panel.transform));
        Assert.Equal(22, panel.buttonContainer.Cast<Transform>().Count(b => b.Find("SevenUIPickerSlot")));
        Transform strip = Game.Named("SevenUIPickerExchange", panel.transform);
        Assert.Equal("Item Scrap, White", Text("ScrapName", strip));
        Assert.Equal("×2", Text("ScrapCount", strip));
        Assert.Equal("Carrying items", Text("Held", strip));
        // A single DroneUpgradeHidden shows as a T2 badge between markup tags.
        Assert.Contains(">T2<", Text("Name", strip));
        // 22 drones make 5 rows: the view clips them at the cap, and the details start below it.
        RectTransform view = (RectTransform)panel.buttonContainer.parent;
        // The view is clipped at MaxScrollHeight. Five rows for 22 slots holds only with five
        // slots to a row.
        Assert.Equal(PickerPanel.MaxScrollHeight, view.rect.height, 2);
        Assert.Equal(5 * PickerPanel.SlotSize + 4 * PickerPanel.SlotGap, panel.buttonContainer.rect.height, 2);
        Assert.True(Game.OnScreen(Game.Named("SevenUIPickerDetails", panel.transform).Find("Divider")).yMax < Game.OnScreen(view).yMin);

        // The scrapper is tracked by its own list, not by the general picker list.
        Assert.Same(panel, Controller.DroneScrapper.Panels.Single().Component);
        Assert.Empty(Controller.Pickers.Panels);
        // Counting inactive children too, there is exactly one exchange strip, so the panel was
        // styled only once.
        Assert.Single(panel.GetComponentsInChildren<Transform>(true), t => t.name == "SevenUIPickerExchange");
    }

    [Theory]
    [InlineData("ScrapperPickerPanel(Clone)", "", Less, "15%")]
    [InlineData("DelusionOptionPickerPanel(Clone)", "", "", "30%")]
    [InlineData("OptionPickerPanel(Clone)", "delusion", "", "30%")]
    [InlineData("OptionPickerPanel(Clone)", "acolyte", Less, "15%")]
    [InlineData("OptionPickerPanel(Clone)", "SetOptionsFromInteractor", Less, "15%")]
    [InlineData("OptionPickerPanel(Clone)", "SetOptionsInternal", OneMore, "45%")]
    [InlineData("OptionPickerPanel(Clone)", "no controller", OneMore, "45%")]
    public void APickerGainsOrLosesAStackByItsNameThenItsController(string name, string controller, string caption, string value)
    {
        // The game starts with LookingGlassPlugin loaded as well.
        Game.Start(null, typeof(LookingGlassPlugin));
        // Two syringes make the value 30%. One less stack shows 15%, and one more shows 45%.
        GameHost.GiveItem("Syringe", 2);
        PickupPickerPanel panel = GameHost.OpenPicker("Syringe");
        // The name rule reads this renamed panel name.
        panel.name = name;
        PickupPickerController picker = panel.pickerController;
        // Each case changes the controller in a different way. An empty string leaves the picker
        // as it was opened, and any other unlisted string is added as a persistent listener name
        // on onServerInteractionBegin.
        if (controller == "delusion") picker.isDelusionChoice = true;
        else if (controller == "acolyte") panel.pickerController = picker.gameObject.AddComponent<AcolyteUnlockPickerController>();
        else if (controller == "no controller") panel.pickerController = null;
        else if (controller != "") picker.onServerInteractionBegin.AddPersistentListener(controller);
        Host.RunFrames(3);

        Transform stats = Game.Named("SevenUIStats", panel.transform);
        Assert.Equal(caption, Text("Caption", stats));
        Assert.Equal(value, Text("Value", stats));
    }

    [Fact]
    public void DroneNamesTradeTheGamesTierSuffixForABadgeInTheTierColour()
    {
        Game.Start();
        // Two gunner drones and an emergency drone are added, with upgrades given between them.
        GameHost.AddAlly("Drone1Body");
        GameHost.AddAlly("Drone1Body");
        GameHost.GiveItem("DroneUpgradeHidden", 2, "ally");
        GameHost.AddAlly("EmergencyDroneBody");
        GameHost.GiveItem("DroneUpgradeHidden", 1, "ally");
        Host.RunFrames(3);

        string[] names = Shown.Select(card => card.nameLabel.text).ToArray();
        string hex = ColorUtility.ToHtmlStringRGB(Palette.CountLegendary);
        // The first gunner drone has no badge; its name is simply in the palette's text colour.
        Assert.Equal($"<color=#{ColorUtility.ToHtmlStringRGB(Palette.Text)}>Gunner Drone</color>", names[0]);
        Assert.StartsWith($"<color=#{hex}>Gunner Drone</color> ", names[1]);
        // The T3 badge is bold, in the legendary count colour, and wrapped in a SevenUITier link
        // that carries the same hex.
        Assert.Contains($"<color=#{hex}><b><link=\"SevenUITier:{hex}\">T3</link>", names[1]);
        // The emergency drone's name keeps the game's plain text with its T2 suffix.
        Assert.Equal("Emergency Drone T2", names[2]);
    }
}
