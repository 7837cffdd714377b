/*
 * Each frame, LateUpdate matches the board's item grids to the active, styled scoreboard strips
 * and picks one slot size for every row from a descending list. It then writes row heights and
 * places each row's item cell. When tabs are allowed, there is more than one row, and the fitting
 * slot is below SmallestRowsSlot, every row drops to its plain height and only the open row's
 * items are drawn, beside a tab shape. Init must run first, since LateUpdate does nothing until
 * the recorder is set; each object, component and padding change is registered with that recorder.
 * Hover reaches the board through BoardHoverRelay components when docked, or the event system's
 * tooltip provider when undocked. Point turns it into a highlighted item and a pane description,
 * and PlacePane then pads the rows' bottom to fit.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SevenUI
{
    // Lays out the item grids of the scoreboard rows, with an optional detail
    // pane docked beside them and tabs when the rows do not fit.
    internal sealed class ScoreboardItemsBoard : MonoBehaviour
    {
        public const string PaneColumnName = "SevenUIItemPaneColumn";
        public const string TabName = "SevenUIScoreboardTab";
        /// <summary>
        /// Used only as the width of the divider strip at the pane column's left edge.
        /// </summary>
        const float Canvas = 1.0235415f;
        /// <summary>
        /// Rounded to an int when added to the rows' right padding, so docking reserves 348 units
        /// of the rows' width.
        /// </summary>
        public const float PaneColumnWidth = 348.0041f;
        const float PaneInset = 16.376663f;
        public const float TabInset = 16f;
        /// <summary>
        /// Equal to the third entry of SlotSizes, so only the two smaller sizes can make the rows
        /// collapse into tabs.
        /// </summary>
        const float SmallestRowsSlot = 32.753326f;

        /// <summary>
        /// Candidate slot sizes from largest to smallest; SlotSize returns the first whose layout
        /// fits the height limit, else the last.
        /// </summary>
        static readonly float[] SlotSizes =
            { 40.941658f, 36.847492f, 32.753326f, 28.65916f, 24.564995f };

        /// <summary>
        /// One grid per gathered strip, in the strips' sibling order; Gather rebuilds it and reuses
        /// a strip's existing grid.
        /// </summary>
        readonly List<ScoreboardItemGrid> grids = new List<ScoreboardItemGrid>();
        /// <summary>
        /// Scratch list, filled and emptied within one Gather call.
        /// </summary>
        readonly List<ScoreboardItemGrid> previous = new List<ScoreboardItemGrid>();
        /// <summary>
        /// Scratch list of the strips Gather accepted this frame.
        /// </summary>
        readonly List<ScoreboardStrip> found = new List<ScoreboardStrip>();
        /// <summary>
        /// Height of a row without its items; becomes AlliesRowHeight while the allies line is
        /// shown.
        /// </summary>
        float plainRow = ScoreboardStyler.RowHeight;
        /// <summary>
        /// Forces a LayOut on the next LateUpdate; set on enable, tab selection, docking change and
        /// tab-setting change.
        /// </summary>
        bool stale = true;

        StyleRecorder recorder;
        HashSet<ScoreboardStrip> styled;
        HUD hud;
        RectTransform panel;
        TMP_Text style;
        RectTransform strips;
        VerticalLayoutGroup rowsGroup;
        RectOffset rowsPadding;
        int gamePaddingRight;
        RectTransform paneColumn;
        bool docked;
        /// <summary>
        /// Total height LayOut gives the rows, spacing included; PlacePane pads against it.
        /// </summary>
        float rowsHeight;
        bool collapsed;
        bool tabsAllowed;
        /// <summary>
        /// Nonzero only while collapsed: the open grid's item height plus 32.
        /// </summary>
        float itemsHeight;
        ScoreboardDetailPane pane;
        ScoreboardAllies allies;
        ScoreboardTabShape tab;
        /// <summary>
        /// Limit and width of the last LayOut; a change in either triggers a new one.
        /// </summary>
        float laidOutLimit;
        float laidOutWidth;
        /// <summary>
        /// The open tab's strip while collapsed; null lets ShownGrid fall back to the local
        /// player's row.
        /// </summary>
        ScoreboardStrip shown;

        // The loadout icon or item entry the cursor rests on.
        TooltipProvider seenProvider;
        /// <summary>
        /// Set by relays through Hover and Unhover; Point reads it only while docked.
        /// </summary>
        TooltipProvider hovered;

        /// <summary>
        /// Keyed by the game's provider; entries whose provider was destroyed are pruned in Relay.
        /// </summary>
        readonly Dictionary<TooltipProvider, BoardHoverRelay> relays =
            new Dictionary<TooltipProvider, BoardHoverRelay>();
        readonly List<TooltipProvider> gone = new List<TooltipProvider>();
        /// <summary>
        /// The docked state the relays were last set for, so flipping docking re-runs Relay.
        /// </summary>
        bool relaysDocked;

        /// <summary>
        /// Leaving an icon at time t keeps its highlight until t + 0.15 seconds unscaled.
        /// </summary>
        const float HoldSeconds = 0.15f;

        // The game's tooltip whose canvas is switched off while the pane describes the entry.
        TooltipController hiddenTooltip;

        public bool Collapsed => collapsed;
        public ScoreboardDetailPane Pane => pane;
        public ScoreboardAllies Allies => allies;
        public float PlainRowHeight => plainRow;
        public ScoreboardTabShape Tab => tab;

        public IReadOnlyList<ScoreboardItemGrid> Grids => grids;

        public ScoreboardStrip ShownStrip => shown;

        public ItemIndex Highlighted => highlighted;

        // The item the player points at, its highlight held briefly after the cursor leaves.
        GameObject seenSelection;
        /// <summary>
        /// Resolved from the provider only when the provider changes.
        /// </summary>
        ItemIcon pointed;
        ScoreboardStrip pointedLoadout;
        /// <summary>
        /// Tells a key-item hover from an equipment hover on pointedLoadout.
        /// </summary>
        bool pointedKeyItem;
        /// <summary>
        /// The icon the pane last described; cleared when the pane shows a loadout entry.
        /// </summary>
        ItemIcon described;
        /// <summary>
        /// Unscaled time until which the last highlight survives with nothing pointed at.
        /// </summary>
        float holdUntil;
        ItemIndex highlighted = ItemIndex.None;

        /// <summary>
        /// Builds the pane column, its divider, the detail pane, the allies line and the hidden tab
        /// holder, and reserves room for the pane in the rows' right padding when docked.
        /// </summary>
        public void Init(StyleRecorder recorder, HashSet<ScoreboardStrip> styled,
                         HUD hud, RectTransform panel, TMP_Text style)
        {
            this.recorder = recorder;
            this.styled = styled;
            this.hud = hud;
            this.panel = panel;
            this.style = style;
            strips = (RectTransform)transform;
            // On restore, every still-living provider a relay had switched off is switched back
            // on, and the relays are forgotten.
            recorder.OnRestore(() =>
            {
                foreach (TooltipProvider provider in relays.Keys)
                {
                    if (provider) provider.enabled = true;
                }
                relays.Clear();
            });

            rowsGroup = GetComponent<VerticalLayoutGroup>();
            // Without a rows group the game's padding is taken as all zeros.
            RectOffset original = rowsGroup ? rowsGroup.padding : new RectOffset();
            gamePaddingRight = original.right;
            docked = SevenUIPlugin.Settings.ScoreboardDetailPanel.Value;
            tabsAllowed = SevenUIPlugin.Settings.ScoreboardTabs.Value;
            // rowsPadding keeps the board's base padding; its bottom stays the game's, while
            // PlacePane writes extra bottom only onto the group.
            rowsPadding = new RectOffset(original.left, RowsPaddingRight(docked),
                                        original.top, original.bottom);
            if (rowsGroup)
            {
                recorder.Record(rowsGroup);
                // A fresh RectOffset is assigned, so later edits to rowsPadding reach the group
                // only when written explicitly.
                rowsGroup.padding = new RectOffset(rowsPadding.left, rowsPadding.right,
                                                  rowsPadding.top, rowsPadding.bottom);
            }

            // A child of the rows rather than the panel, so the scoreboard's own
            // header and footer frame the rows and the pane together.
            RectTransform column = UiFactory.NewObject(PaneColumnName, strips);
            recorder.Add(column.gameObject);
            column.gameObject.AddComponent<LayoutIgnorer>();
            paneColumn = column;
            column.gameObject.SetActive(docked);
            // Stretched vertically along the right edge with a top-right pivot, so sizeDelta.x is
            // the width and the height follows the rows.
            column.anchorMin = new Vector2(1f, 0f);
            column.anchorMax = Vector2.one;
            column.pivot = Vector2.one;
            column.anchoredPosition = Vector2.zero;
            // The column covers the rows group's right padding: the pane's width
            // plus the game's own padding.
            column.sizeDelta = new Vector2(PaneColumnWidth + original.right, 0f);
            RectTransform divider = UiFactory.NewObject("Divider", column);
            divider.gameObject.AddComponent<LayoutIgnorer>();
            Graphic dividerGraphic = divider.gameObject.AddComponent<Image>();
            dividerGraphic.color = Palette.RowDivider;
            dividerGraphic.raycastTarget = false;
            divider.anchorMin = Vector2.zero;
            divider.anchorMax = new Vector2(0f, 1f);
            divider.offsetMin = Vector2.zero;
            // Anchored to the column's left edge at full height and Canvas units wide.
            divider.offsetMax = new Vector2(Canvas, 0f);

            pane = new ScoreboardDetailPane(column, style, recorder);
            allies = new ScoreboardAllies(recorder, strips, style);

            RectTransform tabHolder = UiFactory.NewObject(TabName, strips);
            recorder.Add(tabHolder.gameObject);
            tabHolder.gameObject.AddComponent<LayoutIgnorer>();
            // As first sibling it is drawn before, and so behind, every row.
            tabHolder.SetAsFirstSibling();
            tabHolder.anchorMin = Vector2.zero;
            tabHolder.anchorMax = Vector2.one;
            // Stretched over the whole rows rect; LayOut shows it only when a tab is open.
            tabHolder.offsetMin = tabHolder.offsetMax = Vector2.zero;
            tab = tabHolder.gameObject.AddComponent<ScoreboardTabShape>();
            tab.raycastTarget = false;
            tabHolder.gameObject.SetActive(false);
        }

        void OnEnable()
        {
            // A reopened scoreboard starts with no tab chosen and nothing pointed at.
            shown = null;
            stale = true;
            seenProvider = null;
            hovered = null;
            pointed = null;
            pointedLoadout = null;
            described = null;
            highlighted = ItemIndex.None;
            // Pane and allies are null until Init has run.
            if (pane != null) pane.Hide();
            if (allies != null) allies.Close();
        }

        // The player selected a row's tab; from the next layout it shows
        // that row's items until another tab is selected.
        public void Show(ScoreboardStrip strip)
        {
            // Ignored unless collapsed; selecting the tab that is already open does not force a
            // new layout.
            if (!collapsed || !strip || strip == shown) return;
            shown = strip;
            stale = true;
        }

        /// <summary>
        /// The order matters: layout precedes each grid's Apply, Relay precedes Point so fresh
        /// relays can report hover, and Point precedes PlacePane so the pane's new height is padded
        /// for this frame.
        /// </summary>
        void LateUpdate()
        {
            if (recorder == null) return;
            ApplyDocking();
            bool tabPolicy = SevenUIPlugin.Settings.ScoreboardTabs.Value;
            if (tabPolicy != tabsAllowed) { tabsAllowed = tabPolicy; stale = true; }

            bool changed = Gather();
            foreach (ScoreboardItemGrid grid in grids)
            {
                if (grid.Refresh()) changed = true;
            }
            if (allies.Update(grids))
            {
                // A change of plain row height must re-lay every row, so it counts as a change.
                plainRow = allies.LineShown ? ScoreboardStyler.AlliesRowHeight : ScoreboardStyler.RowHeight;
                changed = true;
            }
            // Runs before the layout check so a keyboard move that opens another tab is laid out
            // this frame.
            if (collapsed) FollowSelection();

            float limit = AvailableHeight();
            float width = strips.rect.width;
            // Approximate comparison keeps float noise in the rect from re-laying the board every
            // frame.
            if (changed || stale || !Mathf.Approximately(limit, laidOutLimit)
                || !Mathf.Approximately(width, laidOutWidth))
            {
                stale = false;
                laidOutLimit = limit;
                laidOutWidth = width;
                LayOut(width, limit);
            }
            foreach (ScoreboardItemGrid grid in grids) grid.Apply();
            // Relays are rebuilt only when the grids changed or docking flipped since the last
            // build.
            if (changed || relaysDocked != docked) Relay();
            Point(changed);
            foreach (ScoreboardItemGrid grid in grids)
            {
                grid.Highlight(highlighted, !collapsed);
            }
            PlacePane();
            allies.Place();
        }

        int RowsPaddingRight(bool withPane)
        {
            // With a game padding of 10: 358 docked, 10 undocked.
            return gamePaddingRight + (withPane ? Mathf.RoundToInt(PaneColumnWidth) : 0);
        }

        // The rows and the pane share the panel's width; docking trades the
        // PaneColumnWidth between them.
        void ApplyDocking()
        {
            bool wanted = SevenUIPlugin.Settings.ScoreboardDetailPanel.Value;
            // The setting is polled each frame; nothing happens until it changes.
            if (wanted == docked) return;
            docked = wanted;

            rowsPadding.right = RowsPaddingRight(docked);
            if (rowsGroup)
                rowsGroup.padding = new RectOffset(rowsPadding.left, rowsPadding.right,
                                                  rowsPadding.top, rowsGroup.padding.bottom);
            if (paneColumn) paneColumn.gameObject.SetActive(docked);
            if (!docked)
            {
                pane.Hide();
                described = null;
                // Undocking turns the game's tooltip canvas back on, since the pane no longer
                // describes the entry.
                if (hiddenTooltip)
                {
                    Canvas canvas = hiddenTooltip.GetComponent<Canvas>();
                    if (canvas) canvas.enabled = true;
                }
            }
            hiddenTooltip = null;
            stale = true;
        }

        // The real rows, in order. True when they differ from the grids, which
        // each keep the assets they brought up per strip.
        bool Gather()
        {
            // Accepts only active children carrying a ScoreboardStrip with an item display that is
            // in the styled set, in sibling order.
            found.Clear();
            for (int i = 0; i < strips.childCount; i++)
            {
                Transform child = strips.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                ScoreboardStrip strip = child.GetComponent<ScoreboardStrip>();
                if (!strip || !strip.itemInventoryDisplay) continue;
                if (styled.Contains(strip)) found.Add(strip);
            }

            bool same = found.Count == grids.Count;
            // Order is compared too, so a reorder of the same strips also counts as a change.
            for (int i = 0; same && i < found.Count; i++) same = grids[i].Strip == found[i];
            if (same) return false;

            previous.Clear();
            previous.AddRange(grids);
            grids.Clear();
            foreach (ScoreboardStrip strip in found)
            {
                // A strip keeps its existing grid; grids of strips no longer found are dropped
                // from the list.
                ScoreboardItemGrid grid = previous.Find(each => each.Strip == strip)
                                          ?? new ScoreboardItemGrid(strip, recorder);
                grids.Add(grid);
            }
            previous.Clear();
            return true;
        }

        // The height the board's slot may occupy without running past the
        // panel's bottom edge.
        float AvailableHeight()
        {
            // Without a panel there is no limit, so the largest slot always fits.
            if (!panel) return float.PositiveInfinity;
            // The rows' top edge is taken into panel space; the limit is its distance to the
            // panel's bottom, e.g. 200 - (-300) = 500.
            Vector3 rowsTop = panel.InverseTransformPoint(
                strips.TransformPoint(new Vector3(0f, strips.rect.yMax, 0f)));
            return rowsTop.y - panel.rect.yMin;
        }

        // Sizes the slots shared across every row for the panel height and width.
        void LayOut(float width, float limit)
        {
            float innerWidth = width - rowsPadding.left - rowsPadding.right;
            // Expanded rows keep 20 units clear on the right, collapsed ones 32; both are at least
            // one full slot.
            float across = Mathf.Max(ScoreboardItemGrid.FullSlot, innerWidth - ScoreboardStyler.RowItemsLeft - 20f);
            float bareAcross = Mathf.Max(ScoreboardItemGrid.FullSlot, innerWidth - ScoreboardStyler.RowItemsLeft - 32f);
            float spacing = rowsGroup ? rowsGroup.spacing : 0f;
            // Expanded, the size is the largest candidate whose summed row heights fit; row
            // spacing is not counted.
            float size = SlotSize(candidate => ExpandedHeight(candidate, across), limit);

            // Rows collapse into tabs when they would need a slot smaller than
            // SmallestRowsSlot.
            bool wantCollapsed = tabsAllowed && grids.Count > 1 && size < SmallestRowsSlot;
            if (wantCollapsed != collapsed)
            {
                collapsed = wantCollapsed;
                // Switching mode forgets the chosen tab, so ShownGrid reopens the local player's
                // row.
                shown = null;
            }
            ScoreboardItemGrid open = collapsed ? ShownGrid() : null;
            if (open != null)
            {
                across = bareAcross;
                // Collapsed, the size is chosen again against the plain rows or the open row's
                // items, whichever is taller.
                size = SlotSize(candidate => CollapsedHeight(open, candidate, across), limit);
            }

            int openIndex = open != null ? grids.IndexOf(open) : -1;
            float rowStep = plainRow + spacing;
            // Starts with the gaps between rows, e.g. 4 rows with spacing 2 give 6.
            rowsHeight = Mathf.Max(0, grids.Count - 1) * spacing;
            itemsHeight = 0f;
            for (int i = 0; i < grids.Count; i++)
            {
                ScoreboardItemGrid grid = grids[i];
                bool full = !collapsed || grid == open;
                grid.SetLayout(size, across);
                float boardItemHeight = grid.HeightAt(size, across);
                float height = collapsed ? plainRow : RowHeight(grid, size, across);
                rowsHeight += height;
                SetRowHeight(grid.Strip, height);
                // The divider is hidden on the first row, and on the open row and the one just
                // below it.
                ShowDivider(grid, i > 0 && (openIndex < 0 || (i != openIndex && i != openIndex + 1)));
                if (grid.Row) grid.Row.InTab = grid == open;

                // While collapsed, every row's cell except the open one is hidden through its
                // CanvasGroup.
                ShowPart(grid.Cell, full);
                grid.FitBackground(collapsed ? ScoreboardStyler.RowItemsLeft : (float?)null);
                if (full)
                {
                    // Collapsed, the open row only records its item height here; expanded, each
                    // cell is placed inside its own row.
                    if (collapsed) itemsHeight = 32f + boardItemHeight;
                    else StatsSection.TopLeft(grid.Cell, ScoreboardStyler.RowItemsLeft, TabInset, across, boardItemHeight);
                }
            }

            // Expanded, or with no grids, there is no tab.
            if (open == null)
            {
                tab.gameObject.SetActive(false);
                return;
            }

            float top = rowsPadding.top;
            // Valid because every collapsed row is plainRow tall with spacing between.
            float tabTop = top + openIndex * rowStep;
            // The items run starts level with the tab but rises so it ends at the rows' bottom: 5
            // rows of 30 give 150; items 80, open index 4, tabTop 120, so runTop = min(120, 70) =
            // 70.
            float runTop = Mathf.Min(tabTop, top + Mathf.Max(rowsHeight, itemsHeight) - itemsHeight);
            // The shelf reaches at least to the bottom of the open row.
            float shelfBottom = Mathf.Max(runTop + itemsHeight, tabTop + plainRow);
            float shelfRight = rowsPadding.left + ScoreboardStyler.RowItemsLeft;
            // The open row's line width, at most across, centred within the shelf by the offset
            // below.
            float seatedWidth = Mathf.Clamp(open.LineWidth(size, across), 0f, across);
            StatsSection.TopLeft(open.Cell,
                ScoreboardStyler.RowItemsLeft + TabInset + (across - seatedWidth) / 2f,
                runTop - tabTop + TabInset,
                seatedWidth, itemsHeight - 32f);
            tab.gameObject.SetActive(true);
            // The tab sits at the row's left, the shelf runs to its right, and the last two values
            // bound the rows' vertical span.
            tab.Place(
                Rect.MinMaxRect(rowsPadding.left, tabTop, shelfRight, tabTop + plainRow),
                Rect.MinMaxRect(shelfRight, runTop, rowsPadding.left + innerWidth, shelfBottom),
                top, top + rowsHeight);
        }

        // The largest slot size whose height fits the limit, else the smallest.
        static float SlotSize(System.Func<float, float> height, float limit)
        {
            // With limit 300 and heights of 320 then 290, the second candidate, 36.847492, is
            // returned.
            foreach (float candidate in SlotSizes)
            {
                if (height(candidate) <= limit) return candidate;
            }
            // When nothing fits, the smallest size is used and the board may run past the limit.
            return SlotSizes[SlotSizes.Length - 1];
        }

        float ExpandedHeight(float size, float across)
        {
            float height = 0f;
            foreach (ScoreboardItemGrid grid in grids) height += RowHeight(grid, size, across);
            return height;
        }

        float CollapsedHeight(ScoreboardItemGrid open, float size, float across)
        {
            // Collapsed height is the stacked plain rows or 32 plus the open row's items,
            // whichever is larger.
            return Mathf.Max(grids.Count * plainRow, 32f + open.HeightAt(size, across));
        }

        static void ShowDivider(ScoreboardItemGrid grid, bool show)
        {
            // The divider is found by name under the row's background; without either, nothing
            // changes.
            Transform divider = grid.Background
                ? grid.Background.transform.Find(ScoreboardStyler.DividerName) : null;
            if (divider && divider.gameObject.activeSelf != show)
                divider.gameObject.SetActive(show);
        }

        float RowHeight(ScoreboardItemGrid grid, float size, float across)
        {
            // Each expanded row is at least plainRow tall, else 32 plus its items.
            return Mathf.Max(plainRow, 32f + grid.HeightAt(size, across));
        }

        static void SetRowHeight(ScoreboardStrip strip, float height)
        {
            LayoutElement element = strip.GetComponent<LayoutElement>();
            // Written only on a real change, so an unchanged layout is not dirtied each frame.
            if (element && !Mathf.Approximately(element.preferredHeight, height))
            {
                element.minHeight = height;
                element.preferredHeight = height;
            }
            RectTransform rect = (RectTransform)strip.transform;
            if (!Mathf.Approximately(rect.sizeDelta.y, height))
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }

        // The open tab: the one the scoreboard shows, else the local player's.
        ScoreboardItemGrid ShownGrid()
        {
            // The shown strip may be gone after a Gather; then the local player's row is opened
            // and remembered.
            foreach (ScoreboardItemGrid grid in grids)
            {
                if (grid.Strip == shown) return grid;
            }
            ScoreboardItemGrid own = OwnGrid();
            shown = own != null ? own.Strip : null;
            return own;
        }

        ScoreboardItemGrid OwnGrid()
        {
            CharacterMaster own = hud && hud.localUserViewer != null
                ? hud.localUserViewer.cachedMaster : null;
            foreach (ScoreboardItemGrid grid in grids)
            {
                // The local viewer's master picks its row; without a match the first row opens.
                if (own && grid.Strip.master == own) return grid;
            }
            return grids.Count > 0 ? grids[0] : null;
        }

        // A part shows, or steps aside, by CanvasGroup; a shown part without
        // one is left alone.
        void ShowPart(Transform part, bool show)
        {
            if (!part) return;
            CanvasGroup group = part.GetComponent<CanvasGroup>();
            if (!group)
            {
                // A CanvasGroup is added only to hide a part, and is registered with the recorder.
                if (show) return;
                group = part.gameObject.AddComponent<CanvasGroup>();
                recorder.Add(group);
            }
            group.alpha = show ? 1f : 0f;
            group.interactable = show;
            group.blocksRaycasts = show;
        }

        // The collapsed board shows whichever row the keyboard has selected.
        void FollowSelection()
        {
            MPEventSystem events = Events();
            GameObject selected = events ? events.currentSelectedGameObject : null;
            // Acts only on a change of selection, so a tab opened by a click is not overridden
            // each frame by an unchanged keyboard selection.
            if (selected == seenSelection) return;
            seenSelection = selected;
            if (!selected) return;
            foreach (ScoreboardItemGrid grid in grids)
            {
                // A selection inside a row's strip opens that row's tab.
                if (selected.transform.IsChildOf(grid.Strip.transform))
                {
                    Show(grid.Strip);
                    return;
                }
            }
        }

        void Point(bool changed)
        {
            MPEventSystem events = Events();
            // Docked, the hovered entry comes from the relays; undocked, from the
            // event system's tooltip provider.
            TooltipProvider provider = docked ? hovered : (events ? events.currentTooltipProvider : null);
            // Pointed state is resolved only when the provider changes, not every frame.
            if (provider != seenProvider)
            {
                seenProvider = provider;
                Resolve(provider);
            }

            if (pointed)
            {
                // The hold is renewed every frame something is pointed at.
                holdUntil = Time.unscaledTime + HoldSeconds;
                highlighted = pointed.itemIndex;
                if (!docked) return; // Undocked, the vanilla tooltip says it, at the cursor.
                // The pane is redrawn when the layout changed, the icon differs, or it is showing
                // another item.
                if (changed || pointed != described || pane.Item != pointed.itemIndex)
                {
                    described = pointed;
                    pane.Show(pointed, grids);
                }
                HideTooltip(events);
                return;
            }
            // Loadout entries are described only docked; their hover clears any item highlight.
            if (docked && pointedLoadout && DescribeLoadout(changed))
            {
                highlighted = ItemIndex.None;
                HideTooltip(events);
                return;
            }
            // Once the hold lapses, the highlight clears.
            if (Time.unscaledTime > holdUntil) highlighted = ItemIndex.None;
            // Stats refresh under a held selection too, at the game's own cadence.
            if (docked && changed && pane.Item != ItemIndex.None) Redescribe();
        }

        // Reads pointed state only from a provider that holds an item icon,
        // or is a row's loadout icon or key-item entry.
        void Resolve(TooltipProvider provider)
        {
            pointed = null;
            pointedLoadout = null;
            // Providers outside the rows, such as the pane's own, are ignored.
            if (!provider || !provider.transform.IsChildOf(strips)) return;
            pointed = provider.GetComponent<ItemIcon>();
            if (pointed) return;
            foreach (ScoreboardItemGrid grid in grids)
            {
                ScoreboardStrip strip = grid.Strip;
                if (strip.equipmentIcon && strip.equipmentIcon.tooltipProvider == provider)
                {
                    pointedLoadout = strip;
                    pointedKeyItem = false;
                    return;
                }
                if (strip.keyItemIcon && strip.keyItemIcon.tooltipProvider == provider)
                {
                    pointedLoadout = strip;
                    pointedKeyItem = true;
                    return;
                }
            }
        }

        // Describes the strip's active equipment, or key item, on the row's own
        // icon; false when there is nothing to describe.
        bool DescribeLoadout(bool changed)
        {
            Inventory inventory = pointedLoadout.master ? pointedLoadout.master.inventory : null;
            if (!inventory) return false;
            if (pointedKeyItem)
            {
                KeyItemDef key = inventory.keyItem;
                if (!key || !pointedLoadout.keyItemIcon) return false;
                // The key item is shown again only on change or when the pane shows another key.
                if (changed || pane.KeyItem != key.keyItemIndex)
                    pane.Show(key, pointedLoadout.keyItemIcon, grids);
            }
            else
            {
                EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex);
                if (!equipment || !pointedLoadout.equipmentIcon) return false;
                if (changed || pane.Equipment != equipment.equipmentIndex)
                    pane.Show(equipment, pointedLoadout.equipmentIcon, grids);
            }
            // Cleared so a later item hover redraws the pane even for the same icon.
            described = null;
            return true;
        }

        void Redescribe()
        {
            // The last described icon is kept if it still shows the pane's item; otherwise the
            // first grid holding that item supplies one.
            ItemIcon icon = described && described.itemIndex == pane.Item ? described : null;
            foreach (ScoreboardItemGrid grid in grids)
            {
                if (icon) break;
                icon = grid.Find(pane.Item);
            }
            if (icon)
            {
                described = icon;
                pane.Show(icon, grids);
            }
            else
            {
                // With the item found in no grid, the pane is hidden.
                described = null;
                pane.Hide();
            }
        }

        // While docked the pane describes the entry, so the game's tooltip
        // canvas is switched off.
        void HideTooltip(MPEventSystem events)
        {
            TooltipController tooltip = events ? events.currentTooltip : null;
            // Each tooltip is switched off once; it is remembered so undocking can switch it back
            // on.
            if (!tooltip || tooltip == hiddenTooltip) return;
            hiddenTooltip = tooltip;
            Canvas canvas = tooltip.GetComponent<Canvas>();
            if (canvas) canvas.enabled = false;
        }

        // Places the pane and pads the rows' bottom so the board is tall enough
        // for the pane or the open tab's items.
        void PlacePane()
        {
            float top = 0f;
            if (pane.Shown)
            {
                pane.Place(17.400204f, PaneInset, 314.22723f);
                // The pane needs its height plus PaneInset above and below.
                top = PaneInset * 2f + pane.Height;
            }
            // With the pane needing 400, padding 10 top and 10 bottom, no items run and rows 300
            // tall, deficit is 80 and bottom padding becomes 90.
            float deficit = Mathf.Max(top - rowsPadding.top - rowsPadding.bottom, itemsHeight)
                            - rowsHeight;
            int bottom = rowsPadding.bottom + Mathf.CeilToInt(Mathf.Max(0f, deficit));
            // Written only when the bottom differs, so the layout is not dirtied each frame.
            if (rowsGroup && rowsGroup.padding.bottom != bottom)
                rowsGroup.padding = new RectOffset(rowsPadding.left, rowsPadding.right,
                                                  rowsPadding.top, bottom);
        }

        public void Hover(TooltipProvider provider)
        {
            hovered = provider;
        }

        public void Unhover(TooltipProvider provider)
        {
            // Clears only if the same provider leaves, so entering a new icon before leaving the
            // old keeps the new one.
            if (hovered == provider) hovered = null;
        }

        // Each loadout icon and item entry gains a relay whose hover the board
        // heeds; docked, the original providers are off, undocked they are back on.
        void Relay()
        {
            relaysDocked = docked;
            gone.Clear();
            // Destroyed providers are collected first because the dictionary cannot change while
            // enumerated.
            foreach (TooltipProvider provider in relays.Keys)
            {
                if (!provider) gone.Add(provider);
            }
            foreach (TooltipProvider provider in gone) relays.Remove(provider);

            foreach (ScoreboardItemGrid grid in grids)
            {
                foreach (ItemIcon icon in grid.Display.itemIcons)
                {
                    if (icon) Relay(icon.tooltipProvider);
                }
                ScoreboardStrip strip = grid.Strip;
                if (strip.equipmentIcon) Relay(strip.equipmentIcon.tooltipProvider);
                if (strip.keyItemIcon) Relay(strip.keyItemIcon.tooltipProvider);
            }
            // Undocked, relays are off and stop reporting, so a stale hover is dropped.
            if (!docked) hovered = null;
        }

        void Relay(TooltipProvider provider)
        {
            if (!provider) return;
            // A new relay is added when none exists or the old one was destroyed.
            if (!relays.TryGetValue(provider, out BoardHoverRelay relay) || !relay)
            {
                relay = provider.gameObject.AddComponent<BoardHoverRelay>();
                relay.Board = this;
                relay.Provider = provider;
                recorder.Add(relay);
                relays[provider] = relay;
            }
            // Docked, the relay is on and the game's provider off; undocked, the reverse.
            if (relay.enabled != docked) relay.enabled = docked;
            if (provider.enabled == docked) provider.enabled = !docked;
        }

        MPEventSystem Events()
        {
            // Null without a HUD or its event system provider.
            if (!hud || !hud.eventSystemProvider) return null;
            return hud.eventSystemProvider.resolvedEventSystem;
        }
    }
}
