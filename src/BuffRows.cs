/*
 * Lays the game's buff icons out in wrapping rows of fixed-size slots, each slot with a coloured
 * strip, a stack count and a timer label; a second component restyles a holdout zone's charge
 * label. BuffRows registers a restore callback that puts the icons back in a single row. Each
 * Update call works out how many slots fit across the bounds, restyles newly seen icons once,
 * positions each visible icon over its slot, and rewrites count and timer text only when their
 * sources change. The slot, strip, label and cached-source lists share one index and grow together
 * in AddSlot. ChargeRow, in LateUpdate, copies the game label's text without its bracketed
 * percentage, shows the percentage and fill width separately, and hides the game label by zeroing
 * its alpha.
 */
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{

    internal sealed class BuffRows
    {
        public const string SlotName = "SevenUIBuffSlot";
        public const string LabelsName = "SevenUIBuffLabels";
        /// <summary>
        /// A timer is recognised only when the stack label's text begins with a size tag. TimerText
        /// keeps what sits between that tag's closing &gt; and &lt;/size&gt;.
        /// </summary>
        const string TimerStart = "<size=";
        const string TimerEnd = "</size>";
        const string PercentSuffix = "%";
        const float Canvas = 1.0235415f;
        const float SlotSize = 34.800407f, SlotGap = 4.094166f, IconSize = 32.753326f;
        const float IconMarginX = 1.0235405f, StripHeight = 2.047083f;
        const float CountFontSize = 13.306039f, CountInset = 2.047083f, CountBaseline = 12.998976f;
        const float TimerFontSize = 12.282497f, TimerBaseline = 14.943706f, TimerRoom = 17.400204f;
        const float LineBox = 40f;

        readonly BuffDisplay display;
        readonly RectTransform rect, bounds;
        readonly StyleRecorder recorder;
        /// <summary>
        /// Created along with the first slot, this is the parent of every count and timer label.
        /// </summary>
        RectTransform labels;
        readonly List<Image> slots = new List<Image>();
        readonly List<Image> strips = new List<Image>();
        readonly List<TMP_Text> counts = new List<TMP_Text>();
        readonly List<TMP_Text> timers = new List<TMP_Text>();
        /// <summary>
        /// timerSources and countSources hold, for each slot index, the values last written, so the
        /// labels are reassigned only on a change. New entries start as null and (null, -1).
        /// </summary>
        readonly List<string> timerSources = new List<string>();
        readonly List<(BuffDef buff, int count)> countSources = new List<(BuffDef, int)>();
        /// <summary>
        /// These icons have already been resized and had their stack label hidden. A true result
        /// from HashSet.Add marks the first sighting of an icon.
        /// </summary>
        readonly HashSet<BuffIcon> styled = new HashSet<BuffIcon>();
        // Reused by RowWidth.
        readonly Vector3[] corners = new Vector3[4];

        public BuffRows(BuffDisplay display, RectTransform bounds, StyleRecorder recorder)
        {
            this.display = display;
            this.rect = (RectTransform)display.transform;
            this.bounds = bounds;
            this.recorder = recorder;
            // Undoing the layout lines the surviving icons up left to right from x 0, at
            // display.iconWidth steps. Entries whose icon is gone are skipped.
            recorder.OnRestore(() =>
            {
                if (!display || display.buffIconDisplayData == null) return;
                var x = 0f;
                foreach (var entry in display.buffIconDisplayData)
                {
                    if (!entry.buffIconComponent) continue;
                    entry.buffIconComponent.rectTransform.anchoredPosition = new Vector2(x, 0f);
                    x += display.iconWidth;
                }
            });
        }

        public bool Alive => display && rect;

        // Row bookkeeping is resynced from the live list every frame.
        public void Update()
        {
            var data = display.buffIconDisplayData;
            if (data == null) return;
            var step = SlotSize + SlotGap;
            // With a row width of 200, (200 + 4.094) / 38.895 ≈ 5.25, which floors to 5 slots. The
            // added SlotGap lets the last slot fit without a trailing gap, and the result is never
            // below 1.
            var perRow = Mathf.Max(1, Mathf.FloorToInt((RowWidth() + SlotGap) / step));
            var showsTimer = false;
            // Once any visible icon shows a timer, every row grows taller by TimerRoom, so all
            // rows keep the same pitch.
            foreach (var entry in data)
            {
                var icon = entry.buffIconComponent;
                if (Shows(icon) && Timer(icon) != null) { showsTimer = true; break; }
            }
            var verticalStep = step + (showsTimer ? TimerRoom : 0f);

            var index = 0;
            foreach (var entry in data)
            {
                var icon = entry.buffIconComponent;
                if (!Shows(icon)) continue;
                if (styled.Add(icon)) StyleIcon(icon);

                // Column and row come from the index: with perRow 5, index 7 is at column 2, row
                // 1, which is x ≈ 77.79, y = verticalStep.
                var cell = new Vector2(index % perRow * step, index / perRow * verticalStep);
                var pivot = icon.rectTransform.pivot;
                // StyleIcon zeroes the icon's anchors, so anchoredPosition places the pivot
                // relative to the display's bottom-left. Adding pivot times size turns the slot
                // corner into that pivot position, inset by IconMarginX and lifted above the
                // strip.
                var anchored = cell + new Vector2(IconMarginX, StripHeight) + Vector2.Scale(pivot, icon.rectTransform.rect.size);
                if (icon.rectTransform.anchoredPosition != anchored) icon.rectTransform.anchoredPosition = anchored;
                PlaceSlot(index, cell, StripColor(entry.buffDef));

                // Indexing countSources is valid here because PlaceSlot above has already grown
                // every per-slot list past this index.
                var (def, count) = countSources[index];
                if (def != icon.buffDef || count != icon.buffCount) { countSources[index] = (icon.buffDef, icon.buffCount); SetText(counts[index], Count(icon)); }

                // A null result clears the timer label, which is left with empty text.
                var written = Timer(icon);
                if (!string.Equals(written, timerSources[index], StringComparison.Ordinal))
                {
                    timerSources[index] = written;
                    SetText(timers[index], written != null ? TimerText(written) : "");
                }
                index++;
            }
            // Slots are created for the row's high-water mark and never destroyed; the unused
            // tail of a shrunk row would stay drawn otherwise.
            for (var i = index; i < slots.Count; i++)
            {
                if (slots[i] && slots[i].gameObject.activeSelf)
                {
                    slots[i].gameObject.SetActive(false);
                    counts[i].gameObject.SetActive(false);
                    timers[i].gameObject.SetActive(false);
                }
            }
            // Keep the labels drawn above everything else in the display.
            if (labels && labels.GetSiblingIndex() != rect.childCount - 1) labels.SetAsLastSibling();
        }

        bool Shows(BuffIcon icon)
        {
            // Only active icons that are still direct children of the display are laid out and
            // styled.
            return icon && icon.gameObject.activeSelf && icon.transform.parent == rect;
        }

        float RowWidth()
        {
            // Corners 0 and 2 are the bottom-left and top-right. Converting them into the
            // display's local space gives the available width even when bounds is scaled or sits
            // elsewhere in the hierarchy.
            if (!bounds) return rect.rect.width;
            bounds.GetWorldCorners(corners);
            return rect.InverseTransformPoint(corners[2]).x - rect.InverseTransformPoint(corners[0]).x;
        }

        static Color StripColor(BuffDef buff)
        {
            if (!buff) return Palette.Buff;
            // Debuff wins over cooldown, and a missing def gets the plain buff colour.
            return buff.isDebuff ? Palette.Debuff : buff.isCooldown ? Palette.BuffCooldown : Palette.Buff;
        }

        static string Count(BuffIcon icon)
        {
            var buff = icon.buffDef;
            if (!buff || !buff.canStack) return "";
            // For example, buffCount 3 with displayOffset 0 shows "3", while a single stack shows
            // nothing. Percentage buffs always show, as in "1%", and non-stacking buffs never do.
            var count = icon.buffCount + buff.displayOffset;
            if (buff.stackingDisplayMethod == BuffDef.StackingDisplayMethod.Percentage) return count + PercentSuffix;
            return count > 1 ? count.ToString() : "";
        }

        static string Timer(BuffIcon icon)
        {
            var label = icon.stackCount;
            // A disabled label, or one whose backing string is flagged dirty, counts as showing no
            // timer. m_text is read for the raw markup.
            if (!label || !label.enabled || label.m_IsTextBackingStringDirty) return null;
            var text = label.m_text;
            return text != null && text.StartsWith(TimerStart, StringComparison.Ordinal) ? text : null;
        }

        static string TimerText(string written)
        {
            // For "<size=80%>4.2</size>", start falls after the first > and end at </size>, which
            // gives "4.2". A missing > or closing tag gives empty text.
            var start = written.IndexOf('>') + 1;
            var end = written.IndexOf(TimerEnd, StringComparison.Ordinal);
            return start > 0 && end > start ? written.Substring(start, end - start) : "";
        }

        static void SetText(TMP_Text label, string text)
        {
            // Assigning text makes a TMP label regenerate, so equal text is left alone.
            if (!string.Equals(label.text, text, StringComparison.Ordinal)) label.text = text;
        }

        void StyleIcon(BuffIcon icon)
        {
            var iconRect = icon.rectTransform;
            recorder.RecordRect(iconRect);
            // The game's stack label is only made invisible with alpha 0, so Timer can still read
            // the text the game writes into it.
            iconRect.anchorMin = iconRect.anchorMax = Vector2.zero;
            iconRect.sizeDelta = new Vector2(IconSize, IconSize);
            if (!icon.stackCount) return;
            recorder.Record(icon.stackCount);
            icon.stackCount.alpha = 0f;
        }

        void PlaceSlot(int index, Vector2 origin, Color stripColor)
        {
            while (slots.Count <= index) AddSlot();
            var slot = slots[index];
            // A destroyed slot is skipped, and its entry stays in every list.
            if (!slot) return;
            if (!slot.gameObject.activeSelf)
            {
                slot.gameObject.SetActive(true);
                counts[index].gameObject.SetActive(true);
                timers[index].gameObject.SetActive(true);
            }
            var slotRect = slot.rectTransform;
            var countRect = counts[index].rectTransform;
            var above = origin + new Vector2(IconSize, 21.801432f);
            // The timer moves only together with its slot, so it is repositioned only when the
            // slot or count has moved.
            if (slotRect.anchoredPosition != origin || countRect.anchoredPosition != above)
            {
                slotRect.anchoredPosition = origin;
                countRect.anchoredPosition = above;
                // The timer goes in the space below the slot that the extra TimerRoom in
                // verticalStep reserves.
                timers[index].rectTransform.anchoredPosition = origin + new Vector2(TimerRoom, -TimerBaseline);
            }
            if (strips[index].color != stripColor) strips[index].color = stripColor;
        }

        void AddSlot()
        {
            var content = UiFactory.NewObject(SlotName, rect).gameObject;
            // Slots are placed first among the display's children so they draw beneath the icons.
            // The labels object is kept last by Update.
            content.transform.SetAsFirstSibling();
            var contentRect = (RectTransform)content.transform;
            contentRect.anchorMin = contentRect.anchorMax = contentRect.pivot = Vector2.zero;
            contentRect.sizeDelta = new Vector2(SlotSize, SlotSize);
            var slot = content.AddComponent<Image>();
            slot.color = Palette.ItemSlot;
            slot.raycastTarget = false;
            var stripRect = UiFactory.NewObject("Strip", content.transform);
            stripRect.anchorMin = Vector2.zero;
            stripRect.anchorMax = new Vector2(1f, 0f);
            stripRect.offsetMin = Vector2.zero;
            // The strip is a full-width band StripHeight tall along the slot's bottom edge. Icons
            // are lifted by the same height so they sit above it.
            stripRect.offsetMax = new Vector2(0f, StripHeight);
            var stripImage = stripRect.gameObject.AddComponent<Image>();
            stripImage.raycastTarget = false;
            slots.Add(slot);
            strips.Add(stripImage);
            recorder.Add(content);

            if (!labels)
            {
                var labelsObject = UiFactory.NewObject(LabelsName, rect).gameObject;
                labels = (RectTransform)labelsObject.transform;
                labels.anchorMin = labels.anchorMax = labels.pivot = Vector2.zero;
                labels.sizeDelta = Vector2.zero;
                recorder.Add(labelsObject);
            }

            var count = AddLabel("Count", new Vector2(1f, 0.5f), TextAlignmentOptions.BaselineRight, CountFontSize);
            count.gameObject.AddComponent<CondensedText>();
            count.fontStyle = FontStyles.Bold;
            count.color = Palette.Text;
            count.fontSharedMaterial = FontLibrary.SoftShadow(count.fontSharedMaterial);
            counts.Add(count);
            var timer = AddLabel("Timer", new Vector2(0.5f, 0.5f), TextAlignmentOptions.Baseline, TimerFontSize);
            timer.fontStyle = FontStyles.Bold;
            timer.color = Palette.BuffTimer;
            timers.Add(timer);
            // Fresh cache entries make the next Update treat both texts as unseen and write them.
            timerSources.Add(null);
            countSources.Add((null, -1));
        }

        TMP_Text AddLabel(string name, Vector2 pivot, TextAlignmentOptions alignment, float size)
        {
            var go = UiFactory.NewObject(name, labels).gameObject;
            var child = (RectTransform)go.transform;
            child.anchorMin = child.anchorMax = Vector2.zero;
            child.pivot = pivot;
            child.sizeDelta = new Vector2(69.600815f, LineBox);
            var label = go.AddComponent<TextMeshProUGUI>();
            // The labels take the font and material of the buff icon prefab's stack label when the
            // prefab and that label exist.
            var prefabIcon = display.buffIconPrefab
                              ? display.buffIconPrefab.GetComponent<BuffIcon>() : null;
            if (prefabIcon && prefabIcon.stackCount)
            {
                label.font = prefabIcon.stackCount.font;
                label.fontSharedMaterial = prefabIcon.stackCount.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(label);
            }
            label.fontSize = size;
            label.alignment = alignment;
            label.enableWordWrapping = false;
            label.overflowMode = TextOverflowModes.Overflow;
            label.raycastTarget = false;
            return label;
        }
    }

    // Shows the charge label without its bracketed percentage, with the percentage and fill
    // driven separately.
    internal sealed class ChargeRow : MonoBehaviour
    {
        const string PercentSuffix = "%";

        // Brackets with any spacing around a one-to-three digit number and a percent sign,
        // ASCII or fullwidth.
        static readonly System.Text.RegularExpressions.Regex BracketedPercent =
            new System.Text.RegularExpressions.Regex(@"\s*[(（]\s*\d{1,3}\s*[%％]\s*[)）]");

        /// <summary>
        /// These fields are set by whoever adds the component. LateUpdate reads Zone and GameLabel
        /// and writes Label, Percent and Fill.
        /// </summary>
        public HoldoutZoneController Zone;
        public TMP_Text GameLabel;
        public TMP_Text Label;
        public TMP_Text Percent;
        public RectTransform Fill;
        int shownPercent = -1;
        string shownSource;

        public int ShownPercent => shownPercent;

        void LateUpdate()
        {
            if (!Zone || !GameLabel) return;
            var percent = Zone.displayChargePercent;
            var source = GameLabel.text;
            // shownPercent is updated only in the block below, so both blocks compare against the
            // previous frame's percentage.
            if (!string.Equals(source, shownSource, StringComparison.Ordinal) || percent != shownPercent)
            {
                shownSource = source;
                Label.text = WithoutPercent(source);
                Label.fontStyle = GameLabel.fontStyle;
            }
            if (percent != shownPercent)
            {
                shownPercent = percent;
                Percent.text = percent + PercentSuffix;
                // Fill's right anchor follows the percentage: 45 gives 0.45, and 100 fills the
                // whole width.
                Fill.anchorMax = new Vector2(percent / 100f, 1f);
            }

            var color = GameLabel.color;
            // The game label's colour is carried to the copy at full alpha, and then the game
            // label's own alpha is set to 0. Colour changes the game makes later are picked up
            // only when it raises alpha again.
            if (color.a > 0f)
            {
                Label.color = new Color(color.r, color.g, color.b, 1f);
                GameLabel.color = new Color(color.r, color.g, color.b, 0f);
            }
        }

        static string WithoutPercent(string text)
        {
            // For example, "Charging (45%)" becomes "Charging", because the leading whitespace is
            // removed too. Null or empty text is returned as it is.
            return string.IsNullOrEmpty(text) ? text : BracketedPercent.Replace(text, "");
        }
    }
}
