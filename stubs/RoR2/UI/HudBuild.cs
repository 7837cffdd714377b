// Stand-in for the game's HUD prefab: builds the HUD tree (names, components and fields as the game's) and its run-time parts in code,
// so SevenUI builds and runs without the game.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

internal static partial class UiBuild
{
    /// <summary>
    /// Builds a heads-up display as a tree of named objects in code, adding components to each
    /// object and filling in their fields. Hud is the entry point: it lays out each screen cluster
    /// through its own builder (run info, boss bar, player bars, skills, prompt) and keeps the
    /// parts those builders return on the HUD. Small extension helpers handle anchoring, layout
    /// groups and preferred sizes. Health bar styles, timer formats and the item icon template are
    /// each created once, on first use, and then shared by every display built afterwards.
    /// Countdown, AllyCard, Notification and ObjectiveRow are called later, at run time, to add
    /// parts to a HUD that already exists.
    /// </summary>
    static readonly Color Panel = new(0.09f, 0.1f, 0.13f, 0.85f), Slot = new(0.2f, 0.21f, 0.25f, 1f), Clear = new(0f, 0f, 0f, 0f);
    static readonly string[] Segments = { "Easy", "Medium", "Hard", "Very Hard", "Insane", "Impossible", "I SEE YOU", "I'M COMING FOR YOU", "HAHAHAHA" };
    static HealthBarStyle playerStyle, allyStyle;
    static TimerStringFormatter runFormat, countdownFormat;

    static Vector2 V(float x, float y) => new(x, y);

    static RectTransform At(this RectTransform rect, float minX, float minY, float maxX, float maxY, Vector2 position, Vector2 size)
        => rect.Place(V(minX, minY), V(maxX, maxY), position, size);

    static T Add<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();

    static T Group<T>(this RectTransform rect, float spacing, bool expandWidth = true) where T : HorizontalOrVerticalLayoutGroup
    {
        var group = rect.Add<T>();
        group.spacing = spacing;
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = expandWidth;
        group.childForceExpandHeight = false;
        return group;
    }

    static LayoutElement Sized(this Component component, float height, float width = -1f)
    {
        var element = component.Add<LayoutElement>();
        element.preferredHeight = height;
        element.preferredWidth = width;
        return element;
    }

    static TMP_Text Key(Transform parent, string holder, string action, Vector2 position)
    {
        RectTransform keyHolder = Image(holder, parent, Slot).rectTransform.At(0.5f, 0f, 0.5f, 0f, position, V(40f, 20f));
        HGTextMeshProUGUI key = Text(holder.Replace("Root", "Text"), keyHolder, "", 14f, TextAlignmentOptions.Center);
        key.rectTransform.Stretch();
        key.Add<InputBindingDisplayController>().actionName = action;
        return key;
    }

    public static HUD Hud(LocalUser user)
    {
        RectTransform root = ScreenBuild.Root("HUDSimple(Clone)");
        HUD hud = root.Add<HUD>();
        hud.localUserViewer = user;
        hud.eventSystemProvider = root.Add<MPEventSystemProvider>();
        RectTransform main = Node("MainContainer", root).Stretch();
        RectTransform area = Node("MainUIArea", main).Stretch();
        RectTransform spring = Node("SpringCanvas", area).Stretch();
        spring.offsetMin = V(24f, 24f);
        spring.offsetMax = V(-24f, -24f);

        RectTransform upperLeft = Node("UpperLeftCluster", spring).At(0f, 1f, 0f, 1f, V(140f, -60f), V(240f, 80f));
        upperLeft.localRotation = Quaternion.Euler(0f, 6f, 0f);
        upperLeft.Group<VerticalLayoutGroup>(4f);
        hud.moneyText = Money(upperLeft, "MoneyRoot", "$");
        hud.lunarCoinText = Money(upperLeft, "LunarCoinRoot", "<sprite name=\"LunarCoin\" tint=1>");

        RunInfo(Node("UpperRightCluster", spring).At(1f, 1f, 1f, 1f, V(-170f, -330f), V(300f, 620f)));

        RectTransform top = Node("TopCenterCluster", spring).At(0.5f, 1f, 0.5f, 1f, V(0f, -110f), V(800f, 180f));
        RectTransform itemRoot = Node("ItemInventoryDisplayRoot", top).At(0f, 1f, 1f, 1f, V(0f, -35f), V(0f, 70f));
        hud.itemInventoryDisplay = ItemInventoryDisplay(Node("ItemInventoryDisplay", itemRoot).Stretch());
        hud.itemInventoryDisplay.maxIconWidth = 40f;
        hud.itemInventoryDisplay.maxHeight = 70f;
        BossBar(Node("BossHealthBarRoot", top).At(0.5f, 1f, 0.5f, 1f, V(0f, -110f), V(600f, 70f)));
        top.Add<HudCountdowns>();

        PlayerBars(hud, Node("BottomLeftCluster", spring).At(0f, 0f, 0f, 0f, V(220f, 180f), V(440f, 360f)));
        Skills(hud, Node("BottomRightCluster", spring).At(1f, 0f, 1f, 0f, V(-250f, 90f), V(500f, 180f)));

        RectTransform left = Node("LeftCluster", spring).At(0f, 0.5f, 0f, 0.5f, V(130f, 150f), V(260f, 460f));
        RectTransform allies = Node("AllyCardContainer", left).Stretch();
        allies.Group<VerticalLayoutGroup>(4f).childAlignment = TextAnchor.UpperLeft;
        allies.Add<AllyCardManager>().hud = hud;

        Prompt(hud, Node("ContextNotification", area).At(0.5f, 0f, 0.5f, 0f, V(300f, 330f), V(380f, 36f)));
        Node("NotificationArea", area).At(0.5f, 0f, 0.5f, 0f, V(0f, 240f), V(520f, 100f)).Add<NotificationUIController>().hud = hud;
        hud.scoreboardPanel = ScreenBuild.Scoreboard(hud, main).gameObject;
        hud.scoreboardPanel.SetActive(false);
        return hud;
    }

