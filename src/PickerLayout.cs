/*
 * Sizes and places a picker panel's main panel and its parts in one of three arrangements. When
 * empty, it shows a compact message. Otherwise it shows either a single row of cards, or a slot
 * grid above a details area with an optional exchange strip. Layout reads Columns from PickerGrid,
 * the card width from PickerCards and the details texts from PickerSlots. It measures text through
 * TextMeshPro preferred values and ends by setting the main panel's anchors, pivot, position and
 * size. For the slot grid, the vertical position comes from the tallest details of any option, so
 * the panel's top edge stays put as the detailed option changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerLayout
    {
        private readonly PickerPanel owner;
        private readonly PickerUi ui;
        private readonly PickerCards cards;
        private readonly PickerGrid pickerGrid;
        private readonly PickerSlots slots;

        public PickerLayout(PickerPanel owner, PickerUi ui, PickerCards cards, PickerGrid pickerGrid, PickerSlots slots, PickerExchange exchange)
        {
            _exchange = exchange;
            this.owner = owner;
            this.ui = ui;
            this.cards = cards;
            this.pickerGrid = pickerGrid;
            this.slots = slots;
        }
        private readonly PickerExchange _exchange;

        /// <summary>
        /// Inputs of the last TallestDetails measurement; measuredCount and measuredVersion start
        /// at -1 so the first call always measures.
        /// </summary>
        private object measuredOptions;
        private int measuredCount = -1;
        private float measuredTextWidth;
        private TMP_FontAsset measuredFont;
        private bool measuredFull;
        private int measuredVersion = -1;
        private float tallestDetails;

        /// <summary>
        /// Returns the greatest description-plus-stats height over all buttons at the given text
        /// width. It measures again only when the options object, button count, width, font,
        /// full-description setting or DescriptionsVersion has changed.
        /// </summary>
        private float TallestDetails(float textWidth)
        {
            IReadOnlyList<PickerButton> buttons = owner.Buttons;
            TMP_FontAsset font = slots.DetailsDescription.font;
            bool full = ui.FullDescriptions;
            if (owner.ShownOptions == measuredOptions && buttons.Count == measuredCount
                && textWidth == measuredTextWidth && font == measuredFont && full == measuredFull
                && owner.DescriptionsVersion == measuredVersion)
            {
                return tallestDetails;
            }
            float tallest = 0f;
            foreach (PickerButton button in buttons)
            {
                float description = slots.DetailsDescription.GetPreferredValues(button.ShownDescription, textWidth, 0f).y;
                // Measuring goes through the shared DetailsStats, so this overwrites its parts;
                // Layout sets the shown option's parts again after calling this.
                slots.DetailsStats.Set(button.Parts);
                float stats = slots.DetailsStats.Layout(0f, 0f, textWidth);
                tallest = Mathf.Max(tallest, description + stats);
            }
            measuredOptions = owner.ShownOptions;
            measuredCount = buttons.Count;
            measuredTextWidth = textWidth;
            measuredFont = font;
            measuredFull = full;
            measuredVersion = owner.DescriptionsVersion;
            tallestDetails = tallest;
            return tallest;
        }

        public void Layout()
        {
            if (!owner.Styled)
            {
                return;
            }
            IReadOnlyList<PickerButton> buttons = owner.Buttons;
            RectTransform mainPanel = owner.MainPanel;
            TMP_Text title = ui.Title;
            int columns = pickerGrid.Columns;
            int count = buttons.Count;
            // One line of text sets the title height; without a title it is 0.
            float titleHeight = title ? title.GetPreferredValues("A").y : 0f;
            PickerSource source = ui.Source;
            GridLayoutGroup grid = source.Grid;
            Vector2 size;
            float top;
            if (owner.Empty)
            {
                // The empty panel has a fixed width, with the text filling it inside the side
                // padding.
                float compactWidth = PickerPanel.MinPanelWidth - PickerPanel.PaddingX * 2f;
                slots.Strip.sizeDelta = new Vector2(0f, PickerPanel.StripHeight);
                if (title)
                {
                    // The title is centred in the strip: a 20-unit title in the 32.75-unit strip
                    // sits (32.75 − 20) / 2 ≈ 6.38 from the top.
                    PickerUi.TopLeft(title.rectTransform, PickerPanel.PaddingX, (PickerPanel.StripHeight - titleHeight) / 2f, compactWidth, titleHeight);
                }
                TMP_Text empty = owner.EmptyMessage;
                float emptyTop = PickerPanel.StripHeight + PickerPanel.PartGap;
                float emptyHeight = empty.GetPreferredValues(empty.text, compactWidth, 0).y;
                PickerUi.TopLeft(empty.rectTransform, PickerPanel.PaddingX, emptyTop, compactWidth, emptyHeight);
                size = new Vector2(PickerPanel.MinPanelWidth, emptyTop + emptyHeight + PickerPanel.PaddingX);
                // With the top-centre pivot set in SetPanel, placing the top at half the height
                // centres the panel on its anchor.
                top = size.y / 2f;
            }
            else if (owner.Cards)
            {
                // Every card shares one width from FitCards. Name and description heights are the
                // largest across all cards, so the rows of all cards line up.
                float cardWidth = cards.FitCards(count);
                float cardTextWidth = cardWidth - PickerPanel.CardPadding * 2f;
                float nameHeight = 0f;
                float descriptionHeight = 0f;
                foreach (PickerButton button in buttons)
                {
                    nameHeight = Mathf.Max(nameHeight, PickerUi.Measure(button.Name, cardTextWidth));
                    descriptionHeight = Mathf.Max(descriptionHeight, PickerUi.Measure(button.Description, cardTextWidth));
                }
                float nameTop = PickerPanel.CardBandHeight + PickerPanel.CardPartGap;
                float descriptionTop = nameTop + nameHeight + PickerPanel.DetailsGap;
                float statsHeight = 0f;
                foreach (PickerButton button in buttons)
                {
                    PickerUi.TopLeft(button.Name.rectTransform, PickerPanel.CardPadding, nameTop, cardTextWidth, nameHeight);
                    PickerUi.TopLeft(button.Description.rectTransform, PickerPanel.CardPadding, descriptionTop, cardTextWidth, descriptionHeight);
                    // Stats sit under the description, and the tallest stats block sets the common
                    // card height.
                    statsHeight = Mathf.Max(statsHeight, button.Stats.Layout(PickerPanel.CardPadding, descriptionTop + descriptionHeight, cardTextWidth));
                }
                float cardHeight = descriptionTop + descriptionHeight + statsHeight + PickerPanel.CardPadding;
                float gridTop = titleHeight + PickerPanel.CardGap;
                // Cards form one row (Columns equals count), with no side padding: 3 cards of
                // 200.61 plus 2 gaps of 8.19 give about 618.22.
                float gridWidth = count * cardWidth + (count - 1) * PickerPanel.CardGap;
                grid.cellSize = new Vector2(cardWidth, cardHeight);
                // The fourth and fifth arguments are equal because a single row of cards never
                // exceeds its own height.
                source.PlaceContent(0f, gridTop, gridWidth, cardHeight, cardHeight);
                float contentBottom = gridTop + cardHeight;
                if (title)
                {
                    // The title spans the card row above the grid, starting at the panel corner.
                    PickerUi.TopLeft(title.rectTransform, 0f, 0f, gridWidth, titleHeight);
                }
                size = new Vector2(gridWidth, contentBottom);
                top = size.y / 2f;
            }
            else
            {
                // Ceiling division: 10 options over 4 columns give 3 rows.
                int rows = (count + columns - 1) / columns;
                float gridWidth = columns * PickerPanel.SlotSize + (columns - 1) * PickerPanel.SlotGap;
                float maxContentHeight = rows * PickerPanel.SlotSize + (rows - 1) * PickerPanel.SlotGap;
                // The panel is as wide as the largest of the source's minimum, the grid with side
                // padding, and the width the exchange strip needs.
                float panelWidth = Mathf.Max(source.MinWidth, gridWidth + PickerPanel.PaddingX * 2f, _exchange.NeededWidth());
                float textWidth = panelWidth - PickerPanel.PaddingX * 2f;
                slots.Strip.sizeDelta = new Vector2(0f, PickerPanel.StripHeight);
                if (title)
                {
                    PickerUi.TopLeft(title.rectTransform, PickerPanel.PaddingX, (PickerPanel.StripHeight - titleHeight) / 2f, textWidth, titleHeight);
                }
                grid.cellSize = new Vector2(PickerPanel.SlotSize, PickerPanel.SlotSize);
                float gridTop = PickerPanel.StripHeight + PickerPanel.PartGap;
                // Visible height is capped by the source, while the full height is still passed on
                // to PlaceContent.
                float contentHeight = Mathf.Min(maxContentHeight, source.MaxContentHeight);
                source.PlaceContent(PickerPanel.PaddingX, gridTop, gridWidth, contentHeight, maxContentHeight);
                gridTop += contentHeight + PickerPanel.PartGap;
                PickerUi.TopLeft(slots.Divider, PickerPanel.PaddingX, gridTop, textWidth, PickerPanel.Canvas);
                gridTop += PickerPanel.Canvas * 11f;
                bool exchange = _exchange.Strip;
                // With an exchange strip the name is hidden; its height of −TierStripHeight
                // cancels the TierStripHeight added below, so the description starts right at
                // gridTop.
                float nameHeight = exchange ? -PickerPanel.TierStripHeight
                    : slots.DetailsName.GetPreferredValues("A").y;
                float maxDetailsHeight = TallestDetails(textWidth);
                int shown = slots.DetailsIndex;
                // An index outside the buttons (such as -1) measures and shows empty parts and an
                // empty description.
                ItemStatsText.Parts shownParts = shown >= 0 && shown < count ? buttons[shown].Parts : new ItemStatsText.Parts();
                slots.DetailsStats.Set(shownParts);
                string shownDescription = shown >= 0 && shown < count ? buttons[shown].ShownDescription : "";
                float descriptionHeight = slots.DetailsDescription.GetPreferredValues(shownDescription, textWidth, 0f).y;
                PickerUi.TopLeft(slots.DetailsName.rectTransform, PickerPanel.PaddingX, gridTop, textWidth, nameHeight);
                gridTop += nameHeight + PickerPanel.TierStripHeight;
                PickerUi.TopLeft(slots.DetailsDescription.rectTransform, PickerPanel.PaddingX, gridTop, textWidth, descriptionHeight);
                float statsHeight = slots.DetailsStats.Layout(PickerPanel.PaddingX, gridTop + descriptionHeight, textWidth);
                float contentBottom = gridTop + descriptionHeight + statsHeight;
                if (exchange)
                {
                    _exchange.Place(contentBottom + PickerPanel.PartGap, panelWidth);
                    size = new Vector2(panelWidth, contentBottom + PickerPanel.PartGap + PickerPanel.SlotSize);
                    // Size follows the shown option, but top uses the tallest details, so the top
                    // edge does not move as hovering changes the shown option.
                    top = (gridTop + maxDetailsHeight + PickerPanel.PartGap + PickerPanel.SlotSize) / 2f;
                }
                else
                {
                    size = new Vector2(panelWidth, contentBottom + PickerPanel.PaddingBottom);
                    top = (gridTop + maxDetailsHeight + PickerPanel.PaddingBottom) / 2f;
                }
            }
            SetPanel(mainPanel, size, top);
        }

        /// <summary>
        /// Anchors the panel at its parent's centre with a top-centre pivot, so top is the distance
        /// of its top edge above that centre.
        /// </summary>
        private static void SetPanel(RectTransform mainPanel, Vector2 size, float top)
        {
            mainPanel.anchorMin = mainPanel.anchorMax = new Vector2(0.5f, 0.5f);
            mainPanel.pivot = new Vector2(0.5f, 1f);
            mainPanel.anchoredPosition = new Vector2(0f, top);
            mainPanel.sizeDelta = size;
        }
    }
}
