/*
 * Drives the restyled HUD screens end to end. Each test starts a game through the Game and
 * GameHost helpers, sets up items, players, allies or extra plugins, and advances frames with Host
 * so the stylers can react. It then checks names, colours and on-screen rectangles against Palette
 * and the stylers' published constants. Most tests end by setting one Panels option to false
 * through Game.Set and asserting that the restyled part goes away or the default look returns. The
 * scoreboard tests share Board, OpenBoard and BoardIcon, and the board must be opened before its
 * rows or grids are read.
 */
using System.Linq;
using LookingGlass;
using MusicDisplay;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SevenUI.Tests;

public class ScreensTests
{
    /// <summary>
    /// Re-read on every use, so it always follows the HUD created by the latest Game.Start.
    /// </summary>
    private static Transform Board => Game.Hud.scoreboardPanel.transform;

    private static void OpenBoard()
    {
        // This is a toggle, so calling OpenBoard twice in one test would close the board again.
        GameHost.ToggleScoreboard();
        // The four frames give the scoreboard and its stylers time to build rows before any
        // assertion reads them.
        Host.RunFrames(4);
    }

    /// <summary>
    /// Rows are zero-based here, while PointAtScoreboard and ClickScoreboard are called with rows
    /// counted from one. The item name is resolved through ItemCatalog, and First throws if the row
    /// shows no such icon.
    /// </summary>
    private static ItemIcon BoardIcon(string item, int row = 0) =>
        Board.GetComponentsInChildren<ScoreboardStrip>()[row].itemInventoryDisplay.itemIcons
            .First(i => i.itemIndex == ItemCatalog.FindItemIndex(item));

    /// <summary>
    /// Three items across two stacks (two Syringes plus one Missile) must read as "3 items" on the
    /// player's own row. The header group is hidden, and the rows sit on one flat panel colour.
    /// </summary>
    [Fact]
    public void ScoreboardIsOneFlatPanelOfCompactRowsBesideTheRunInfo()
    {
        Game.Start();
        GameHost.GiveItem("Syringe", 2);
        GameHost.GiveItem("Missile");
        OpenBoard();

        Assert.Equal(Palette.ScoreboardPanel, Board.Find("Container/StripContainer").GetComponent<Image>().color);
        Assert.False(Board.Find("Container/HeaderGroup").gameObject.activeSelf);
        ScoreboardStrip row = Board.GetComponentInChildren<ScoreboardStrip>();
        Assert.Equal(ScoreboardStyler.RowHeight, ((RectTransform)row.transform).rect.height, 2);
        Assert.Equal(ScoreboardRow.OwnRowColor, row.transform.Find("LongBackground").GetComponent<Image>().color);
        Transform texts = row.transform.Find(ScoreboardStyler.RowTextsPath);
        Assert.Equal("Commando · Lv 1", texts.Find("Survivor").GetComponent<TMP_Text>().text);
        Assert.Contains("3 items", texts.Find("Counts").GetComponent<TMP_Text>().text);
        Rect board = Game.OnScreen(Board);
        // The board sits exactly as far from the screen's left edge as its right edge sits from
        // the run info panel.
        Assert.Equal(Game.OnScreen(Game.Named("SevenUIRunInfoPanel")).xMin - board.xMax, board.xMin, 1);

        // With the beside-run-info placement off, the board falls back to fixed offsets and is
        // centred at x = 960, half the 1920-wide screen that the dialog test also measures.
        Game.Set("Panels", "ScoreboardBesideRunInfo", "false");

        Assert.Equal(new Vector2(350f, 180f), ((RectTransform)Board).offsetMin);
        Assert.Equal(960f, Game.OnScreen(Board).center.x, 1);
    }