    static MoneyText Money(RectTransform cluster, string name, string sign)
    {
        RectTransform rect = Node(name, cluster);
        rect.Sized(36f);
        Image(name.Replace("Root", "Backdrop"), rect, Panel).rectTransform.Stretch();
        MoneyText money = rect.Add<MoneyText>();
        Text(name.Replace("Root", "Sign"), rect, sign, 24f).rectTransform.At(0f, 0f, 0f, 1f, V(20f, 0f), V(30f, 0f));
        money.targetText = Text("ValueText", rect, "0", 24f);
        money.targetText.rectTransform.Stretch().offsetMin = V(40f, 0f);
        return money;
    }

    static void RunInfo(RectTransform cluster)
    {
        RectTransform panel = Node("RunInfoHudPanel", cluster).At(0f, 1f, 1f, 1f, V(0f, -65f), V(0f, 130f));
        RunLabels labels = panel.Add<RunLabels>();
        RectTransform timerPanel = Image("TimerPanel", panel, Panel).rectTransform.At(0f, 1f, 0f, 1f, V(75f, -30f), V(140f, 50f));
        Node("Wormgear", timerPanel, typeof(RawImage)).At(0f, 0.5f, 0f, 0.5f, V(20f, 0f), V(30f, 30f));
        HGTextMeshProUGUI timerLabel = Text("TimerText", timerPanel, "", 28f, TextAlignmentOptions.Center);
        timerLabel.rectTransform.Stretch().offsetMin = V(35f, 0f);
        TimerText timer = timerLabel.Add<TimerText>();
        timer.targetLabel = timerLabel;
        timer.format = RunFormat;
        timer.source = () => Run.instance ? Run.instance.GetRunStopwatch() : 0d;

        RectTransform difficultyPanel = Image("SetDifficultyPanel", panel, Panel).rectTransform.At(1f, 1f, 1f, 1f, V(-27f, -30f), V(50f, 50f));
        labels.difficulty = Image("DifficultyIcon", difficultyPanel, Color.white, Sprite("texDifficultyIcon"));
        labels.difficulty.rectTransform.Stretch();

        RectTransform stageAndLevel = Node("StageAndLevelRoot", panel).At(0f, 1f, 0f, 1f, V(198f, -30f), V(96f, 50f));
        labels.stage = Text("Stage Text", Node("StageCountRoot", stageAndLevel).At(0f, 0.5f, 1f, 1f, Vector2.zero, Vector2.zero), "", 18f);
        labels.stage.rectTransform.Stretch();
        labels.level = Text("Level Text", Node("AmbientLevelRoot", stageAndLevel).At(0f, 0f, 1f, 0.5f, Vector2.zero, Vector2.zero), "", 16f);
        labels.level.rectTransform.Stretch();
        Image("OutlineImage", panel, Color.white, Sprite("texUIOutlineOnly"), UnityEngine.UI.Image.Type.Sliced).rectTransform.Stretch();

        DifficultyBar(Node("DifficultyBar", panel).At(0f, 1f, 1f, 1f, V(0f, -95f), V(-10f, 36f)));

        KarmaIcon karma = Node("KarmaRoot", panel).At(1f, 0f, 1f, 0f, V(-60f, 8f), V(110f, 14f)).Add<KarmaIcon>();
        karma.image = Image("KarmaIcon", karma.transform, Color.white, Sprite("texKarmaIcon"));
        karma.image.rectTransform.At(0f, 0.5f, 0f, 0.5f, V(7f, 0f), V(14f, 14f));
        karma.holder = Node("KarmaPoints", karma.transform).Stretch().gameObject;
        for (int i = 0; i < KarmaManager.maxKarma; i++)
            Image("KarmaPoint", karma.holder.transform, new Color(0.7f, 0.4f, 1f)).rectTransform.At(0f, 0.5f, 0f, 0.5f, V(24f + 16f * i, 0f), V(12f, 12f));

        RectTransform bar = Node("RightInfoBar", panel).At(0f, 0f, 1f, 0f, Vector2.zero, V(0f, 100f));
        bar.pivot = V(0.5f, 1f);
        bar.anchoredPosition = V(0f, -10f);
        bar.Group<VerticalLayoutGroup>(8f);
        bar.Add<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        RectTransform objectives = Card("ObjectivePanel", bar, "Objective:");
        ObjectivePanelController controller = objectives.Add<ObjectivePanelController>();
        controller.stripContainer = Node("StripContainer", objectives);
        controller.stripContainer.Group<VerticalLayoutGroup>(2f);

        RectTransform artifacts = Node("ArtifactDisplayPanel", bar);
        artifacts.Group<VerticalLayoutGroup>(0f);
        var display = artifacts.Add<ArtifactDisplayPanelController>();
        RectTransform card = Card("ArtifactPanel", artifacts, null);
        display.iconContainer = Node("IconContainer", card);
        display.iconContainer.Add<GridLayoutGroup>().cellSize = V(32f, 32f);
        display.iconContainer.Sized(32f);
        display.panelObject = card.gameObject;
    }

