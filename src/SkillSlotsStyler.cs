/*
 * Restyles the HUD's bottom-right cluster of skill, equipment and key item slots, their key labels
 * and the extra button icons into flat panels, recording every change in a StyleRecorder so that
 * Restore can undo it. Apply finds the cluster and measures the skill row once. It then styles
 * each slot type in turn and creates helper objects (cooldown covers, corner stock counters, slot
 * fitters, the equipment deck, the special-skill count) only while none is alive, so it can run
 * again without stacking them. Update then drives those helpers each frame. SlotFitter places an
 * extra display beside one end of the skill row, copying the spacing between the row's last two
 * icons.
 */
using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// The four slots at the bottom right.
    /// </summary>
    internal sealed class SkillSlotsStyler : IStyler
    {
        /// <summary>
        /// Path under the cluster. It is passed to row.Apply on the first pass and searched again
        /// on every pass for key labels and the three button icons.
        /// </summary>
        private const string ExtraButtonsPath = "Scaler/ExtraButtonPanels";

        private const string ScoreboardIconPath = "InventoryCluster/SprintIcon"; // Stock names it wrong.
        private const string SprintIconPath = "SprintCluster/SprintIcon";
        private const string DescendIconPath = "SprintCluster/DescendIcon";

        /// <summary>
        /// Child of a slot's displayRoot that FlattenBackground flattens. For equipment, having it
        /// is also what marks a slot as the main one.
        /// </summary>
        private const string SlotBackgroundName = "BGPanel";

        /// <summary>
        /// Child of the key item's displayRoot, reused as the outline that ShowKeyItemOutline
        /// toggles.
        /// </summary>
        private const string KeyItemOutlineName = "IsReadyPanel";

        /// <summary>
        /// The cover that grows in front of a cooldown - see <see cref="AddCover"/>.
        /// </summary>
        private const string CoverName = "SevenUICooldownCover";

        /// <summary>
        /// Base sizes are passed to row.FontSize together with the text's transform, which returns
        /// the size actually applied.
        /// </summary>
        private const float CooldownFontSize = 30f;

        /// <summary>
        /// Also measures, through row.ScalerLength, how far FollowKeyItem shifts the extra buttons.
        /// </summary>
        public const float StockFontSize = 18f;

        public const float KeyFontSize = 12f;

        /// <summary>
        /// TMP characterSpacing applied to every key label.
        /// </summary>
        private const float KeyTracking = 8f;

        private readonly HUD hud;
        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        /// <summary>
        /// Kept apart from recorder so the deck alone can be undone when its setting is turned off,
        /// leaving the rest styled.
        /// </summary>
        private readonly StyleRecorder deckRecorder = new StyleRecorder();
        /// <summary>
        /// Scratch lists filled by GetComponentsInChildren and cleared after each pass, so no
        /// references are held between calls.
        /// </summary>
        private readonly List<SkillIcon> skills = new List<SkillIcon>();
        private readonly List<EquipmentIcon> equipment = new List<EquipmentIcon>();
        private readonly List<KeyItemIcon> keyItems = new List<KeyItemIcon>();
        private readonly List<InputBindingDisplayController> keys = new List<InputBindingDisplayController>();
        /// <summary>
        /// Measured once per styling; null before the first Apply and after Restore, which makes
        /// the next Apply measure again.
        /// </summary>
        private SkillRow row;
        private SlotFitter equipmentFit;
        private EquipmentIcon mainEquipment;
        private EquipmentIcon alternateEquipment;
        private EquipmentDeck deck;
        private SlotFitter keyItemFit;
        /// <summary>
        /// Corner stock counters, one per stock text; entries whose objects are gone are pruned in
        /// Update.
        /// </summary>
        private readonly List<CornerStock> stocks = new List<CornerStock>();

        /// <summary>
        /// Holder of the key item slot, its recorded starting position, and whether it is currently
        /// shifted left.
        /// </summary>
        private RectTransform extraButtons;
        private Vector2 extraButtonsPosition;
        private bool buttonsMoved;
        private KeyItemIcon keyItemSlot;
        private GameObject keyItemOutline;
        private DesperadoCount desperado;

        public SkillSlotsStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public void Apply()
        {
            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/BottomRightCluster");
            if (!cluster)
            {
                return;
            }

            // If Measure fails, nothing is styled this pass and the next Apply tries again.
            if (row == null)
            {
                row = SkillRow.Measure(hud, root);
                if (row == null)
                {
                    return;
                }

                row.Apply(hud, cluster.Find(ExtraButtonsPath), recorder);
            }

            // Runs on every pass, unlike row.Apply, which runs only when the row is first
            // measured.
            row.FollowDisplays(hud, recorder);

            cluster.GetComponentsInChildren(true, skills);
            foreach (SkillIcon skill in skills)
            {
                StyleSkill(skill);
            }

            // Must come before skills is cleared, because it searches that list for the Special
            // slot.
            AddDesperadoCount();

            skills.Clear();

            cluster.GetComponentsInChildren(true, equipment);
            foreach (EquipmentIcon slot in equipment)
            {
                StyleEquipment(slot);
            }

            equipment.Clear();

            // Runs after the equipment loop, which sets mainEquipment, alternateEquipment and
            // equipmentFit.
            AddDeck();

            var buttons = cluster.Find(ExtraButtonsPath);
            if (buttons)
            {
                StyleKeys(buttons);

                StyleIcon(buttons.Find(ScoreboardIconPath), FlatIcons.Scoreboard);
                StyleIcon(buttons.Find(SprintIconPath), FlatIcons.Sprint);
                StyleIcon(buttons.Find(DescendIconPath), FlatIcons.Descend);
            }

            TutorialPopups.Style(hud, row, recorder);

            cluster.GetComponentsInChildren(true, keyItems);
            foreach (KeyItemIcon slot in keyItems)
            {
                FlattenBackground(slot.displayRoot);
                StyleKeyItemOutline(slot);
                FitKeyItem(slot);
                MatchSkillKeys(slot.displayRoot);
            }

            keyItems.Clear();
        }

        /// <summary>
        /// Undoes the deck first and then everything else. It drops all helper references so that
        /// the next Apply rebuilds them.
        /// </summary>
        public void Restore()
        {
            deckRecorder.Restore();
            recorder.Restore();
            row = null;
            equipmentFit = null;
            mainEquipment = null;
            alternateEquipment = null;
            deck = null;
            keyItemFit = null;
            extraButtons = null;
            keyItemSlot = null;
            keyItemOutline = null;
            stocks.Clear();
            desperado = null;
        }

        /// <summary>
        /// Null when there is no fitter or when one of the fitter's transforms has been destroyed.
        /// </summary>
        public RectTransform EquipmentSlot => equipmentFit != null && equipmentFit.Alive ? equipmentFit.Display : null;

        public void Update()
        {
            equipmentFit?.Update();
            deck?.Update();
            desperado?.Update();

            // Drops counters whose text or slot is gone before updating the rest.
            stocks.RemoveAll(stock => !stock.Alive);
            foreach (var stock in stocks)
            {
                stock.Update();
            }

            FollowKeyItem();

            keyItemFit?.Update();
            ShowKeyItemOutline();
        }

        private void StyleSkill(SkillIcon skill)
        {
            Flatten(skill.GetComponent<Image>());

            // The lamp stock lights when the skill comes off cooldown.
            if (skill.isReadyPanelObject)
            {
                recorder.Disable(skill.isReadyPanelObject.GetComponent<Image>());
            }

            // The name check keeps repeated Apply calls from adding a second cover to the same
            // skill.
            if (skill.cooldownRemapPanel && skill.iconImage && !skill.transform.Find(CoverName))
            {
                AddCover(skill);
            }

            StyleNumbers(skill.cooldownText, skill.stockText);
            KeepInCorner(skill.stockText, (RectTransform)skill.transform);

            StyleKeys(skill.transform);
        }

        /// <summary>
        /// Keeps a live count. Otherwise it builds one for the first skill on the Special slot.
        /// With no such skill it stays null and is retried on the next Apply.
        /// </summary>
        private void AddDesperadoCount()
        {
            if (desperado != null && desperado.Alive)
            {
                return;
            }

            foreach (var skill in skills)
            {
                if (skill.targetSkillSlot == SkillSlot.Special)
                {
                    desperado = DesperadoCount.Create(hud, skill, row, recorder);
                    return;
                }
            }
        }

        private void StyleEquipment(EquipmentIcon slot)
        {
            FlattenBackground(slot.displayRoot);

            // The ready lamp becomes a sliced outline in the equipment colour.
            var lamp = slot.isReadyPanelObject ? slot.isReadyPanelObject.GetComponent<Image>() : null;
            if (lamp)
            {
                recorder.Record(lamp);
                lamp.sprite = FlatSprite.Outline;
                lamp.type = Image.Type.Sliced;
                lamp.color = Palette.Equipment;
            }

            StyleNumbers(slot.cooldownText, slot.stockText);
            StyleKeys(slot.transform);

            // The alternate slot is only remembered for the deck. The main slot is the one with a
            // BGPanel, and it is fitted only while no live fitter exists.
            if (slot.displayAlternateEquipment)
            {
                alternateEquipment = slot;
            }
            else if (slot.displayRoot && slot.displayRoot.transform.Find(SlotBackgroundName))
            {
                if (equipmentFit == null || !equipmentFit.Alive)
                {
                    // Passing false places the display to the right of the last skill icon.
                    equipmentFit = Fit(slot.displayRoot, false);
                    if (equipmentFit == null)
                    {
                        // Fit fails when there are fewer than two usable skill icons. The slot
                        // then stays unmarked and gets no key matching this pass.
                        return;
                    }

                    mainEquipment = slot;
                    // The stock count follows the fitted display, not the original slot.
                    KeepInCorner(slot.stockText, equipmentFit.Display);
                }
            }

            if (!slot.displayAlternateEquipment)
            {
                MatchSkillKeys(slot.displayRoot);
            }
        }

        /// <summary>
        /// With the setting off, the deck is torn down through its own recorder. With it on, a deck
        /// is built only when none is alive and a live fitter and both equipment slots are known.
        /// </summary>
        private void AddDeck()
        {
            if (!SevenUIPlugin.Settings.EquipmentDeck.Value)
            {
                if (deck != null)
                {
                    deckRecorder.Restore();
                    deck = null;
                }

                return;
            }

            // && binds tighter than ||, so the first test reads as deck != null && deck.Alive.
            if (deck != null && deck.Alive || equipmentFit == null || !equipmentFit.Alive
                || !mainEquipment || !alternateEquipment)
            {
                return;
            }

            deck = new EquipmentDeck(mainEquipment, alternateEquipment, equipmentFit.Display, row, deckRecorder);
        }

        /// <summary>
        /// Sizes key labels like the skill keys. It also lifts the first label's holder to the same
        /// height as the first skill's key holder.
        /// </summary>
        private void MatchSkillKeys(GameObject displayRoot)
        {
            if (!displayRoot || hud.skillIcons == null || hud.skillIcons.Length == 0 || !hud.skillIcons[0])
            {
                return;
            }

            // The reference is the parent of the first skill icon's binding display.
            var skillBinding = hud.skillIcons[0].GetComponentInChildren<InputBindingDisplayController>(true);
            var skillHolder = skillBinding ? skillBinding.transform.parent as RectTransform : null;
            if (!skillHolder || !skillHolder.parent)
            {
                return;
            }

            displayRoot.GetComponentsInChildren(true, keys);
            for (var i = 0; i < keys.Count; i++)
            {
                var key = keys[i].GetComponent<TMP_Text>();
                if (key)
                {
                    recorder.Record(key);
                    key.fontSize = row.FontSize(key.transform, KeyFontSize);
                }

                var holder = keys[i].transform.parent as RectTransform;
                // Only the first binding, only when its holder sits directly under displayRoot,
                // and only while the recorder holds no position for it, so it is moved once per
                // styling.
                if (i == 0 && holder && holder.parent == displayRoot.transform && !recorder.HasPosition(holder))
                {
                    // Converts the skill holder's y from its parent's scale to displayRoot's
                    // scale. For example, parent scale 2 and root scale 1 give a ratio of 2, so y
                    // 10 becomes 20.
                    var ratio = skillHolder.parent.lossyScale.y / displayRoot.transform.lossyScale.y;
                    recorder.SetAnchoredPosition(holder, new Vector2(holder.anchoredPosition.x, skillHolder.anchoredPosition.y * ratio));
                }
            }

            keys.Clear();
        }

        /// <summary>
        /// Skips a null text or slot, and any text that already has a counter, so repeated Apply
        /// calls add none twice.
        /// </summary>
        private void KeepInCorner(TMP_Text stock, RectTransform slot)
        {
            if (!stock || !slot || stocks.Exists(kept => kept.Stock == stock))
            {
                return;
            }

            stocks.Add(new CornerStock(stock, slot, row, recorder));
        }

        private void StyleKeyItemOutline(KeyItemIcon slot)
        {
            // Already set up for this slot and the outline still exists.
            if (slot == keyItemSlot && keyItemOutline)
            {
                return;
            }

            var transform = slot.displayRoot ? slot.displayRoot.transform.Find(KeyItemOutlineName) : null;
            var image = transform ? transform.GetComponent<Image>() : null;
            if (!image)
            {
                return;
            }

            recorder.Record(image);
            image.sprite = FlatSprite.Outline;
            image.type = Image.Type.Sliced;
            // Restyled as a sliced outline in the utility skill background colour.
            image.color = ColorCatalog.GetColor(ColorCatalog.ColorIndex.UtilitySkillBackground);

            // Starts hidden; from then on ShowKeyItemOutline sets it each frame.
            recorder.SetActive(transform.gameObject, false);
            keyItemSlot = slot;
            keyItemOutline = transform.gameObject;
        }

        /// <summary>
        /// Shown while the slot holds a key item that is ready.
        /// </summary>
        private void ShowKeyItemOutline()
        {
            if (!keyItemSlot || !keyItemOutline)
            {
                return;
            }

            var data = keyItemSlot.currentDisplayData;
            var shown = data.keyItemDef && data.isReady;

            // Calls SetActive only when the state actually changes.
            if (keyItemOutline.activeSelf != shown)
            {
                keyItemOutline.SetActive(shown);
            }
        }

        private void FitKeyItem(KeyItemIcon slot)
        {
            // One fitter at a time. It is rebuilt only when missing or when its transforms are
            // gone.
            if (!slot.displayRoot || keyItemFit != null && keyItemFit.Alive)
            {
                return;
            }

            // Passing true places the display left of the first skill icon. The extra display
            // holder follows it when both share a parent.
            keyItemFit = Fit(slot.displayRoot, true, slot.extraDisplayHolder as RectTransform);
            if (keyItemFit == null)
            {
                return;
            }

            // The name check adds the divider only once.
            if (!keyItemFit.Display.Find(SkillRow.DividerName))
            {
                row.AddDivider(keyItemFit.Display, recorder);
            }

            var holder = slot.transform.parent as RectTransform;
            // The same holder is skipped so that its saved base position is never replaced by a
            // shifted one.
            if (!holder || holder == extraButtons)
            {
                return;
            }

            extraButtons = holder;
            recorder.SetAnchoredPosition(holder, holder.anchoredPosition);
            extraButtonsPosition = holder.anchoredPosition;
            buttonsMoved = false;
        }

        /// <summary>
        /// Shifts the extra buttons left while the key item display is active, and puts them back
        /// when it is hidden. It acts only when that state changes.
        /// </summary>
        private void FollowKeyItem()
        {
            if (!extraButtons || keyItemFit == null || !keyItemFit.Alive)
            {
                return;
            }

            var shown = keyItemFit.Display.gameObject.activeSelf;
            if (shown == buttonsMoved)
            {
                return;
            }

            buttonsMoved = shown;
            // The shift is measured with the row's scaler at StockFontSize. When hidden, the
            // offset is zero and the base position returns.
            extraButtons.anchoredPosition = extraButtonsPosition - new Vector2(shown ? row.ScalerLength(StockFontSize) : 0, 0);
        }

        /// <summary>
        /// Needs at least two skill icons, with both ends and their inner neighbours present. The
        /// outer icon sets the box size, and the gap comes from it and its neighbour.
        /// </summary>
        private SlotFitter Fit(GameObject displayRoot, bool leftOfRow, RectTransform follower = null)
        {
            var icons = hud.skillIcons;
            if (icons == null || icons.Length < 2 || !icons[0] || !icons[1]
                || !icons[icons.Length - 1] || !icons[icons.Length - 2])
            {
                return null;
            }

            var end = leftOfRow ? icons[0].transform : icons[icons.Length - 1].transform;
            var inner = leftOfRow ? icons[1].transform : icons[icons.Length - 2].transform;

            return new SlotFitter((RectTransform)displayRoot.transform, (RectTransform)end, (RectTransform)inner,
                leftOfRow, SkillRow.DividedExtraGapShare, recorder, follower);
        }

        private void FlattenBackground(GameObject displayRoot)
        {
            if (!displayRoot)
            {
                return;
            }

            var background = displayRoot.transform.Find(SlotBackgroundName) as RectTransform;
            if (!background)
            {
                return;
            }

            Flatten(background.GetComponent<Image>());

            // Only when not already zero. A zero sizeDelta and position make the background match
            // its anchor area. The old size is put back on restore.
            if (background.sizeDelta != Vector2.zero)
            {
                var size = background.sizeDelta;
                recorder.SetAnchoredPosition(background, Vector2.zero);
                background.sizeDelta = Vector2.zero;
                // The null check covers a background destroyed before restore.
                recorder.OnRestore(() => { if (background) { background.sizeDelta = size; } });
            }
        }

        private void Flatten(Image image)
        {
            if (!image)
            {
                return;
            }

            recorder.Record(image);
            UiFactory.Flatten(image, Palette.Trough);
        }

        /// <summary>
        /// Hides the stock cooldown overlay through a CanvasGroup at alpha 0 and adds a cover image
        /// that is handed to a CooldownCover component with that overlay.
        /// </summary>
        private void AddCover(SkillIcon skill)
        {
            var panel = skill.cooldownRemapPanel.gameObject;

            // An existing CanvasGroup is left untouched and is not recorded.
            if (!panel.GetComponent<CanvasGroup>())
            {
                var group = panel.AddComponent<CanvasGroup>();
                group.alpha = 0f;
                group.interactable = false;
                group.blocksRaycasts = false;
                recorder.Add(group);
            }

            var cover = new GameObject(CoverName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            cover.layer = skill.gameObject.layer;
            var rect = (RectTransform)cover.transform;
            rect.SetParent(skill.transform, false);

            // Placed right after the icon image, so it draws over the icon but under later
            // siblings.
            rect.SetSiblingIndex(skill.iconImage.transform.GetSiblingIndex() + 1);
            // Spans the full width along the top edge. With zero offsets it starts with no height.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            var image = cover.GetComponent<Image>();
            image.color = Palette.CooldownCover;
            image.raycastTarget = false;

            // Off until there is a cooldown to show.
            image.enabled = false;

            var script = cover.AddComponent<CooldownCover>();
            script.Overlay = skill.cooldownRemapPanel;
            script.Cover = image;

            recorder.Add(cover);
        }

        private void StyleNumbers(TMP_Text cooldown, TMP_Text stock)
        {
            if (cooldown)
            {
                recorder.Record(cooldown);
                cooldown.fontSize = row.FontSize(cooldown.transform, CooldownFontSize);
                cooldown.color = Palette.Text;
            }

            if (stock)
            {
                recorder.Record(stock);
                stock.fontSize = row.FontSize(stock.transform, StockFontSize);
                // Adds bold while keeping any other styles.
                stock.fontStyle |= FontStyles.Bold;
                stock.color = Palette.Text;
            }
        }

        private void StyleKeys(Transform slot)
        {
            slot.GetComponentsInChildren(true, keys);

            foreach (var key in keys)
            {
                var text = key.GetComponent<TMP_Text>();
                if (text)
                {
                    recorder.Record(text);
                    text.fontSize = row.FontSize(text.transform, KeyFontSize);
                    // Adds uppercase and bold, clears italic, and keeps any remaining styles.
                    text.fontStyle = (text.fontStyle | FontStyles.UpperCase | FontStyles.Bold) & ~FontStyles.Italic;
                    text.characterSpacing = KeyTracking;
                    text.color = Palette.HeaderText;
                }

                // Stock draws a backdrop behind the key.
                var parent = key.transform.parent;
                // The parent != slot check keeps the slot's own image from being disabled when a
                // binding sits directly under it.
                if (parent && parent != slot)
                {
                    recorder.Disable(parent.GetComponent<Image>());
                }
            }

            keys.Clear();
        }

        private void StyleIcon(Transform icon, Sprite sprite)
        {
            var image = icon ? icon.GetComponent<Image>() : null;
            // Skips an icon that already has this sprite, so repeated Apply calls do not record it
            // again.
            if (!image || image.sprite == sprite)
            {
                return;
            }

            recorder.Record(image);
            image.sprite = sprite;

            image.type = Image.Type.Simple;
            image.color = Palette.Text;
        }

        public void Describe(StringBuilder output)
        {
            // Counts the values held by the main recorder only; the deck's recorder is not
            // included.
            output.AppendLine($"  restyled skill slot values: {recorder.Count}");

            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/BottomRightCluster");
            if (!cluster)
            {
                return;
            }

            foreach (var cover in cluster.GetComponentsInChildren<CooldownCover>(true))
            {
                // P0 prints the shown fraction as a whole percentage; for example, 0.25 prints as
                // 25% in the invariant culture.
                output.AppendLine($"  {cover.transform.parent.name}: cooldown cover {cover.ShownRemaining:P0}");
            }
        }
    }

    /// <summary>
    /// Lays a display out as a box the size of the end icon, placed outside it. The space between
    /// them is the gap from end to inner plus extraGapShare of the end icon's width.
    /// </summary>
    internal sealed class SlotFitter
    {
        private readonly RectTransform display;
        private readonly RectTransform parent;
        private readonly RectTransform end;
        private readonly RectTransform inner;
        private readonly bool leftOfRow;
        private readonly float extraGapShare;
        private readonly RectTransform follower;
        private readonly Vector2 followerPosition;
        private readonly Vector3 followerScale;
        private Rect lastBox;

        /// <summary>
        /// Captures the display's layout before any change and registers its restore. A follower is
        /// used only when it shares the display's parent.
        /// </summary>
        public SlotFitter(RectTransform display, RectTransform end, RectTransform inner, bool leftOfRow,
            float extraGapShare, StyleRecorder recorder, RectTransform follower = null)
        {
            this.extraGapShare = extraGapShare;
            this.display = display;
            parent = (RectTransform)display.parent;
            this.end = end;
            this.inner = inner;
            this.leftOfRow = leftOfRow;

            var anchorMin = display.anchorMin;
            var anchorMax = display.anchorMax;
            var pivot = display.pivot;
            var position = display.anchoredPosition;
            var size = display.sizeDelta;
            recorder.OnRestore(() =>
            {
                if (!display)
                {
                    return;
                }

                display.anchorMin = anchorMin;
                display.anchorMax = anchorMax;
                display.pivot = pivot;
                display.anchoredPosition = position;
                display.sizeDelta = size;
            });

            if (!follower || follower.parent != parent)
            {
                return;
            }

            this.follower = follower;
            followerPosition = follower.anchoredPosition;
            followerScale = follower.localScale;

            var position0 = followerPosition;
            var scale0 = followerScale;
            recorder.OnRestore(() =>
            {
                if (!follower)
                {
                    return;
                }

                follower.anchoredPosition = position0;
                follower.localScale = scale0;
            });
        }

        /// <summary>
        /// False once any of the four transforms is destroyed; Update then does nothing.
        /// </summary>
        public bool Alive => display && parent && end && inner;

        public RectTransform Display => display;

        public void Update()
        {
            if (!Alive)
            {
                return;
            }

            var endBox = InParent(end);
            var innerBox = InParent(inner);
            // Example for the right side: end spans 100 to 150 and inner ends at 90, so the gap is
            // 10. With a share of 0.2 this adds 10, making 20, and x is 170, so the box spans 170
            // to 220.
            var gap = (leftOfRow ? innerBox.xMin - endBox.xMax : endBox.xMin - innerBox.xMax) + extraGapShare * endBox.width;
            var x = leftOfRow ? endBox.xMin - gap - endBox.width : endBox.xMax + gap;
            var box = new Rect(x, endBox.yMin, endBox.width, endBox.height);

            // Unchanged box, so no layout write this frame.
            if (box == lastBox)
            {
                return;
            }

            lastBox = box;

            // Zero anchors and pivot make anchoredPosition the offset of the box's corner from the
            // parent's bottom-left corner.
            display.anchorMin = display.anchorMax = display.pivot = Vector2.zero;
            display.anchoredPosition = box.min - parent.rect.min;
            display.sizeDelta = box.size;

            if (!follower)
            {
                return;
            }

            // The follower is scaled by box width over parent width and moved so that its anchor
            // point lands in the box instead of the parent. For example, a 50-wide box in a
            // 400-wide parent gives a scale of 0.125.
            var area = parent.rect;
            var scale = box.width / area.width;
            var anchor = follower.anchorMin;
            var from = area.min + Vector2.Scale(anchor, area.size);
            var to = box.min + Vector2.Scale(anchor, box.size);
            follower.anchoredPosition = to - from + followerPosition * scale;
            follower.localScale = followerScale * scale;
        }

        private Rect InParent(RectTransform rect)
        {
            // Maps only the min and max corners through world space into the parent's local space.
            var min = (Vector2)parent.InverseTransformPoint(rect.TransformPoint(rect.rect.min));
            var max = (Vector2)parent.InverseTransformPoint(rect.TransformPoint(rect.rect.max));
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
