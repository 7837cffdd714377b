/*
 * Checks features that span the whole plug-in: the RiskOfOptions page, the debug dump key, the
 * Barlow font swap, the damage number sheet and restoring panels when FlatPanels goes off. Each
 * test starts a game, changes settings through Game.Set or a config entry directly, and reads back
 * logger lines, font assets, particle settings or image state. Several tests check both
 * directions, so turning a setting off must return the game's values exactly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SevenUI.Tests;

public class PluginFeaturesTests
{
    [Fact]
    public void RiskOfOptionsPageHoldsEverySettingAndTheIcon()
    {
        Game.Start(null, typeof(RiskOfOptionsPlugin));

        // This is the loaded plug-in's own config, so the options can be compared to its entries
        // by reference.
        var config = Chainloader.PluginInfos[SevenUIPlugin.PluginGUID].Instance.Config;
        var bound = new List<(string, string)>();
        string section = null;
        // Bracketed lines set the current section. Each "key = value" line that is not a # comment
        // is a bound key.
        foreach (string line in File.ReadLines(Game.ConfigFile))
            if (line.StartsWith("[")) section = line.Trim('[', ']');
            else if (line.Contains(" = ") && !line.StartsWith("#")) bound.Add((section, line.Split(" = ")[0]));
        ModPage page = ModSettingsManager.Pages[SevenUIPlugin.PluginGUID];

        // There are 19 options, and they cover exactly the section and key pairs written to the
        // file.
        Assert.Equal(19, page.Options.Count);
        Assert.Equal(bound.OrderBy(k => k), page.Options.Select(o => (o.Entry.Definition.Section, o.Entry.Definition.Key)).OrderBy(k => k));
        // Each option holds the very same ConfigEntry, so a change in the menu and a change in the
        // file act on one value.
        Assert.All(page.Options, o => Assert.Same(config[o.Entry.Definition.Section, o.Entry.Definition.Key], o.Entry));
        Assert.IsType<KeyBindOption>(page.Options.Single(o => o.Entry.Definition.Key == "DumpKey"));
        // Unity's bool conversion checks that an icon exists. Its texture must also be wider than
        // 2 pixels.
        Assert.True(page.Icon);
        Assert.True(page.Icon.texture.width > 2);
    }

    [Fact]
    public void DumpKeyLogsTheHudAndEveryStylerOnlyWithDebugLogging()
    {
        Game.Start();
        // With debug logging off, even the default key F8 logs no dump.
        Host.Press(KeyCode.F8);
        Host.RunFrame();
        Assert.DoesNotContain(Logger.Lines, l => l.Contains("SevenUI dump"));

        Game.Set("Debug", "DebugLogging", "true");
        // After the key is rebound to F9, F8 logs nothing, and F9 logs exactly one dump.
        Game.Set("Debug", "DumpKey", "F9");
        Host.Press(KeyCode.F8);
        Host.RunFrame();
        Assert.DoesNotContain(Logger.Lines, l => l.Contains("SevenUI dump"));
        Host.Press(KeyCode.F9);
        Host.RunFrame();

        string dump = Assert.Single(Logger.Lines, l => l.Contains("SevenUI dump"));
        // The dump names the HUD and the body object of its target.
        Assert.Contains($"HUD {Game.Hud.name} (target {GameHost.Player.GetBodyObject().name})", dump);
        // The font swapper and the pause menu are printed apart from the other stylers, the dialogs by the plug-in.
        foreach (string styler in new[] { "x Barlow Medium / ", "restyled run info values", "restyled scoreboard values",
            "tooltips restyled: ", "pause menu styled: ", "monospace damage numbers: True", "restyled dialog boxes: " })
            Assert.True(dump.Contains(styler), dump);
    }

    [Fact]
    public void HudTextsAreDrawnInBarlowBakedFromTheEmbeddedFonts()
    {
        Game.Start();

        TMP_Text[] texts = Game.Root.GetComponentsInChildren<TMP_Text>(true);
        // No text, inactive ones included, keeps the game's tmpBomb font.
        Assert.DoesNotContain(texts, t => t.font.name.StartsWith("tmpBomb"));
        TMP_Text timer = Game.Root.GetComponentInChildren<RoR2.UI.TimerText>(true).GetComponent<TMP_Text>();
        Assert.Equal("Barlow Condensed SemiBold", timer.font.name);
        TMP_FontAsset body = texts.Select(t => t.font).First(f => f.name == "Barlow Medium");
        // The font is really baked: the glyph for 'A' has a non-empty rect.
        Assert.Contains(body.characterTable, c => c.unicode == 'A' && c.glyph.glyphRect.width > 0);
        // Slot 7 of the TMP weight table is weight 700, and it maps to Barlow SemiBold.
        Assert.Equal("Barlow SemiBold", body.fontWeightTable[7].regularTypeface.name);
        // The game's own font stays on as a TMP fallback for glyphs that Barlow lacks.
        Assert.Contains(body.fallbackFontAssetTable, f => f.name.StartsWith("tmpBomb"));
        // The text material samples the same atlas the font asset holds.
        Assert.Same(body.atlasTexture, texts.First(t => t.font == body).fontSharedMaterial.GetTexture("_MainTex"));

        // Labels rebuilt while the HUD is in Barlow still go back with the rest.
        Game.Set("Panels", "FlatPanels", "false");
        // Toggling FlatPanels rebuilds labels while Barlow is active, and turning Barlow off must
        // still revert those labels.
        Game.Set("Panels", "FlatPanels", "true");
        Game.Set("Text", "BarlowFont", "false");
        Assert.DoesNotContain(Game.Root.GetComponentsInChildren<TMP_Text>(true), t => t.font.name.StartsWith("Barlow"));
    }

    [Fact]
    public void DamageNumbersTakeTheDigitSheetAndNarrowCellsUntilTurnedOff()
    {
        Game.Start();
        var renderer = DamageNumberManager.instance.GetComponent<ParticleSystemRenderer>();
        var particles = DamageNumberManager.instance.GetComponent<ParticleSystem>();

        Assert.Equal("SevenUIDamageNumbers", renderer.sharedMaterial.GetTexture("_MainTex").name);
        // With the setting on, the game's size multiplier of 6 and maximum size of 0.1 are both
        // scaled by CellAspect. With it off, the unscaled values return.
        Assert.Equal(6f * DamageNumberFont.CellAspect, particles.main.startSizeXMultiplier, 4);
        Assert.Equal(0.1f * DamageNumberFont.CellAspect, renderer.maxParticleSize, 4);

        Game.Set("Text", "MonospaceDamageNumbers", "false");

        Assert.Equal("texDamageNumbers", renderer.sharedMaterial.GetTexture("_MainTex").name);
        Assert.Equal(6f, particles.main.startSizeXMultiplier, 4);
        Assert.Equal(0.1f, renderer.maxParticleSize, 4);
    }

    [Fact]
    public void FlatPanelsOffRestoresTheGamesPanelAtOnceAndOnRestylesIt()
    {
        Game.Start("[Panels]\nFlatPanels = false\n");
        // The game's sprite and colour are captured while flat panels are still off.
        Image panel = Game.Named("ObjectivePanel").GetComponent<Image>();
        (Sprite sprite, Color color) game = (panel.sprite, panel.color);

        Game.Set("Panels", "FlatPanels", "true");
        Assert.Equal((FlatSprite.White, Palette.Panel), (panel.sprite, panel.color));

        // Setting the entry's Value directly, without Game.Set, restores the panel at once as
        // well.
        SevenUIPlugin.Settings.FlatPanels.Value = false;
        Assert.Equal(game, (panel.sprite, panel.color));

        Game.Set("Panels", "FlatPanels", "true");
        Assert.Equal((FlatSprite.White, Palette.Panel), (panel.sprite, panel.color));
    }
}
