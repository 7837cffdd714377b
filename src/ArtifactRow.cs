/*
 * Builds a horizontal row inside the given bar that holds the game's artifact icon container next
 * to a localized title, and keeps the icons sized to fit the row. The constructor creates the row,
 * an icon area on the left and a right-aligned label. It then hides the game panel's background
 * and moves the container into the icon area, registering each change on the StyleRecorder so it
 * can be undone. If the panel has no icon container or grid, the row still exists but Alive is
 * false and the game's panel is left as it was. Each Update compares the icon count, row width and
 * font with the last layout and calls Layout only when one of them has changed.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // This row is the readable copy of the game's artifact strip. The game's
    // own icon container is moved here and re-sized. Slots, tooltips and
    // clicks stay on the game's objects.
    internal sealed class ArtifactRow
    {
        public const string RowName = "SevenUIArtifacts";
        public const string IconsName = "Icons";
        public const string LabelName = "Label";
        private const string ArtifactsToken = "RULE_HEADER_ARTIFACTS";
        private const float Canvas = 0.64705884f;
        /// <summary>
        /// Row height in bar units, and also the largest cell size Layout allows, so icons never
        /// grow taller than the row.
        /// </summary>
        public const float Height = 14.235294f;
        /// <summary>
        /// Horizontal spacing between grid cells, which Layout subtracts once for every gap between
        /// icons.
        /// </summary>
        private const float IconGap = 1.2941177f;
        /// <summary>
        /// Space kept free between the icon area and the title.
        /// </summary>
        private const float LabelGap = 6.4705887f;

        public readonly RectTransform Root;
        private readonly RectTransform icons;
        private readonly TMP_Text label;

        private readonly RectTransform container;
        private readonly GridLayoutGroup grid;
        /// <summary>
        /// These hold the values the last Layout ran with. The -1 starting values cannot equal a
        /// real count or width, so the first Update always lays out.
        /// </summary>
        private TMP_FontAsset? shownFont;
        private int shownCount = -1;
        private float shownWidth = -1f;

        public ArtifactRow(RectTransform bar, ArtifactDisplayPanelController panel,
            TMP_Text fontFrom, float inset, float labelSize, StyleRecorder recorder)
        {
            Root = UiFactory.NewObject(RowName, bar);
            Root.anchorMin = new Vector2(0f, 0.5f);
            Root.anchorMax = new Vector2(1f, 0.5f);
            Root.pivot = new Vector2(0.5f, 0.5f);
            // The row stretches across the bar minus inset on each side and is Height tall,
            // centred on the bar's middle.
            Root.offsetMin = new Vector2(inset, -Height / 2f);
            Root.offsetMax = new Vector2(-inset, Height / 2f);
            // GraphicRaycaster needs a Canvas on the same object to receive pointer events.
            Root.gameObject.AddComponent<UnityEngine.Canvas>();

            // Hover and click go to the icons.
            Root.gameObject.AddComponent<GraphicRaycaster>();

            icons = UiFactory.NewObject(IconsName, Root);
            icons.anchorMin = Vector2.zero;
            // The icon area is pinned to the left edge and stretched vertically. Its width comes
            // from Layout.
            icons.anchorMax = new Vector2(0f, 1f);
            icons.pivot = new Vector2(0f, 0.5f);
            icons.anchoredPosition = Vector2.zero;

            TextMeshProUGUI l = UiFactory.NewObject(LabelName, Root).gameObject.AddComponent<TextMeshProUGUI>();
            // The label takes its font and material from fontFrom only when one is given.
            if (fontFrom) { l.font = fontFrom.font; l.fontSharedMaterial = fontFrom.fontSharedMaterial; HudFontSwapper.StartInGameFont(l); }
            HeaderStyle.Apply(l);
            l.fontSize = labelSize;
            l.alignment = TextAlignmentOptions.MidlineRight;
            l.enableWordWrapping = false;
            l.overflowMode = TextOverflowModes.Overflow;
            // The label never takes pointer events, so only the icons respond to hover.
            l.raycastTarget = false;
            label = l;
            // The row starts hidden, and Update does nothing until something activates it.
            Root.gameObject.SetActive(false);

            container = panel.iconContainer;
            // grid is null when there is no container, so Alive stays false for the row's whole
            // life.
            grid = container ? container.GetComponent<GridLayoutGroup>() : null;
            if (!container || !grid)
            {
                // Not built: the game's panel stays untouched.
                return;
            }
            // Both helpers record the original state on the recorder before they change anything.
            HideGamePanel(panel.panelObject, recorder);
            MoveContainer(recorder);
        }

        /// <summary>
        /// This uses Unity's object truth test, so it turns false as soon as any of the three is
        /// destroyed.
        /// </summary>
        public bool Alive => Root && container && grid;

        // Only while the game's icon container is active.
        public int Count => Alive && container.gameObject.activeSelf ? container.childCount : 0;

        /// <summary>
        /// This is the cell width Layout last set, or 0 when there is no grid.
        /// </summary>
        public float IconSize => grid ? grid.cellSize.x : 0f;

        // Moves the row to the given vertical offset within the bar.
        public void Place(float rowOffset)
        {
            // The insets are kept and the row is centred at -rowOffset. With rowOffset 20, the row
            // spans -27.12 to -12.88.
            Root.offsetMin = new Vector2(Root.offsetMin.x, -rowOffset - Height / 2f);
            Root.offsetMax = new Vector2(Root.offsetMax.x, -rowOffset + Height / 2f);
        }

        public void Update()
        {
            if (!Alive || !Root.gameObject.activeInHierarchy) return;
            int count = Count;
            float width = Root.rect.width;
            // Mathf.Approximately stops small float noise in the width from triggering a layout.
            // The font check catches a font that was swapped after the last layout.
            if (count == shownCount && Mathf.Approximately(width, shownWidth) && label.font == shownFont) return;
            shownCount = count;
            shownWidth = width;
            shownFont = label.font;
            Layout(count, width);
        }

        private void Layout(int count, float width)
        {
            // The title sits to the right; the icons share what is left.
            label.text = Language.GetString(ArtifactsToken);
            // The title is measured with no width limit, so its box fits the unwrapped text
            // exactly.
            float labelWidth = label.GetPreferredValues(label.text, float.PositiveInfinity, float.PositiveInfinity).x;

            RectTransform l = label.rectTransform;
            // The label is anchored to the right edge at full height, with its width set to the
            // measured title width.
            l.anchorMin = new Vector2(1f, 0f);
            l.anchorMax = Vector2.one;
            l.pivot = new Vector2(1f, 0.5f);
            l.anchoredPosition = Vector2.zero;
            l.sizeDelta = new Vector2(labelWidth, 0f);

            // The icon area gets whatever the title and gap leave, and never less than zero.
            float iconSpace = Mathf.Max(0f, width - labelWidth - LabelGap);
            icons.sizeDelta = new Vector2(iconSpace, 0f);
            // Example: with a width of 100, a title width of 30 and 5 icons, iconSpace is 63.53
            // and each cell is (63.53 - 4 × 1.294) / 5 ≈ 11.67. With 2 icons the result of ≈ 31.1
            // is capped at Height.
            float size = count > 0 ? Mathf.Min(Height, (iconSpace - IconGap * (count - 1)) / count) : Height;
            grid.cellSize = new Vector2(size, size);
        }

        // Only the panel's background is hidden. LayoutElement.ignoreLayout
        // keeps the panel out of its parent's layout.
        private static void HideGamePanel(GameObject? gamePanel, StyleRecorder recorder)
        {
            // With no panel object there is no background to hide.
            if (!gamePanel) return;
            recorder.Disable(gamePanel.GetComponent<Image>());
            LayoutElement? element = gamePanel.GetComponent<LayoutElement>();
            if (element)
            {
                // The existing ignoreLayout value is kept and put back on undo. The callback
                // checks that the element still exists.
                bool ignored = element.ignoreLayout;
                recorder.OnRestore(() => { if (element) element.ignoreLayout = ignored; });
            }
            else
            {
                // If the panel has no LayoutElement, one is added and registered with the recorder
                // as this row's own addition.
                element = gamePanel.AddComponent<LayoutElement>();
                recorder.Add(element);
            }
            element.ignoreLayout = true;
        }

        // Moves the game's icon container into this row as a single line of
        // icons, restoring its parent and grid settings on undo.
        private void MoveContainer(StyleRecorder recorder)
        {
            // The parent, sibling index and grid settings are read before any change, because the
            // restore callback below closes over these values.
            Transform? parent = container.parent;
            int index = container.GetSiblingIndex();
            GridLayoutGroup.Constraint constraint = grid.constraint;
            int constraintCount = grid.constraintCount;
            Vector2 cellSize = grid.cellSize;
            Vector2 spacing = grid.spacing;
            TextAnchor alignment = grid.childAlignment;
            GridLayoutGroup.Corner corner = grid.startCorner;
            GridLayoutGroup.Axis axis = grid.startAxis;

            // The container's rect is recorded before it is reparented and re-anchored.
            recorder.RecordRect(container);
            recorder.OnRestore(() =>
            {
                // The restore callback checks each object first, since undo can run after either
                // one has been destroyed.
                if (grid)
                {
                    grid.constraint = constraint;
                    grid.constraintCount = constraintCount;
                    grid.cellSize = cellSize;
                    grid.spacing = spacing;
                    grid.childAlignment = alignment;
                    grid.startCorner = corner;
                    grid.startAxis = axis;
                }
                if (container && parent)
                {
                    container.SetParent(parent, false);
                    // Restoring the sibling index puts the container back in its original place
                    // among its old siblings.
                    container.SetSiblingIndex(index);
                }
            });

            // worldPositionStays is false, so the anchors set next are taken relative to the icon
            // area.
            container.SetParent(icons, false);
            container.anchorMin = Vector2.zero;
            container.anchorMax = Vector2.one;
            container.pivot = new Vector2(0.5f, 0.5f);
            container.offsetMin = container.offsetMax = Vector2.zero;
            // A single fixed row keeps the icons from wrapping. Extra icons shrink through Layout
            // instead.
            grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            grid.constraintCount = 1;
            grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            grid.startAxis = GridLayoutGroup.Axis.Horizontal;
            grid.childAlignment = TextAnchor.MiddleLeft;
            grid.spacing = new Vector2(IconGap, 0f);
            // This is the starting cell size until the first Layout runs.
            grid.cellSize = new Vector2(Height, Height);
        }
    }
}
