/*
 * Finds the drone scrapper's picker panels under the given root and keeps one styled PickerPanel
 * wrapper for each, built against the HUD. Apply wraps panels not yet wrapped and drops dead
 * wrappers, Update refreshes the live ones on each call, and Restore undoes all styling and
 * empties the list. Enabled is true only when both the flat panel and item picker settings are on.
 */
using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Restyles the drone scrapper's picker panels found under the HUD, through the shared picker
    /// panel styling, and restores them when turned off.
    /// </summary>
    internal sealed class DroneScrapperStyler : IStyler
    {
        private readonly HUD hud;
        private readonly Transform root;
        private readonly List<DroneScrapperPickerPanel> found = new List<DroneScrapperPickerPanel>();
        private readonly List<PickerPanel> panels = new List<PickerPanel>();

        public DroneScrapperStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        public IReadOnlyList<PickerPanel> Panels => panels;

        public bool Enabled =>
            SevenUIPlugin.Settings.FlatPanels.Value && SevenUIPlugin.Settings.RestyleItemPickers.Value;

        public void Apply()
        {
            panels.RemoveAll(panel => !panel.Alive);
            // Inactive panels are included; found is a reused buffer, emptied after the loop.
            root.GetComponentsInChildren(true, found);
            foreach (DroneScrapperPickerPanel panel in found)
            {
                // An already-wrapped panel is skipped, so repeated Apply calls add no duplicates;
                // when PickerPanel.For returns null, the panel stays unstyled and is tried again
                // on the next Apply.
                if (panels.Exists(styled => styled.Component == panel)) continue;
                PickerPanel styled = PickerPanel.For(panel, hud);
                if (styled == null) continue;
                panels.Add(styled);
                styled.Update();
            }
            found.Clear();
        }

        public void Restore()
        {
            foreach (PickerPanel panel in panels) panel.Restore();
            panels.Clear();
        }

        public void Update()
        {
            // Walks backward so RemoveAt never shifts an entry not yet visited.
            for (int i = panels.Count - 1; i >= 0; i--)
            {
                if (!panels[i].Alive) panels.RemoveAt(i);
                else panels[i].Update();
            }
        }

        public void Describe(StringBuilder output)
        {
            foreach (PickerPanel panel in panels)
            {
                if (!panel.Alive) continue;
                output.AppendLine($"  drone scrapper {panel.Component.name}: options={panel.Buttons.Count} cards={panel.Cards} " +
                                  $"empty={panel.Empty} size={panel.MainPanel.sizeDelta}");
            }
        }
    }
}