    // A panel of the right info bar: a padded column headed by its label, if it has one.
    static RectTransform Card(string name, RectTransform parent, string label)
    {
        RectTransform card = Image(name, parent, Panel).rectTransform;
        card.Group<VerticalLayoutGroup>(4f).padding = new RectOffset(8, 8, 8, 8);
        if (label != null) Text("Label", card, label, 18f).Sized(24f);
        return card;
    }

    static void DifficultyBar(RectTransform rect)
    {
        DifficultyBarController bar = rect.Add<DifficultyBarController>();
        Node("Wormgear", rect, typeof(RawImage)).At(0f, 0.5f, 0f, 0.5f, V(14f, 0f), V(28f, 28f));
        RectTransform scroll = Image("Scroll View", rect, Slot).rectTransform.Stretch();
        scroll.offsetMin = V(32f, 0f);
        Image("Backdrop", scroll, Panel).rectTransform.Stretch();
        RectTransform viewport = Node("Viewport", scroll).Stretch();
        bar.segmentWidth = 120f;
        bar.content = Node("Content", viewport).At(0f, 0f, 0f, 1f, Vector2.zero, V(bar.segmentWidth * Segments.Length, 0f));
        bar.content.pivot = V(0f, 0.5f);
        bar.content.anchoredPosition = Vector2.zero;
        bar.segmentDefs = Segments;
        bar.labels = new TMP_Text[Segments.Length];
        for (int i = 0; i < Segments.Length; i++)
        {
            bar.labels[i] = Text("Label", bar.content, Segments[i], 16f, TextAlignmentOptions.Center);
            bar.labels[i].rectTransform.At(0f, 0f, 0f, 1f, V((i + 0.5f) * bar.segmentWidth, 0f), V(bar.segmentWidth, 0f));
        }
        RectTransform marker = Image("Marker, Backdrop", rect, Panel).rectTransform.At(0f, 0f, 0f, 1f, V(38f, 0f), V(12f, 0f));
        Image("Marker", marker, Color.white).rectTransform.Stretch();
    }

    static void BossBar(RectTransform rect)
    {
        HUDBossHealthBarController boss = rect.Add<HUDBossHealthBarController>();
        RectTransform container = Node("Container", rect).Stretch();
        container.Group<VerticalLayoutGroup>(2f);
        boss.container = container.gameObject;
        boss.bossNameLabel = Text("BossNameLabel", container, "", 26f, TextAlignmentOptions.Center);
        boss.bossSubtitleLabel = Text("BossSubtitleLabel", container, "", 16f, TextAlignmentOptions.Center);
        RectTransform cell = Node("BossHealthBarCell", container);
        cell.Sized(20f);
        RectTransform bar = Image("BossHealthBar", cell, Slot).rectTransform.Stretch();
        boss.delayRectImage = Image("DelayFill", bar, new Color(1f, 0.9f, 0.6f), Sprite("texUIBossHealthBar"), UnityEngine.UI.Image.Type.Filled);
        boss.delayRectImage.rectTransform.Stretch();
        boss.fillRectImage = Image("Fill", bar, new Color(0.8f, 0.15f, 0.15f), Sprite("texUIBossHealthBar"), UnityEngine.UI.Image.Type.Filled);
        boss.fillRectImage.rectTransform.Stretch();
        boss.healthLabel = Text("HealthText", bar, "", 14f, TextAlignmentOptions.Center);
        boss.healthLabel.rectTransform.Stretch();
        container.gameObject.SetActive(false);
    }

