using System.Collections.Generic;
using System.Text;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Reskins dialog boxes. The panel is flattened and set on a full-width band, the title is bold
    /// and centered, the description is muted and centered, and every button is reduced to its
    /// label with an underline under it.
    /// </summary>
    internal sealed class DialogBoxStyler : MonoBehaviour
    {
        public const string BandName = "SevenUIDialogBand";
        public const string UnderlineName = "SevenUIDialogUnderline";
        private const string LogPrefix = "Dialog box styled: ";

        // The band reaches this much above and below the panel.
        public const float BandPadding = 18f;
        private const float BandEdge = 1f;
        public const float TitleSize = 34f;
        private const float UnderlineGap = 3f;
        private const float UnderlineHeight = 1f;

        // The underline's alpha while its button is not hovered.
        public const float UnderlineRest = 0.4f;

        // The host's quit-run confirmation and the profile delete dialog end something for good;
        // their title and first button are drawn in the legendary color.
        private const string HostQuitToken = "QUIT_RUN_CONFIRM_DIALOG_BODY_HOST";
        private const string DeleteProfileToken = "USER_PROFILE_DELETE_HEADER";

        private readonly Dictionary<SimpleDialogBox, Dialog> dialogs = new Dictionary<SimpleDialogBox, Dialog>();
        private readonly List<SimpleDialogBox> gone = new List<SimpleDialogBox>();
        private readonly List<Dialog> restoring = new List<Dialog>();
        public int StyledCount => dialogs.Count;

        /// <summary>
        /// Runs every frame. With flat panels off, every styled dialog is put back, and RestoreAll
        /// returns at once when nothing is styled. A dialog is styled once, on the first frame it
        /// is seen, and updated on every frame after.
        /// </summary>
        private void Update()
        {
            if (!SevenUIPlugin.Settings.FlatPanels.Value)
            {
                RestoreAll();
                return;
            }

            bool barlow = SevenUIPlugin.Settings.BarlowFont.Value;
            foreach (SimpleDialogBox box in SimpleDialogBox.instancesList)
            {
                if (!box) continue;
                if (!dialogs.TryGetValue(box, out Dialog dialog))
                {
                    dialog = new Dialog();
                    dialogs[box] = dialog;
                    StyleDialog(box, dialog);
                }
                UpdateDialog(box, dialog, barlow);
            }
            Forget();
        }

        /// <summary>
        /// Drops dialogs that were destroyed or left the instance list. Their recorders are not
        /// run; only RestoreAll puts styling back.
        /// </summary>
        private void Forget()
        {
            if (dialogs.Count == 0) return;
            // Keys are gathered first and removed after, since a Dictionary can't change while its
            // keys are enumerated. The list is a field, so none is allocated each frame.
            gone.Clear();
            foreach (SimpleDialogBox box in dialogs.Keys)
                if (!box || !SimpleDialogBox.instancesList.Contains(box))
                    gone.Add(box);
            foreach (SimpleDialogBox box in gone)
                dialogs.Remove(box);
            gone.Clear();
        }

        private void RestoreAll()
        {
            if (dialogs.Count == 0) return;
            restoring.Clear();
            // The map is emptied before any restore runs, so if the setting comes back on, each
            // dialog is styled from scratch.
            restoring.AddRange(dialogs.Values);
            dialogs.Clear();
            foreach (Dialog dialog in restoring)
            {
                dialog.Recorder.Restore();
                RestoreFonts(dialog);
            }
            restoring.Clear();
        }

        private void StyleDialog(SimpleDialogBox box, Dialog dialog)
        {
            StyleRecorder recorder = dialog.Recorder;
            Image panel = PanelImage(box);
            dialog.Panel = panel;
            if (panel)
            {
                // The panel's own image goes transparent, and the band behind it becomes the
                // background.
                Flatten(recorder, panel, Color.clear);
                dialog.Band = AddBand(recorder, panel);

                // Every other image under the panel goes, except those inside the button row.
                foreach (Image image in panel.GetComponentsInChildren<Image>(true))
                {
                    // The panel itself was already recorded by Flatten. Images in the button row
                    // are left to StyleButton, which handles them one button at a time.
                    if (image != panel && !InButton(box, image.transform))
                        recorder.Disable(image);
                }
            }

            if (box.headerLabel)
            {
                recorder.Record(box.headerLabel);
                box.headerLabel.fontSize = TitleSize;
                box.headerLabel.fontStyle = FontStyles.Bold;
                box.headerLabel.alignment = TextAlignmentOptions.Center;
            }
            if (box.descriptionLabel)
            {
                recorder.Record(box.descriptionLabel);
                box.descriptionLabel.color = Palette.TooltipBody;
                box.descriptionLabel.alignment = TextAlignmentOptions.Center;
            }

            if (SevenUIPlugin.Settings.DebugLogging.Value)
                SevenUIPlugin.Log.LogInfo(LogPrefix +
                    (panel ? panel.name : "(no panel image)") + " in " + box.rootObject.name);
        }

        // Adds a full-width band behind the panel, with a divider line along its top and bottom.
        private static RectTransform AddBand(StyleRecorder recorder, Image panel)
        {
            // The band goes on the root canvas, just behind the panel's ancestor that sits
            // directly under it.
            Canvas canvas = panel.canvas ? panel.canvas.rootCanvas : null;
            // Without a canvas, the band goes under the panel's parent.
            Transform root = canvas ? canvas.transform : panel.transform.parent;
            Transform level = panel.transform;
            while (level.parent && level.parent != root) level = level.parent;
            Image image = UiFactory.NewImage(BandName, root, Palette.DialogBand);
            recorder.Add(image.gameObject);

            // The band is kept out of any layout on the root.
            image.gameObject.AddComponent<LayoutIgnorer>();
            // Taking that ancestor's index puts the band just before it, and an earlier sibling
            // draws underneath. When the panel is not under root, index 0 puts the band behind
            // everything there.
            image.transform.SetSiblingIndex(level.parent == root ? level.GetSiblingIndex() : 0);

            RectTransform rect = image.rectTransform;
            rect.pivot = new Vector2(0.5f, 0.5f);

            // The band's top and bottom edges, as lines.
            foreach (bool top in new[] { true, false })
            {
                RectTransform line = UiFactory.NewImage(top ? "TopEdge" : "BottomEdge", rect,
                    Palette.Divider).rectTransform;
                line.anchorMin = new Vector2(0f, top ? 1f : 0f);
                line.anchorMax = new Vector2(1f, top ? 1f : 0f);
                line.pivot = new Vector2(0.5f, top ? 1f : 0f);
                line.anchoredPosition = Vector2.zero;
                line.sizeDelta = new Vector2(0f, BandEdge);
            }
            return rect;
        }

        private static void UpdateBand(Dialog dialog)
        {
            if (!dialog.Band || !dialog.Panel) return;
            RectTransform root = dialog.Band.parent as RectTransform;
            if (!root) return;

            Rect p = dialog.Panel.rectTransform.rect;
            // The panel's bottom and top edges in root's local space; only y is used.
            Vector3 low = root.InverseTransformPoint(dialog.Panel.rectTransform.TransformPoint(new Vector3(0f, p.yMin)));
            Vector3 high = root.InverseTransformPoint(dialog.Panel.rectTransform.TransformPoint(new Vector3(0f, p.yMax)));
            Rect c = root.rect;
            // A root with no height would divide by zero below.
            if (c.height <= 0f) return;

            // Anchors are fractions of root's height. With root 1080 tall, yMin -540, and the
            // panel from -100 to 100: y = (-100 - 18 + 540) / 1080 ≈ 0.391, height = 236 / 1080 ≈
            // 0.219.
            Rect band = new Rect(0f,
                (low.y - BandPadding - c.yMin) / c.height,
                1f,
                (high.y - low.y + BandPadding * 2f) / c.height);
            // Anchors are written only when the band has moved; the zero offsets then make it
            // match them exactly.
            if (band == dialog.ShownBand) return;
            dialog.ShownBand = band;
            dialog.Band.anchorMin = new Vector2(0f, band.yMin);
            dialog.Band.anchorMax = new Vector2(1f, band.yMax);
            dialog.Band.offsetMin = dialog.Band.offsetMax = Vector2.zero;
        }

        // The title's color, by whether this is one of the ending dialogs. Worked out again only
        // when the header or description text changes.
        private static void UpdateEnding(SimpleDialogBox box, Dialog dialog)
        {
            string header = box.headerLabel ? box.headerLabel.text : null;
            string description = box.descriptionLabel ? box.descriptionLabel.text : null;
            if (header == dialog.ShownHeader && description == dialog.ShownDescription) return;

            dialog.ShownHeader = header;
            dialog.ShownDescription = description;
            dialog.Ending = IsEnding(header, description);
            if (box.headerLabel)
                box.headerLabel.color = dialog.Ending ? Palette.CountLegendary : Palette.Text;
        }

        internal static bool IsEnding(string header, string description)
        {
            // Null or empty text never counts as an ending dialog.
            return (!string.IsNullOrEmpty(description) && description == RoR2.Language.GetString(HostQuitToken)) ||
                   (!string.IsNullOrEmpty(header) && header == RoR2.Language.GetString(DeleteProfileToken));
        }

        // The first button is in the accent color, or the legendary color on an ending dialog;
        // the rest are in the text color.
        internal static Color WordColor(bool first, bool ending)
        {
            if (!first) return Palette.Text;
            return ending ? Palette.CountLegendary : Palette.Accent;
        }

        // The dialog's panel: the nearest image above the header that holds both the description
        // label and the button row, looked for no higher than the dialog's root.
        internal static Image PanelImage(SimpleDialogBox box)
        {
            Transform top = box.rootObject ? box.rootObject.transform : null;
            for (Transform t = box.headerLabel ? box.headerLabel.transform.parent : null;
                 t; t = t.parent)
            {
                Image image = t.GetComponent<Image>();
                // A missing description label or button container counts as held.
                if (image && Holds(t, box.descriptionLabel ? box.descriptionLabel.transform : null) &&
                    Holds(t, box.buttonContainer))
                    return image;
                // The root is checked before the walk stops there. When it is not an ancestor of
                // the header, the walk goes on to the top of the hierarchy.
                if (t == top) break;
            }
            return null;
        }

        private static bool Holds(Transform holder, Transform part)
        {
            return !part || part.IsChildOf(holder);
        }

        internal static bool InButton(SimpleDialogBox box, Transform image)
        {
            Transform container = box.buttonContainer;
            // The container itself doesn't count, so an image on the row's own object is hidden
            // with the rest of the panel.
            return container && image != container && image.IsChildOf(container);
        }

        private static void Flatten(StyleRecorder recorder, Image image, Color color)
        {
            // The material is captured before the change and put back by its own restore step.
            Material originalMaterial = image.material;
            recorder.Record(image);
            recorder.OnRestore(() =>
            {
                if (image) image.material = originalMaterial;
            });
            image.sprite = null;
            image.type = Image.Type.Simple;
            image.material = null;
            image.color = color;
        }

        private static int ActiveChildren(Transform container)
        {
            int n = 0;
            for (int i = 0; i < container.childCount; i++)
                if (container.GetChild(i).gameObject.activeSelf) n++;
            return n;
        }

        // Picks up the dialog's buttons, which only exist once the dialog has been built, and
        // styles every one of them as it appears. Runs every frame, so it does no finding when
        // the number of active buttons has not changed. Guarded by (bool)Object rather than `?.`,
        // which would bypass Unity's destroyed-object check.
        private void UpdateDialog(SimpleDialogBox box, Dialog dialog, bool barlow)
        {
            bool added = false;
            RectTransform container = box.buttonContainer;
            int children = container ? ActiveChildren(container) : 0;
            // ChildCount starts at -1, so the first frame always scans, even an empty row. After
            // that, buttons are looked for only when the number of active children changes.
            if (container && children != dialog.ChildCount)
            {
                dialog.ChildCount = children;

                foreach (MPButton button in container.GetComponentsInChildren<MPButton>(false))
                {
                    // Seen keeps a button from being styled twice. A button that later goes away
                    // stays in Buttons, and UpdateButton skips it once it is destroyed.
                    if (!dialog.Seen.Add(button)) continue;
                    // The first button found, in hierarchy order, is the one given the accent or
                    // legendary color.
                    dialog.Buttons.Add(StyleButton(dialog, button, dialog.Buttons.Count == 0));
                    added = true;
                }
            }

            if (barlow)
            {
                // Fonts are applied again when buttons were added, so their labels get the font
                // too.
                if (!dialog.FontsApplied || added)
                {
                    // One swapper per dialog is reused until RestoreFonts drops it.
                    dialog.Fonts = dialog.Fonts ?? new HudFontSwapper(null, box.rootObject.transform);
                    dialog.Fonts.Apply();
                    dialog.FontsApplied = true;
                }
            }
            else if (dialog.FontsApplied)
            {
                RestoreFonts(dialog);
            }

            UpdateEnding(box, dialog);
            UpdateBand(dialog);
            foreach (Entry entry in dialog.Buttons) UpdateButton(entry, dialog.Ending);
        }

        private static void RestoreFonts(Dialog dialog)
        {
            if (dialog.Fonts == null) return;
            dialog.Fonts.Restore();
            dialog.Fonts = null;
            dialog.FontsApplied = false;
        }

        private Entry StyleButton(Dialog dialog, MPButton button, bool first)
        {
            StyleRecorder recorder = dialog.Recorder;
            Entry entry = new Entry { Button = button, First = first };
            recorder.Disable(button.GetComponent<RoR2.UI.SkinControllers.ButtonSkinController>());

            ColorBlock originalColors = button.colors;
            recorder.OnRestore(() => { if (button) button.colors = originalColors; });
            ColorBlock hard = originalColors;
            // Every state but disabled is white, so the Selectable's tint leaves the colors set
            // here unchanged.
            hard.normalColor = hard.highlightedColor = hard.pressedColor = hard.selectedColor = Color.white;
            button.colors = hard;

            // The face is the Selectable's own image, or the button's Image when it has none.
            entry.Face = button.image ? button.image : button.GetComponent<Image>();
            if (entry.Face)
            {
                Image face = entry.Face;
                Material originalMaterial = face.material;
                recorder.Record(face);
                recorder.OnRestore(() => { if (face) face.material = originalMaterial; });
                face.sprite = null;
                face.type = Image.Type.Simple;
                face.material = null;
                // The face stays enabled and is only made clear, so it can still take pointer
                // events for the button.
                face.color = Color.clear;
            }
            DisableImage(recorder, button.transform.Find("BaseOutline"));
            DisableImage(recorder, button.transform.Find("HoverOutline"));

            // HGButton's interactable image is cleared, and put back on restore.
            HGButton hgButton = button as HGButton;
            if (hgButton)
            {
                Image originalInteractable = hgButton.imageOnInteractable;
                recorder.OnRestore(() => { if (hgButton) hgButton.imageOnInteractable = originalInteractable; });
                hgButton.imageOnInteractable = null;
            }

            // The first text under the button, counting inactive ones.
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            entry.Label = label;
            if (label)
            {
                recorder.Record(label);

                // Bold, the way the title is, and no extra character spacing.
                label.fontStyle = FontStyles.Bold;
                label.characterSpacing = 0f;

                // The underline starts clear and is colored by UpdateButton. Its anchors and pivot
                // are at the button's center, so its position is an offset from that center.
                entry.Underline = UiFactory.NewImage(UnderlineName, button.transform, Color.clear);
                recorder.Add(entry.Underline.gameObject);
                entry.Underline.gameObject.AddComponent<LayoutIgnorer>();
                RectTransform underline = entry.Underline.rectTransform;
                underline.pivot = underline.anchorMin = underline.anchorMax = new Vector2(0.5f, 0.5f);
            }
            return entry;
        }

        private static void DisableImage(StyleRecorder recorder, Transform holder)
        {
            recorder.Disable(holder ? holder.GetComponent<Image>() : null);
        }

        // Colors the label and its underline, the underline at full strength only while hovered,
        // and keeps the underline just below the label's text.
        private static void UpdateButton(Entry entry, bool ending)
        {
            if (!entry.Button || !entry.Label) return;
            bool hovered = IsHovered(entry.Button);
            Color color = WordColor(entry.First, ending);
            // ShownHover starts null, so the first call always colors. An Entry with a Label
            // always has an Underline, since both are set in the same block.
            if (hovered != entry.ShownHover || color != entry.ShownColor)
            {
                entry.ShownHover = hovered;
                entry.ShownColor = color;
                entry.Label.color = color;
                entry.Underline.color = new Color(color.r, color.g, color.b, hovered ? 1f : UnderlineRest);
            }

            Bounds bounds = entry.Label.textBounds;
            // textBounds has no width until the text has been laid out, so the underline waits
            // until then.
            if (bounds == entry.ShownBounds || bounds.size.x <= 0f) return;
            entry.ShownBounds = bounds;

            RectTransform root = (RectTransform)entry.Button.transform;
            // The text's bottom-left and bottom-right corners, in the button's space.
            Vector3 left = root.InverseTransformPoint(entry.Label.transform.TransformPoint(new Vector3(bounds.min.x, bounds.min.y)));
            Vector3 right = root.InverseTransformPoint(entry.Label.transform.TransformPoint(new Vector3(bounds.max.x, bounds.min.y)));
            RectTransform rect = entry.Underline.rectTransform;
            Vector2 center = root.rect.center;
            // With corners at (-40, -10) and (40, -10) and the rect centered on the origin, this
            // gives position (0, -13.5) and size 80 by 1. The line's top then sits 3 below the
            // text.
            rect.anchoredPosition = new Vector2((left.x + right.x) / 2f - center.x,
                left.y - UnderlineGap - UnderlineHeight / 2f - center.y);
            rect.sizeDelta = new Vector2(Mathf.Abs(right.x - left.x), UnderlineHeight);
        }

        // HGButton tracks its own hover; any other MPButton counts as hovered when it is its
        // EventSystem's selected object.
        internal static bool IsHovered(MPButton button)
        {
            HGButton hg = button as HGButton;
            if (hg) return hg.hovering;
            return button.eventSystem && button.eventSystem.currentSelectedGameObject == button.gameObject;
        }

        /// <summary>
        /// Destroying the behavior puts every dialog back.
        /// </summary>
        private void OnDestroy() => RestoreAll();

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  restyled dialog boxes: {dialogs.Count}");
        }

        private sealed class Entry
        {
            public MPButton Button;
            public Image Face;
            public TMP_Text Label;
            public Image Underline;
            public bool First;
            public bool? ShownHover;
            public Color ShownColor;
            public Bounds ShownBounds;
        }

        private sealed class Dialog
        {
            public HudFontSwapper Fonts;
            public bool FontsApplied;
            public Image Panel;
            public RectTransform Band;
            public Rect ShownBand;
            public string ShownHeader;
            public string ShownDescription;
            public bool Ending;
            public readonly StyleRecorder Recorder = new StyleRecorder();
            public readonly HashSet<MPButton> Seen = new HashSet<MPButton>();
            public readonly List<Entry> Buttons = new List<Entry>();
            public int ChildCount = -1;
        }
    }
}
