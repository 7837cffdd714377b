/*
 * Drives one game picker panel, built through For from whichever source recognises it. On each
 * Update it compares the options the source reports with those it last styled; on any difference
 * it restores and styles again, and otherwise it keeps buttons, cancel button, column count,
 * details and exchange views current. It owns the StyleRecorder and the PickerButton list that the
 * helper classes share, and each helper gets this panel and a PickerUi built on the same recorder.
 * Layout runs PickerLayout and then realigns the cancel button. A font change, a corruption change
 * or a new column count from PickerGrid triggers it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // Skins a picker panel's parts when its options first show and puts each original back when the options change
    // or the panel is restored.
    internal sealed class PickerPanel
    {
        public const string BackdropName = "SevenUIPickerBackdrop";
        public const string CardName = "SevenUIPickerCard";

        public const string SlotName = "SevenUIPickerSlot";

        public const string DetailsName = "SevenUIPickerDetails";

        // Game object names.
        internal const string MainPanelName = "MainPanel";
        internal const string SevenUIPrefix = "SevenUI";
        internal const string TitleName = "Label";
        internal const string LegendName = "SubmenuLegend";
        internal const string CancelName = "CancelButton";
        internal const string IconName = "Icon";
        internal const string LookingGlassCountName = "LG_Quantity";
        internal const string BaseOutlineName = "BaseOutline";
        internal const string HoverOutlineName = "HoverOutline";

        /// <summary>
        /// Up to this many options show as cards; more, or a source that always wants a grid, show
        /// as slots.
        /// </summary>
        public const int CardLimit = 6;

        public const string EmptyMessageName = "SevenUIPickerEmpty";

        public const string EmptyMessageText = "No items to offer";

        internal const float Canvas = 1.0235415f;
        public const float SlotSize = 81.883316f;
        internal const float SlotGap = 6.1412487f;

        internal const float MinPanelWidth = 307.06244f;
        internal const float StripHeight = 32.753326f;
        internal const float PaddingX = 14.32958f;
        internal const float PaddingBottom = PaddingX;
        internal const float PartGap = 12.282497f;
        internal const float DetailsGap = 10.2354145f;
        internal const float MaxScrollHeight = 368.4749f;

        // Card panel metrics.
        public const float CardWidth = 200.61412f;
        internal const float CardScreenMargin = 40.941658f;
        internal const float CardGap = 8.188332f;
        internal const float CardPadding = 14.32958f;
        internal const float CardBandHeight = 94.16582f;
        internal const float CardIconSize = 73.694984f;
        internal const float CardPartGap = 10.2354145f;
        internal const float TierStripHeight = 3.0706244f;
        internal const float IconInset = 4.094166f;

        internal const float OutlineEdge = 2.047083f;

        internal const float NameSize = 19.447289f;
        internal const float DescriptionSize = 14.32958f;
        internal const float CountSize = 15.353122f;
        internal const float CountInset = 3.0706244f;
        internal const float CorruptMarkSize = 14.32958f;
        internal const float NameGap = 3.0706244f;

        internal const float LegendGap = 8.188332f;

        internal const float CancelWidth = 122.824974f;
        internal const float CancelHeight = 28.65916f;
        internal const float CancelTextSize = 13.306039f;
        internal const float RestOutlineEdge = Canvas;

        private readonly PickerSource source;
        private readonly HUD hud;
        private readonly RectTransform mainPanel;
        private readonly RectTransform juice;
        private readonly PickerUi ui;
        private readonly PickerCards cards;
        private readonly PickerGrid grid;
        private readonly PickerCancel cancel;
        private readonly PickerLegend legend;
        private readonly PickerSlots slots;
        private readonly PickerExchange exchange;
        private readonly PickerLayout layout;
        private readonly StyleRecorder recorder = new StyleRecorder();

        private readonly List<PickerButton> buttons = new List<PickerButton>();

        /// <summary>
        /// shownOptions being null means unstyled (Styled reads it); these fields are the keys
        /// Update compares to spot new options or a new font.
        /// </summary>
        private object shownOptions;
        private int shownOptionCount;
        private int shownButtonCount = -1;
        private TMP_FontAsset shownFont;

        /// <summary>
        /// Helpers are built in order, with layout last because it takes the others; title stays
        /// null when the content has no Label child.
        /// </summary>
        private PickerPanel(PickerSource source, HUD hud)
        {
            this.source = source;
            this.hud = hud;
            mainPanel = source.MainPanel;
            juice = source.Juice;
            Transform titlePart = juice.Find(TitleName);
            TMP_Text title = titlePart ? titlePart.GetComponent<TMP_Text>() : null;
            ui = new PickerUi(this, source, recorder, juice, title);
            cards = new PickerCards(this, ui);
            grid = new PickerGrid(this, ui);
            cancel = new PickerCancel(this, ui);
            legend = new PickerLegend(ui);
            slots = new PickerSlots(this, ui);
            exchange = new PickerExchange(this, ui, source);
            layout = new PickerLayout(this, ui, cards, grid, slots, exchange);
        }

        /// <summary>
        /// Tries the pickup source and then the scrapper source; returns null when neither
        /// recognises the panel, so callers must check.
        /// </summary>
        public static PickerPanel For(PickupPickerPanel panel, HUD hud)
        {
            PickerSource source = (PickerSource)PickupSource.For(panel) ?? ScrapperSource.For(panel);
            if (source == null)
            {
                return null;
            }
            return new PickerPanel(source, hud);
        }

        public static PickerPanel For(DroneScrapperPickerPanel panel, HUD hud)
        {
            ScrapperSource source = ScrapperSource.For(panel);
            if (source == null)
            {
                return null;
            }
            return new PickerPanel(source, hud);
        }

        /// <summary>
        /// Unity's object test on mainPanel makes this false once the panel is destroyed.
        /// </summary>
        public bool Alive => source.Alive && mainPanel;
        public Component Component => source.Component;
        /// <summary>
        /// The underlying item panel of whichever source this wraps, or null for any other source.
        /// </summary>
        public PickupPickerPanel Panel => (source as PickupSource)?.Panel ?? (source as ScrapperSource)?.ItemPanel;
        public bool Styled => shownOptions != null;
        public bool Cards { get; internal set; }
        public bool Empty { get; private set; }
        public TMP_Text EmptyMessage { get; private set; }
        public int Columns => grid.Columns;
        public float ShownCardWidth => cards.CardWidthShown;
        public bool CardsNarrowed => cards.Narrowed;
        public IReadOnlyList<PickerButton> Buttons => buttons;
        public PickerButton Cancel => cancel.Button;
        public RectTransform MainPanel => mainPanel;
        public TMP_Text Title => ui.Title;
        internal PickerSource Source => source;
        public TMP_Text DetailsNameText => slots.DetailsName;
        internal int DetailsIndex => slots.DetailsIndex;
        internal PickerExchange Exchange => exchange;
        public int DescriptionsVersion { get; private set; }
        public TMP_Text DetailsDescriptionText => slots.DetailsDescription;
        internal object ShownOptions => shownOptions;
        internal int ShownOptionCount => shownOptionCount;

        /// <summary>
        /// Recorded changes are undone first; then shownOptions goes back to null so the next
        /// Update with options styles from scratch.
        /// </summary>
        public void Restore()
        {
            recorder.Restore();
            buttons.Clear();
            shownOptions = null;
            shownOptionCount = 0;
            shownButtonCount = -1;
            Empty = false;
            EmptyMessage = null;
            slots.Clear();
            exchange.Clear();
            shownFont = null;
            cancel.Clear();
            source.Restored();
        }

        public void Update()
        {
            if (!Alive)
            {
                return;
            }
            // Nothing changes while the source reports no options.
            if (!source.TryGetOptions(out object options, out int count, out ReadOnlyCollection<MPButton> elements))
            {
                return;
            }
            // Options are compared by reference, and a changed element count also counts as new
            // options.
            if (options != shownOptions || elements.Count != shownButtonCount)
            {
                if (Styled)
                {
                    Restore();
                }
                Style(options, count, elements);
            }
            source.KeepShown();
            cancel.Keep();
            // The font is taken from the first button name, else the details name, else the empty
            // message; Style clears shownFont, so the first Update after styling lays out once a
            // font is found.
            TMP_FontAsset font = buttons.Count > 0 && buttons[0].Name ? buttons[0].Name.font
                : slots.DetailsName ? slots.DetailsName.font
                : EmptyMessage ? EmptyMessage.font : null;
            if (font != shownFont)
            {
                shownFont = font;
                Layout();
            }

            // Null when the HUD has no target master; it is passed to each button and to the
            // exchange view.
            Inventory activeInventory = hud && hud.targetMaster ? hud.targetMaster.inventory : null;
            int justHoveredIndex = -1;
            int anyHoveredIndex = -1;
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Update(activeInventory);
                HideLookingGlassCount(buttons[i]);
                if (buttons[i].CorruptionChanged)
                {
                    // The flag is cleared here so each corruption change redoes the description
                    // once.
                    buttons[i].CorruptionChanged = false;
                    ShowDescriptionAgain(buttons[i], i);
                }
                if (buttons[i].JustHovered)
                {
                    justHoveredIndex = i;
                }
                if (anyHoveredIndex < 0 && buttons[i].Hovered)
                {
                    anyHoveredIndex = i;
                }
            }
            int inspected = slots.DetailsIndex;
            bool detailsHovered = inspected >= 0 && inspected < buttons.Count && buttons[inspected].Hovered;
            // Priority: an option hovered this frame, then the detailed option if still hovered,
            // then the first hovered option; with option 2 detailed and hovered and option 5 just
            // hovered, 5 wins.
            int reveal = justHoveredIndex >= 0 ? justHoveredIndex : detailsHovered ? inspected : anyHoveredIndex;
            // The cancel button is styled again for as long as it reports waiting.
            if (cancel.Waiting)
            {
                cancel.StyleCancel();
            }
            cancel.Button?.Update(null);
            if (!Empty)
            {
                grid.KeepColumns();
            }
            if (slots.DetailsName)
            {
                // With nothing hovered, details stay on the inspected option, or on the first one
                // if none.
                slots.ShowDetails(reveal >= 0 ? reveal : inspected >= 0 ? inspected : 0);
                exchange.Show(slots.DetailsIndex, activeInventory);
            }
        }

        // Corruption replaces an option's description; the text fitting the panel was worked out from the text the
        // panel first had, so redo that, and only when there is something to change.
        private void ShowDescriptionAgain(PickerButton button, int index)
        {
            // Bumping the version invalidates PickerLayout's cached tallest-details height.
            DescriptionsVersion++;
            if (button.Description)
            {
                button.Description.text = button.ShownDescription;
                Layout();
            }
            if (slots.DetailsName && slots.DetailsIndex == index)
            {
                slots.ShowDetailsAgain();
            }
        }

        // Hides the item count that LookingGlass adds to an option.
        private void HideLookingGlassCount(PickerButton button)
        {
            if (!button.Button)
            {
                return;
            }
            if (!button.LookingGlassCount)
            {
                // The lookup is done once and kept on the button.
                button.LookingGlassCount = button.Button.transform.Find(PickerPanel.LookingGlassCountName);
                if (!button.LookingGlassCount)
                {
                    return;
                }
            }
            GameObject quantity = button.LookingGlassCount.gameObject;
            if (quantity.activeSelf)
            {
                // Hidden through the recorder, and only while active, so a restore shows it again.
                recorder.SetActive(quantity, false);
            }
        }

        private void Style(object options, int count, ReadOnlyCollection<MPButton> elements)
        {
            shownOptions = options;
            shownOptionCount = count;
            shownButtonCount = elements.Count;
            Empty = count == 0;
            // Four options from a source that allows cards give cards with 4 columns; seven give
            // slots.
            Cards = !Empty && !source.AlwaysGrid && count <= CardLimit;
            // With a cap, the column count is the smaller of the source's maximum and the cap,
            // limited to the option count: maximum 8, cap 5 and 12 options give 5.
            grid.Columns = Cards ? count
                : source.ColumnCap > 0 ? Mathf.Clamp(Mathf.Min(source.MaxColumnCount, source.ColumnCap), 1, count)
                : grid.GameColumns(count);
            ui.FullDescriptions = PickupDescriptions.Full();

            recorder.RecordRect(mainPanel);
            source.Prepare(recorder);
            // Every direct child of the content is hidden except the content root, objects with
            // the SevenUI prefix, and the kept parts.
            foreach (Transform part in juice)
            {
                bool isNeeded = part == source.ContentRoot || part.name.StartsWith(PickerPanel.SevenUIPrefix)
                    || System.Array.IndexOf(KeptParts, part.name) >= 0;
                if (!isNeeded)
                {
                    recorder.SetActive(part.gameObject, false);
                }
            }
            if (!Cards)
            {
                slots.AddFrame();
            }
            legend.StyleTitle();
            legend.StyleLegend();
            cancel.StyleCancel();
            // The empty panel hides the content and shows a message instead; it returns before any
            // buttons are made, so Buttons stays empty.
            if (Empty)
            {
                recorder.SetActive(source.ContentRoot.gameObject, false);
                EmptyMessage = ui.AddText(EmptyMessageName, ui.Juice, PickerPanel.DescriptionSize, Palette.HeaderText);
                EmptyMessage.text = PickerPanel.EmptyMessageText;
                shownFont = null;
                return;
            }
            grid.StyleGrid();
            for (int i = 0; i < count; i++)
            {
                PickerEntry entry = source.Entry(i);
                buttons.Add(Cards ? cards.StyleCard(elements[i], entry) : slots.StyleSlot(elements[i], entry));
                if (!Cards)
                {
                    // Slots have their game selection visual hidden; cards do not.
                    source.HideSelection(elements[i]);
                }
            }
            // Explicit links only for cards or a capped grid; otherwise the game's own navigation
            // stays.
            if (Cards || source.ColumnCap > 0)
            {
                grid.Navigate(elements, count);
            }
            if (!Cards)
            {
                slots.AddDetails();
                if (source.Exchanges)
                {
                    // With exchanges the details name is hidden, which matches the negative name
                    // height PickerLayout uses in that case.
                    slots.DetailsName.gameObject.SetActive(false);
                    exchange.Add();
                }
            }
            // Clearing the font makes the following font check in Update run Layout.
            shownFont = null;
        }

        internal void Layout()
        {
            layout.Layout();
            cancel.Align();
        }

        internal RectTransform NewObject(string name, Transform holder)
        {
            // The new object is handed to the recorder along with the rest of the styling.
            RectTransform rect = UiFactory.NewObject(name, holder);
            recorder.Add(rect.gameObject);
            return rect;
        }

        /// <summary>
        /// Fills the parent exactly: full anchors, centred pivot and zero offsets.
        /// </summary>
        internal static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = rect.offsetMax = Vector2.zero;
        }

        // The title, the legend and the cancel button stay shown next to the content.
        private static readonly string[] KeptParts = new string[] { TitleName, LegendName, CancelName };
    }
}
