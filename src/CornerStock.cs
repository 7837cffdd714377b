using TMPro;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Holds a counted skill's stock in the slot's bottom-right corner: the text is
    /// moved so the last character's advance point on its baseline lands a fixed
    /// number of slot pixels in from the corner. Depth is restored on undo.
    /// </summary>
    internal sealed class CornerStock
    {
        private const float RightInset = 4f;
        private const float BottomInset = 3f;
        private const float BaselineShare = 0.1f;
        // Height of the baseline above the slot's bottom edge, in slot pixels.
        private const float Baseline = 4.8f;
        /// <summary>
        /// Measured in slot pixels, so moves smaller than this are skipped.
        /// </summary>
        private const float Tolerance = 0.05f;

        private readonly TMP_Text stock;
        private readonly RectTransform slot;
        private readonly SkillRow row;

        public CornerStock(TMP_Text stock, RectTransform slot, SkillRow row, StyleRecorder recorder)
        {
            this.stock = stock;
            this.slot = slot;
            this.row = row;

            // Text and rect values are recorded before the alignment and pivot change so Restore
            // can undo them.
            recorder.Record(stock);
            recorder.RecordRect(stock.rectTransform);
            var text = stock.transform;
            // Captured now because Update also moves the text in depth.
            var depth = text.localPosition.z;
            recorder.OnRestore(() =>
            {
                if (text)
                {
                    var local = text.localPosition;
                    text.localPosition = new Vector3(local.x, local.y, depth);
                }
            });

            stock.alignment = TextAlignmentOptions.BottomRight;
            stock.rectTransform.pivot = new Vector2(1f, 0f);
        }

        public bool Alive => stock && slot;

        public TMP_Text Stock => stock;

        public void Update()
        {
            if (!Alive || !stock.isActiveAndEnabled)
            {
                return;
            }
            var info = stock.textInfo;
            // A scale of zero or less gives no usable pixel size, so nothing moves.
            var pixelsPer = row.PixelsPer(slot);
            // textInfo is empty when the text is empty or has not been laid out yet.
            if (info == null || info.characterCount == 0 || pixelsPer <= 0f)
            {
                return;
            }

            var last = info.characterInfo[info.characterCount - 1];
            var rect = slot.rect;
            // Example: at 2 pixels per unit the target is 4 / 2 = 2 units in from the right and
            // 4.8 / 2 = 2.4 units above the bottom.
            var inkTarget = new Vector2(
                rect.xMax - (RightInset / pixelsPer),
                rect.yMin + (Baseline / pixelsPer));

            // The last character's advance point on its baseline, in the slot's space.
            var transform = stock.transform;
            var ink = slot.InverseTransformPoint(transform.TransformPoint(new Vector3(last.xAdvance, last.baseLine, 0f)));
            // -ink.z brings the ink onto the slot's plane.
            var delta = new Vector3(inkTarget.x - ink.x, inkTarget.y - ink.y, -ink.z);
            // Stops sub-pixel drift from moving the text every frame.
            if (delta.magnitude * pixelsPer < Tolerance)
            {
                return;
            }

            // The origin is moved by delta in slot space and then converted to the parent's space,
            // so this holds whatever transforms lie between them.
            var origin = slot.InverseTransformPoint(transform.position);
            transform.localPosition = transform.parent.InverseTransformPoint(slot.TransformPoint(origin + delta));
        }
    }
}