    static void PlayerBars(HUD hud, RectTransform cluster)
    {
        RectTransform bars = Node("BarRoots", cluster).At(0f, 0f, 1f, 0f, Vector2.zero, V(0f, 90f));
        bars.pivot = V(0.5f, 0f);
        bars.anchoredPosition = Vector2.zero;
        bars.Group<VerticalLayoutGroup>(4f).childAlignment = TextAnchor.LowerLeft;

        RectTransform healthRoot = Image("HealthbarRoot", bars, Slot).rectTransform;
        healthRoot.Sized(30f);
        hud.healthBar = HealthBar(healthRoot, false);
        hud.healthBar.spriteAsNumberManager = Node("Managed_Sprite_HP", healthRoot).Stretch().Add<SpriteAsNumberManager>();
        Text("Slash", healthRoot, "/", 20f, TextAlignmentOptions.Center).rectTransform.Stretch();
        hud.healthBar.currentHealthText = Text("CurrentHealthText", healthRoot, "", 20f, TextAlignmentOptions.Right);
        hud.healthBar.currentHealthText.rectTransform.At(0f, 0f, 0.5f, 1f, Vector2.zero, V(-12f, 0f));
        hud.healthBar.fullHealthText = Text("FullHealthText", healthRoot, "", 20f);
        hud.healthBar.fullHealthText.rectTransform.At(0.5f, 0f, 1f, 1f, Vector2.zero, V(-12f, 0f));

        RectTransform levelCluster = Node("LevelDisplayCluster", bars);
        levelCluster.Sized(40f);
        RectTransform levelRoot = Node("LevelDisplayRoot", levelCluster).At(0f, 0f, 0f, 1f, V(40f, 0f), V(80f, 0f));
        hud.levelText = levelRoot.Add<LevelText>();
        Text("PrefixText", levelRoot, Language.GetString("HUD_LEVEL_PREFIX"), 18f).rectTransform.At(0f, 0f, 0f, 1f, V(15f, 0f), V(30f, 0f));
        hud.levelText.targetText = Text("ValueText", levelRoot, "1", 26f);
        hud.levelText.targetText.rectTransform.Stretch().offsetMin = V(32f, 0f);
        RectTransform exp = Image("ExpBarRoot", levelCluster, Slot).rectTransform.Stretch();
        exp.offsetMin = V(88f, 12f);
        exp.offsetMax = V(0f, -12f);
        RectTransform shrunken = Image("ShrunkenRoot", exp, Panel).rectTransform.Stretch();
        shrunken.offsetMin = V(2f, 2f);
        shrunken.offsetMax = V(-2f, -2f);
        hud.levelText.expFill = Image("FillPanel", shrunken, new Color(0.35f, 0.6f, 1f)).rectTransform.Stretch();

        RectTransform buffs = Node("BuffDisplayRoot", levelCluster).At(0f, 1f, 1f, 1f, V(0f, 38f), V(0f, 28f));
        buffs.pivot = V(0.5f, 0f);
        buffs.anchoredPosition = V(0f, 38f);
        hud.buffDisplay = buffs.Add<BuffDisplay>();
        hud.buffDisplay.buffIconPrefab = BuffIcon(null).gameObject;
        hud.buffDisplay.buffIconPrefab.SetActive(false);

        RectTransform chat = Node("ChatBox", cluster).At(0f, 0f, 1f, 0f, V(0f, 265f), V(0f, 180f));
        ChatBox box = chat.Add<ChatBox>();
        box.standardChatboxRect = Node("StandardRect", chat).Stretch();
        Text("MessageArea", box.standardChatboxRect, "", 16f).rectTransform.Stretch().offsetMin = V(8f, 36f);
        RectTransform background = Node("PermanentBG", chat).Stretch();
        box.inputField = Image("Input Field", background, Panel);
        box.inputField.rectTransform.At(0f, 0f, 1f, 0f, V(0f, 15f), V(0f, 30f));
        box.inputField.enabled = false;
    }

    internal static HealthBar HealthBar(RectTransform rect, bool ally)
    {
        HealthBar bar = rect.Add<HealthBar>();
        bar._style = PlayerStyle;
        bar._allyStyle = AllyStyle;
        bar.ally = ally;
        bar.barContainer = Node("BarContainer", rect).Stretch();
        bar.barContainer.offsetMin = V(2f, 2f);
        bar.barContainer.offsetMax = V(-2f, -2f);
        return bar;
    }

    static HealthBarStyle PlayerStyle => playerStyle ? playerStyle : playerStyle = Style("hbsPlayer", 0f, true);
    static HealthBarStyle AllyStyle => allyStyle ? allyStyle : allyStyle = Style("hbsAlly", -2f, false);

