/*
 * Restyles the run scoreboard into flat, compact panels. It fills the board, inspect and sidecar
 * panels with flat colours, hides the header group, attaches an items board to the strip container
 * and rebuilds each player row at a fixed height. Every value it changes and every object it adds
 * goes through one StyleRecorder, so Restore can hand the recorder's restore to ScoreboardInspect
 * and reset its own bookkeeping. Apply walks every ScoreboardController under the root. Rows that
 * lack their background or layout group are counted, and Update keeps calling Apply each frame
 * until those rows style or reach the retry cap. After styling, ScoreboardPlacement,
 * ScoreboardInspect, the items board and the per-row ScoreboardRow and ScoreboardTab components
 * carry the ongoing behaviour, and the items board shares the set of styled rows.
 */
using System.Collections.Generic;
using System.Text;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SevenUI
{
    // The score pane flat and compact. One panel replaces the stock
    // border, each survivor's row is a single compact row, and the items
    // sit together in one grid underneath.
    internal sealed class ScoreboardStyler : IStyler
    {
        /// <summary>
        /// Used twice: as the panel image that gets the flat fill, and as the strip container that
        /// receives the items board.
        /// </summary>
        public const string BoardPath = "Container/StripContainer";
        private const string HeadersPath = "Container/HeaderGroup";
        // The inspect and sidecar panels, and the item visual in each.
        private const string InspectPanelPath = "Container/InspectPanel/InspectPanelArea/InspectionPanel";
        private const string InspectVisualPath = "Container/InspectPanel/InspectPanelArea/InspectionPanel/HorizontalBox/InspectIconContainer/InspectVisualBackground";
        private const string SidecarPanelPath = "InspectSidecar/SidecarItemBackground";
        private const string SidecarVisualPath = "InspectSidecar/SidecarItemBackground/HorizontalBox/SidecarIconContainer/SidecarVisualBackground";
        public const string RowBackgroundName = "LongBackground";
        private const string ClassName = "ClassBackground";
        private const string PortraitPictureName = "ClassIcon";
        private const string PortraitSquareName = "SevenUIPortraitSquare";
        private const string NameObjectName = "NameObject";
        private const string MoneyName = "TotalTextContainer";
        private const string KeyItemName = "KeyItemBackground";
        private const string EquipmentName = "EquipmentBackground";
        private const string PlayersName = "PlayersBackground";
        public const string DividerName = "SevenUIRowDivider";
        private const string RowTextsName = "SevenUIRowTexts";
        public const string RowTextsPath = "LongBackground/NameObject/SevenUIRowTexts";
        private const string OutlineName = "SevenUIEquipmentOutline";
        /// <summary>
        /// Thickness given to the row divider, set through its bottom offset.
        /// </summary>
        private const float Canvas = 1.0235415f;
        public const float RowHeight = 94.16582f;
        public const int RowPaddingX = 20;
        public const int RowPaddingY = 16;
        // The gap between row columns, the name block spacing and the slot
        // size the rows keep.
        private const float RowColumnGap = 16.376663f;
        private const float NameGap = 12.282497f;
        public const float SlotSize = 53.224155f;
        private const float NameWidth = 180.1433f;
        private const float NameFontSize = 19.447289f;
        private const float SurvivorFontSize = 14.32958f;
        private const float CountsFontSize = 13.306039f;
        private const float LineGap = 3.0706244f;
        /// <summary>
        /// A multiplier on font size, not a height: each text line gets its font size × 1.2 of
        /// vertical space.
        /// </summary>
        private const float LineHeight = 1.2f;
        /// <summary>
        /// Matches the three stacked name lines exactly: 23.3367 + 3.0706 + 17.1955 + 3.0706 +
        /// 15.9672 = 62.6407, traced in Line and StyleName.
        /// </summary>
        public const float NameBlockHeight = 62.64074f;
        private const float MoneyFontSize = 20.470829f;
        private const float MoneyLineHeight = 24.564997f;
        /// <summary>
        /// Negative, so it moves the left edge of the name text and the added text block about 4.09
        /// units past the name object's own edge.
        /// </summary>
        private const float NameInset = -4.094166f;
        public const float AlliesLineHeight = 26.612078f;
        public const float AlliesLineGap = 6.1412487f;
        public const float AlliesRowHeight = 127.394066f;
        public const float RowItemsLeft = 425.32245f;
        private const float RowNameLeft = 89.600815f;
        /// <summary>
        /// Divisor paired with the 44-unit icon size in FitItems, scaling the icon step by 44 / 40
        /// = 1.1.
        /// </summary>
        private const float ItemSlotSize = 40f;
        private const float ItemGap = 4f;
        /// <summary>
        /// Written to the inventory display's maxHeight as a value large enough to act as no height
        /// cap.
        /// </summary>
        private const float UnboundedHeight = 100000f;
        private const string ContainerName = "Container";
        /// <summary>
        /// Outline thickness handed to PixelOutline.Add for the equipment slot.
        /// </summary>
        private const float OutlineEdge = 2.047083f;
        // Rows that never finish building stop being retried after this
        // many tries.
        private const int MaxStyleAttempts = 60;
        private readonly HUD hud;
        private readonly Transform root;
        /// <summary>
        /// Created once a board with a rows layout group is found; a new one is built only when the
        /// previous one reports it is no longer Alive.
        /// </summary>
        private ScoreboardPlacement placement;
        /// <summary>
        /// Handed to every ScoreboardTab, so StyleBoard adds it before the row loop runs.
        /// </summary>
        private ScoreboardItemsBoard itemsBoard;
        private readonly ScoreboardInspect inspect;
        /// <summary>
        /// Shared with ScoreboardInspect and the items board so every change lands in one place for
        /// Restore.
        /// </summary>
        private readonly StyleRecorder recorder = new StyleRecorder();
        /// <summary>
        /// Scratch lists filled by GetComponentsInChildren and cleared after each pass so they keep
        /// no references between frames.
        /// </summary>
        private readonly List<ScoreboardController> boards = new List<ScoreboardController>();
        private readonly List<ScoreboardStrip> rows = new List<ScoreboardStrip>();
        /// <summary>
        /// Rows already restyled; passed into the items board's Init and pruned of destroyed rows
        /// in Update.
        /// </summary>
        private readonly HashSet<ScoreboardStrip> styled = new HashSet<ScoreboardStrip>();
        public static readonly Color CanvasBoard = new Color(0.039f, 0.043f, 0.054f, 1f);
        /// <summary>
        /// Failed tries per row still waiting to style; while it is non-empty, Update calls Apply
        /// every frame.
        /// </summary>
        private readonly Dictionary<ScoreboardStrip, int> attempts = new Dictionary<ScoreboardStrip, int>();
        /// <summary>
        /// Rows that reached MaxStyleAttempts; they are ignored until Restore clears the set.
        /// </summary>
        private readonly HashSet<ScoreboardStrip> skipped = new HashSet<ScoreboardStrip>();

        public ScoreboardStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
            inspect = new ScoreboardInspect(recorder, hud);
        }

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        /// <summary>
        /// The true argument includes inactive boards, so a hidden scoreboard is styled too. Each
        /// pass only touches rows that are neither styled nor skipped.
        /// </summary>
        public void Apply()
        {
            root.GetComponentsInChildren(true, boards);
            for (int i = 0; i < boards.Count; i++)
            {
                StyleBoard(boards[i].transform);
            }
            boards.Clear();
        }

        public void Restore()
        {
            // The items board is only disabled here; the recorded values are put back through
            // inspect.Restore, which receives recorder.Restore as its callback.
            if (itemsBoard) itemsBoard.enabled = false;
            inspect.Restore(recorder.Restore);
            // Clearing these sets makes the next Apply treat every row as new, and dropping
            // placement makes the next board build a fresh one.
            styled.Clear();
            attempts.Clear();
            skipped.Clear();
            placement = null;
            itemsBoard = null;
        }

        public void Update()
        {
            // Keeps the panel placed according to the beside-run-info option.
            if (placement != null && placement.Alive)
            {
                placement.Update(SevenUIPlugin.Settings.ScoreboardBesideRunInfo.Value);
            }
            inspect.Update(itemsBoard ? itemsBoard.Grids : null);
            // The !row test is Unity's destroyed-object check, so rows destroyed since the last
            // frame drop out of both sets.
            styled.RemoveWhere(row => !row);
            skipped.RemoveWhere(row => !row);
            if (attempts.Count > 0)
            {
                // Iterates a copy of the keys because removing from the dictionary while
                // enumerating it would throw.
                foreach (ScoreboardStrip row in new List<ScoreboardStrip>(attempts.Keys))
                {
                    if (!row) attempts.Remove(row);
                }
                // Any row still pending triggers a full Apply, which is how unbuilt rows get one
                // retry per frame.
                if (attempts.Count > 0) Apply();
            }
        }

        private void StyleBoard(Transform board)
        {
            // Each Fill is skipped when its path or Image is missing, so a board without inspect
            // or sidecar parts still styles.
            Fill(Find<Image>(board, BoardPath), Palette.ScoreboardPanel);
            Fill(Find<Image>(board, InspectPanelPath), Palette.ScoreboardPanel);
            Fill(Find<Image>(board, InspectVisualPath), Palette.ItemSlot);
            Fill(Find<Image>(board, SidecarPanelPath), Palette.ScoreboardPanel);
            Fill(Find<Image>(board, SidecarVisualPath), Palette.ItemSlot);
            // Without the rows layout group no placement is made on this pass, and a later pass
            // tries again.
            VerticalLayoutGroup rowsGroup = Find<VerticalLayoutGroup>(board, ContainerName);
            if (placement == null || !placement.Alive)
            {
                if (rowsGroup)
                {
                    placement = new ScoreboardPlacement((RectTransform)board, rowsGroup, root, recorder);
                }
            }

            inspect.Style(board, InspectPanelPath, rowsGroup);

            Transform headers = board.Find(HeadersPath);
            RectTransform strips = board.Find(BoardPath) as RectTransform;
            // The activeSelf test keeps the headers from being recorded again once they are
            // already hidden.
            if (headers && headers.gameObject.activeSelf)
            {
                recorder.SetActive(headers.gameObject, false);
            }
            // The component check makes this run once per strip container rather than on every
            // Apply.
            if (strips && !strips.GetComponent<ScoreboardItemsBoard>())
            {
                // The items grid goes on the strip container.
                AddItemsBoard(board, strips, headers);
            }

            board.GetComponentsInChildren(true, rows);
            for (int i = 0; i < rows.Count; i++)
            {
                ScoreboardStrip row = rows[i];
                if (styled.Contains(row)) continue;
                if (skipped.Contains(row)) continue;
                if (StyleRow(row))
                {
                    styled.Add(row);
                    attempts.Remove(row);
                    continue;
                }
                // The row isn't built yet: retry it on later frames up to the cap.
                attempts.TryGetValue(row, out int tried);
                // Example: a row that fails its 60th try is moved from attempts to skipped and is
                // not tried again until Restore.
                if (++tried >= MaxStyleAttempts)
                {
                    attempts.Remove(row);
                    skipped.Add(row);
                }
                else
                {
                    attempts[row] = tried;
                }
            }
            rows.Clear();
        }

        // The items grid under the tabs.
        private void AddItemsBoard(Transform board, RectTransform strips, Transform headers)
        {
            recorder.RecordRect(strips);
            itemsBoard = strips.gameObject.AddComponent<ScoreboardItemsBoard>();
            recorder.Add(itemsBoard);
            TMP_Text labelTemplate = headers ? headers.GetComponentInChildren<TMP_Text>(true) : null;
            itemsBoard.Init(recorder, styled, hud, (RectTransform)board, labelTemplate);
        }

        /// <summary>
        /// Returns false and changes nothing when the row's LongBackground lacks an Image or a
        /// HorizontalLayoutGroup. Otherwise it records and rewrites the row's height, column
        /// layout, slots, money, name block and divider, and returns true so the caller marks the
        /// row styled.
        /// </summary>
        private bool StyleRow(ScoreboardStrip row)
        {
            Transform bg = row.transform.Find(RowBackgroundName);
            Image background = bg ? bg.GetComponent<Image>() : null;
            HorizontalLayoutGroup columns = bg ? bg.GetComponent<HorizontalLayoutGroup>() : null;
            if (!background || !columns)
            {
                // Not a full row yet: no backdrop or no layout group.
                return false;
            }
            Fill(background, Color.clear);
            recorder.Disable(row.GetComponent<RawImage>());

            // The fixed height holds with or without an equipment icon showing.
            float rowHeight = RowHeight;
            // The LayoutElement and the rect both get the same height, because the parent vertical
            // group reads the element while the rect sets the row's own size.
            LayoutElement rowElement = row.GetComponent<LayoutElement>();
            if (rowElement)
            {
                recorder.Record(rowElement);
                rowElement.minHeight = rowHeight;
                rowElement.preferredHeight = rowHeight;
            }
            // The row is the VerticalLayoutGroup's child, so it owns its own height.
            RectTransform rowRect = (RectTransform)row.transform;
            recorder.RecordRect(rowRect);
            rowRect.sizeDelta = new Vector2(rowRect.sizeDelta.x, rowHeight);
            recorder.Record(columns);
            bool expandWidth = columns.childForceExpandWidth;
            bool expandHeight = columns.childForceExpandHeight;
            TextAnchor alignment = columns.childAlignment;
            // The three layout flags are captured before they change and written back on restore,
            // skipping the write if the group has since been destroyed.
            recorder.OnRestore(() =>
            {
                if (!columns) return;
                columns.childForceExpandWidth = expandWidth;
                columns.childForceExpandHeight = expandHeight;
                columns.childAlignment = alignment;
            });
            // 20 units of padding left and right and 16 top and bottom, with about 16.38 between
            // columns.
            columns.padding = new RectOffset(RowPaddingX, RowPaddingX, RowPaddingY, RowPaddingY);
            columns.spacing = RowColumnGap;
            // Slots stack at the top the way names already do, and neither
            // column stretches.
            columns.childForceExpandWidth = false;
            columns.childForceExpandHeight = false;
            columns.childAlignment = TextAnchor.UpperLeft;

            // The portrait and both slots get the same 53.22-unit square so the columns line up
            // across rows.
            CenterPortrait(bg.Find(ClassName), SlotSize);
            Transform keySlot = bg.Find(KeyItemName);
            Slot(keySlot, Palette.Trough);
            Transform equipmentSlot = bg.Find(EquipmentName);
            Slot(equipmentSlot, Palette.Trough);
            // The outline child's name marks it as present, so restyling never stacks a second
            // outline.
            if (equipmentSlot && !equipmentSlot.Find(OutlineName)) AddEquipmentOutline(equipmentSlot);
            if (row.itemInventoryDisplay)
            {
                FitItems(row.itemInventoryDisplay);
                // Taken out of layout so its width can't stretch the row.
                TakeOutOfLayout(row.itemInventoryDisplay.transform);
            }
            Transform playersBackground = bg.Find(PlayersName);
            // The LayoutIgnorer is added only once and registered with the recorder, keeping the
            // players background out of the column layout.
            if (playersBackground && !playersBackground.GetComponent<LayoutIgnorer>())
            {
                recorder.Add(playersBackground.gameObject.AddComponent<LayoutIgnorer>());
            }
            Image inventoryBacking = row.itemInventoryDisplay ? row.itemInventoryDisplay.GetComponent<Image>() : null;
            // Both the inventory backing and the focus highlight switch to the sliced outline
            // sprite; their colours are left unchanged.
            Outline(inventoryBacking);
            Outline(row.nameFocusHighlight);

            Transform moneyBackground = bg.Find(MoneyName);
            if (moneyBackground)
            {
                TakeOutOfLayout(moneyBackground);
                // Once out of layout, the money container is placed by StatsSection.TopLeft using
                // the name column's left edge, the row's top padding, the name width and one money
                // line of height.
                StatsSection.TopLeft((RectTransform)moneyBackground, RowNameLeft, RowPaddingY, NameWidth, MoneyLineHeight);
            }
            if (row.moneyText)
            {
                recorder.Record(row.moneyText);
                recorder.RecordRect(row.moneyText.rectTransform);
                RectTransform money = row.moneyText.rectTransform;
                // Anchored across the top and pivoted at the top-right, the text spans its
                // container's width at its top edge and is one money line tall.
                money.anchorMin = new Vector2(0f, 1f);
                money.anchorMax = Vector2.one;
                money.pivot = Vector2.one;
                money.anchoredPosition = Vector2.zero;
                money.sizeDelta = new Vector2(0f, MoneyLineHeight);
                row.moneyText.fontSize = MoneyFontSize;
                row.moneyText.fontStyle |= FontStyles.Bold;
                row.moneyText.color = Palette.Money;
                row.moneyText.alignment = TextAlignmentOptions.TopRight;
            }
            if (row.itemCountText)
            {
                recorder.Record(row.itemCountText);
                // Alpha 0 hides the item count while leaving its object active and in place.
                row.itemCountText.alpha = 0f;
            }

            Transform nameObject = bg.Find(NameObjectName);
            LayoutElement nameElement = nameObject ? nameObject.GetComponent<LayoutElement>() : null;
            Size(nameElement, NameWidth, NameBlockHeight);
            // An existing SevenUIRowTexts child marks a name block that is already built, so
            // StyleName runs once per name object.
            if (nameObject && row.nameLabel && !nameObject.Find(RowTextsName))
            {
                StyleName(row, nameObject, background, inventoryBacking, NameInset);
            }

            if (!bg.Find(DividerName))
            {
                AddDivider(bg);
            }

            // Hovering the row shows its items in the grid.
            ScoreboardTab tab = row.gameObject.AddComponent<ScoreboardTab>();
            tab.Board = itemsBoard;
            tab.Strip = row;
            recorder.Add(tab);
            return true;
        }

        // Pull a part out of its parent's layout so its rect can be placed
        // directly. Safe to call again on the same part.
        private void TakeOutOfLayout(Transform part)
        {
            // Parts without a LayoutElement are left alone. The rect is recorded on every call,
            // but the ignoreLayout restore is registered only while the flag is still false.
            LayoutElement element = part ? part.GetComponent<LayoutElement>() : null;
            if (!element) return;
            recorder.RecordRect((RectTransform)part);
            if (element.ignoreLayout) return;
            recorder.OnRestore(() => { if (element) element.ignoreLayout = false; });
            element.ignoreLayout = true;
        }

        // The name block: the player name on top, then survivor and counts
        // lines, kept up to date by ScoreboardRow.
        private void StyleName(ScoreboardStrip row, Transform nameObject, Image background, Image items, float inset)
        {
            TMP_Text nameText = row.nameLabel;
            recorder.Record(nameText);
            recorder.RecordRect(nameText.rectTransform);
            nameText.fontSize = NameFontSize;
            nameText.fontStyle |= FontStyles.Bold;
            nameText.alignment = TextAlignmentOptions.TopLeft;
            // y is the next line's top edge measured down from the block's top, and each Line call
            // lowers it by that line's height plus LineGap.
            float y = 0f;
            Line(nameText.rectTransform, ref y, NameFontSize);

            GameObject block = UiFactory.NewObject(RowTextsName, nameObject).gameObject;
            UiFactory.Stretch((RectTransform)block.transform);
            ((RectTransform)block.transform).offsetMin = new Vector2(inset, 0f);
            Vector2 nameOffset = nameText.rectTransform.offsetMin;
            nameText.rectTransform.offsetMin = new Vector2(inset, nameOffset.y);
            TMP_Text survivorText = AddText("Survivor", block.transform, nameText, SurvivorFontSize, Palette.HeaderText);
            Line(survivorText.rectTransform, ref y, SurvivorFontSize);

            TMP_Text countsText = AddText("Counts", block.transform, nameText, CountsFontSize, Palette.HeaderText);
            Line(countsText.rectTransform, ref y, CountsFontSize);

            // ScoreboardRow receives the row's own background, money text and focus images, not
            // copies, alongside the two new texts.
            ScoreboardRow display = block.AddComponent<ScoreboardRow>();
            display.Strip = row;
            display.Hud = hud;
            display.Background = background;
            display.Name = nameText;
            display.Money = row.moneyText;
            display.Survivor = survivorText;
            display.Counts = countsText;
            display.FocusOutlines = new[] { row.nameFocusHighlight, items };
            // Each outline's current enabled state is passed through the recorder and left
            // unchanged for now.
            foreach (Image focus in display.FocusOutlines)
            {
                if (focus) recorder.SetEnabled(focus, focus.enabled);
            }
            // The block is registered as one added object, and it holds both new texts and the
            // ScoreboardRow.
            recorder.Add(block);
        }

        // A text line pinned to the top of a row: its own rect, top to bottom
        // in order, so the block stacks without a layout group.
        private static void Line(RectTransform rect, ref float y, float size)
        {
            // Example: the name at 19.45 spans 0 to −23.34 and leaves y at −26.41, the survivor
            // line then spans −26.41 to −43.60, and the counts line ends at −62.64.
            float height = size * LineHeight;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 1f);
            // Offsets are measured from the top edge, so y and y − height are zero or negative.
            rect.offsetMin = new Vector2(0f, y - height);
            rect.offsetMax = new Vector2(0f, y);
            y -= height + LineGap;
        }

        // A text line cloned off an existing one so it takes the game's font.
        private static TMP_Text AddText(string name, Transform parent, TMP_Text like, float size, Color color)
        {
            TextMeshProUGUI text = UiFactory.NewObject(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            text.font = like.font;
            text.fontSharedMaterial = like.fontSharedMaterial;
            HudFontSwapper.StartInGameFont(text);
            text.fontSize = size;
            text.color = color;
            text.alignment = TextAlignmentOptions.TopLeft;
            // No wrapping plus ellipsis overflow keeps each line to one row of its fixed height,
            // and turning off raycastTarget keeps the text from catching pointer events.
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.raycastTarget = false;
            return text;
        }

        // Sets the inventory display's icon step and width for the fixed
        // row, putting the originals back on restore.
        private void FitItems(ItemInventoryDisplay display)
        {
            RectTransform prefab = display.itemIconPrefab
                ? display.itemIconPrefab.transform as RectTransform : null;
            float prefabWidth = prefab ? prefab.rect.width : 0f;
            // A missing prefab or a zero width leaves the display untouched and registers no
            // restore.
            if (prefabWidth <= 0f) return;
            float stepWidth = display.itemIconPrefabWidth;
            float maxWidth = display.maxIconWidth;
            float maxHeight = display.maxHeight;
            Vector2 pivot = prefab.pivot;
            // The originals are captured before any change. On restore, the icon pivots are set
            // back to the prefab's pivot and the display is updated and laid out again.
            recorder.OnRestore(() =>
            {
                if (!display) return;
                display.itemIconPrefabWidth = stepWidth;
                display.maxIconWidth = maxWidth;
                display.maxHeight = maxHeight;
                foreach (ItemIcon icon in display.itemIcons)
                {
                    if (icon && icon.rectTransform) icon.rectTransform.pivot = pivot;
                }
                display.UpdateDisplay();
                display.LayoutAllIcons();
            });
            float iconSize = 44f;
            // Example: a prefab 60 units wide gives a step of round(60 × 44 / 40) = 66.
            display.itemIconPrefabWidth = Mathf.Round(prefabWidth * iconSize / ItemSlotSize);
            display.maxIconWidth = iconSize;
            display.maxHeight = UnboundedHeight;
            display.UpdateDisplay();
        }

        // The class portrait at slot size over a dark square, both lowered
        // to sit centered in the name block's height.
        private void CenterPortrait(Transform portrait, float size)
        {
            if (!portrait) return;
            Image backing = portrait.GetComponent<Image>();
            Fill(backing, Color.clear);
            Size(portrait.GetComponent<LayoutElement>(), size, size);
            // Fill and Size run on every call, but the plate and the picture shift happen only
            // once, so the picture is never lowered twice.
            if (portrait.Find(PortraitSquareName)) return;

            // (62.64074 − 53.224155) / 2 ≈ 4.708, the drop that centres a slot-sized portrait in
            // the name block's height.
            float portraitDrop = (NameBlockHeight - size) / 2f;
            GameObject plate = UiFactory.NewObject(PortraitSquareName, portrait).gameObject;
            // As the first sibling the plate draws before, and so behind, the class picture.
            plate.transform.SetAsFirstSibling();
            RectTransform plateRect = (RectTransform)plate.transform;
            UiFactory.Stretch(plateRect);
            // Moving both offsets by the same amount shifts the stretched plate down without
            // resizing it.
            plateRect.offsetMin = new Vector2(0f, -portraitDrop);
            plateRect.offsetMax = new Vector2(0f, -portraitDrop);
            Graphic graphic = plate.AddComponent<Image>();
            graphic.color = Palette.Trough;
            graphic.raycastTarget = false;
            recorder.Add(plate);

            // The picture moves down with the plate.
            RectTransform picture = portrait.Find(PortraitPictureName) as RectTransform;
            if (picture)
            {
                recorder.RecordRect(picture);
                picture.offsetMin += new Vector2(0f, -portraitDrop);
                picture.offsetMax += new Vector2(0f, -portraitDrop);
            }
        }

        // One item slot: a flat fill at slot size.
        private void Slot(Transform slot, Color color)
        {
            if (!slot) return;
            Fill(slot.GetComponent<Image>(), color);
            Size(slot.GetComponent<LayoutElement>(), SlotSize, SlotSize);
        }

        private void Size(LayoutElement element, float width, float height)
        {
            // A missing element is skipped. Otherwise min and preferred are set to the same value
            // on both axes, after the element is recorded.
            if (!element) return;
            recorder.Record(element);
            element.minWidth = width;
            element.preferredWidth = width;
            element.minHeight = height;
            element.preferredHeight = height;
        }

        // The equipment slot carries a thin outline in the equipment colour.
        private void AddEquipmentOutline(Transform equipment)
        {
            PixelOutline outline = PixelOutline.Add(equipment, OutlineName, Palette.Equipment, OutlineEdge);
            // Enabled explicitly so the outline shows however PixelOutline.Add leaves it.
            outline.enabled = true;
            recorder.Add(outline.gameObject);
        }

        // A thin divider along the top of the row background, kept out of
        // its layout.
        private void AddDivider(Transform background)
        {
            GameObject divider = UiFactory.NewObject(DividerName, background).gameObject;
            divider.AddComponent<LayoutIgnorer>();
            RectTransform rect = (RectTransform)divider.transform;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = Vector2.one;
            // Anchored across the top edge, so it spans the full width and hangs about 1.02 units
            // down from the top.
            rect.offsetMin = new Vector2(0f, -Canvas);
            rect.offsetMax = Vector2.zero;
            Graphic graphic = divider.AddComponent<Image>();
            graphic.color = Palette.RowDivider;
            graphic.raycastTarget = false;
            recorder.Add(divider);
        }

        private void Fill(Image image, Color color)
        {
            // Removing the sprite and using the Simple type makes the image a flat colour
            // rectangle; with Color.clear it stays enabled but invisible.
            if (!image) return;
            recorder.Record(image);
            image.sprite = null;
            image.type = Image.Type.Simple;
            image.color = color;
        }

        // The flat outline sprite, sliced.
        private void Outline(Image image)
        {
            // Only the sprite and type change; the colour and enabled state are kept.
            if (!image) return;
            recorder.Record(image);
            image.sprite = FlatSprite.Outline;
            image.type = Image.Type.Sliced;
        }

        private static T Find<T>(Transform parent, string path) where T : Component
        {
            // Transform.Find resolves a slash-separated path relative to parent, so a missing step
            // or a missing component gives null.
            Transform direct = parent.Find(path);
            return direct ? direct.GetComponent<T>() : null;
        }

        public void Describe(StringBuilder output)
        {
            // The row count is the items board's Grids count, or 0 when there is no items board.
            output.AppendLine($"  restyled scoreboard values: {recorder.Count}, "
                + $"rows laid out {(itemsBoard ? itemsBoard.Grids.Count : 0)}");
        }
    }

    // Hovering a tab brings its items up in the grid underneath.
    internal sealed class ScoreboardTab : MonoBehaviour, IPointerEnterHandler
    {
        public ScoreboardItemsBoard Board;
        public ScoreboardStrip Strip;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Board is null when the row was styled without an items board, and then hovering does
            // nothing.
            if (Board) Board.Show(Strip);
        }
    }
}
