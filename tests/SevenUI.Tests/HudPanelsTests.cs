/*
 * xUnit tests that drive the HUD panels end to end. Each test starts a fresh game with Game.Start,
 * sets up run state through GameHost, and advances frames with Host.RunFrames so the HUD picks
 * that state up. It then finds HUD objects by name and checks their text, sprites, colours and
 * rect sizes. Most tests end by flipping a Panels setting with Game.Set and asserting straight
 * after, with no frames run, so they expect a settings change to take effect at once. Strings are
 * compared after Plain strips rich-text tags.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LookingGlass;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SevenUI.Tests;

public class HudPanelsTests
{

    static TMP_Text Text(string name, Transform under = null) => Game.Named(name, under).GetComponent<TMP_Text>();
    static Image Img(string name, Transform under = null) => Game.Named(name, under).GetComponent<Image>();
    /// <summary>
    /// Drops every &lt;...&gt; tag, so "&lt;b&gt;02:05&lt;/b&gt;" compares as "02:05".
    /// </summary>
    static string Plain(string text) => Regex.Replace(text, "<[^>]*>", "");
    /// <summary>
    /// Width in the named transform's own rect units; the cast throws if the object has a plain
    /// Transform.
    /// </summary>
    static float Width(string name, Transform under = null) => ((RectTransform)Game.Named(name, under)).rect.width;

    [Fact]
    public void LevelHudLevelsTheLeaningCornersAndOffGivesTheLeanBack()
    {
        Game.Start();
        Transform corner = Game.Find(Game.Spring + "UpperLeftCluster");
        Assert.True(corner.localRotation == Quaternion.identity);

        // The check below runs with no frames in between, so switching LevelHud off must restore
        // the corner's lean at once: a 6-degree turn about y, compared to three decimal places.
        Game.Set("Panels", "LevelHud", "false");

        Assert.Equal(6f, corner.localRotation.eulerAngles.y, 3);
    }

    [Fact]
    public void RunInfoShowsTimerDifficultyStageKarmaAndArtifacts()
    {
        Game.Start();
        // 125.5 seconds is 2 minutes 5 seconds, so the plain timer reads 02:05; once
        // TimerHundredths is on, the later check accepts any two digits after the point.
        Run.instance.runStopwatch = 125.5f;
        Run.instance.selectedDifficulty = DifficultyIndex.Eclipse3;
        GameHost.Karma(3);
        GameHost.EnableArtifact("Command");
        Host.RunFrames(3);

        Assert.True(Game.Named("SevenUIRunInfoPanel").gameObject.activeInHierarchy);
        Assert.Equal("02:05", Plain(Text("TimerText").text));
        Assert.Equal("Eclipse 3", Text("Difficulty").text);
        // The combined line is the stock Stage Text and Level Text joined by a middle dot, so it
        // follows whatever those two show.
        Assert.Equal(Text("Stage Text").text + " · " + Text("Level Text").text, Text("StageAndLevel").text);
        Assert.Equal("Karma 3", Text("Label", Game.Named("SevenUIKarma")).text);
        Transform artifacts = Game.Named("SevenUIArtifacts");
        Assert.True(artifacts.gameObject.activeSelf);
        // The stock icon container sits two levels under SevenUIArtifacts, and every graphic left
        // on the stock ArtifactPanel is disabled, so the icons show only in the new panel.
        Assert.Same(artifacts, Game.Named("IconContainer").parent.parent);
        Assert.DoesNotContain(Game.Named("ArtifactPanel").GetComponentsInChildren<Graphic>(), g => g.enabled);

        Game.Set("Panels", "TimerHundredths", "true");
        Assert.Matches(@"^02:05\.\d\d$", Plain(Text("TimerText").text));
    }

    [Fact]
    public void RightInfoBarMarksObjectivesShowsTheChargeAndTheLookingGlassStats()
    {
        // The null passes no config text, unlike the string the countdown test passes;
        // LookingGlassPlugin is given as well.
        Game.Start(null, typeof(LookingGlassPlugin));
        GameHost.Charge(42);
        GameHost.Objective("OBJECTIVE_FIND_TELEPORTER", "done");
        GameHost.Objective("OBJECTIVE_DEFEAT_BOSS");
        Host.RunFrames(3);

        Assert.Same(FlatSprite.White, Img("ObjectivePanel").sprite);
        // Rows come in sibling order: the charge row first, then the objectives in the order they
        // were added, so rows[1] is the teleporter objective and rows[2] the boss.
        Transform[] rows = Game.Named("StripContainer").Cast<Transform>().ToArray();
        string game = Text("Label", rows[0]).text;
        Assert.EndsWith(" (42%)", game);
        Assert.Equal(game.Replace(" (42%)", ""), Text(ObjectiveRow.ChargeLabelName, rows[0]).text);
        Assert.Equal("42%", Text(ObjectiveRow.PercentName, rows[0]).text);
        // The fill's width over the row's width is the charge, 0.42 to two decimals; a 200-unit
        // row wants an 84-unit fill.
        Assert.Equal(0.42f, Width(ObjectiveRow.FillName, rows[0]) / ((RectTransform)rows[0]).rect.width, 2);
        Image done = Img(ObjectiveRow.MarkName, rows[1]);
        Assert.Same(FlatIcons.Check, done.sprite);
        Assert.Equal(Palette.ObjectiveDone, done.color);

        // Failing the boss objective turns its mark from the done tick to a cross in the failed
        // colour; two frames are run first, unlike the settings changes.
        GameHost.Objective("OBJECTIVE_DEFEAT_BOSS", "failed");
        Host.RunFrames(2);
        Assert.Same(FlatIcons.Cross, Img(ObjectiveRow.MarkName, rows[2]).sprite);
        Assert.Equal(Palette.ObjectiveFailed, Img(ObjectiveRow.MarkName, rows[2]).color);

        // Passing true also finds an inactive grid; eight entries under the "Stats" title are
        // expected, the first starting with "Level" once tags are stripped.
        StatsGrid grid = Game.Named(RightInfoBarStyler.StatsGridName).GetComponentInChildren<StatsGrid>(true);
        Assert.Equal(8, grid.ShownEntries);
        Assert.Equal("Stats", grid.Title.text);
        Assert.StartsWith("Level", Plain(grid.Names[0].text));
        // The stock PlayerStats label stays in place but is fully transparent.
        Assert.Equal(0f, Text("Label", Game.Named("PlayerStats")).color.a);

        // Under a locale with a decimal comma the rows keep their pitch.
        float height = grid.Names[0].preferredHeight;
        CultureInfo culture = CultureInfo.CurrentCulture;
        // InvariantCulture is read-only, so it is cloned before its decimal separator is changed.
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo.CurrentCulture = comma;
        try
        {
            // New damage changes the numbers, so the grid formats them again under the comma
            // culture before the height is compared.
            GameHost.Damage(10);
            Host.RunFrames(2);
            Assert.Equal(height, grid.Names[0].preferredHeight, 3);
        }
        finally
        {
            // Restored in finally so a failed check does not leave the comma culture on this
            // thread for later tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void PlayerBarsShowLevelFlatHealthReadoutRegenAndBuffGrid()
    {
        Game.Start();
        GameHost.Player.GetBody().level = 7;
        GameHost.Damage(30);
        GameHost.Buff("AttackSpeedOnCrit", 3);
        GameHost.Buff("Slow50");
        Host.RunFrames(3);

        Assert.Equal("Lv", Text("PrefixText").text);
        Assert.Equal("7", Text("ValueText", Game.Named("LevelDisplayRoot")).text);
        Assert.Same(FlatSprite.White, Img("FillPanel").sprite);
        Assert.Same(FlatSprite.White, Img("HealthbarRoot").sprite);
        // Of the HealthBarLayer images exactly one is enabled with the protection hatch sprite; it
        // is held as osp, and every other layer, enabled or not, must use the plain white sprite.
        Image[] layers = Game.Hud.healthBar.barContainer.GetComponentsInChildren<Image>().Where(i => i.name == "HealthBarLayer").ToArray();
        Image osp = Assert.Single(layers, l => l.enabled && l.sprite == FlatSprite.ProtectionHatch);
        Assert.All(layers.Except(new[] { osp }), layer => Assert.Same(FlatSprite.White, layer.sprite));
        Image stripes = Img(ProtectionStripes.StripesName);
        Assert.True(stripes.enabled);
        // The stripes share osp's anchorMax, so they end where that layer ends; their sibling
        // index is above every other enabled layer, so they draw on top.
        Assert.Equal(osp.rectTransform.anchorMax, stripes.rectTransform.anchorMax);
        Assert.True(stripes.transform.GetSiblingIndex() > layers.Where(l => l.enabled && l != osp).Max(l => l.transform.GetSiblingIndex()));
        HealthComponent health = GameHost.Player.GetBody().healthComponent;
        // Both values are rounded up: 109.2 of 140 would read "110 / 140".
        Assert.Equal($"{Mathf.Ceil(health.combinedHealth)} / {Mathf.Ceil(health.fullHealth)}", Plain(Text("Health").text));
        // Regen must read like "+2.5/s": a plus sign, whole digits, then one decimal.
        Assert.Matches(@"^\+\d+\.\d/s$", Text("Regen").text);
        // Two buffs give two slots, and the 3-stack buff's Count text reads 3.
        Assert.Equal(2, Game.Named("BuffDisplayRoot").Cast<Transform>().Count(t => t.name == "SevenUIBuffSlot"));
        Assert.Contains(Game.Named("BuffDisplayRoot").GetComponentsInChildren<TMP_Text>(), t => t.name == "Count" && t.text == "3");

        Game.Set("Panels", "ShowHealthRegen", "false");
        // Turning ShowHealthRegen off empties the text at once, with no frames run.
        Assert.Equal("", Text("Regen").text);
        GameHost.Damage(10);
        Host.RunFrames(2);
        Assert.False(stripes.enabled);
    }

    [Fact]
    public void SkillSlotsAreFlatWithCooldownCoverKeysDesperadoCountAndTutorialPopup()
    {
        Game.Start();
        GameHost.Survivor("Bandit2Body");
        GameHost.Equip("Fruit");
        GameHost.GiveItem("LunarKey");
        GameHost.Buff("BanditSkull", 4);
        Host.RunFrames(3);
        // Using the secondary skill starts its cooldown; skillIcons[1] is that slot, as its M2 key
        // label confirms.
        GameHost.Use("secondary");
        Host.RunFrames(3);

        Transform slot = Game.Hud.skillIcons[1].transform;
        Assert.Same(FlatSprite.White, slot.GetComponent<Image>().sprite);
        GenericSkill skill = GameHost.Player.GetBody().skillLocator.GetSkill(SkillSlot.Secondary);
        // The cover's height is the slot's height times the share of cooldown left, compared in
        // whole units: a 60-high slot with 2 of 4 seconds left wants 30. The unused primary's
        // cover has height 0.
        Assert.Equal(((RectTransform)slot).rect.height * skill.cooldownRemaining / skill.finalRechargeInterval,
            ((RectTransform)Game.Named("SevenUICooldownCover", slot)).rect.height, 0);
        Assert.Equal(0f, ((RectTransform)Game.Named("SevenUICooldownCover", Game.Hud.skillIcons[0].transform)).rect.height);
        Assert.Equal("M2", Text("SkillKeyText", slot).text);
        Assert.Equal(Palette.HeaderText, Text("SkillKeyText", slot).color);
        // The Desperado counter shows the BanditSkull stack count, 4.
        TMP_Text desperado = Text("SevenUIDesperadoCount");
        Assert.True(desperado.gameObject.activeInHierarchy);
        Assert.Equal("4", desperado.text);
        Assert.Same(FlatSprite.White, Img("BGPanel", Game.Named("EquipmentSlot")).sprite);
        Assert.Same(FlatSprite.White, Img("BGPanel", Game.Named("KeyItemSlot")).sprite);
        Image popup = Img("TutorialPopup");
        Assert.Same(FlatSprite.White, popup.sprite);
        Assert.Equal(Palette.Panel, popup.color);

        // With FlatPanels off the sprites are expected to be null rather than FlatSprite.White,
        // and checked at once.
        Game.Set("Panels", "FlatPanels", "false");
        Assert.Null(popup.sprite);
        Assert.Null(slot.GetComponent<Image>().sprite);
    }

    [Fact]
    public void EquipmentDeckStacksTheNextSetAboveTheSlotAndSwaps()
    {
        Game.Start();
        GameHost.GiveItem("ExtraEquipment", 2);
        GameHost.Equip("Fruit");
        GameHost.Equip("Meteor");
        GameHost.Equip("CritOnUse");
        Host.RunFrames(3);

        Transform deck = Game.Named(EquipmentDeck.Name);
        Assert.True(deck.gameObject.activeInHierarchy);
        // Before the swap the deck shows Meteor, then CritOnUse; after one swap it shows
        // CritOnUse, then Fruit. Each swap thus moves the list along by one set, wrapping round.
        Assert.Equal("texMeteorIcon", Game.Named("Icon0", deck).GetComponent<RawImage>().texture.name);
        Assert.Equal("texCritOnUseIcon", Game.Named("Icon1", deck).GetComponent<RawImage>().texture.name);
        Assert.True(Game.Named(EquipmentDeck.KeysName, deck).gameObject.activeSelf);

        GameHost.Swap();
        Host.RunFrames(2);
        // The swap indicator is active two frames after the swap and inactive again 20 frames
        // later.
        Assert.True(Game.Named(EquipmentDeck.SwapName).gameObject.activeSelf);
        Host.RunFrames(20);
        Assert.False(Game.Named(EquipmentDeck.SwapName).gameObject.activeSelf);
        Assert.Equal("texCritOnUseIcon", Game.Named("Icon0", deck).GetComponent<RawImage>().texture.name);
        Assert.Equal("texFruitIcon", Game.Named("Icon1", deck).GetComponent<RawImage>().texture.name);

        Game.Set("Panels", "EquipmentDeck", "false");
        // Turning EquipmentDeck off leaves no object with the deck's name.
        Assert.Null(Game.Named(EquipmentDeck.Name));
    }

    [Fact]
    public void TopShowsTheFlatBossBarAndTheCurrencyPanels()
    {
        Game.Start();
        BossGroup boss = GameHost.StartBoss("BeetleQueen2Body");
        GameHost.Money(125);
        GameHost.Lunar(3);
        Host.RunFrames(3);
        HealthComponent health = boss.combatSquad.readOnlyMembersList[0].GetBody().healthComponent;
        // A quarter of full health is dealt to the boss, so the flat fill's right anchor should
        // sit at 0.75, to two decimals.
        GameHost.Damage(health.fullHealth / 4f, "boss");
        Host.RunFrames(3);

        // N0 gives whole numbers with the current culture's group separators, such as "2,100 /
        // 2,800".
        Assert.Equal($"{health.combinedHealth:N0} / {health.fullCombinedHealth:N0}", Text("SevenUIBossHealth").text);
        Image fill = Img(TopStyler.FillName);
        Assert.Equal(0.75f, fill.rectTransform.anchorMax.x, 2);
        // While flat, the stock Fill image is disabled; turning FlatPanels off re-enables it and
        // removes the flat fill object.
        Assert.False(Img("Fill", Game.Named("BossHealthBar")).enabled);
        Assert.Equal("125", Game.Hud.moneyText.targetText.text);
        Assert.Equal(Palette.Money, Game.Hud.moneyText.targetText.color);
        Assert.Equal(Palette.LunarCoin, Img(CurrencyRow.LunarCoinName).color);
        // MoneyRoot grows with its text: 1234567 needs more width than 125.
        float narrow = Width("MoneyRoot");
        GameHost.Money(1234567);
        Host.RunFrames(2);
        Assert.True(Width("MoneyRoot") > narrow);

        Game.Set("Panels", "FlatPanels", "false");
        Assert.True(Img("Fill", Game.Named("BossHealthBar")).enabled);
        Assert.Null(Game.Named(TopStyler.FillName));
    }

    [Theory]
    [InlineData("doom", "The planet is collapsing")]
    [InlineData("escape", "Escape before the countdown ends!")]
    [InlineData("trial", "Trial")]
    public void CountdownPanelShowsHeaderTimeAndTheShareLeft(string kind, string header)
    {
        // The config text starts the game with FlatPanels off.
        Game.Start("[Panels]\nFlatPanels = false\n");
        GameHost.Countdown(kind, 80f);
        Host.RunFrames(60 * 20 - 32);
        // styled late, so only the countdown's own duration tells the share left
        Game.Set("Panels", "FlatPanels", "true");

        Transform panel = Game.Named("SevenUICountdown");
        Assert.Equal(header, Text("Label", panel).text);
        Assert.Equal("01:00", Plain(Text("Time", panel).text));
        // Expected share: 60.5 of the 80 seconds left, 0.756, compared to two decimals; the Time
        // text reads 01:00 for it.
        Assert.Equal(60.5f / 80f, Width("Fill", panel) / Width("Track", panel), 2);
    }

    [Fact]
    public void TightMarginsHoldEachCornerOffTheScreenEdgesScaledToItsHeight()
    {
        Game.Start();
        GameHost.Equip("Fruit");
        Host.SetScreenSize(2560, 1440);
        Host.RunFrames(4);
        // Margins are canvas units scaled by 1440/1080. 28 becomes 37.33 pixels at the sides and
        // bottom, and 24 becomes 32 at the top, so the upper-left corner starts at x 37.33 and
        // ends at y 1408.
        float side = 28f * 1440f / 1080f, top = 24f * 1440f / 1080f;

        Rect upperLeft = Game.OnScreen(Game.Find(Game.Spring + "UpperLeftCluster"));
        Assert.Equal(side, upperLeft.xMin, 1);
        Assert.Equal(1440f - top, upperLeft.yMax, 1);
        Rect runInfo = Game.OnScreen(Game.Named("SevenUIRunInfoPanel"));
        Assert.Equal(2560f - side, runInfo.xMax, 1);
        Assert.Equal(1440f - top, runInfo.yMax, 1);
        Assert.Equal(side, Game.OnScreen(Game.Named("BarRoots")).yMin, 1);
        // The left cluster's top sits 300 units, 400 pixels, below the screen top: y 1040.
        Assert.Equal(1440f - 300f * 1440f / 1080f, Game.OnScreen(Game.Find(Game.Spring + "LeftCluster")).yMax, 1);
        Assert.Equal(2560f - side, Game.OnScreen(Game.Named("DisplayRoot", Game.Named("EquipmentSlot"))).xMax, 1);

        Game.Set("Panels", "TightMargins", "false");
        // Without tight margins, the upper-left cluster is expected at anchoredPosition (140,
        // -60), and the spring canvas starts 24 units, 32 pixels, from the left edge.
        Assert.Equal(new Vector2(140f, -60f), ((RectTransform)Game.Find(Game.Spring + "UpperLeftCluster")).anchoredPosition);
        Assert.Equal(24f * 1440f / 1080f, Game.OnScreen(Game.Named("SpringCanvas")).xMin, 1);
    }

    /// <summary>
    /// Each row gives the panel's left edge and width in parent units, its scale, the gap, the span
    /// count, then the expected first pixel, gap in pixels and span widths. A null marks rows where
    /// Split must return false: count 0, width 0, or 4 pixels that cannot hold three spans with two
    /// 2-pixel gaps.
    /// </summary>
    [Theory]
    [InlineData(10.3f, 101f, 1f, 2f, 3, 10, 2, new[] { 33, 32, 32 })]
    [InlineData(10f, 50.5f, 2f, 0.2f, 2, 10, 1, new[] { 50, 50 })]
    [InlineData(10.6f, 40f, 1f, 5f, 1, 11, 0, new[] { 40 })]
    [InlineData(10f, 4f, 1f, 2f, 3, 0, 0, null)]
    [InlineData(10f, 40f, 1f, 2f, 0, 0, 0, null)]
    [InlineData(10f, 0f, 1f, 2f, 2, 0, 0, null)]
    public void PixelSpansSplitAPanelIntoWholePixelsWithGapsOrRefuse(float left, float width, float scale, float gap, int count,
        int firstPixel, int gapPixels, int[] pixels)
    {
        Game.Start();
        var row = new GameObject("Row", typeof(RectTransform)).GetComponent<RectTransform>();
        row.SetParent(Game.Root, false);
        // Anchors and pivot at zero make anchoredPosition.x the row's left edge in its parent; the
        // checks treat those parent units as pixels and apply the scale.
        row.anchorMin = row.anchorMax = row.pivot = Vector2.zero;
        row.sizeDelta = new Vector2(width, 10f);
        row.localScale = new Vector3(scale, scale, 1f);
        row.anchoredPosition = new Vector2(left, 0f);
        float[] lefts = new float[4], widths = new float[4];

        // Each span must land on whole pixels: left plus its local offset times the scale gives
        // its start, and its local width times the scale gives its pixels. For the first row, 101
        // pixels from 10.3 split into spans starting at 10, 45 and 79, 33, 32 and 32 wide with
        // 2-pixel gaps, ending at 111.
        bool split = PixelSpans.Split(row, PixelSpans.Eye(row), gap, lefts, widths, count);

        Assert.Equal(pixels != null, split);
        for (int i = 0, at = firstPixel; pixels != null && i < count; at += pixels[i] + gapPixels, i++)
        {
            Assert.Equal(at, left + lefts[i] * scale, 3);
            Assert.Equal(pixels[i], widths[i] * scale, 3);
        }
    }
}