    static HealthBarStyle Style(string name, float size, bool flash)
    {
        var style = ScriptableObject.CreateInstance<HealthBarStyle>();
        style.name = name;
        style.flashOnHealthCritical = flash;
        HealthBarStyle.BarStyle Bar(string sprite, Color color, float delta = 0f, bool enabled = true)
            => new() { enabled = enabled, baseColor = color, sprite = Sprite(sprite), imageType = UnityEngine.UI.Image.Type.Sliced, sizeDelta = size + delta };
        style.trailingUnderHealthBarStyle = Bar("texUIHealthBarTrailingUnder", new Color(0.6f, 0.1f, 0.1f));
        style.instantHealthBarStyle = Bar("texUIHealthBarInstant", Color.white);
        style.trailingOverHealthBarStyle = Bar("texUIHealthBar", new Color(0.35f, 0.8f, 0.2f));
        style.regainableHealthStyle = Bar("texUIHealthBarRegainable", new Color(1f, 1f, 1f, 0.4f), 0f, false);
        style.shieldBarStyle = Bar("texUIShieldBar", new Color(0.25f, 0.55f, 1f));
        style.barrierBarStyle = Bar("texUIBarrierBar", new Color(1f, 0.8f, 0.25f, 0.6f), -4f);
        style.curseBarStyle = Bar("texUICurseBar", new Color(0.3f, 0.3f, 0.35f));
        style.ospStyle = Bar("texUIOSPBar", Color.white);
        style.lunarRuinStyle = Bar("texUILunarRuinBar", new Color(0.45f, 0.7f, 1f));
        return style;
    }

    static TimerStringFormatter RunFormat => runFormat ? runFormat : runFormat = Format("tsfRunTimer", true);
    static TimerStringFormatter CountdownFormat => countdownFormat ? countdownFormat : countdownFormat = Format("tsfCountdown", false);

    static TimerStringFormatter Format(string name, bool hundredths)
    {
        var format = ScriptableObject.CreateInstance<TimerStringFormatter>();
        format.name = name;
        var units = new List<TimerStringFormatter.Format.Unit>
        {
            new() { name = "minutes", conversionRate = 60d, minDigits = 2, maxDigits = 2, prefix = "<mspace=0.5em>", suffix = "</mspace>" },
            new() { name = "seconds", conversionRate = 1d, minDigits = 2, maxDigits = 2, prefix = ":<mspace=0.5em>", suffix = "</mspace>" },
        };
        if (hundredths)
            units.Add(new() { name = "hundredths", conversionRate = 0.01d, minDigits = 2, maxDigits = 2,
                prefix = "<voffset=0.4em><size=40%><mspace=0.5em>.", suffix = "</mspace></size></voffset>" });
        format.format = new TimerStringFormatter.Format { prefix = "", suffix = "", units = units.ToArray() };
        return format;
    }

    static readonly (SkillSlot slot, string action)[] SkillSlots =
        { (SkillSlot.Primary, "PrimarySkill"), (SkillSlot.Secondary, "SecondarySkill"), (SkillSlot.Utility, "UtilitySkill"), (SkillSlot.Special, "SpecialSkill") };

