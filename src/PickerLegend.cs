/*
 * Restyles the picker's title and its legend of controls, recording each original through the
 * shared recorder before changing it. StyleTitle gives the title the header style as one unwrapped
 * top-left line and hides any images under it. StyleLegend hides the legend's background, pins it
 * under the bottom edge of its parent and aligns its children top-right. Each method returns
 * without changes when its part is missing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerLegend
    {
        private readonly PickerUi ui;

        public PickerLegend(PickerUi ui)
        {
            this.ui = ui;
        }

        public void StyleTitle()
        {
            TMP_Text title = ui.Title;
            if (!title)
            {
                return;
            }
            ui.Recorder.Record(title);
            ui.Recorder.RecordRect(title.rectTransform);
            HeaderStyle.Apply(title);
            title.alignment = TextAlignmentOptions.TopLeft;
            title.enableWordWrapping = false;
            title.overflowMode = TextOverflowModes.Overflow;
            foreach (Image image in title.GetComponentsInChildren<Image>(true))
            {
                // Disabled through the recorder so a restore shows them again.
                ui.Recorder.Disable(image);
            }
        }

        public void StyleLegend()
        {
            Transform legendRoot = ui.Juice.Find(PickerPanel.LegendName);
            if (!legendRoot)
            {
                return;
            }
            ui.Recorder.Disable(legendRoot.GetComponent<Image>());
            RectTransform legend = (RectTransform)legendRoot;
            ui.Recorder.RecordRect(legend);
            // Anchored along the parent's bottom edge with a top pivot, so the negative offset
            // puts the legend LegendGap below the panel.
            legend.anchorMin = Vector2.zero;
            legend.anchorMax = new Vector2(1f, 0f);
            legend.pivot = new Vector2(0.5f, 1f);
            legend.anchoredPosition = new Vector2(0f, -PickerPanel.LegendGap);
            HorizontalOrVerticalLayoutGroup group = legendRoot.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (!group)
            {
                return;
            }
            ui.Recorder.Record(group);
            TextAnchor alignment = group.childAlignment;
            // The alignment is captured separately and put back on restore, as long as the group
            // still exists.
            ui.Recorder.OnRestore(delegate { if (group) { group.childAlignment = alignment; } });
            group.childAlignment = TextAnchor.UpperRight;
            group.padding = new RectOffset();
        }
    }
}
