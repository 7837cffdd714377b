using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// A row of segments for Void karma, with a label naming the count.
    /// </summary>
    internal sealed class KarmaRow
    {
        public const string RowName = "SevenUIKarma";
        public const string LabelName = "Label";
        public const string SegmentName = "Segment";

        /// <summary>The run info panel's scale; the sizes below are given at it.</summary>
        private const float Canvas = 0.64705884f;

        private const string KarmaToken = "RULE_HEADER_KARMA";

        /// <summary>
        /// 4 × Canvas. SegmentGap is 2 × Canvas and LabelGap is 10 × Canvas.
        /// </summary>
        private const float SegmentHeight = 2.5882354f;

        private const float SegmentGap = 1.2941177f;

        /// <summary>Between the segments and the label naming them.</summary>
        private const float LabelGap = 6.4705887f;

        public readonly RectTransform Root;
        private readonly Image[] segments;
        private readonly TMP_Text label;

        /// <summary>What the row last showed, so it is redrawn only on change.</summary>
        private int shownKarma = -1;
        private float shownWidth = -1f;
        private TMP_FontAsset shownFont;

        /// <summary>
        /// Built inactive under the bar, centred rowOffset below its middle.
        /// </summary>
        public KarmaRow(RectTransform bar, TMP_Text fontFrom, float rowHeight, float rowOffset, float inset, float labelSize)
        {
            Root = UiFactory.NewObject(RowName, bar);
            Root.anchorMin = new Vector2(0f, 0.5f);
            Root.anchorMax = new Vector2(1f, 0.5f);
            Root.pivot = new Vector2(0.5f, 0.5f);
            // Example: rowHeight 10 and rowOffset 20 put the row from 25 to 15 below the bar's
            // middle, inset from both sides.
            Root.offsetMin = new Vector2(inset, -rowOffset - rowHeight / 2f);
            Root.offsetMax = new Vector2(-inset, -rowOffset + rowHeight / 2f);

            // One segment per point of karma up to the game's maximum.
            segments = new Image[RoR2.KarmaManager.maxKarma];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = UiFactory.NewObject(SegmentName, Root).gameObject.AddComponent<Image>();
                segments[i].color = Palette.Trough;
                segments[i].raycastTarget = false;
            }

            var text = UiFactory.NewObject(LabelName, Root).gameObject.AddComponent<TextMeshProUGUI>();
            // Without a font source, the label keeps TextMeshPro's default font.
            if (fontFrom)
            {
                text.font = fontFrom.font;
                text.fontSharedMaterial = fontFrom.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(text);
            }
            // Applied first, so the size, colour and alignment set after it win over anything it
            // sets.
            HeaderStyle.Apply(text);
            text.fontSize = labelSize;
            text.color = Palette.Karma;
            text.alignment = TextAlignmentOptions.MidlineRight;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            label = text;

            // Starts hidden; Set does nothing until the row is shown.
            Root.gameObject.SetActive(false);
        }

        public bool Alive => Root;
        public int ShownKarma => shownKarma;
        public string ShownLabel => label.text;

        /// <summary>
        /// Shows the karma count, redrawing only when it, the font or the width has changed. Does nothing
        /// while the row is hidden.
        /// </summary>
        public void Set(int karma)
        {
            if (!Root || !Root.gameObject.activeInHierarchy)
            {
                return;
            }

            var width = Root.rect.width;
            // The font is compared because the label's natural width, and so the segment widths,
            // depend on it.
            if (karma == shownKarma && label.font == shownFont && Mathf.Approximately(width, shownWidth))
            {
                return;
            }
            shownKarma = karma;
            shownFont = label.font;
            shownWidth = width;

            label.text = Language.GetString(KarmaToken) + " " + karma;
            for (int i = 0; i < segments.Length; i++)
            {
                // Karma at or above the segment count fills every segment. Zero or less fills
                // none.
                segments[i].color = i < karma ? Palette.Karma : Palette.Trough;
            }

            Layout();
        }

        /// <summary>
        /// The label hangs from the right edge at its natural width, and the segments share what is left
        /// between it and the left edge.
        /// </summary>
        private void Layout()
        {
            // Unbounded width and height give the unwrapped width of one line.
            var preferred = label.GetPreferredValues(label.text, float.PositiveInfinity, float.PositiveInfinity).x;
            var rect = label.rectTransform;
            rect.anchorMin = new Vector2(1f, 0f);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(1f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(preferred, 0f);

            // Example with five segments: a 200-wide row and a 40-wide label give (200 - 40 - 6.47
            // - 4 × 1.29) / 5 ≈ 29.7 each.
            var width = (Root.rect.width - preferred - LabelGap - SegmentGap * (segments.Length - 1)) / segments.Length;
            for (int i = 0; i < segments.Length; i++)
            {
                var rectangle = segments[i].rectTransform;
                rectangle.pivot = new Vector2(0f, 0.5f);
                rectangle.anchorMin = rectangle.anchorMax = new Vector2(0f, 0.5f);
                // Laid out left to right from the row's left edge, SegmentGap apart.
                rectangle.anchoredPosition = new Vector2(i * (width + SegmentGap), 0f);
                rectangle.sizeDelta = new Vector2(width, SegmentHeight);
            }
        }
    }
}