    static void Skills(HUD hud, RectTransform cluster)
    {
        RectTransform scaler = Node("Scaler", cluster).Stretch();
        hud.skillIcons = new SkillIcon[SkillSlots.Length];
        for (int i = 0; i < SkillSlots.Length; i++)
        {
            RectTransform slot = Image("Skill" + (i + 1) + "Root", scaler, Slot).rectTransform.At(0f, 0f, 0f, 0f, V(50f + 90f * i, 60f), V(80f, 80f));
            SkillIcon icon = hud.skillIcons[i] = slot.Add<SkillIcon>();
            icon.targetSkillSlot = SkillSlots[i].slot;
            icon.iconImage = Image("IconImage", slot, Color.white);
            icon.iconImage.rectTransform.Stretch();
            icon.cooldownRemapPanel = Node("CooldownPanel", slot).Stretch().Add<RawImage>();
            icon.cooldownRemapPanel.enabled = false;
            icon.isReadyPanelObject = ReadyPanel(slot);
            icon.cooldownText = Text("CooldownText", slot, "", 30f, TextAlignmentOptions.Center);
            icon.cooldownText.rectTransform.Stretch();
            icon.stockText = Text("StockText", slot, "", 18f, TextAlignmentOptions.BottomRight);
            icon.stockText.rectTransform.Stretch().offsetMax = V(-4f, 0f);
            Key(slot, "SkillKeyRoot", SkillSlots[i].action, V(0f, -8f));
        }
        Node("UtilityArea", scaler).At(0f, 0f, 0f, 0f, V(230f, 60f), V(80f, 80f));

        EquipmentIcon main = EquipmentIcon(Node("EquipmentSlot", scaler).At(0f, 0f, 0f, 0f, V(420f, 60f), V(80f, 80f)));
        Key(main.displayRoot.transform, "EquipmentKeyRoot", "Equipment", V(0f, -8f));
        EquipmentIcon alternate = EquipmentIcon(Node("AltEquipmentSlot", scaler).At(0f, 0f, 0f, 0f, V(440f, 135f), V(44f, 44f)));
        alternate.displayAlternateEquipment = true;
        hud.equipmentIcons = new[] { main, alternate };

        RectTransform extra = Node("ExtraButtonPanels", scaler).At(0f, 1f, 1f, 1f, V(0f, 20f), V(0f, 40f));
        RectTransform inventory = Node("InventoryCluster", extra).At(0f, 0.5f, 0f, 0.5f, V(30f, 0f), V(40f, 40f));
        Image("SprintIcon", inventory, Color.white, Sprite("texScoreboardIcon")).rectTransform.Stretch();
        Key(inventory, "InfoKeyRoot", "Info", V(0f, -10f));
        RectTransform sprint = Node("SprintCluster", extra).At(0f, 0.5f, 0f, 0.5f, V(90f, 0f), V(60f, 40f));
        Image("SprintIcon", sprint, Color.white, Sprite("texSprintIcon")).rectTransform.At(0f, 0.5f, 0f, 0.5f, V(15f, 0f), V(30f, 30f));
        Image("DescendIcon", sprint, Color.white, Sprite("texDescendIcon")).rectTransform.At(1f, 0.5f, 1f, 0.5f, V(-15f, 0f), V(30f, 30f));
        Key(sprint, "SprintKeyRoot", "Sprint", V(0f, -10f));
        hud.keyItemIcon = KeyItemIcon(Node("KeyItemSlot", extra).At(1f, 0.5f, 1f, 0.5f, V(-30f, 0f), V(40f, 40f)));
        Key(hud.keyItemIcon.displayRoot.transform, "KeyItemKeyRoot", "Interact", V(0f, -10f));

        RectTransform popup = Image("TutorialPopup", cluster, Panel).rectTransform.At(0.5f, 1f, 0.5f, 1f, V(0f, 110f), V(320f, 60f));
        Text("Title", popup, "Hold to sprint", 20f).rectTransform.Stretch().offsetMin = V(12f, 0f);
        TMP_Text key = Text("Key", popup, "", 18f, TextAlignmentOptions.Right);
        key.rectTransform.Stretch().offsetMax = V(-12f, 0f);
        key.Add<InputBindingDisplayController>().actionName = "Sprint";
    }

    static void Prompt(HUD hud, RectTransform rect)
    {
        ContextManager context = rect.Add<ContextManager>();
        context.hud = hud;
        RectTransform display = PromptLine(Node("ContextDisplay", rect, typeof(RawImage)).Stretch(), "", "Interact", "", 20f,
            out context.glyphTMP, out context.descriptionTMP);
        RectTransform inspect = PromptLine(Node("InspectDisplay", rect, typeof(RawImage)).At(0f, 0f, 1f, 0f, V(0f, -22f), V(0f, 30f)), "Inspect", "Info", "Inspect", 18f,
            out context.inspectGlyphTMP, out context.inspectDescriptionTMP);
        context.contextDisplay = display.gameObject;
        context.inspectDisplay = inspect.gameObject;
        display.gameObject.SetActive(false);
        inspect.gameObject.SetActive(false);
    }

    // One line of the prompt on its backdrop: the action's key glyph, then the description.
    static RectTransform PromptLine(RectTransform line, string prefix, string action, string text, float size, out TMP_Text glyph, out TMP_Text description)
    {
        line.GetComponent<RawImage>().color = Panel;
        glyph = Text(prefix + "GlyphText", line, "", size, TextAlignmentOptions.Center);
        glyph.rectTransform.At(0f, 0f, 0f, 1f, V(20f, 0f), V(36f, 0f));
        glyph.Add<InputBindingDisplayController>().actionName = action;
        description = Text(prefix + "DescriptionText", line, text, size);
        description.rectTransform.Stretch().offsetMin = V(44f, 0f);
        return line;
    }

    // The item bar's or a scoreboard row's item display, on rect itself.
    public static ItemInventoryDisplay ItemInventoryDisplay(RectTransform rect)
    {
        ItemInventoryDisplay display = rect.Add<ItemInventoryDisplay>();
        if (!itemIconPrefab)
        {
            itemIconPrefab = ItemIcon(null).gameObject;
            itemIconPrefab.SetActive(false);
        }
        display.itemIconPrefab = itemIconPrefab;
        display.itemIconPrefabWidth = ((RectTransform)itemIconPrefab.transform).rect.width;
        return display;
    }

    static GameObject itemIconPrefab;

