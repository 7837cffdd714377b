/*
 * Plugin entry point. It loads the settings, registers them with Risk Of Options when that mod is
 * present, adds the dialog box styler, and attaches a SevenUIController to HUDs as their targets
 * change. It keeps the damage-number font in step with its setting. With debug logging on,
 * pressing the dump key writes each HUD controller's description and the dialog styler's state to
 * the log.
 */
using System;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using HG;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace SevenUI
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(RiskOfOptionsCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
    public class SevenUIPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "lanrizo.SevenUI";
        public const string PluginName = "SevenUI";
        public const string PluginVersion = "1.10.1";

        /// <summary>
        /// Static so controllers and stylers can reach the logger and settings. Both are set in
        /// Awake.
        /// </summary>
        internal static ManualLogSource Log;
        internal static PluginConfig Settings;
        private DialogBoxStyler dialogs;

        private void Awake()
        {
            Log = Logger;
            Settings = new PluginConfig(Config);
            // Risk Of Options is a soft dependency, so registration only happens when it is
            // loaded.
            if (RiskOfOptionsCompat.Enabled) RiskOfOptionsCompat.Register(Settings);
            dialogs = gameObject.AddComponent<DialogBoxStyler>();
            HUD.onHudTargetChangedGlobal += OnHudTargetChanged;
            Settings.MonospaceDamageNumbers.SettingChanged += OnMonospaceDamageNumbersChanged;
        }

        private void OnDestroy()
        {
            HUD.onHudTargetChangedGlobal -= OnHudTargetChanged;
            Settings.MonospaceDamageNumbers.SettingChanged -= OnMonospaceDamageNumbersChanged;
        }

        private static void OnMonospaceDamageNumbersChanged(object sender, EventArgs e)
        {
            DamageNumberFont.Update(Settings.MonospaceDamageNumbers.Value);
        }

        private static void OnHudTargetChanged(HUD hud)
        {
            // Skips missing HUDs and HUDs that already have a controller, so repeated target
            // changes on one HUD add only one controller.
            if (!hud || hud.GetComponent<SevenUIController>()) return;
            // HUDs get rebuilt on stage transitions, so this runs more than once per run.
            hud.gameObject.AddComponent<SevenUIController>();
        }

        private void Update()
        {
            // The dump key is read only while debug logging is on.
            if (!Settings.DebugLogging.Value) return;
            if (Settings.DumpKey.Value.IsDown()) Dump();
        }

        private void Dump()
        {
            StringBuilder output = new StringBuilder("SevenUI dump:\n");
            foreach (HUD hud in HUD.readOnlyInstanceList)
            {
                // A destroyed HUD in the list produces no line at all.
                SevenUIController controller = hud ? hud.GetComponent<SevenUIController>() : null;
                if (controller) controller.Describe(output);
                else if (hud) output.AppendLine($"HUD {hud.name}: no controller");
            }
            output.AppendLine("Dialog boxes:");
            if (dialogs) dialogs.Describe(output);
            Log.LogInfo(output.ToString());
        }
    }
}
