/*
 * Turns game buttons into picker cards and gives all cards one shared width. StyleCard adds, in
 * order, a slot band behind the icon, a repositioned icon, a band with the tier strip, count and
 * corruption mark, then name, description, stats and a hover outline. FitCards later reads every
 * option's stats caption width and the canvas width to choose the width.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerCards
    {
        private readonly PickerPanel owner;
        private readonly PickerUi ui;

        public PickerCards(PickerPanel owner, PickerUi ui)
        {
            this.owner = owner;
            this.ui = ui;
        }

        public float CardWidthShown { get; private set; } = PickerPanel.CardWidth;
        public bool Narrowed { get; private set; }

        public PickerButton StyleCard(MPButton button, PickerEntry entry)
        {
            PickerButton option = ui.StyleButton(button, entry, Palette.ScoreboardPanel);

            RectTransform slotTop = ui.NewImage(PickerPanel.SlotName, button.transform, Palette.ItemSlot);
            // Moved to first sibling so the slot draws behind the button's existing children, the
            // icon included.
            slotTop.SetAsFirstSibling();
            PickerUi.AcrossTop(slotTop, PickerPanel.CardBandHeight);
            if (option.Icon)
            {
                option.Icon.anchorMin = option.Icon.anchorMax = new Vector2(0.5f, 1f);
                option.Icon.pivot = new Vector2(0.5f, 0.5f);
                option.Icon.anchoredPosition = new Vector2(0f, -45.547596f);
                option.Icon.sizeDelta = new Vector2(PickerPanel.CardIconSize, PickerPanel.CardIconSize);
            }

            RectTransform card = owner.NewObject(PickerPanel.CardName, button.transform);
            PickerPanel.Stretch(card);
            RectTransform band = owner.NewObject("Band", card);
            PickerUi.AcrossTop(band, PickerPanel.CardBandHeight);
            ui.AddTierStrip(band, entry);
            option.Count = ui.AddCount(band);
            option.CorruptMark = ui.AddCorruptMark(band);

            option.Name = ui.AddText("Name", card, PickerPanel.NameSize, Palette.Text);
            option.Name.fontStyle = FontStyles.Bold;
            option.Name.text = entry.Name;
            option.Description = ui.AddText("Description", card, PickerPanel.DescriptionSize, Palette.HeaderText);
            // Uses ShownDescription as it stands now, so Parts and the corruption strings must
            // already be filled in for this text to include them.
            option.Description.text = option.ShownDescription;
            option.Stats = ui.NewStats(card);
            option.Stats.Set(option.Parts);

            option.Outline = ui.AddOutline(card);
            return option;
        }

        /// <summary>
        /// needed is the wider of CardWidth and the widest stats caption plus padding on both
        /// sides. available is the canvas width in panel units, minus two screen margins and the
        /// gaps between cards, divided by count. Example: canvas 1920, scale 1, margin 40, gap 20,
        /// three cards gives (1920 - 80 - 40) / 3 = 600. The result never drops below CardWidth.
        /// </summary>
        public float FitCards(int count)
        {
            float widest = 0f;
            foreach (PickerButton option in owner.Buttons)
            {
                if (option.Stats != null)
                    widest = Mathf.Max(widest, option.Stats.CaptionWidth);
            }
            float needed = Mathf.Max(PickerPanel.CardWidth, Mathf.Ceil(widest) + PickerPanel.CardPadding * 2f);

            float available = float.PositiveInfinity;
            RectTransform container = owner.MainPanel;
            Canvas root = container.GetComponentInParent<Canvas>();
            // With no canvas, zero cards or zero scale, available stays infinite, so needed is
            // used and Narrowed stays false.
            if (root && count > 0 && container.lossyScale.x > 0f)
            {
                Transform canvas = root.rootCanvas.transform;
                float canvasWidth = (canvas as RectTransform).rect.width * canvas.lossyScale.x;
                available = (canvasWidth / container.lossyScale.x
                    - 2f * PickerPanel.CardScreenMargin
                    - (count - 1) * PickerPanel.CardGap) / count;
            }
            // Narrowed records that the captions wanted more room than the screen allows.
            Narrowed = needed > available;
            CardWidthShown = Mathf.Max(PickerPanel.CardWidth, Mathf.Min(needed, available));
            return CardWidthShown;
        }
    }
}