    internal static ItemIcon ItemIcon(Transform parent)
    {
        RectTransform rect = Node("ItemIcon(Clone)", parent, typeof(RawImage));
        rect.anchorMin = rect.anchorMax = rect.pivot = V(0.5f, 0.5f);
        rect.sizeDelta = V(64f, 64f);
        ItemIcon icon = rect.Add<ItemIcon>();
        icon.image = rect.GetComponent<RawImage>();
        icon.tooltipProvider = rect.Add<TooltipProvider>();
        rect.Add<MPButton>().onClick.AddListener(icon.Click);
        icon.spriteCounter = Node("Managed_Sprite_ItemCounter", rect).At(1f, 0f, 1f, 0f, V(-18f, 12f), V(36f, 24f)).Add<SpriteAsNumberManager>();
        icon.stackText = Text("StackText", rect, "", 20f, TextAlignmentOptions.BottomRight);
        icon.stackText.rectTransform.Stretch();
        icon.stackText.raycastTarget = false;
        icon.stackText.gameObject.SetActive(false);
        return icon;
    }

    // The equipment slot's parts under parent (the HUD's slots and the scoreboard's).
    public static EquipmentIcon EquipmentIcon(RectTransform parent)
    {
        EquipmentIcon icon = IconSlot<EquipmentIcon>(parent, V(8f, 8f), out TooltipProvider tooltip, out RectTransform display, out RawImage image, out GameObject ready);
        (icon.tooltipProvider, icon.displayRoot, icon.iconImage, icon.isReadyPanelObject) = (tooltip, display.gameObject, image, ready);
        icon.cooldownText = Text("CooldownText", display, "", 28f, TextAlignmentOptions.Center);
        icon.cooldownText.rectTransform.Stretch();
        icon.stockText = Text("StockText", display, "", 16f, TextAlignmentOptions.BottomRight);
        icon.stockText.rectTransform.Stretch();
        display.gameObject.SetActive(false);
        return icon;
    }

    public static KeyItemIcon KeyItemIcon(RectTransform parent)
    {
        KeyItemIcon icon = IconSlot<KeyItemIcon>(parent, Vector2.zero, out TooltipProvider tooltip, out RectTransform display, out RawImage image, out _);
        (icon.tooltipProvider, icon.displayRoot) = (tooltip, display.gameObject);
        icon.asyncIconImage = image.Add<AsyncRawImage>();
        icon.asyncIconImage.renderer = image;
        icon.extraDisplayHolder = Node("ExtraDisplayHolder", icon.transform).Stretch();
        display.gameObject.SetActive(false);
        return icon;
    }

    // An equipment or key item slot, named after its icon component, with its tooltip; under it DisplayRoot holds the backdrop
    // (grown by backdropGrowth), IconImage and the ready frame.
    static T IconSlot<T>(RectTransform parent, Vector2 backdropGrowth, out TooltipProvider tooltip, out RectTransform display, out RawImage image, out GameObject ready)
        where T : Component
    {
        RectTransform rect = Node(typeof(T).Name, parent).Stretch();
        T icon = rect.Add<T>();
        tooltip = rect.Add<TooltipProvider>();
        display = Node("DisplayRoot", rect).Stretch();
        Image("BGPanel", display, Slot).rectTransform.Stretch().sizeDelta = backdropGrowth;
        image = Node("IconImage", display, typeof(RawImage)).Stretch().GetComponent<RawImage>();
        ready = ReadyPanel(display);
        return icon;
    }

    static GameObject ReadyPanel(Transform parent)
        => Image("IsReadyPanel", parent, Color.white, Sprite("texUIHighlightBoxOutline"), UnityEngine.UI.Image.Type.Sliced).rectTransform.Stretch().gameObject;

    internal static BuffIcon BuffIcon(Transform parent)
    {
        RectTransform rect = Node("BuffIcon(Clone)", parent);
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
        rect.sizeDelta = V(24f, 24f);
        BuffIcon icon = rect.Add<BuffIcon>();
        icon.iconImage = Image("Icon", rect, Color.white);
        icon.iconImage.rectTransform.Stretch();
        icon.stackCount = Text("StackCount", rect, "", 14f, TextAlignmentOptions.BottomRight);
        icon.stackCount.rectTransform.Stretch();
        return icon;
    }

    internal static ObjectivePanelController.ObjectiveTracker ObjectiveRow(RectTransform container, Object source)
    {
        RectTransform row = Image("ObjectiveStrip", container, new Color(1f, 1f, 1f, 0.06f)).rectTransform;
        row.Sized(28f);
        var tracker = new ObjectivePanelController.ObjectiveTracker { stripObject = row.gameObject, source = source, holdoutZone = source as HoldoutZoneController };
        tracker.checkbox = Image("Checkbox", row, Color.white);
        tracker.checkbox.rectTransform.At(0f, 0.5f, 0f, 0.5f, V(14f, 0f), V(18f, 18f));
        tracker.label = Text("Label", row, "", 16f);
        tracker.label.rectTransform.Stretch().offsetMin = V(30f, 0f);
        return tracker;
    }

