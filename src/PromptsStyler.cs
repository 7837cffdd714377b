/*
 * Restyles the HUD's interaction prompts and its item and equipment notifications, found under the
 * root transform, while the flat-panel setting is on. Apply scans the root for ContextManager
 * prompts, disables their display images, and wraps each new prompt in a PromptPanel that Update
 * then drives every frame. It then restyles each GenericNotification's backdrop, texts, layout
 * groups and icon area. Every change goes through one shared StyleRecorder, which takes recorded
 * values, added objects and OnRestore callbacks, and Restore hands all of that back and drops the
 * panels. Name lookups and HasPosition/HasRect checks stop repeated Apply calls from adding a
 * second strip, re-placing a notification or re-centring a child already handled.
 */
using System;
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
    /// The interaction prompts and the item/equipment notifications in the vanilla HUD: flat panels with a
    /// coloured strip, centred icons, and an arrow between the tiles of a transformation.
    /// </summary>
    internal sealed class PromptsStyler : IStyler
    {
        private const float Canvas = 1.0235415f;
        /// <summary>
        /// RectOffset takes whole numbers, so the padding values below are rounded where they are
        /// used: 14.32958 becomes 14, and 10.2354145 becomes 10.
        /// </summary>
        private const float NotificationPaddingX = 14.32958f;
        private const float NotificationPaddingY = 10.2354145f;
        private const float NotificationGap = 14.32958f;
        private const float NotificationStripHeight = 3.0706244f;
        private const float NotificationSlotSize = 57.31832f;
        private const float NotificationIconSize = 45.035824f;
        private const float NotificationTextWidth = 411.46365f;
        private const float NotificationTitleSize = 22.517912f;
        private const float NotificationDescriptionSize = 16.376663f;
        private const float NotificationTextGap = 2.047083f;

        /// <summary>The share of the screen height, from the top, at which the notification is centred.</summary>
        private const float NotificationMiddleDown = 0.70185184f;
        /// <summary>
        /// These apply only when a notification chains a previous tile. The slot widens to this
        /// width, the new icon sits at +TransformationIconOffset from the centre, the replaced one
        /// sits at the same distance to the left, and the arrow sits at the centre.
        /// </summary>
        private const float TransformationSlotWidth = 139.20163f;
        private const float TransformationIconOffset = 40.94165f;
        private const float TransformationArrowSize = 28.65916f;

        /// <summary>
        /// Names of the objects this styler creates; the code looks them up by name before adding
        /// them, and the icon-area loop skips children with these names.
        /// </summary>
        public const string NotificationStripName = "SevenUINotificationStrip";
        public const string TransformationArrowName = "SevenUITransformationArrow";
        public const string TransformationStripName = "SevenUITransformationStrip";
        /// <summary>
        /// Children of the notification's content that the vanilla layout is found by; if a lookup
        /// fails, the steps that need that child are skipped.
        /// </summary>
        private const string NotificationBackdropName = "Backdrop";
        private const string NotificationTextAreaName = "TextArea";
        private const string NotificationIconAreaName = "IconArea";

        private readonly HUD hud;
        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        /// <summary>
        /// The prompts and notifications lists are reused buffers for GetComponentsInChildren and
        /// are cleared after each loop. The panels list persists between Apply calls.
        /// </summary>
        private readonly List<ContextManager> prompts = new List<ContextManager>();
        private readonly List<PromptPanel> panels = new List<PromptPanel>();
        private readonly List<GenericNotification> notifications = new List<GenericNotification>();

        public PromptsStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        /// <summary>
        /// The setting is read on every access rather than cached.
        /// </summary>
        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public void Apply()
        {
            // Passing true includes inactive objects, so prompts that are hidden at scan time are
            // styled as well.
            root.GetComponentsInChildren(true, prompts);
            // Panels whose prompt is gone are pruned first, so that the Exists check below only
            // matches live prompts.
            panels.RemoveAll(panel => !panel.Alive);
            foreach (ContextManager prompt in prompts)
            {
                HideStrip(prompt.contextDisplay);
                HideStrip(prompt.inspectDisplay);
                // A prompt that is already wrapped keeps its panel, so repeated Apply calls do not
                // stack panels on it.
                if (!panels.Exists(panel => panel.Prompt == prompt))
                {
                    // RunInfoPanel is passed as a method rather than its result, so the
                    // PromptPanel decides when to look the run-info background up.
                    panels.Add(new PromptPanel(prompt, RunInfoPanel, recorder));
                }
            }
            prompts.Clear();

            root.GetComponentsInChildren(true, notifications);
            foreach (GenericNotification notification in notifications)
            {
                StyleNotification(notification);
            }
            notifications.Clear();
        }

        public void Restore()
        {
            recorder.Restore();
            // Clearing the panels list makes the next Apply build fresh wrappers for every prompt.
            panels.Clear();
        }

        public void Update()
        {
            foreach (PromptPanel panel in panels)
            {
                // Each frame, every wrapped prompt updates its own panel; notifications get no
                // per-frame work here.
                panel.Update();
            }
        }

        /// <summary>
        /// The run-info panel, if this mod placed one in the upper right cluster.
        /// </summary>
        private RectTransform RunInfoPanel()
        {
            // A fixed path inside the vanilla HUD; if the cluster is absent, no run-info panel is
            // reported.
            Transform cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/UpperRightCluster");
            if (!cluster)
            {
                return null;
            }
            // Searches all descendants, inactive ones included, and returns the first one whose
            // name is RunInfoStyler.BackgroundName.
            foreach (RectTransform candidate in cluster.GetComponentsInChildren<RectTransform>(true))
            {
                if (candidate.name == RunInfoStyler.BackgroundName)
                {
                    return candidate;
                }
            }
            return null;
        }

        private void HideStrip(GameObject display)
        {
            // A missing or destroyed display hands null to the recorder.
            recorder.Disable(display ? display.GetComponent<RawImage>() : null);
        }

        /// <summary>Item and equipment notifications.</summary>
        private void StyleNotification(GenericNotification notification)
        {
            // The layout lives on the canvas group's transform when there is one. Otherwise the
            // notification's own transform is used, and the layout steps further down are then
            // skipped.
            Transform content = notification.canvasGroup
                ? notification.canvasGroup.transform
                : notification.transform;

            Transform backdrop = content.Find(NotificationBackdropName);
            Image background = backdrop ? backdrop.GetComponent<Image>() : null;
            if (background)
            {
                // The background is recorded before its sprite, type and colour change. Zero
                // position and sizeDelta then make the backdrop exactly the rectangle spanned by
                // its anchors.
                recorder.Record(background);
                background.sprite = null;
                background.type = Image.Type.Simple;
                background.color = Palette.NotificationPanel;
                RectTransform panel = (RectTransform)backdrop;
                recorder.RecordRect(panel);
                panel.anchoredPosition = Vector2.zero;
                panel.sizeDelta = Vector2.zero;
                // Checking by name keeps a second Apply from adding another strip.
                if (!backdrop.Find(NotificationStripName))
                {
                    AddStrip(backdrop);
                }
            }

            Transform textArea = content.Find(NotificationTextAreaName);
            recorder.Disable(textArea ? textArea.GetComponent<RawImage>() : null);
            if (notification.titleTMP)
            {
                recorder.Record(notification.titleTMP);
                // Bold is added to the existing style flags instead of replacing them.
                notification.titleTMP.fontStyle |= FontStyles.Bold;
                notification.titleTMP.fontSize = NotificationTitleSize;
                // The strip takes the title's incoming colour, converted by GameColors.ToCanvas,
                // before the title is recoloured. On a later Apply the title already has
                // Palette.Text, so SameColor skips this step and the strip keeps the colour it got
                // the first time.
                Image strip = backdrop ? backdrop.Find(NotificationStripName)?.GetComponent<Image>() : null;
                if (strip && !SameColor(notification.titleTMP.color, Palette.Text))
                {
                    strip.color = GameColors.ToCanvas(notification.titleTMP.color);
                }
                notification.titleTMP.color = Palette.Text;
                SetPreferredWidth(notification.titleTMP.GetComponent<LayoutElement>());
            }
            // descriptionText is a component, and its TMP_Text is fetched from the same object.
            TMP_Text description = notification.descriptionText
                ? notification.descriptionText.GetComponent<TMP_Text>()
                : null;
            if (description)
            {
                recorder.Record(description);
                description.fontSize = NotificationDescriptionSize;
                description.color = Palette.HeaderText;
                SetPreferredWidth(description.GetComponent<LayoutElement>());
            }
            StyleExtraTexts(textArea, notification.titleTMP, description);

            HorizontalLayoutGroup row = content.GetComponent<HorizontalLayoutGroup>();
            Transform iconArea = content.Find(NotificationIconAreaName);
            VerticalLayoutGroup texts = textArea ? textArea.GetComponent<VerticalLayoutGroup>() : null;
            // The layout steps need the row, the icon area, the text column and a content
            // transform separate from the notification. Without any of these, the notification
            // keeps only the recolouring done above.
            if (!row || !iconArea || !texts || content == notification.transform)
            {
                return;
            }

            // HasPosition on the notification transform marks that Place has already moved it. The
            // captured values below are therefore the vanilla ones, and Place is not applied
            // twice.
            if (!recorder.HasPosition((RectTransform)notification.transform))
            {
                // The vanilla scale, expansion and alignment are kept in locals for the restore
                // callback, whose null checks cover objects destroyed before Restore runs.
                Vector3 scale = content.localScale;
                bool expand = texts.childForceExpandHeight;
                TextAnchor alignment = texts.childAlignment;
                bool rowExpand = row.childForceExpandHeight;
                TextAnchor rowAlignment = row.childAlignment;
                recorder.OnRestore(() =>
                {
                    if (content)
                    {
                        content.localScale = scale;
                    }
                    if (texts)
                    {
                        texts.childForceExpandHeight = expand;
                        texts.childAlignment = alignment;
                    }
                    if (row)
                    {
                        row.childForceExpandHeight = rowExpand;
                        row.childAlignment = rowAlignment;
                    }
                });
                // Unit scale, no forced height and middle-left alignment keep the texts and icon
                // at the sizes set here; Place runs after these changes.
                content.localScale = Vector3.one;
                texts.childForceExpandHeight = false;
                texts.childAlignment = TextAnchor.MiddleLeft;
                row.childForceExpandHeight = false;
                row.childAlignment = TextAnchor.MiddleLeft;
                Place((RectTransform)notification.transform);
            }
            // The row and the text column are recorded before their padding and spacing are
            // overwritten.
            recorder.Record(row);
            int padding = Mathf.RoundToInt(NotificationPaddingX);
            row.padding = new RectOffset(padding, padding, Mathf.RoundToInt(NotificationPaddingY),
                Mathf.RoundToInt(NotificationPaddingY));
            row.spacing = NotificationGap;
            recorder.Record(texts);
            texts.padding = new RectOffset();
            texts.spacing = NotificationTextGap;

            // The strip is looked up again because it may have been created earlier in this call;
            // without a strip, the icon area gets Palette.Text.
            Image currentStrip = backdrop ? backdrop.Find(NotificationStripName)?.GetComponent<Image>() : null;
            StyleIconArea(iconArea, notification, currentStrip ? currentStrip.color : Palette.Text);
        }

        private static bool SameColor(Color a, Color b)
        {
            // Comparing as Color32 matches colours after rounding each channel to 0–255, and alpha
            // is ignored. For example, 0.8 and 0.801 both become 204, so they count as the same.
            Color32 first = a;
            Color32 second = b;
            return first.r == second.r && first.g == second.g && first.b == second.b;
        }

        /// <summary>Other texts in the text block get the description size and the text width.</summary>
        private void StyleExtraTexts(Transform textArea, TMP_Text title, TMP_Text description)
        {
            if (!textArea)
            {
                return;
            }
            // Inactive texts are included; the title and the description keep the sizes set for
            // them.
            foreach (TMP_Text text in textArea.GetComponentsInChildren<TMP_Text>(true))
            {
                if (text == title || text == description)
                {
                    continue;
                }
                recorder.Record(text);
                text.fontSize = NotificationDescriptionSize;
                // Walks from the text up to, but not including, textArea, setting the width on
                // every LayoutElement it passes. Only the text's own object gets a LayoutElement
                // added when it lacks one, and that addition is handed to the recorder.
                for (Transform row = text.transform; row && row != textArea; row = row.parent)
                {
                    LayoutElement cell = row.GetComponent<LayoutElement>();
                    if (!cell && row == text.transform)
                    {
                        cell = row.gameObject.AddComponent<LayoutElement>();
                        recorder.Add(cell);
                    }
                    SetPreferredWidth(cell);
                }
            }
        }

        private void SetPreferredWidth(LayoutElement element)
        {
            if (!element)
            {
                return;
            }
            // The element is recorded before its preferred width is overwritten.
            recorder.Record(element);
            element.preferredWidth = NotificationTextWidth;
        }

        /// <summary>
        /// An icon area holding the new tile, and (when a previous one is chained on) the tile it replaced with an
        /// arrow between them. The tiles are anchored at their centre.
        /// </summary>
        private void StyleIconArea(Transform iconArea, GenericNotification notification, Color tierColor)
        {
            RawImage icon = notification.iconImage;
            RawImage previous = notification.previousIconImage;
            // The previous icon may sit inside a wrapper, so ChildHolding finds the direct child
            // of the icon area that holds it. chained is true only when such a tile exists.
            Transform chainedTile = previous ? ChildHolding(iconArea, previous.transform) : null;
            bool chained = chainedTile;
            float width = chained ? TransformationSlotWidth : NotificationSlotSize;
            float offset = chained ? TransformationIconOffset : 0f;
            LayoutElement sizing = iconArea.GetComponent<LayoutElement>();
            if (sizing)
            {
                recorder.Record(sizing);
                sizing.minHeight = NotificationSlotSize;
                sizing.preferredHeight = NotificationSlotSize;
                sizing.preferredWidth = width;
            }
            Image plate = iconArea.GetComponent<Image>();
            if (plate)
            {
                recorder.Record(plate);
                recorder.SetEnabled(plate, true);
                plate.sprite = null;
                plate.type = Image.Type.Simple;
                plate.color = Palette.ItemSlot;
            }
            if (chained)
            {
                // With two tiles, the horizontal layout is disabled so it cannot reposition the
                // centred tiles set below.
                recorder.Disable(iconArea.GetComponent<HorizontalLayoutGroup>());
            }
            foreach (Transform child in iconArea)
            {
                RectTransform rect = (RectTransform)child;
                // Children already recorded by an earlier Apply are left untouched.
                if (recorder.HasRect(rect))
                {
                    continue;
                }
                // The new icon is a direct child here; in the chained case it moves right by
                // TransformationIconOffset.
                if (icon && child == icon.transform)
                {
                    CenterInSlot(rect, NotificationIconSize, offset);
                }
                else if (chained && child == chainedTile)
                {
                    CenterInSlot(rect, NotificationIconSize, -TransformationIconOffset);
                    // If the previous icon sits inside a wrapper, the wrapper's own graphic is
                    // hidden and the icon is centred within it.
                    if (child != previous.transform)
                    {
                        recorder.Disable(child.GetComponent<Graphic>());
                        CenterInSlot(previous.rectTransform, NotificationIconSize);
                    }
                }
                else if (icon && icon.transform.parent == child)
                {
                    // The new icon sits inside a wrapper: the wrapper takes the slot size at the
                    // offset, its graphic is hidden, and the icon is centred in it at icon size.
                    CenterInSlot(rect, NotificationSlotSize, offset);
                    recorder.Disable(child.GetComponent<Graphic>());
                    CenterInSlot(icon.rectTransform, NotificationIconSize);
                }
                else if (child.name != TransformationArrowName && child.name != TransformationStripName)
                {
                    // When chained, all other children except the temp and rental panels are
                    // hidden. RecordRect is called first so the HasRect check skips them on the
                    // next Apply.
                    if (chained && child != notification.tempPanel && child != notification.rentalPanel)
                    {
                        recorder.RecordRect(rect);
                        recorder.Disable(child.GetComponent<Graphic>());
                        continue;
                    }
                    CenterInSlot(rect, NotificationSlotSize, offset);
                }
            }
            if (chained && !iconArea.Find(TransformationStripName))
            {
                // The strip and the arrow blend from the previous item's tier colour, read from
                // the notification queue, to tierColor; if the previous colour cannot be read,
                // both ends use tierColor.
                AddTransformationParts(iconArea, PreviousTierColor() ?? tierColor, tierColor);
            }
        }

        /// <summary>The direct child of an icon area that a descendant belongs to, or null.</summary>
        private static Transform ChildHolding(Transform iconArea, Transform descendant)
        {
            Transform child = descendant;
            // Climbs parents until it reaches one whose parent is the icon area. If the climb
            // passes the root, child ends as null.
            while (child && child.parent != iconArea)
            {
                child = child.parent;
            }
            return child;
        }

        /// <summary>
        /// The strip along the bottom of the icon area and the arrow between the replaced tile and the new one,
        /// both blending from the previous tier colour to the new one.
        /// </summary>
        private void AddTransformationParts(Transform iconArea, Color from, Color to)
        {
            // The strip stretches along the bottom edge of the icon area, is
            // NotificationStripHeight tall and has a zero offset.
            RectTransform strip = AddBlended(iconArea, TransformationStripName, null, from, to);
            strip.anchorMin = Vector2.zero;
            strip.anchorMax = new Vector2(1f, 0f);
            strip.pivot = new Vector2(0.5f, 0f);
            strip.anchoredPosition = Vector2.zero;
            strip.sizeDelta = new Vector2(0f, NotificationStripHeight);

            // The arrow is a centred square of TransformationArrowSize between the two tiles,
            // which sit at ±TransformationIconOffset.
            RectTransform arrow = AddBlended(iconArea, TransformationArrowName, FlatIcons.Arrow, from, to);
            arrow.pivot = new Vector2(0.5f, 0.5f);
            arrow.anchorMin = arrow.anchorMax = new Vector2(0.5f, 0.5f);
            arrow.anchoredPosition = Vector2.zero;
            arrow.sizeDelta = new Vector2(TransformationArrowSize, TransformationArrowSize);
        }

        private RectTransform AddBlended(Transform parent, string name, Sprite sprite, Color from, Color to)
        {
            RectTransform rect = UiFactory.NewObject(name, parent);
            GameObject part = rect.gameObject;
            Image image = part.AddComponent<Image>();
            image.sprite = sprite;
            // The image is white, ignores raycasts and passes both colours to the TierBlend
            // component; the whole object is added to the recorder.
            image.color = Color.white;
            image.raycastTarget = false;
            part.AddComponent<TierBlend>().SetColors(from, to);
            recorder.Add(part);
            return rect;
        }

        /// <summary>
        /// The tier colour of the item or equipment the current notification transformed from.
        /// </summary>
        private Color? PreviousTierColor()
        {
            // Reads the current notification of the HUD's target master; a missing HUD, master,
            // queue, notification or transformation gives null.
            CharacterMasterNotificationQueue queue = hud && hud.targetMaster
                ? hud.targetMaster.GetComponent<CharacterMasterNotificationQueue>()
                : null;
            object data = queue ? queue.GetCurrentNotification()?.transformation?.previousData : null;
            ColorCatalog.ColorIndex index;
            if (data is ItemDef item)
            {
                // Items use their tier definition's colour index and fall back to Unaffordable
                // when the tier has no definition; equipment carries its own colour index.
                index = ItemTierCatalog.GetItemTierDef(item.tier)?.colorIndex ?? ColorCatalog.ColorIndex.Unaffordable;
            }
            else if (data is EquipmentDef equipment)
            {
                index = equipment.colorIndex;
            }
            else
            {
                return null;
            }
            return GameColors.ToCanvas(ColorCatalog.GetColor(index));
        }

        /// <summary>Pins an element to the centre of the slot at a known pixel size.</summary>
        private void CenterInSlot(RectTransform rect, float size, float x = 0f)
        {
            // The rect is recorded first. Anchors and pivot at the centre then make
            // anchoredPosition.x the offset from the slot centre and sizeDelta the size in pixels.
            recorder.RecordRect(rect);
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(x, 0f);
            rect.sizeDelta = new Vector2(size, size);
            recorder.SetLocalScale(rect, Vector3.one);
            // A scale curve would otherwise scale the element back to its own base scale.
            ObjectScaleCurve curve = rect.GetComponent<ObjectScaleCurve>();
            if (curve && curve.baseScale != Vector3.one)
            {
                // The curve's original base scale is put back through an OnRestore callback, which
                // is guarded in case the curve has been destroyed.
                Vector3 baseScale = curve.baseScale;
                recorder.OnRestore(() =>
                {
                    if (curve)
                    {
                        curve.baseScale = baseScale;
                    }
                });
                curve.baseScale = Vector3.one;
            }
        }

        /// <summary>Moves the notification so its centre sits at a fixed point of the screen.</summary>
        private void Place(RectTransform panel)
        {
            // The work is done in the parent's space; without a parent RectTransform or a Canvas
            // on the root, the notification stays where it is.
            RectTransform space = panel.parent as RectTransform;
            Canvas rootCanvas = root.GetComponent<Canvas>();
            if (!space || !rootCanvas)
            {
                return;
            }
            // Overlay canvases convert screen points with a null camera; the other modes use the
            // canvas's world camera.
            Camera camera = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera;
            Rect screen = UiFactory.ScreenRect(camera);
            // Screen y counts from the bottom. For a screen 1080 tall with yMax 1080, the target
            // is 1080 − 1080 × 0.70185184 ≈ 322.
            Vector2 middle = new Vector2(screen.center.x, screen.yMax - screen.height * NotificationMiddleDown);
            if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(space, middle, camera, out Vector3 target))
            {
                return;
            }
            // Both the current centre of the panel's rect and the target are converted into the
            // parent's local space, and anchoredPosition is shifted by their difference.
            Vector3 centre = panel.TransformPoint(panel.rect.center);
            Vector2 shift = space.InverseTransformPoint(target) - space.InverseTransformPoint(centre);
            recorder.SetAnchoredPosition(panel, panel.anchoredPosition + shift);
        }

        private void AddStrip(Transform backdrop)
        {
            RectTransform rect = UiFactory.NewObject(NotificationStripName, backdrop);
            GameObject strip = rect.gameObject;
            // Anchored across the top edge, with offsetMin.y at −NotificationStripHeight, this
            // gives a full-width strip of that height. Its Palette.Text colour is replaced by the
            // title colour when that differs.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(0f, -NotificationStripHeight);
            rect.offsetMax = Vector2.zero;
            Image image = strip.AddComponent<Image>();
            image.color = Palette.Text;
            image.raycastTarget = false;
            recorder.Add(strip);
        }

        public void Describe(StringBuilder output)
        {
            // Diagnostic output: a count from the recorder, then one line per live prompt panel.
            output.AppendLine("  restyled prompt and notification values: " + recorder.Count);
            foreach (PromptPanel panel in panels)
            {
                // Panels whose prompt has died are skipped, since their Panel is not read.
                if (panel.Alive)
                {
                    output.AppendLine("  prompt panel: active=" + panel.Panel.gameObject.activeSelf
                        + " position=" + panel.Panel.anchoredPosition
                        + " size=" + panel.Panel.sizeDelta
                        + " strip=#" + ColorUtility.ToHtmlStringRGB(panel.StripColor));
                }
            }
        }
    }
}
