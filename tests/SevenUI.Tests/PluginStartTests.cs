/*
 * Checks start-up: a value given in the config file wins over the default, the remaining defaults
 * are written to the file, and a HUD keeps a single controller while its target changes.
 */
using System.IO;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace SevenUI.Tests;

public class PluginStartTests
{
    [Fact]
    public void SettingsAreBoundInTheConfigFileAndItsValuesWin()
    {
        // The file already holds TimerHundredths = true before the plug-in binds its settings.
        Game.Start("[Panels]\nTimerHundredths = true\n");

        Assert.True(SevenUIPlugin.Settings.TimerHundredths.Value);
        string written = File.ReadAllText(Game.ConfigFile);
        Assert.Contains("BarlowFont = true", written);
        Assert.Contains("DumpKey = F8", written);
    }

    [Fact]
    public void EachHudGetsOneControllerHoweverOftenItsTargetChanges()
    {
        Game.Start();
        GameHost.AddAlly("Drone1Body");
        for (int i = 0; i < 3; i++)
        {
            // Each pass clears the target and sets it again, then runs a frame.
            Game.Hud.targetMaster = null;
            Game.Hud.targetMaster = GameHost.Player;
            Host.RunFrame();
        }

        Assert.Single(Game.Hud.GetComponents<SevenUIController>());
    }
}
