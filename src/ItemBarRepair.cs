using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Lays the item bar out again when an icon's size has been changed by something else.
    /// </summary>
    internal sealed class ItemBarRepair
    {
        private readonly List<ItemIcon> icons = new List<ItemIcon>();
        private ItemInventoryDisplay bar;
        private RectTransform rect;

        /// <summary>The child count and width last seen, so a check starts only when they change.</summary>
        private int shownChildren = -1;
        private float shownWidth = -1f;

        /// <summary>How many times the bar has been laid out again.</summary>
        public int Repairs { get; private set; }

        public void Attach(ItemInventoryDisplay display)
        {
            bar = display;
            // rect is null whenever the display is.
            rect = display ? (RectTransform)display.transform : null;
            // -1 never matches a real count or width, so the first Update after attaching starts a
            // check.
            shownChildren = -1;
            shownWidth = -1f;
        }

        public void Update()
        {
            if (!bar || !bar.isActiveAndEnabled)
            {
                return;
            }

            var children = rect.childCount;
            var width = rect.rect.width;
            // A change opens a window of CheckFrames frames that are checked, not just the frame
            // where the change is seen.
            if (children != shownChildren || width != shownWidth)
            {
                shownChildren = children;
                shownWidth = width;
                checksLeft = CheckFrames;
            }

            if (checksLeft <= 0)
            {
                return;
            }

            checksLeft--;
            if (!Mismatched(out var count))
            {
                return;
            }

            Repairs++;
            if (SevenUIPlugin.Settings.DebugLogging.Value)
            {
                SevenUIPlugin.Log.LogInfo($"Item bar: an icon was off the grid ({count} icons, {width:0.#} wide); laid out again");
            }
            // Disabling and enabling the display again is what lays it out again.
            bar.enabled = false;
            bar.enabled = true;
        }

        private bool Mismatched(out int count)
        {
            // Only active icons are gathered. The list is reused across calls.
            bar.GetComponentsInChildren(false, icons);
            count = icons.Count;

            var mismatched = false;
            // Every icon is compared with the last one. Fewer than two icons can never mismatch.
            for (int i = 0; i < icons.Count - 1 && !mismatched; i++)
            {
                mismatched = Mathf.Abs(icons[i].rectTransform.localScale.x - icons[icons.Count - 1].rectTransform.localScale.x) > ScaleTolerance;
            }

            // Cleared so no icon references are held between calls.
            icons.Clear();
            return mismatched;
        }

        /// <summary>How many frames are checked after a change.</summary>
        private const int CheckFrames = 2;
        private const float ScaleTolerance = 0.001f;

        /// <summary>The frames still to be checked, set when the bar's children or width change.</summary>
        private int checksLeft;
    }
}
