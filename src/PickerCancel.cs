/*
 * Restyles the game's own cancel button under the picker root and keeps it in the bottom-right
 * corner, with its right edge lined up with the main panel. StyleCancel styles it once and records
 * the original rect and texts before changing them. Align works out the position. Keep calls Align
 * again if the size or anchors were changed elsewhere. Clear drops the button so the next
 * StyleCancel starts fresh.
 */
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    internal sealed class PickerCancel
    {
        private readonly PickerPanel owner;
        private readonly PickerUi ui;

        public PickerCancel(PickerPanel owner, PickerUi ui)
        {
            this.owner = owner;
            this.ui = ui;
        }

        public PickerButton Button { get; private set; }
        public bool Waiting { get; private set; }

        /// <summary>
        /// Converts the main panel's right edge into Juice's local space and offsets the button
        /// from Juice's right edge. Example: if the panel edge sits at x 400 in Juice space and
        /// Juice's xMax is 500, anchoredPosition.x is -100.
        /// </summary>
        public void Align()
        {
            if (Button == null || !Button.Button)
                return;
            RectTransform cancel = Button.Button.transform as RectTransform;
            Place(cancel);
            RectTransform juice = ui.Juice;
            RectTransform panel = owner.MainPanel;
            Vector3 right = juice.InverseTransformPoint(panel.TransformPoint(new Vector3(panel.rect.xMax, 0f, 0f)));
            cancel.anchoredPosition = new Vector2(right.x - juice.rect.xMax, -8.188332f);
        }

        /// <summary>
        /// A cheap check that can run each frame. It re-aligns only when the size or either anchor
        /// no longer matches what Place sets.
        /// </summary>
        public void Keep()
        {
            if (Button == null || !Button.Button)
                return;
            RectTransform cancel = Button.Button.transform as RectTransform;
            if (cancel.sizeDelta != new Vector2(PickerPanel.CancelWidth, PickerPanel.CancelHeight)
                || cancel.anchorMin != new Vector2(1f, 0f) || cancel.anchorMax != new Vector2(1f, 0f))
            {
                Align();
            }
        }

        private static void Place(RectTransform rect)
        {
            rect.anchorMax = rect.anchorMin = new Vector2(1f, 0f);
            // A top-right pivot makes anchoredPosition place the button's top-right corner.
            rect.pivot = Vector2.one;
            rect.sizeDelta = new Vector2(PickerPanel.CancelWidth, PickerPanel.CancelHeight);
        }

        public void Clear()
        {
            Button = null;
            Waiting = false;
        }

        public void StyleCancel()
        {
            Transform original = ui.Juice.Find(PickerPanel.CancelName);
            MPButton cancel = original ? original.GetComponent<MPButton>() : null;
            if (!cancel)
                return;
            // Built-in routing (item use, art scan) moves CancelButton between the main
            // panel and the confirm prompt; leave it alone while it is off on the prompt.
            Waiting = !original.gameObject.activeInHierarchy;
            // While Waiting is set, Button stays null, so Align and Keep do nothing.
            if (Waiting)
                return;
            Button = ui.StyleButton(cancel, null, Palette.GhostButton);
            RectTransform button = original as RectTransform;
            ui.Recorder.RecordRect(button);
            Align();
            // Every text under the button is recorded and restyled, and the first one found
            // becomes the label that PickerButton recolours on hover.
            foreach (TMP_Text text in original.GetComponentsInChildren<TMP_Text>(true))
            {
                ui.Recorder.Record(text);
                text.enableAutoSizing = false;
                text.enableWordWrapping = false;
                text.fontSize = PickerPanel.CancelTextSize;
                text.fontStyle = FontStyles.Normal;
                text.characterSpacing = 0f;
                text.margin = Vector4.zero;
                text.alignment = TextAlignmentOptions.Center;
                text.color = Palette.HeaderText;
                if (!Button.Label)
                    Button.Label = text;
            }

            // A ring stretched over the button carries both outlines. The rest outline starts on,
            // and PickerButton.Update switches between the two.
            RectTransform ring = owner.NewObject("SevenUIPickerCancel", original);
            PickerPanel.Stretch(ring);
            Button.RestOutline = ui.AddOutline(ring, Palette.Divider, PickerPanel.RestOutlineEdge);
            Button.RestOutline.enabled = true;
            Button.Outline = ui.AddOutline(ring, Palette.Accent, PickerPanel.OutlineEdge);
        }
    }
}
