/*
 * Restyles the game's boss health bar so the boss name and subtitle sit on one line above an
 * 800-wide bar, with a new right-aligned "current / max" health label on that same line. Style
 * checks the hierarchy, records every component it changes with the StyleRecorder so it can be
 * undone, and builds the row. Each Update call then rewrites the health text only when the floored
 * values change, and places the labels again only when the text, fonts or bar rectangle change.
 * Placing takes two calls: the first only raises the layout's top padding, and positions are
 * computed on a later call once the bar has moved down.
 */
using RoR2.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class BossTitleRow
    {
        public const string HealthName = "SevenUIBossHealth";
        const float BarWidth = 800f, BarHeight = 14f, RowGap = 6f, SubtitleGap = 12f, SmallFontSize = 16f;
        const string Separator = " / ";

        readonly HUDBossHealthBarController boss;
        readonly RectTransform container;
        readonly VerticalLayoutGroup layout;
        readonly RectTransform cell;
        /// <summary>
        /// The layout's top padding as it was before styling. Place adds the title row height to
        /// this base, so it must never be replaced by the current padding.
        /// </summary>
        readonly int topPadding;
        readonly TMP_Text name, subtitle, health;
        /// <summary>
        /// These fields hold the values that Place last succeeded with, and Update skips placing
        /// while all of them still match. The health fields start at -1, so the first reading of
        /// non-negative values always writes the text.
        /// </summary>
        string shownName, shownSubtitle;
        Rect shownCell;
        TMP_FontAsset shownNameFont, shownSubtitleFont, shownSmallFont;
        int shownHealth = -1, shownMaxHealth = -1;

        BossTitleRow(HUDBossHealthBarController boss, RectTransform container, VerticalLayoutGroup layout,
                     RectTransform cell, int topPadding, TMP_Text name, TMP_Text subtitle,
                     TMP_Text health)
        {
            this.boss = boss;
            this.container = container;
            this.layout = layout;
            this.cell = cell;
            this.topPadding = topPadding;
            this.name = name;
            this.subtitle = subtitle;
            this.health = health;
        }

        // Null unless the labels and the bar cell all sit directly under the container.
        public static BossTitleRow Style(HUDBossHealthBarController boss, StyleRecorder recorder)
        {
            var container = boss.container ? boss.container.transform as RectTransform : null;
            var layout = container ? container.GetComponent<VerticalLayoutGroup>() : null;
            var name = boss.bossNameLabel;
            var subtitle = boss.bossSubtitleLabel;
            // The fill image's parent is the fill rect, and the fill rect's parent is the bar
            // cell. The cell needs a LayoutElement so the bar's size can be fixed.
            var fill = boss.fillRectImage ? boss.fillRectImage.transform.parent as RectTransform : null;
            var cell = fill ? fill.parent as RectTransform : null;
            var layoutElement = cell ? cell.GetComponent<LayoutElement>() : null;
            if (!layout || !name || !subtitle || !layoutElement ||
                name.transform.parent != container || subtitle.transform.parent != container ||
                cell.parent != container)
            {
                return null;
            }

            // The original width expansion is kept so the restore callback can put it back, and
            // only if the layout still exists by then.
            var expandWidth = layout.childForceExpandWidth;
            var topPadding = layout.padding.top;
            recorder.Record(layout);
            recorder.OnRestore(() => { if (layout) { layout.childForceExpandWidth = expandWidth; } });
            // Without force-expand, the cell keeps its 800 preferred width instead of stretching
            // across the container. The left and right padding are zeroed, and the top padding is
            // kept as the base.
            layout.childForceExpandWidth = false;
            layout.padding = new RectOffset(0, 0, topPadding, layout.padding.bottom);

            recorder.Record(layoutElement);
            layoutElement.preferredWidth = BarWidth;
            layoutElement.flexibleWidth = 0f;
            layoutElement.minHeight = BarHeight;
            layoutElement.preferredHeight = BarHeight;
            recorder.RecordRect(fill);
            // Zero offsets make the fill rect cover the cell exactly, so the health label parented
            // to it spans the bar's width.
            fill.offsetMin = Vector2.zero;
            fill.offsetMax = Vector2.zero;

            foreach (var text in new[] { name, subtitle })
            {
                recorder.Add(text.gameObject.AddComponent<LayoutIgnorer>());
                recorder.RecordRect(text.transform as RectTransform);
                recorder.Record(text);
                // With bottom-left alignment on a single line, each label's text grows rightward
                // from the bottom-left pivot that Place gives it.
                text.alignment = TextAlignmentOptions.BottomLeft;
                UiFactory.KeepOnOneLine(text);
            }
            subtitle.fontSize = SmallFontSize;

            // The game's own health label is disabled. Its font and material are copied onto the
            // new label, which lives under the fill, whenever the old label exists.
            recorder.Disable(boss.healthLabel);
            var go = UiFactory.NewObject(HealthName, fill).gameObject;
            var right = go.AddComponent<TextMeshProUGUI>();
            if (boss.healthLabel)
            {
                right.font = boss.healthLabel.font;
                right.fontSharedMaterial = boss.healthLabel.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(right);
            }
            right.fontSize = SmallFontSize;
            right.fontStyle = FontStyles.Bold;
            right.color = Palette.Text;
            right.alignment = TextAlignmentOptions.BottomRight;
            right.enableWordWrapping = false;
            right.overflowMode = TextOverflowModes.Overflow;
            right.raycastTarget = false;

            recorder.Add(go);
            return new BossTitleRow(boss, container, layout, cell, topPadding, name, subtitle, right);
        }

        /// <summary>
        /// A destroyed Unity object tests false, so the row counts as usable only while every
        /// object it depends on survives.
        /// </summary>
        public bool Alive => boss && container && layout && cell && name && subtitle && health;

        public string ShownHealth => health.text;

        public void Update()
        {
            // While the bar's container is inactive, neither the health text nor the placement is
            // touched.
            if (!boss.container.activeInHierarchy) return;
            var bossGroup = boss.currentBossGroup;
            if (bossGroup)
            {
                // Floored, not rounded, so a drained bar reads zero.
                var current = Mathf.FloorToInt(bossGroup.totalObservedHealth);
                // For example, 1234.9 of 5000 observed health makes the label read 1234 / 5000,
                // with each number formatted by TextSerialization.ToStringNumeric.
                var max = Mathf.FloorToInt(bossGroup.totalMaxObservedMaxHealth);
                if (current != shownHealth || max != shownMaxHealth)
                {
                    shownHealth = current;
                    shownMaxHealth = max;
                    health.text = TextSerialization.ToStringNumeric(current) + Separator
                                + TextSerialization.ToStringNumeric(max);
                }
            }

            // The cell's rect is measured from its own pivot. Adding localPosition moves it into
            // the container's space, where the sibling name and subtitle labels are placed.
            var barBounds = cell.rect;
            barBounds.position += (Vector2)cell.localPosition;
            // Text is compared ordinally and fonts by reference. Any text change, font swap or bar
            // move runs Place again.
            if (string.Equals(name.text, shownName, StringComparison.Ordinal) &&
                string.Equals(subtitle.text, shownSubtitle, StringComparison.Ordinal) &&
                barBounds == shownCell && name.font == shownNameFont && subtitle.font == shownSubtitleFont &&
                health.font == shownSmallFont)
            {
                return;
            }
            // When Place only adjusted the padding it returns false, and the cached values stay
            // old. The next call then retries against the bar in its new position.
            if (!Place(barBounds)) return;
            shownName = name.text;
            shownSubtitle = subtitle.text;
            shownCell = barBounds;
            shownNameFont = name.font;
            shownSubtitleFont = subtitle.font;
            shownSmallFont = health.font;
        }

        bool Place(Rect bar)
        {
            // Settle the cell first: the arithmetic below must not start a frame stale.
            var rowHeight = Mathf.Max(name.preferredHeight, name.fontSize);
            // For example, with topPadding 10 and a row height of 30.4, gap = 10 + ceil(36.4) =
            // 47. The row height is the larger of the name's preferred height and its font size.
            var gap = topPadding + Mathf.CeilToInt(rowHeight + RowGap);
            if (layout.padding.top != gap)
            {
                layout.padding = new RectOffset(0, 0, gap, layout.padding.bottom);
                return false;
            }

            var nameDescent = Descent(name);
            // The title's bottom-left corner goes RowGap above the bar's top, at the bar's left
            // edge. With centre anchors and a zero pivot, localPosition is that corner in the
            // container's space.
            var titleBottom = bar.yMax + RowGap;
            var titleRect = (RectTransform)name.transform;
            titleRect.anchorMax = titleRect.anchorMin = new Vector2(0.5f, 0.5f);
            titleRect.pivot = Vector2.zero;
            titleRect.sizeDelta = new Vector2(BarWidth, rowHeight);
            titleRect.localPosition = new Vector3(bar.xMin, titleBottom, 0f);

            var subtitleRect = (RectTransform)subtitle.transform;
            subtitleRect.anchorMax = subtitleRect.anchorMin = new Vector2(0.5f, 0.5f);
            subtitleRect.pivot = Vector2.zero;
            subtitleRect.sizeDelta = new Vector2(BarWidth, rowHeight);
            // Meshes are rebuilt now so that textBounds and characterInfo reflect the current text
            // and size rather than the previous frame's.
            name.ForceMeshUpdate(false, false);
            subtitle.ForceMeshUpdate(false, false);
            // drawnRight is where the name's glyphs actually end. The subtitle starts SubtitleGap
            // past that point, shifted left by its own first glyph's offset, so the gap is
            // measured from ink to ink.
            var drawnRight = name.textInfo.characterCount > 0 ? name.textBounds.max.x : 0f;
            // The two fonts' bottoms differ; raise the subtitle by that difference so the runs
            // sit on one baseline.
            var subtitleDescent = Descent(subtitle);
            subtitleRect.localPosition = new Vector3(
                bar.xMin + drawnRight + SubtitleGap - DrawnLeft(subtitle),
                titleBottom + nameDescent - subtitleDescent, 0f);

            var healthRect = (RectTransform)health.transform;
            healthRect.anchorMin = new Vector2(0f, 1f);
            healthRect.anchorMax = Vector2.one;
            healthRect.pivot = new Vector2(0.5f, 0f);
            healthRect.sizeDelta = new Vector2(0f, rowHeight);
            // The anchors span the fill's top edge with the pivot at bottom centre, so the label
            // is as wide as the bar and sits on top of it. The label is raised by the same descent
            // difference so its baseline matches the name's.
            healthRect.anchoredPosition = new Vector2(0f, RowGap + nameDescent - Descent(health));
            return true;
        }

        /// <summary>
        /// Returns the smallest x among the visible characters' left vertices, in the text's local
        /// space. It returns 0 when no character is visible or there is no textInfo, and it needs a
        /// mesh that is already generated, as Place forces first.
        /// </summary>
        public static float DrawnLeft(TMP_Text text)
        {
            var info = text.textInfo;
            var left = float.MaxValue;
            for (var i = 0; info != null && i < info.characterCount; i++)
            {
                var character = info.characterInfo[i];
                if (!character.isVisible) continue;
                left = Mathf.Min(left, Mathf.Min(character.vertex_BL.position.x, character.vertex_TL.position.x));
            }
            return left == float.MaxValue ? 0f : left;
        }

        static float Descent(TMP_Text text)
        {
            var font = text.font;
            // descentLine is negative below the baseline in font units at pointSize, so scaling it
            // by fontSize / pointSize gives a positive depth. For example, -20 at point size 90
            // with font size 16 gives about 3.56. A missing font or a non-positive point size
            // yields 0 instead of a division.
            return !font || font.faceInfo.pointSize <= 0f
                ? 0f
                : -font.faceInfo.descentLine / font.faceInfo.pointSize * text.fontSize;
        }
    }
}
