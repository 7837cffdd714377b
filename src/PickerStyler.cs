using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Restyles the item pickers the HUD holds, so their buttons take the inventory card's look
    /// and their title the panel's.
    /// </summary>
    internal sealed class PickerStyler : IStyler
    {
        private readonly HUD hud;
        private readonly Transform root;
        private readonly List<PickupPickerPanel> found = new List<PickupPickerPanel>();
        private readonly List<PickerPanel> panels = new List<PickerPanel>();

        public PickerStyler(HUD hud, Transform root)
        {
            this.hud  = hud;
            this.root = root;
        }

        public IReadOnlyList<PickerPanel> Panels => panels;

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value
            && SevenUIPlugin.Settings.RestyleItemPickers.Value;

        /// <summary>Takes in every picker the HUD holds that is not styled yet.</summary>
        public void Apply()
        {
            // Destroyed panels are dropped first so the list never keeps wrappers of gone pickers.
            panels.RemoveAll(panel => !panel.Alive);

            // Inactive pickers are included, so one hidden at the time is styled too. The list is
            // reused between calls.
            root.GetComponentsInChildren(true, found);

            foreach (PickupPickerPanel panel in found)
            {
                // Already styled panels are skipped, so Apply can run any number of times.
                if (panels.Exists(styled => styled.Component == panel))
                {
                    continue;
                }

                PickerPanel styled = PickerPanel.For(panel, hud);
                // Null means this panel is not styled. It is tried again on the next Apply.
                if (styled != null)
                {
                    panels.Add(styled);
                    // Updated at once, so a new panel is laid out without waiting for the next
                    // Update pass.
                    styled.Update();
                }
            }

            // Emptied so the reused list holds no references to panels between calls.
            found.Clear();
        }

        /// <summary>Brings every picker back the way the game drew it.</summary>
        public void Restore()
        {
            foreach (PickerPanel panel in panels)
            {
                panel.Restore();
            }

            panels.Clear();
        }

        /// <summary>Updates every styled picker, dropping those that are gone.</summary>
        public void Update()
        {
            // Walks backwards so RemoveAt does not skip the element after a removed one.
            for (int i = panels.Count - 1; i >= 0; i--)
            {
                if (!panels[i].Alive)
                {
                    panels.RemoveAt(i);
                    continue;
                }

                panels[i].Update();
            }
        }

        public void Describe(StringBuilder output)
        {
            foreach (PickerPanel panel in panels)
            {
                if (!panel.Alive)
                {
                    continue;
                }

                output.AppendLine($"  picker {panel.Component.name}: options={panel.Buttons.Count} cards={panel.Cards} empty={panel.Empty} "
                    + $"size={panel.MainPanel.sizeDelta}");
            }
        }
    }
}
