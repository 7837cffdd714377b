using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// The difficulty readout: a fill bar for the progress through the current segment, and the
    /// segment's name at its right, on one row. The trough is shortened to leave room for the name.
    /// </summary>
    internal sealed class DifficultyReadout : MonoBehaviour
    {
        public DifficultyBarController Bar;
        public RectTransform Trough;
        public RectTransform Fill;
        public TMP_Text Label;

        public float BarHeight;
        public float NameGap;
        public float MaxNameShare;

        private const float FillEpsilon = 0.001f;
        private float shownProgress = -1f;
        private string shownName;
        private TMP_FontAsset shownFont;

        public string ShownName => shownName;
        public float ShownProgress => shownProgress;

        private void Update()
        {
            if (!Bar || !Run.instance || Bar.segmentDefs == null || Bar.segmentDefs.Length == 0) return;

            // The fill is the progress through the segment the ambient level is in; past the last
            // segment the bar is full.
            float progress = Mathf.Max(0f, (Run.instance.ambientLevel - 1f) / Bar.levelsPerSegment);
            int last = Bar.segmentDefs.Length - 1;
            int segment = Mathf.Min(Mathf.FloorToInt(progress), last);
            float fill = segment == last ? 1f : progress - segment;
            // shownProgress starts at -1, so the first frame always writes. After that, changes
            // within FillEpsilon are skipped.
            if (Mathf.Abs(fill - shownProgress) > FillEpsilon)
            {
                shownProgress = fill;
                Fill.anchorMax = new Vector2(fill, 1f);
            }

            string name = Bar.labels != null && segment < Bar.labels.Length && Bar.labels[segment]
                ? Bar.labels[segment].text : null;
            // A font change also refits, since the name's width depends on the font.
            if (name != shownName || Label.font != shownFont)
            {
                shownName = name;
                shownFont = Label.font;
                Label.text = name ?? "";
                FitName();
            }
        }

        // The name at the label's full size, auto-sized down only where it would take more than
        // MaxNameShare of the row. The trough ends NameGap short of the name.
        private void FitName()
        {
            float budget = ((RectTransform)transform).rect.width * MaxNameShare;
            Label.enableAutoSizing = false;
            // Measured at fontSizeMax with auto-sizing off, so the width is the name's full-size
            // width.
            Label.fontSize = Label.fontSizeMax;
            float width = Label.GetPreferredValues(Label.text, float.PositiveInfinity, float.PositiveInfinity).x;
            if (width > budget)
            {
                Label.enableAutoSizing = true;
                width = budget;
            }

            RectTransform rect = (RectTransform)Label.transform;
            rect.anchorMin = new Vector2(1f, 0f);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(1f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(width, 0f);

            Trough.anchorMin = new Vector2(0f, 0.5f);
            Trough.anchorMax = new Vector2(1f, 0.5f);
            Trough.offsetMin = new Vector2(0f, -BarHeight / 2f);
            // A name 120 wide and a gap of 8 end the trough 128 short of the row's right edge.
            Trough.offsetMax = new Vector2(-(width + NameGap), BarHeight / 2f);
        }
    }
}