    // A countdown root under TopCenterCluster: header text, then the time (a TimerText on its text, TrialTimerController for a trial).
    internal static TimerText Countdown(RectTransform cluster, string header, TrialTimerController trial)
    {
        int below = cluster.GetComponentsInChildren<TimerText>(true).Length;
        RectTransform root = Node("HUDCountdownPanel(Clone)", cluster).At(0.5f, 0f, 0.5f, 0f, V(0f, -40f - 70f * below), V(320f, 64f));
        root.Group<VerticalLayoutGroup>(0f).childAlignment = TextAnchor.UpperCenter;
        root.Add<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        Text("Header", root, header, 18f, TextAlignmentOptions.Center).Add<TypewriteTextController>();
        HGTextMeshProUGUI time = Text("CountdownText", root, "", 30f, TextAlignmentOptions.Center);
        time.color = new Color(1f, 0.35f, 0.3f);
        time.Add<AnimateFontSize>().fontSize = 30f;
        TimerText timer = time.Add<TimerText>();
        timer.targetLabel = time;
        timer.format = CountdownFormat;
        if (trial)
        {
            var copy = time.Add<TrialTimerController>();
            copy.warningThreshold = trial.warningThreshold;
            copy.enabled = false;
        }
        return timer;
    }

    internal static AllyCardController AllyCard(Transform container)
    {
        RectTransform rect = Image("AllyCard(Clone)", container, Panel).rectTransform;
        // Pivoted at its top, so a y written into the card is its top's offset from the container's top.
        rect.pivot = V(0.5f, 1f);
        var row = rect.Group<HorizontalLayoutGroup>(6f, false);
        row.padding = new RectOffset(0, 4, 4, 4);
        row.childForceExpandHeight = true;
        AllyCardController card = rect.Add<AllyCardController>();
        card.layoutElement = rect.Sized(44f);
        card.layoutElement.flexibleHeight = 0f;
        card.portraitIconImage = Node("Portrait", rect).Add<RawImage>();
        card.portraitIconImage.Sized(36f, 36f);
        Node("Badge", card.portraitIconImage.transform).At(1f, 0f, 1f, 0f, V(-6f, 6f), V(12f, 12f));
        RectTransform block = Node("BarsBlock", rect);
        block.Group<VerticalLayoutGroup>(2f);
        block.Sized(-1f).flexibleWidth = 1f;
        card.nameLabel = Text("NameLabel", block, "", 16f);
        RectTransform health = Node("HealthBar", block);
        health.Sized(10f);
        Image("BackgroundPanel", health, Slot).rectTransform.Stretch();
        card.healthBar = HealthBar(health, true);
        card.healthBar.deadImage = Image("DeadImage", health, new Color(0.5f, 0f, 0f, 0.8f));
        card.healthBar.deadImage.rectTransform.Stretch();
        return card;
    }

    internal static GenericNotification Notification(RectTransform area, bool transformation)
    {
        RectTransform rect = Node("GenericNotification(Clone)", area).Stretch();
        GenericNotification notification = rect.Add<GenericNotification>();
        RectTransform content = Node("Content", rect).Stretch();
        notification.canvasGroup = content.Add<CanvasGroup>();
        content.Group<HorizontalLayoutGroup>(8f, false).padding = new RectOffset(8, 8, 8, 8);
        Image("Backdrop", content, Panel).rectTransform.Stretch().Add<LayoutElement>().ignoreLayout = true;
        RectTransform icons = Image("IconArea", content, Clear).rectTransform;
        icons.Group<HorizontalLayoutGroup>(4f, false);
        icons.Sized(84f, 84f);
        notification.iconImage = Tile(icons, "IconFrame", "Icon");
        // Only the game's transformation prefab has the tile of the icon it replaced.
        if (transformation) notification.previousIconImage = Tile(icons, "PreviousIconFrame", "PreviousIcon");
        notification.tempPanel = Node("TempPanel", icons);
        notification.rentalPanel = Node("RentalPanel", icons);
        notification.tempPanel.gameObject.SetActive(false);
        notification.rentalPanel.gameObject.SetActive(false);
        RectTransform texts = Node("TextArea", content, typeof(RawImage));
        texts.GetComponent<RawImage>().color = Clear;
        texts.Group<VerticalLayoutGroup>(2f);
        texts.Sized(-1f).flexibleWidth = 1f;
        notification.titleTMP = Text("Title", texts, "", 24f);
        notification.titleTMP.Sized(30f);
        notification.descriptionText = Text("Description", texts, "", 16f);
        notification.descriptionText.Sized(40f);
        return notification;
    }

    static RawImage Tile(RectTransform area, string frame, string icon)
    {
        RectTransform tile = Image(frame, area, Slot).rectTransform;
        tile.Sized(84f, 84f);
        tile.Add<ObjectScaleCurve>();
        return Node(icon, tile).Stretch().Add<RawImage>();
    }
}