    /// <summary>
    /// Eight rows (the player plus seven added players), each holding the same first 20 items,
    /// leave no readable slot size, so the items board collapses into tabs.
    /// </summary>
    [Fact]
    public void FullRowsFoldIntoTabsWithTheOpenTabOutlinedToItsShelf()
    {
        Game.Start();
        string[] items = GameHost.ContentNames("item").Take(20).ToArray();
        foreach (string item in items) GameHost.GiveItem(item);
        for (int i = 0; i < 7; i++) GameHost.AddPlayer("Bandit2Body", items); // eight rows of 20 items fit no readable slot
        OpenBoard();

        ScoreboardItemsBoard itemsBoard = Board.GetComponentInChildren<ScoreboardItemsBoard>();
        Assert.True(itemsBoard.Collapsed);
        Assert.True(itemsBoard.Tab.gameObject.activeInHierarchy);
        RectTransform shape = itemsBoard.Tab.rectTransform;
        // Only vertices painted in the tab-line colour belong to the outline. They are mapped
        // through the tab's transform so they can be compared with the open row's rectangle.
        Vector2[] line = itemsBoard.Tab.lastMesh.vertices.Where(v => v.color.Equals((Color32)Palette.ScoreboardTabLine))
            .Select(v => (Vector2)shape.TransformPoint(v.position)).ToArray();
        Rect open = Game.OnScreen(Board.GetComponentInChildren<ScoreboardStrip>().transform);
        // The outline must touch the open row's top-left and bottom-left corners and drop at the
        // row's right edge to more than 50 units below the row's bottom. It must also never leave
        // the row's width by more than half a unit.
        Assert.Contains(line, p => (p - new Vector2(open.xMin, open.yMax)).magnitude < 0.5f);
        Assert.Contains(line, p => (p - new Vector2(open.xMin, open.yMin)).magnitude < 0.5f);
        Assert.Contains(line, p => Mathf.Abs(p.x - open.xMax) < 0.5f && p.y < open.yMin - 50f);
        Assert.All(line, p => Assert.InRange(p.x, open.xMin - 0.5f, open.xMax + 0.5f));

        // Turning tabs off expands the board at once, with no frames in between.
        Game.Set("Panels", "ScoreboardTabs", "false");

        Assert.False(itemsBoard.Collapsed);
        Assert.False(itemsBoard.Tab.gameObject.activeSelf);
    }

    /// <summary>
    /// There are two holders: the player with two Syringes and the added player with one. Pointing
    /// at the item in the second row fills the detail pane instead of raising the game's tooltip.
    /// </summary>
    [Fact]
    public void PointingAtABoardItemDescribesItAndItsHoldersInThePane()
    {
        Game.Start();
        GameHost.GiveItem("Syringe", 2);
        GameHost.AddPlayer("Bandit2Body", "Syringe");
        OpenBoard();
        GameHost.PointAtScoreboard(2, "Syringe");
        Host.RunFrames(2);

        Transform pane = Game.Named(ScoreboardDetailPane.PaneName, Board);
        Assert.True(pane.gameObject.activeInHierarchy);
        Assert.Equal("Soldier's Syringe", pane.Find("Title").GetComponent<TMP_Text>().text);
        Assert.StartsWith("Increases", pane.Find("Description").GetComponent<TMP_Text>().text);
        string[] holders = pane.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => t.Contains("×")).ToArray();
        Assert.Equal(2, holders.Length);
        Assert.Contains(holders, h => h.Contains("Player") && h.Contains("×2"));
        Assert.Null(GameHost.Screen("tooltip"));
        // Holder line widths must stay the same when the pointer moves to the same item in another
        // row, so the pane keeps one layout.
        float[] HolderWidths() => pane.GetComponentsInChildren<TMP_Text>().Where(t => t.text.Contains("×"))
            .Select(t => t.rectTransform.rect.width).ToArray();
        float[] firstWidths = HolderWidths();
        GameHost.PointAtScoreboard(1, "Syringe");
        Host.RunFrames(2);
        Assert.Equal(firstWidths, HolderWidths());

