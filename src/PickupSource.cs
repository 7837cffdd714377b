using System.Collections.ObjectModel;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>What the game gives an option away for on pick: the two ways round, or nothing but the stack it has.</summary>
    internal enum StackChange
    {
        None,

        /// <summary>One more: a gain.</summary>
        Gain,

        /// <summary>One fewer: a loss.</summary>
        Lose
    }

    /// <summary>
    /// The options of a <see cref="PickupPickerPanel"/>, and whether picking one gains or loses a stack.
    /// </summary>
    internal sealed class PickupSource : PickerSource
    {
        /// <summary>
        /// Names are matched by prefix, so suffixes such as Unity's "(Clone)" still match.
        /// </summary>
        private const string DelusionPanel = "DelusionOptionPickerPanel";

        private const string OptionsFromInventory = "SetOptionsFromInteractor";

        /// <summary>
        /// Pickers with these names take a stack from the player.
        /// </summary>
        private static readonly string[] TakingPanels =
        {
            "ScrapperPickerPanel", "LemurianEggPickerPanel", "RebirthPickerPanel",
            "SolusVendorShrinePickerPanel", "MealPrepPickerPanel", "UnlockableAcolytePickerPanel"
        };

        /// <summary>
        /// Worked out on the first Entry call and kept; the name and controller are not read again.
        /// </summary>
        private StackChange? change;

        private PickupSource(PickupPickerPanel panel, RectTransform mainPanel)
        {
            Panel     = panel;
            MainPanel = mainPanel;
            // For has already checked that this parent sits under MainPanel.
            Juice     = (RectTransform)panel.buttonContainer.parent;
        }

        public PickupPickerPanel Panel { get; }

        public override Component Component => Panel;

        public override GridLayoutGroup Grid => Panel.gridlayoutGroup;

        public override RectTransform ButtonContainer => Panel.buttonContainer;

        public override int MaxColumnCount => Panel.maxColumnCount;

        public override bool AutomaticNavigation => Panel.automaticButtonNavigation;

        /// <summary>A source for a stock picker panel laid out the usual way; null otherwise.</summary>
        public static PickupSource For(PickupPickerPanel panel)
        {
            // The exact type only, so subclasses of the panel are left alone.
            if (!panel || panel.GetType() != typeof(PickupPickerPanel) || !panel.buttonContainer)
            {
                return null;
            }

            Transform mainPanel = panel.transform.Find(PickerPanel.MainPanelName);
            Transform juice     = panel.buttonContainer.parent;
            // The panel must be laid out as MainPanel, then its child, then the button container,
            // with a grid layout.
            if (!mainPanel || !juice || juice.parent != mainPanel || !panel.gridlayoutGroup)
            {
                return null;
            }

            return new PickupSource(panel, (RectTransform)mainPanel);
        }

        public override bool TryGetOptions(out object options, out int count, out ReadOnlyCollection<MPButton> elements)
        {
            PickupPickerController.Option[] pickupOptions = Panel.pickupOptions;
            options  = pickupOptions;
            elements = Panel.buttonAllocator?.elements;
            count    = pickupOptions != null ? pickupOptions.Length : 0;
            // False when the options or buttons are missing, or there are fewer buttons than
            // options. count is still set either way.
            return pickupOptions != null && elements != null && elements.Count >= pickupOptions.Length;
        }

        public override PickerEntry Entry(int index)
        {
            // index must fall within pickupOptions.
            UniquePickup pickup = Panel.pickupOptions[index].pickup;
            if (!change.HasValue)
            {
                change = ChangeOf(Panel);
            }

            // Temporary and rental pickups are passed on as not permanent.
            return PickerEntry.ForPickup(PickupCatalog.GetPickupDef(pickup.pickupIndex), change.Value,
                !pickup.isTempItem && !pickup.isRental);
        }

        /// <summary>How the picker gives its options away.</summary>
        private static StackChange ChangeOf(PickupPickerPanel panel)
        {
            string name = panel.name;

            // The delusion check comes before the taking list, so it wins over any of those names.
            if (name.StartsWith(DelusionPanel, System.StringComparison.Ordinal))
            {
                return StackChange.None;
            }

            foreach (string taking in TakingPanels)
            {
                if (name.StartsWith(taking, System.StringComparison.Ordinal))
                {
                    return StackChange.Lose;
                }
            }

            // Pickers whose name does not tell are judged by their controller: one that fills its
            // options from the interactor's inventory takes from the player.
            PickupPickerController controller = panel.pickerController;
            if (!controller)
            {
                // A picker with no controller counts as a gain.
                return StackChange.Gain;
            }

            if (controller.isDelusionChoice)
            {
                return StackChange.None;
            }

            if (controller is AcolyteUnlockPickerController || controller.GetComponent<SolusVendorShrineController>())
            {
                return StackChange.Lose;
            }

            // Only persistent listeners, those saved on the object, are seen here; listeners added
            // at runtime are not.
            UnityEventBase configured = controller.onServerInteractionBegin;
            for (int i = 0; configured != null && i < configured.GetPersistentEventCount(); i++)
            {
                if (configured.GetPersistentMethodName(i) == OptionsFromInventory)
                {
                    return StackChange.Lose;
                }
            }

            return StackChange.Gain;
        }
    }
}
