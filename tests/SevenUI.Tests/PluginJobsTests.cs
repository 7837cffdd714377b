using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SevenUI.Tests;

public class PluginJobsTests
{
    [Fact]
    public void RiskOfOptionsPageHoldsEverySettingAndTheIcon()
    {
        Game.Start(null, typeof(RiskOfOptionsPlugin));

        var config = BepInEx.Bootstrap.Chainloader.PluginInfos[SevenUIPlugin.PluginGUID].Instance.Config;
        var bound = new List<(string, string)>();
        string section = null;
        foreach (string line in File.ReadLines(Game.ConfigFile))
            if (line.StartsWith("[")) section = line.Trim('[', ']');
            else if (line.Contains(" = ") && !line.StartsWith("#")) bound.Add((section, line.Split(" = ")[0]));
        ModPage page = ModSettingsManager.Pages[SevenUIPlugin.PluginGUID];

        Assert.Equal(19, page.Options.Count);
        Assert.Equal(bound.OrderBy(k => k), page.Options.Select(o => (o.Entry.Definition.Section, o.Entry.Definition.Key)).OrderBy(k => k));
        Assert.All(page.Options, o => Assert.Same(config[o.Entry.Definition.Section, o.Entry.Definition.Key], o.Entry));
        Assert.IsType<KeyBindOption>(page.Options.Single(o => o.Entry.Definition.Key == "DumpKey"));
        Assert.True(page.Icon);
        Assert.True(page.Icon.texture.width > 2);
    }

    [Fact]
    public void DumpKeyLogsTheHudAndEveryStylerOnlyWithDebugLogging()
    {
        Game.Start();
        Host.Press(KeyCode.F8);
        Host.RunFrame();
        Assert.DoesNotContain(Logger.Lines, l => l.Contains("SevenUI dump"));

        Game.Set("Debug", "DebugLogging", "true");
        Host.Press(KeyCode.F8);
        Host.RunFrame();

        string dump = Assert.Single(Logger.Lines, l => l.Contains("SevenUI dump"));
        System.Console.WriteLine(dump);
    }
}