        // After the pane is disabled, the pointer leaves the item and re-enters it, so the stock
        // tooltip is raised fresh rather than carried over from the earlier hover.
        Game.Set("Panels", "ScoreboardDetailPanel", "false");
        GameHost.PointAtScoreboard(2);
        GameHost.PointAtScoreboard(2, "Syringe");
        Host.RunFrame();
        Assert.False(pane.gameObject.activeInHierarchy);
        Assert.NotNull(GameHost.Screen("tooltip"));
    }

    /// <summary>
    /// Two drones plus one turret give three allies of two kinds. The summary ends with the bolded,
    /// coloured count, and clicking the row's allies control opens a list grouped by kind, with a
    /// ×2 entry for the drones.
    /// </summary>
    [Fact]
    public void EachRowSummarisesItsAlliesAndClickingItListsThem()
    {
        Game.Start();
        GameHost.AddAlly("Drone1Body", 2);
        GameHost.AddAlly("Turret1Body");
        OpenBoard();
        ScoreboardAlliesSummary summary = Board.GetComponentInChildren<ScoreboardAlliesSummary>();
        Assert.EndsWith(">3</b></color> allies", summary.Text);
        GameHost.ClickScoreboard(1, "allies");
        Host.RunFrames(2);

        Transform area = Game.Named(ScoreboardAllies.AreaName, Board);
        Assert.True(area.gameObject.activeInHierarchy);
        string[] texts = area.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        Assert.Contains("3 allies · 2 kinds", texts);
        Assert.Contains(texts, t => t.Contains("Gunner Drone") && t.Contains("×2"));

        // Disabling the feature hides both the summary and the opened list without any frames
        // passing.
        Game.Set("Panels", "ScoreboardAllies", "false");
        Assert.False(summary.gameObject.activeInHierarchy);
        Assert.False(area.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// Clicking an item opens the game's inspect panel inside the board. It is recoloured to the
    /// flat panel and item-slot colours and carries the extra strip named by
    /// ScoreboardInspect.StripName.
    /// </summary>
    [Fact]
    public void ClickingARowItemOpensTheInspectPanelFlat()
    {
        Game.Start();
        GameHost.GiveItem("Syringe", 2);
        OpenBoard();
        GameHost.ClickScoreboard(1, "Syringe");
        Host.RunFrames(2);

        Transform inspect = Board.Find("Container/InspectPanel/InspectPanelArea/InspectionPanel");
        Assert.True(inspect.gameObject.activeInHierarchy);
        Assert.Equal("Soldier's Syringe", Game.Named("InspectTitle", inspect).GetComponent<TMP_Text>().text);
        Assert.Equal(Palette.ScoreboardPanel, inspect.GetComponent<Image>().color);
        Assert.Equal(Palette.ItemSlot, Game.Named("InspectVisualBackground", inspect).GetComponent<Image>().color);
        Assert.True(Game.Named(ScoreboardInspect.StripName, inspect).gameObject.activeInHierarchy);
    }

    [Fact]
    public void OpenChatInputIsAFlatFieldFramedOnlyWhileOpen()
    {
        Game.Start();
        // The field is looked up with inactive objects included, since chat is still closed at
        // this point.
        Transform field = Game.Root.GetComponentInChildren<ChatBox>(true).transform.Find("PermanentBG/Input Field");
        GameHost.ToggleChat();
        Host.RunFrames(2);

        Image image = field.GetComponent<Image>();
        Assert.Null(image.sprite);
        Assert.Equal(Palette.GhostButton, image.color);
        Graphic outline = field.Find(ChatStyler.OutlineName).GetComponent<Graphic>();
        Graphic edge = field.Find(ChatStyler.EdgeName).GetComponent<Graphic>();
        // While chat is open, the field has no sprite and shows both the outline and the accent
        // edge; closing chat disables both again.
        Assert.True(outline.enabled && edge.enabled);
        Assert.Equal(Palette.Accent, edge.color);

        GameHost.ToggleChat();
        Host.RunFrames(2);
        Assert.False(outline.enabled || edge.enabled);
    }

    /// <summary>
    /// Started with the stat plugin so the card can show a stats block. Three Syringes give the ×3
    /// stack label and a 45% value.
    /// </summary>
    [Fact]
    public void ItemTooltipGetsAFlatCardWithItsStackCountAndStatsUnlessTurnedOff()
    {
        Game.Start(null, typeof(LookingGlassPlugin));
        GameHost.GiveItem("Syringe", 3);
        Host.RunFrames(2);
        TooltipController tip = GameHost.Hover("Syringe");
        Host.RunFrame();

        Assert.Equal("×3", Game.Named("SevenUIStackCount", tip.transform).GetComponent<TMP_Text>().text);
        Assert.True(Game.Named("SevenUIHeaderBand", tip.transform));
        Assert.False(tip.transform.Find("TooltipOffset/Panel/Outline").GetComponent<Image>().enabled);
        Assert.Equal(Palette.TooltipPanel, tip.colorHighlightImage.color);
        Assert.Equal(Palette.TooltipBody, tip.bodyLabel.color);
        Assert.Equal("45%", Game.Named("Value", Game.Named("SevenUIStats", tip.transform)).GetComponent<TMP_Text>().text);

        // Hovering another item first makes the Syringe tooltip be built anew under the
        // now-disabled option, so the header band is gone and the stock outline is back.
        Game.Set("Panels", "RestyleTooltips", "false");
        GameHost.Hover("Bear");
        tip = GameHost.Hover("Syringe");
        Host.RunFrame();
        Assert.Null(Game.Named("SevenUIHeaderBand", tip.transform));
        Assert.True(tip.transform.Find("TooltipOffset/Panel/Outline").GetComponent<Image>().enabled);
    }

    /// <summary>
    /// Stage 1 and the difficulty name share one run line. The main panel's own image is hidden,
    /// while the buttons take the flat panel colour.
    /// </summary>
    [Fact]
    public void PauseMenuShowsATitleAndTheRunLineUntilTurnedOff()
    {
        Game.Start();
        GameHost.TogglePause();
        Host.RunFrames(2);
        Transform pause = GameHost.Screen("pause");

        Assert.Equal("Paused", Game.Named(PauseScreenStyler.TitleName, pause).GetComponent<TMP_Text>().text);
        string run = Game.Named(PauseScreenStyler.RunLineName, pause).GetComponent<TMP_Text>().text;
        Assert.Contains("Stage 1", run);
        Assert.Contains("Rainstorm", run);
        Image panel = pause.Find("MainPanel").GetComponent<Image>();
        Assert.False(panel.enabled);
        Assert.Equal(Palette.Panel, pause.Find("MainPanel/OptionsPanel (JUICED)/PAUSE_RESUME").GetComponent<Image>().color);

        // Turning the restyle off removes the title immediately and re-enables the main panel
        // image.
        Game.Set("Panels", "RestylePauseMenu", "false");
        Assert.Null(Game.Named(PauseScreenStyler.TitleName, pause));
        Assert.True(panel.enabled);
    }

    [Fact]
    public void DialogSitsOnAFullWidthBandWithTheEndingTitleInRed()
    {
        Game.Start();
        SimpleDialogBox box = GameHost.OpenDialog();
        // The header colour is read before any frames run, so it holds the game's own colour for
        // the final comparison once flat panels are turned off.
        Color header = box.headerLabel.color;
        Host.RunFrames(2);

        Transform band = Game.Named(DialogBoxStyler.BandName, GameHost.Screen("dialog"));
        Assert.Equal(Palette.DialogBand, band.GetComponent<Image>().color);
        Rect across = Game.OnScreen(band), panel = Game.OnScreen(box.headerLabel.transform.parent);
        // The band spans the full 1920-unit width and extends past the dialog panel both above and
        // below.
        Assert.Equal(1920f, across.width, 1);
        Assert.True(across.yMin < panel.yMin && across.yMax > panel.yMax);
        Assert.Equal(Palette.CountLegendary, box.headerLabel.color);
        Assert.Equal(Palette.TooltipBody, box.descriptionLabel.color);

        Game.Set("Panels", "FlatPanels", "false");
        // Unity's overloaded bool is false for a destroyed object, so this asserts the band was
        // destroyed, not merely hidden.
        Assert.False(band);
        Assert.Equal(header, box.headerLabel.color);
    }

    [Fact]
    public void NowPlayingPanelNamesMusicDisplaysTrackAndHidesItsStrip()
    {
        // Without the music plugin no panel exists. The second Start brings the plugin in, and
        // Play gives it a track.
        Game.Start();
        Assert.Null(Game.Named(NowPlayingPanel.PanelName));

        Game.Start(null, typeof(MusicDisplayPlugin));
        MusicDisplayPlugin.Play("Into the Doldrums", "Chris Christodoulou");
        Host.RunFrames(3);

        Transform panel = Game.Named(NowPlayingPanel.PanelName);
        Assert.Equal("RightInfoBar", panel.parent.name);
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.Equal(Palette.Panel, panel.GetComponent<Image>().color);
        Assert.Equal("Now playing", Game.Named("Caption", panel).GetComponent<TMP_Text>().text);
        Assert.Equal("Into the Doldrums", panel.Find("Name").GetComponent<TMP_Text>().text);
        Assert.Equal("Chris Christodoulou", panel.Find("Author").GetComponent<TMP_Text>().text);
        // The plugin's own display is disabled so the track is shown only once.
        Assert.False(MusicDisplayStyler.Find().enabled);

        // Stopping hides the panel rather than destroying it.
        MusicDisplayPlugin.Stop();
        Host.RunFrames(2);
        Assert.False(panel.gameObject.activeSelf);
    }

    /// <summary>
    /// The leading two-line Read shows that each Read replaces earlier state, and null yields an
    /// empty name and author. The first line, trimmed, becomes the name; the remaining lines,
    /// trimmed only at their outer ends, form the author, so " Title \n Artist \nRemix\n" gives
    /// "Artist \nRemix". Present is true exactly when the name is non-empty.
    /// </summary>
    [Theory]
    [InlineData(null, "", "")]
    [InlineData("  Title  ", "Title", "")]
    [InlineData(" Title \n Artist \nRemix\n", "Title", "Artist \nRemix")]
    public void NowPlayingReadsTheFirstLineAsTrackAndTheRestAsAuthor(string text, string name, string author)
    {
        var track = new NowPlaying();
        track.Read("Old\nTrack");
        track.Read(text);
        Assert.Equal((name, author, name.Length > 0), (track.Name, track.Author, track.Present));
    }

    /// <summary>
    /// The player holds ten items, while the added player holds none.
    /// </summary>
    [Fact]
    public void ItemGridFitsWholeSlotsPerLineAndGroupsIconsByTier()
    {
        Game.Start();
        GameHost.GiveItem("Missile");
        foreach (string item in new[] { "Syringe", "Bear", "BleedOnHit", "PersonalShield", "Clover", "Knurl", "LunarDagger", "Behemoth", "ExtraLife" })
            GameHost.GiveItem(item);
        GameHost.AddPlayer("Bandit2Body");
        OpenBoard();
        var grids = Board.GetComponentInChildren<ScoreboardItemsBoard>().Grids;
        ScoreboardItemGrid grid = grids[0];
        // Each slot is full wide with a gap of a tenth of a slot, so n slots on one line span
        // n·step − full/10.
        const float full = ScoreboardItemGrid.FullSlot, step = full * 1.1f;

        // 400 units hold eight slots, so ten slots need two lines. A width of exactly seven slots
        // holds seven, and one just short of eight still holds seven, since only whole slots
        // count.
        Assert.Equal(10, grid.Slots);
        Assert.Equal(8 * step - full / 10, grid.LineWidth(full, 400f), 3);
        Assert.Equal(2 * step - full / 10, grid.HeightAt(full, 400f), 3);
        Assert.Equal(7 * step - full / 10, grid.LineWidth(full, 7 * step - full / 10), 3);
        Assert.Equal(7 * step - full / 10, grid.LineWidth(full, 8 * step - full / 10 - 0.1f), 3);
        // A 10-unit width still places one slot per line, which gives ten lines for ten items.
        Assert.Equal(full, grid.LineWidth(full, 10f), 3);
        Assert.Equal(10 * step - full / 10, grid.HeightAt(full, 10f), 3);
        // With 20-unit slots the step is 22, so four slots take 88 − 2 = 86 units, while a fifth
        // would need 108, more than 100.
        Assert.Equal(86f, grid.LineWidth(20f, 100f), 3);
        // The added player holds nothing, so its grid takes no height.
        Assert.Equal(0f, grids[1].HeightAt(full, 400f));
        // Syringe is placed left of Missile even though Missile was given first, so icons follow
        // tier rather than the order items were given.
        Assert.True(BoardIcon("Syringe").transform.localPosition.x < BoardIcon("Missile").transform.localPosition.x);
        Assert.Equal(full, BoardIcon("Missile").rectTransform.rect.width * BoardIcon("Missile").transform.localScale.x, 2);
    }
}
