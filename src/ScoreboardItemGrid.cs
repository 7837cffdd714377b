using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace SevenUI
{
    /// <summary>
    /// Owns the scoreboard item strip's layout. The grid is fitted across the
    /// width it is given and every icon is pinned into a whole slot, scaled to
    /// the grid's icon size.
    ///
    /// Icons are grouped by tier rather than kept in the game's own order.
    /// </summary>
    internal sealed class ScoreboardItemGrid
    {
        public const string HighlightName = "SevenUIItemHighlight";

        private const float Canvas = 1.0235415f;
        public const float FullSlot = 40.941658f;
        private const float FullGap = 4.094166f;
        private const float DimmedAlpha = 0.35f;
        private const float HighlightEdge = 2.047083f;
        private const float HighlightOutset = 3.0706244f;
        private const float FitTolerance = 0.001f;
        /// <summary>
        /// A pivot of (0, 1) is the top-left corner.
        /// </summary>
        private static readonly Vector2 IconTopLeft = new Vector2(0f, 1f);

        public readonly ScoreboardStrip Strip;
        public readonly ItemInventoryDisplay Display;
        public readonly RectTransform Cell;
        public readonly Image Background;
        public readonly ScoreboardRow Row;

        private readonly List<ItemIndex> sorted = new List<ItemIndex>();
        private readonly List<int> slotOf = new List<int>();
        private readonly List<int> groupOf = new List<int>();
        private readonly Dictionary<ItemIcon, CanvasGroup> fades = new Dictionary<ItemIcon, CanvasGroup>();
        private readonly List<ItemIcon> gone = new List<ItemIcon>();
        private readonly StyleRecorder recorder;
        private readonly RectTransform backgroundRect;
        private readonly Vector2 backgroundAnchorMax;
        private readonly Vector2 backgroundOffsetMax;
        private bool backgroundCut;

        private float slot = FullSlot;
        private float across = FullSlot;
        private RectTransform highlight;
        private ItemIndex highlightedItem = ItemIndex.None;
        private int slots;
        private bool highlightDims;
        /// <summary>
        /// This starts stale so the first Highlight call always applies.
        /// </summary>
        private bool highlightStale = true;

        public ScoreboardItemGrid(ScoreboardStrip strip, StyleRecorder recorder)
        {
            this.Strip = strip;
            this.Display = strip.itemInventoryDisplay;
            this.Cell = (RectTransform)Display.transform;

            Transform background = strip.transform.Find(ScoreboardStyler.RowBackgroundName);
            this.Background = background ? background.GetComponent<Image>() : null;
            this.Row = strip.GetComponentInChildren<ScoreboardRow>(true);
            this.recorder = recorder;

            backgroundRect = background as RectTransform;
            if (backgroundRect)
            {
                // The rect is recorded before this class changes its anchors or offsets.
                recorder.RecordRect(backgroundRect);
                // These originals are what FitBackground restores when it is given no width.
                backgroundAnchorMax = backgroundRect.anchorMax;
                backgroundOffsetMax = backgroundRect.offsetMax;
            }
        }

        /// <summary>
        /// Destroyed Unity objects compare false, so this turns false once either the strip or the
        /// display has gone.
        /// </summary>
        public bool Alive => Strip && Display;

        /// <summary>How many icons the grid is currently holding.</summary>
        public int Slots => slots;

        /// <summary>The icon size the grid is laid out at.</summary>
        public float SlotSize => slot;

        /// <summary>
        /// Cuts the background to <paramref name="width"/>, the scoreboard's
        /// layout width in design pixels, or puts the original width back when
        /// there is none.
        /// </summary>
        public void FitBackground(float? width)
        {
            // With no width and no cut made, returning early leaves the layout exactly as
            // recorded.
            if (!backgroundRect || (!width.HasValue && !backgroundCut))
            {
                return;
            }
            backgroundCut = width.HasValue;

            if (width.HasValue)
            {
                // The right anchor is collapsed onto the left one, so offsetMax.x becomes an
                // absolute distance from the left edge, and that distance is the given width.
                backgroundRect.anchorMax = new Vector2(backgroundRect.anchorMin.x, backgroundAnchorMax.y);
                backgroundRect.offsetMax = new Vector2(
                    backgroundRect.offsetMin.x + width.Value,
                    backgroundOffsetMax.y);
            }
            else
            {
                backgroundRect.anchorMax = backgroundAnchorMax;
                backgroundRect.offsetMax = backgroundOffsetMax;
            }
        }

        /// <summary>
        /// Reorders the scoreboard's list of icons into tier groups. Returns
        /// whether the list of items changed since the last call.
        /// </summary>
        public bool Refresh()
        {
            List<ItemIcon> icons = Display.itemIcons;
            bool unchanged = icons.Count == sorted.Count;
            for (int j = 0; unchanged && j < icons.Count; j++)
            {
                // A destroyed icon always counts as a change. Refresh then records it as
                // ItemIndex.None.
                unchanged = icons[j] && icons[j].itemIndex == sorted[j];
            }
            if (unchanged)
            {
                return false;
            }

            sorted.Clear();
            groupOf.Clear();
            foreach (ItemIcon icon in icons)
            {
                ItemIndex item = icon ? icon.itemIndex : ItemIndex.None;
                sorted.Add(item);
                groupOf.Add(TierGroups.Of(item));
            }

            Sort();
            ForgetGoneIcons();
            // What the highlight points at may have moved or gone.
            highlightStale = true;
            return true;
        }

        /// <summary>
        /// Each tier group's icons take consecutive slots, in the order the game
        /// put them in within the group.
        /// </summary>
        private void Sort()
        {
            slotOf.Clear();
            for (int i = 0; i < sorted.Count; i++)
            {
                slotOf.Add(0);
            }

            slots = 0;
            for (int g = 0; g < TierGroups.Count; g++)
            {
                for (int i = 0; i < groupOf.Count; i++)
                {
                    if (groupOf[i] == g)
                    {
                        // Groups are walked in order, and icons within a group keep their list
                        // order. This costs groups × icons per sort.
                        slotOf[i] = slots++;
                    }
                }
            }
        }

        /// <summary>Drops the fades held for icons that have been destroyed.</summary>
        private void ForgetGoneIcons()
        {
            // Entries cannot be removed while the dictionary is being enumerated, so dead keys are
            // collected first. A destroyed icon compares false but still works as a key.
            foreach (ItemIcon key in fades.Keys)
            {
                if (!key)
                {
                    gone.Add(key);
                }
            }
            foreach (ItemIcon icon in gone)
            {
                fades.Remove(icon);
            }
            gone.Clear();
        }

        /// <summary>
        /// The gap scales with the icon and stays a tenth of it, so Gap(20) is 2.
        /// </summary>
        private static float Gap(float size) => size * FullGap / FullSlot;

        /// <summary>The distance between the left edges of two adjacent slots.</summary>
        private static float Step(float size) => size + Gap(size);

        /// <summary>
        /// How many icons one row holds at the given icon size, across a width
        /// in the canvas's design pixels. At least one, so a width too slight to
        /// hold an icon still lays them out.
        /// </summary>
        private static int PerLine(float size, float width)
        {
            // The last icon in a row has no trailing gap, so one gap is added to the width before
            // dividing by the step. At full size the step is 45.035824, and a width of 400 gives
            // (400 + 4.094166) / 45.035824 ≈ 8.97, which is 8 icons. FitTolerance keeps a width of
            // exactly n steps minus a gap from rounding down to n - 1.
            return Mathf.Max(1, Mathf.FloorToInt((width + Gap(size)) / Step(size) + FitTolerance));
        }

        /// <summary>
        /// How tall the grid is when the icons are laid out at the given size
        /// across <paramref name="width"/> design pixels.
        /// </summary>
        public float HeightAt(float size, float width)
        {
            if (slots == 0)
            {
                return 0f;
            }
            int perLine = PerLine(size, width);
            // This is a ceiling division for the row count. With 10 icons and 8 per line, that is
            // 2 rows, or 2 steps less the trailing gap.
            return (slots + perLine - 1) / perLine * Step(size) - Gap(size);
        }

        public float LineWidth(float size, float width) => PerLine(size, width) * Step(size) - Gap(size);

        /// <summary>Takes the grid over at a new icon size and width.</summary>
        public void SetLayout(float size, float width)
        {
            if (Mathf.Approximately(size, slot) && Mathf.Approximately(width, across))
            {
                return;
            }
            slot = size;
            across = width;
            // The highlight was placed off the previous size.
            highlightStale = true;
        }

        private Vector2 SlotCorner(int place)
        {
            int perLine = PerLine(slot, across);
            float step = Step(slot);
            // The y value grows downward. Apply subtracts it from the top of the space.
            return new Vector2(place % perLine * step, place / perLine * step);
        }

        /// <summary>
        /// Puts every icon into its slot of the strip's space, scaling it from
        /// its own measured width to the grid's icon size.
        /// </summary>
        public void Apply()
        {
            Rect space = Cell.rect;
            List<ItemIcon> icons = Display.itemIcons;
            for (int i = 0; i < icons.Count && i < slotOf.Count; i++)
            {
                ItemIcon icon = icons[i];
                RectTransform target = icon ? icon.rectTransform : null;
                if (!target)
                {
                    continue;
                }

                // The pivot has to be top-left before setting localPosition, because the position
                // places the pivot.
                Pin(target);
                float measured = target.rect.width;
                // A zero width would divide by zero in the scale.
                if (measured <= 0f)
                {
                    continue;
                }

                Vector2 corner = SlotCorner(slotOf[i]);
                var position = new Vector3(space.xMin + corner.x, space.yMax - corner.y, 0f);
                // Assigning only on change avoids dirtying the transform every frame.
                if (target.localPosition != position)
                {
                    target.localPosition = position;
                }

                // An icon measured at 64 wide with a slot of 40.941658 is scaled by about 0.64.
                float scale = slot / measured;
                if (!Mathf.Approximately(target.localScale.x, scale))
                {
                    target.localScale = new Vector3(scale, scale, 1f);
                }
            }
        }

        /// <summary>
        /// Icons are placed by their top-left corner, so the pivot is moved
        /// there from the stock centre.
        /// </summary>
        private static void Pin(RectTransform rect)
        {
            if (rect.pivot != IconTopLeft)
            {
                rect.pivot = IconTopLeft;
            }
        }

        /// <summary>
        /// Outlines one item's icon and, when <paramref name="dimOthers"/> is
        /// set, fades the other icons.
        /// </summary>
        public void Highlight(ItemIndex item, bool dimOthers)
        {
            // Nothing to do while the item, the dimming and the layout are unchanged.
            if (!highlightStale && item == highlightedItem && dimOthers == highlightDims)
            {
                return;
            }
            highlightStale = false;
            highlightedItem = item;
            highlightDims = dimOthers;

            List<ItemIcon> icons = Display.itemIcons;
            int hit = -1;
            for (int i = 0; i < icons.Count; i++)
            {
                ItemIcon icon = icons[i];
                if (!icon)
                {
                    continue;
                }
                bool lit = item != ItemIndex.None && icon.itemIndex == item;
                if (lit)
                {
                    // If several icons share the item, the last one gets the outline.
                    hit = i;
                }
                Fade(icon, dimOthers && item != ItemIndex.None && !lit ? DimmedAlpha : 1f);
            }

            // The icon list can be longer than slotOf if it grew since the last Refresh.
            if (hit < 0 || hit >= slotOf.Count)
            {
                if (highlight)
                {
                    highlight.gameObject.SetActive(false);
                }
                return;
            }

            if (!highlight)
            {
                highlight = NewHighlight();
            }
            highlight.gameObject.SetActive(true);
            // The highlight is the last sibling so it draws over the icons.
            highlight.SetAsLastSibling();

            Vector2 corner = SlotCorner(slotOf[hit]);
            // The box extends HighlightOutset beyond the slot on every side.
            StatsSection.TopLeft(highlight,
                corner.x - HighlightOutset, corner.y - HighlightOutset,
                slot + HighlightOutset * 2f, slot + HighlightOutset * 2f);
        }

        private RectTransform NewHighlight()
        {
            RectTransform rect = UiFactory.NewObject(HighlightName, Cell);
            recorder.Add(rect.gameObject);
            // The outline is switched on once; the box is shown and hidden
            // through SetActive.
            PixelOutline.Add(rect, "Outline", Palette.Accent, HighlightEdge).enabled = true;
            return rect;
        }

        private void Fade(ItemIcon icon, float alpha)
        {
            CanvasGroup group;
            if (!fades.TryGetValue(icon, out group))
            {
                // An icon that has never been faded gets no CanvasGroup just to be shown at full
                // alpha. Once added, a group stays on the icon and is set back to 1 instead of
                // being removed.
                if (Mathf.Approximately(alpha, 1f))
                {
                    return;
                }
                group = icon.gameObject.AddComponent<CanvasGroup>();
                recorder.Add(group);
                fades[icon] = group;
            }
            // The group may have been destroyed while its icon lives.
            if (group && !Mathf.Approximately(group.alpha, alpha))
            {
                group.alpha = alpha;
            }
        }

        public ItemIcon Find(ItemIndex item)
        {
            // This returns the first icon showing the item, or null when none does.
            foreach (ItemIcon icon in Display.itemIcons)
            {
                if (icon && icon.itemIndex == item)
                {
                    return icon;
                }
            }
            return null;
        }
    }
}
