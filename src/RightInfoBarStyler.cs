/*
 * Restyles the HUD's top-right info bar. Apply finds each RightInfoBar under the upper-right
 * cluster and stages it in a list, then StyleBar tightens the card spacing and hands each child
 * panel to one of three stylers: the plain flattener, the objective styler (header strip and rows)
 * or the stats conversion (header strip and a StatsGrid). Changed values and added objects are
 * registered with one shared StyleRecorder, so Restore can put them back, and Restore also clears
 * the set that keeps objective rows from being styled twice. Describe writes a text snapshot of
 * each bar's children for diagnostics.
 */
using System.Collections.Generic;
using System.Text;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Panels of the top-right info bar: flattens each card, gives the objective panel
    /// a header strip and restyled rows, and turns the player stats panel into a
    /// two-column grid under a header strip of its own. Drives <see cref="StatsGrid"/>
    /// and <see cref="ObjectiveRow"/>.
    /// </summary>
    internal sealed class RightInfoBarStyler : IStyler
    {
        /// <summary>
        /// Children with this name under the upper-right cluster are the bars that get styled.
        /// </summary>
        const string RightInfoBarName = "RightInfoBar";
        const string ObjectivePanelName = "ObjectivePanel";
        const string TitleName = "Label";
        const string StripContainerName = "StripContainer";
        const string HeaderStripName = "SevenUIHeaderStrip";
        const string StatsTitleName = "SevenUIStatsTitle";
        /// <summary>
        /// Public so other code can find the grid object by name.
        /// </summary>
        public const string StatsGridName = "SevenUIStatsGrid";

        /// <summary>
        /// Caption shown at the right end of the stats header strip.
        /// </summary>
        const string StatsSource = "LookingGlass";
        /// <summary>
        /// Name of the stats panel child, which is converted into a grid only when the same bar
        /// also has an objective panel.
        /// </summary>
        const string StatsPanelName = "PlayerStats";

        /// <summary>Layout priority of the stats grid's height element.</summary>
        const int StatsLayoutPriority = 2;

        /// <summary>Scale applied to the reference sizes below.</summary>
        const float Canvas = 0.64705884f;

        /// <summary>Vertical spacing between the bar's cards.</summary>
        public const float PanelGap = 8f * Canvas;

        /// <summary>
        /// Integer because it feeds RectOffset. It is the bottom padding of the objective and stats
        /// panel layouts and the top padding of the row container, and it is not scaled by Canvas.
        /// </summary>
        const int RowsPadding = 4;

        /// <summary>Height of the header strip.</summary>
        public const float HeaderHeight = 26f * Canvas;

        /// <summary>The header strip's left and right inset.</summary>
        public const float HeaderInset = 14f * Canvas;

        /// <summary>Header captions.</summary>
        public const float HeaderFontSize = 12f * Canvas;

        /// <summary>Stat names and values.</summary>
        const float StatsFontSize = 14f * Canvas;

        /// <summary>
        /// Added to each row's line height to give the pitch: 14 × 0.647 × 1.2 ≈ 10.87, plus 4 ×
        /// 0.647 ≈ 2.59, is about 13.46 per row.
        /// </summary>
        const float StatsRowGap = 4f * Canvas;

        /// <summary>Vertical pitch of the grid's rows.</summary>
        const float StatsRowPitch = StatsFontSize * 1.2f + StatsRowGap;

        /// <summary>
        /// Gap between the header strip and the grid's first row, so the grid's top offset is 16.82
        /// + 5.18 ≈ 22.0.
        /// </summary>
        const float StatsTop = 8f * Canvas;

        /// <summary>Room between the grid's last row and the panel's bottom edge.</summary>
        const float StatsBottom = 10f * Canvas;

        /// <summary>Spacing between the grid's two columns.</summary>
        const float StatsColumnGap = PanelGap * 2f;

        /// <summary>
        /// HUD root that every lookup starts from by path.
        /// </summary>
        readonly Transform root;
        readonly StyleRecorder recorder = new StyleRecorder();
        /// <summary>
        /// Reused buffer for the hierarchy walk in Apply, emptied after each use.
        /// </summary>
        readonly List<Transform> scratch = new List<Transform>();
        /// <summary>
        /// Bars found in the current Apply, held until the walk is done and then cleared.
        /// </summary>
        readonly List<Transform> bars = new List<Transform>();
        /// <summary>
        /// Rows already passed to ObjectiveRow.Style. HashSet.Add returns false for a row already
        /// seen, so each row is styled once until Restore clears the set.
        /// </summary>
        readonly HashSet<Transform> styledStrips = new HashSet<Transform>();

        public RightInfoBarStyler(Transform root) => this.root = root;

        public int RestyledCount => recorder.Count;

        /// <summary>
        /// Tied to the FlatPanels setting.
        /// </summary>
        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public void Update()
        {
        }

        public void Apply()
        {
            // If this path is missing, Apply does nothing.
            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/UpperRightCluster");
            if (!cluster)
                return;

            // Passing true includes inactive objects, so bars that are hidden at this moment are
            // styled too.
            cluster.GetComponentsInChildren(true, scratch);
            foreach (var child in scratch)
            {
                if (child.name == RightInfoBarName)
                    bars.Add(child);
            }
            scratch.Clear();

            // StyleBar changes the hierarchy (inserts header strips into panels),
            // so stage the targets first and style them after.
            foreach (var bar in bars)
                StyleBar(bar);
            bars.Clear();
        }

        public void Restore()
        {
            // Undoes everything recorded, including the objects this styler added and the
            // callbacks queued in StyleCopiedPanel.
            recorder.Restore();
            // Cleared so the next Apply styles all rows again.
            styledStrips.Clear();
        }

        /// <summary>
        /// Sets the bar's card spacing, then sends each child panel to the styler that fits it.
        /// </summary>
        void StyleBar(Transform bar)
        {
            var cardStack = bar.GetComponent<VerticalLayoutGroup>();
            if (cardStack)
            {
                recorder.Record(cardStack);
                cardStack.spacing = PanelGap;
            }

            // The stats panel borrows the objective panel's look, so the objective
            // panel is looked up first, whatever its position in the bar.
            var objectivePanel = bar.Find(ObjectivePanelName);
            foreach (Transform child in bar)
            {
                // Our own now-playing panel keeps its frame.
                if (child.name == NowPlayingPanel.PanelName)
                    continue;
                // A stats panel in a bar that has no objective panel falls through to the plain
                // flattening below.
                if (child == objectivePanel)
                    StyleObjectivePanel(child);
                else if (child.name == StatsPanelName && objectivePanel)
                    StyleCopiedPanel(child, objectivePanel);
                else
                    StylePanel(child);
            }
        }

        /// <summary>
        /// Panels with no Image are left as they are.
        /// </summary>
        void StylePanel(Transform panel)
        {
            var background = panel.GetComponent<Image>();
            if (!background)
                return;

            recorder.Record(background);
            UiFactory.Flatten(background, Palette.Panel);
        }

        /// <summary>
        /// Flattens the panel, turns its label into a header caption over a new strip, and restyles
        /// the rows.
        /// </summary>
        void StyleObjectivePanel(Transform panel)
        {
            StylePanel(panel);
            var cardStack = panel.GetComponent<VerticalLayoutGroup>();
            if (cardStack)
            {
                recorder.Record(cardStack);
                // Replaces the whole padding, so left, right and top become zero and only the
                // bottom keeps RowsPadding.
                cardStack.padding = new RectOffset(0, 0, 0, RowsPadding);
            }

            var titleNode = panel.Find(TitleName);
            var title = titleNode ? titleNode.GetComponent<TMP_Text>() : null;
            if (title)
            {
                recorder.Record(title);
                // Records the text as well, because the trailing colon may be cut below.
                recorder.RecordText(title);
                HeaderStyle.Apply(title);
                title.fontSize = HeaderFontSize;
                title.alignment = TextAlignmentOptions.BottomLeft;
                title.margin = new Vector4(HeaderInset, 0f, HeaderInset, 0f);

                // A header needs no trailing colon.
                var text = title.text;
                // Both the ASCII and the full-width colon are checked: "Objectives:" becomes
                // "Objectives".
                if (text.EndsWith(":") || text.EndsWith("："))
                    title.text = text.Substring(0, text.Length - 1);

                var titleLayout = titleNode.GetComponent<LayoutElement>();
                if (titleLayout)
                {
                    recorder.Record(titleLayout);
                    titleLayout.minHeight = HeaderHeight;
                    // Sets the label's height equal to the strip's height, so the caption sits
                    // inside the strip, aligned bottom-left.
                    titleLayout.preferredHeight = HeaderHeight;
                }
            }

            // The name check keeps a repeated Apply from adding a second strip.
            if (!panel.Find(HeaderStripName))
                AddHeaderStrip(panel);

            StyleRows(panel);
        }

        /// <summary>
        /// Pads the top of the row container and styles each row not yet in styledStrips.
        /// </summary>
        void StyleRows(Transform panel)
        {
            var rows = panel.Find(StripContainerName);
            if (!rows)
                return;

            var rowStack = rows.GetComponent<VerticalLayoutGroup>();
            if (rowStack)
            {
                recorder.Record(rowStack);
                // Only the top value changes; left, right and bottom keep their current values.
                rowStack.padding = new RectOffset(rowStack.padding.left, rowStack.padding.right, RowsPadding, rowStack.padding.bottom);
            }

            // Evaluate rows against the panel's own controller.
            var controller = panel.GetComponent<ObjectivePanelController>();
            foreach (Transform child in rows)
            {
                if (styledStrips.Add(child))
                    ObjectiveRow.Style(child, controller, recorder);
            }
        }

        /// <summary>
        /// Turns the stats panel into a grid that matches the objective panel's look.
        /// </summary>
        void StyleCopiedPanel(Transform panel, Transform objectivePanel)
        {
            var titleNode = panel.Find(TitleName);
            var label = titleNode ? titleNode.GetComponent<TMP_Text>() : null;
            var strip = panel.Find(HeaderStripName);
            // Stops when there is no label, or when the strip already holds the stats title, which
            // marks a panel already converted.
            if (!label || (strip && strip.Find(StatsTitleName)))
                return;

            // A strip that is already there was copied along with the objective
            // panel's look; restoring must then put the objective panel's original
            // values back instead of the copied ones.
            bool copiedStrip = strip;
            if (copiedStrip)
                recorder.Add(strip.gameObject);
            else
            {
                AddHeaderStrip(panel);
                // Fetched again so the strip just created can be passed to AddStatsGrid.
                strip = panel.Find(HeaderStripName);
            }

            var background = panel.GetComponent<Image>();
            if (background)
            {
                if (copiedStrip)
                    recorder.RecordAs(background, objectivePanel.GetComponent<Image>());
                else
                    recorder.Record(background);
                UiFactory.Flatten(background, Palette.Panel);
            }

            var panelLayout = panel.GetComponent<VerticalLayoutGroup>();
            var objectivePanelLayout = objectivePanel.GetComponent<VerticalLayoutGroup>();
            // A fresh panel is recorded and padded now. A copied panel is left unchanged now, and
            // the objective panel's recorded layout look is applied to it on restore, if the
            // recorder holds one.
            if (panelLayout && !copiedStrip)
            {
                recorder.Record(panelLayout);
                panelLayout.padding = new RectOffset(0, 0, 0, RowsPadding);
            }
            else if (panelLayout && objectivePanelLayout
                && recorder.TryGet(objectivePanelLayout, out StyleRecorder.LayoutLook layoutLook))
            {
                recorder.OnRestore(() =>
                {
                    // The null check covers a panel destroyed before restore.
                    if (panelLayout)
                        StyleRecorder.Apply(panelLayout, layoutLook);
                });
            }

            var objectiveTitleNode = objectivePanel.Find(TitleName);
            var objectiveTitle = objectiveTitleNode ? objectiveTitleNode.GetComponent<TMP_Text>() : null;
            if (!copiedStrip)
                recorder.Record(label);
            else if (objectiveTitle && recorder.TryGet(objectiveTitle, out StyleRecorder.LabelLook labelLook))
            {
                recorder.OnRestore(() =>
                {
                    if (!label)
                        return;
                    label.fontStyle = labelLook.FontStyle;
                    label.characterSpacing = labelLook.CharacterSpacing;
                    label.margin = labelLook.Margin;
                    // Alpha is reset here because the label is hidden further down.
                    label.alpha = 1f;
                });
            }
            // The grid's own header replaces the label.
            label.alpha = 0f;

            var titleLayout = titleNode.GetComponent<LayoutElement>();
            var objectiveTitleLayout = objectiveTitleNode ? objectiveTitleNode.GetComponent<LayoutElement>() : null;
            if (copiedStrip && titleLayout && objectiveTitleLayout
                && recorder.TryGet(objectiveTitleLayout, out StyleRecorder.ElementLook titleLook))
            {
                recorder.OnRestore(() =>
                {
                    if (titleLayout)
                        StyleRecorder.Apply(titleLayout, titleLook);
                });
            }

            // Here the strip is never null: it either existed already or was just created by
            // AddHeaderStrip.
            AddStatsGrid(titleNode, label, (RectTransform)strip);
        }

        /// <summary>
        /// Puts the title and source captions into the strip and builds a two-column grid inside
        /// the title node. An added LayoutElement, handed to the grid as Height, has priority 2, so
        /// it wins over a LayoutElement of default priority on the same object.
        /// </summary>
        void AddStatsGrid(Transform title, TMP_Text source, RectTransform strip)
        {
            var statsTitle = AddText(StatsTitleName, strip, TextAlignmentOptions.BottomLeft);
            HeaderStyle.Apply(statsTitle);
            statsTitle.fontSize = HeaderFontSize;
            statsTitle.margin = new Vector4(HeaderInset, 0f, HeaderInset, 0f);

            var sourceCaption = AddText("SevenUIStatsSource", strip, TextAlignmentOptions.BottomRight);
            HeaderStyle.Apply(sourceCaption);
            sourceCaption.fontSize = HeaderFontSize;
            sourceCaption.margin = statsTitle.margin;
            sourceCaption.color = Palette.HeaderSubtle;
            sourceCaption.text = StatsSource;

            var gridObject = UiFactory.NewObject(StatsGridName, title).gameObject;
            var gridRect = (RectTransform)gridObject.transform;
            gridRect.anchorMin = Vector2.zero;
            gridRect.anchorMax = Vector2.one;
            gridRect.offsetMin = new Vector2(HeaderInset, StatsBottom);
            // Fills the title node, inset HeaderInset (≈9.06) on each side, StatsBottom (≈6.47)
            // from the bottom and ≈22.0 from the top, which clears the strip.
            gridRect.offsetMax = new Vector2(-HeaderInset, -(HeaderHeight + StatsTop));

            var grid = gridObject.AddComponent<StatsGrid>();
            grid.Source = source;
            grid.Title = statsTitle;
            grid.Names = new TMP_Text[2];
            grid.Values = new TMP_Text[2];
            // Column 0 spans x 0–0.5 and column 1 spans 0.5–1. Each gives up half of
            // StatsColumnGap (≈10.35, so ≈5.18) on its inner side.
            for (int column = 0; column < 2; column++)
            {
                var anchorMin = new Vector2(column * 0.5f, 0f);
                var anchorMax = new Vector2(column * 0.5f + 0.5f, 1f);
                var offsetMin = new Vector2(column == 0 ? 0f : StatsColumnGap / 2f, 0f);
                var offsetMax = new Vector2(column == 0 ? -StatsColumnGap / 2f : 0f, 0f);

                grid.Names[column] = AddText("Names", gridObject.transform, TextAlignmentOptions.TopLeft);
                // Names and values share the same rect and are kept apart only by their left and
                // right alignment.
                grid.Values[column] = AddText("Values", gridObject.transform, TextAlignmentOptions.TopRight);
                foreach (var text in new[] { grid.Names[column], grid.Values[column] })
                {
                    var rect = text.rectTransform;
                    rect.anchorMin = anchorMin;
                    rect.anchorMax = anchorMax;
                    rect.offsetMin = offsetMin;
                    rect.offsetMax = offsetMax;
                    text.fontSize = StatsFontSize;
                }
                grid.Names[column].color = Palette.HeaderText;
                grid.Values[column].color = Palette.Text;
                grid.Values[column].fontStyle = FontStyles.Bold;
            }

            var height = title.gameObject.AddComponent<LayoutElement>();
            height.layoutPriority = StatsLayoutPriority;
            grid.Height = height;
            grid.RowPitch = StatsRowPitch;
            grid.Around = 25.882353f;
            recorder.Add(gridObject);
            // The LayoutElement sits on the title node, not under the grid, so it is registered on
            // its own.
            recorder.Add(height);
        }

        /// <summary>
        /// Creates a stretched TextMeshPro child with no wrapping, overflow allowed and no
        /// raycasts. It uses the game's default language font when one is set, and otherwise the
        /// component's own default.
        /// </summary>
        static TMP_Text AddText(string name, Transform parent, TextAlignmentOptions alignment)
        {
            var textObject = UiFactory.NewObject(name, parent).gameObject;
            UiFactory.Stretch((RectTransform)textObject.transform);
            var tmpObject = textObject.AddComponent<TextMeshProUGUI>();
            var font = HGTextMeshProUGUI.defaultLanguageFont;
            if (font)
            {
                tmpObject.font = font;
                tmpObject.fontSharedMaterial = font.material;
            }
            tmpObject.alignment = alignment;
            tmpObject.enableWordWrapping = false;
            tmpObject.overflowMode = TextOverflowModes.Overflow;
            tmpObject.raycastTarget = false;
            return tmpObject;
        }

        /// <summary>
        /// Adds a strip the panel's width and HeaderHeight tall at the top edge. As the first
        /// sibling it is drawn before the panel's other children.
        /// </summary>
        void AddHeaderStrip(Transform panel)
        {
            var stripObject = new GameObject(HeaderStripName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(LayoutIgnorer));
            // A new GameObject starts on the default layer, so it takes the panel's layer.
            stripObject.layer = panel.gameObject.layer;
            var strip = (RectTransform)stripObject.transform;
            strip.SetParent(panel, false);
            strip.SetAsFirstSibling();
            strip.anchorMin = new Vector2(0f, 1f);
            strip.anchorMax = new Vector2(1f, 1f);
            strip.pivot = new Vector2(0.5f, 1f);
            strip.anchoredPosition = Vector2.zero;
            strip.sizeDelta = new Vector2(0f, HeaderHeight);
            var image = stripObject.GetComponent<Image>();
            image.color = Palette.HeaderStrip;
            image.raycastTarget = false;
            recorder.Add(stripObject);
        }

        /// <summary>
        /// Walks the hierarchy again instead of reusing the staged list, so it reports the current
        /// state even when nothing was styled.
        /// </summary>
        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  restyled panel values: {recorder.Count}");
            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/UpperRightCluster");
            if (!cluster)
                return;

            foreach (var bar in cluster.GetComponentsInChildren<Transform>(true))
            {
                if (bar.name != RightInfoBarName)
                    continue;

                foreach (Transform child in bar)
                {
                    var image = child.GetComponent<Image>();
                    string look;
                    if (image)
                    {
                        var state = image.enabled ? "on" : "off";
                        var sprite = image.sprite ? image.sprite.name : "none";
                        look = $"image {state} sprite={sprite} color={image.color}";
                    }
                    else
                        look = "no image";

                    // Marks children that carry a header strip, whether added here or copied.
                    var stripNote = child.Find(HeaderStripName) ? " +header strip" : "";
                    output.AppendLine($"  {bar.name}/{child.name} active={child.gameObject.activeInHierarchy} {look}" + stripNote);
                }
            }
        }
    }
}
