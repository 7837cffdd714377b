using System.Collections.ObjectModel;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// The options of the drone scrapper: the player's drones, each shown with the scrap it turns
    /// into. Always a grid, with the exchange strip under it.
    /// </summary>
    internal sealed class ScrapperSource : PickerSource
    {
        private readonly DroneScrapperPickerPanel panel;
        private readonly RectTransform scrollView;

        private ScrapperSource(DroneScrapperPickerPanel panel, RectTransform mainPanel, RectTransform scrollView)
        {
            this.panel = panel;
            this.scrollView = scrollView;
            MainPanel  = mainPanel;
            // For has already checked that this parent sits under MainPanel.
            Juice      = (RectTransform)scrollView.parent;
        }

        /// <summary>The game's picker panel the drones are offered on.</summary>
        public PickupPickerPanel ItemPanel => panel;

        public override Component Component => panel;

        public override GridLayoutGroup Grid => panel.gridlayoutGroup;

        public override RectTransform ButtonContainer => panel.buttonContainer;

        public override int MaxColumnCount => panel.maxColumnCount;

        public override bool AutomaticNavigation => panel.automaticButtonNavigation;

        /// <summary>The exchange strip shows only under a grid of slots, never under cards.</summary>
        public override bool AlwaysGrid => true;

        /// <summary>A scrapper may offer every drone the player has, so its grid is capped and scrolls.</summary>
        public override float MaxContentHeight => PickerPanel.MaxScrollHeight;

        /// <summary>The scroll view the buttons scroll in, kept shown in place of the bare button container.</summary>
        public override Transform ContentRoot => scrollView;

        public override bool Exchanges => true;

        /// <summary>
        /// The drone scrapper's panel is itself a picker panel, so the picker styler finds it too.
        /// It is left to the drone scrapper styler, which finds it by its own type, so one panel is
        /// never styled twice: no plain picker is a scrapper's.
        /// </summary>
        public static ScrapperSource For(PickupPickerPanel panel)
        {
            return null;
        }

        /// <summary>A source for a scrapper laid out as the game's pickers are; null otherwise.</summary>
        public static ScrapperSource For(DroneScrapperPickerPanel panel)
        {
            if (!panel || !panel.buttonContainer)
            {
                return null;
            }

            Transform mainPanel = panel.transform.Find(PickerPanel.MainPanelName);
            ScrollRect scroll   = panel.buttonContainer.GetComponentInParent<ScrollRect>();
            Transform juice     = scroll ? scroll.transform.parent : null;
            // MainPanel, then its child, then the scroll view holding the button container, with a
            // grid layout.
            if (!mainPanel || !juice || juice.parent != mainPanel || !panel.gridlayoutGroup)
            {
                return null;
            }

            return new ScrapperSource(panel, (RectTransform)mainPanel, (RectTransform)scroll.transform);
        }

        /// <summary>The scroll view's own rect is recorded before PlaceContent moves it.</summary>
        public override void Prepare(StyleRecorder recorder)
        {
            recorder.RecordRect(scrollView);
        }

        /// <summary>
        /// The view takes the capped height and clips; the buttons keep their full height inside it, from
        /// the top, so the rows past the cap scroll rather than spill over the details below.
        /// </summary>
        public override void PlaceContent(float x, float y, float width, float height, float contentHeight)
        {
            PickerUi.TopLeft(scrollView, x, y, width, height);
            PickerUi.TopLeft(panel.buttonContainer, 0f, 0f, width, contentHeight);
        }

        public override bool TryGetOptions(out object options, out int count, out ReadOnlyCollection<MPButton> elements)
        {
            PickupPickerController.Option[] pickupOptions = panel.pickupOptions;
            options  = pickupOptions;
            elements = panel.buttonAllocator?.elements;
            count    = pickupOptions != null ? pickupOptions.Length : 0;
            // Each option also needs its drone, which the exchange is read from.
            return pickupOptions != null && elements != null && elements.Count >= pickupOptions.Length
                && panel.droneOptions != null && panel.droneOptions.Length >= pickupOptions.Length;
        }

        public override PickerEntry Entry(int index)
        {
            // index must fall within pickupOptions.
            PickupDef pickup = PickupCatalog.GetPickupDef(panel.pickupOptions[index].pickup.pickupIndex);
            // A pickup with no drone behind it gives an entry with no name.
            return PickerEntry.ForDrone(pickup != null ? DroneCatalog.GetDroneDef(pickup.droneIndex) : null);
        }

        /// <summary>
        /// A drone takes no held item, so Item stays None and the strip names what the drone
        /// carries instead.
        /// </summary>
        public override Exchange ExchangeOf(int index)
        {
            DroneScrapperPickerPanel.DroneOption[] drones = panel.droneOptions;
            if (drones == null || index < 0 || index >= drones.Length)
            {
                return null;
            }

            DroneScrapperPickerPanel.DroneOption option = drones[index];
            Inventory inventory = option.master ? option.master.inventory : null;
            return new Exchange
            {
                Scrap         = PickupCatalog.GetPickupDef(option.scrap),
                ScrapCount    = option.scrapCount,
                DroneUpgrades = inventory ? inventory.GetItemCountEffective(DLC3Content.Items.DroneUpgradeHidden) : 0,
                CarryingItems = inventory && Carries(inventory),
            };
        }

        /// <summary>Any item that shows; the hidden upgrade stacks do not count.</summary>
        private static bool Carries(Inventory inventory)
        {
            foreach (ItemIndex item in inventory.itemAcquisitionOrder)
            {
                ItemDef def = ItemCatalog.GetItemDef(item);
                if (def && !def.hidden && inventory.GetItemCountPermanent(item) > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
