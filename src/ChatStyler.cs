using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RoR2.UI;
namespace SevenUI
{
    /// <summary>
    /// Chat as a framed panel: the line in a dark field with a thin edge and an accent
    /// stroke down the left.
    ///
    /// The border is a <see cref="PixelOutline"/> and the accent stroke is a flat strip,
    /// both sized to whole pixels on the game's canvas scaler.
    /// </summary>
    internal sealed class ChatStyler : IStyler
    {
        /// <summary>
        /// Path from each chat box to the image that frames its input line; chat boxes without it
        /// are skipped.
        /// </summary>
        private const string InputFieldPath = "PermanentBG/Input Field";

        // Created by this styler (a pixel outline and the flat accent strip).
        public const string OutlineName = "SevenUIChatOutline";
        public const string EdgeName = "SevenUIChatEdge";

        // The game's canvas scale: these resolve to whole pixels.
        private const float Canvas = 1.0235415f;
        /// <summary>
        /// One pixel: the canvas scale times one.
        /// </summary>
        private const float OutlineEdge = Canvas;
        /// <summary>
        /// Two pixels: 2 × 1.0235415 = 2.047083, so the accent stroke is two whole pixels wide.
        /// </summary>
        private const float EdgeWidth = 2.047083f;

        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly List<(Image field, Graphic[] frame)> fields = new List<(Image, Graphic[])>();
        private readonly List<ChatBox> chats = new List<ChatBox>();

        public ChatStyler(Transform root)
        {
            this.root = root;
        }

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public void Apply()
        {
            // The list is reused on every pass and cleared at the end so it holds no chat boxes
            // between passes.
            root.GetComponentsInChildren(includeInactive: true, chats);
            foreach (var chatBox in chats)
            {
                var parentPanel = chatBox.transform.Find(InputFieldPath);
                var image = parentPanel ? parentPanel.GetComponent<Image>() : null;
                if (!image)
                {
                    continue;
                }

                // Recorded before the sprite, type and color change so Restore can put them back.
                recorder.Record(image);
                image.sprite = null; // null sprite is shown as a flat box
                image.type = Image.Type.Simple;
                image.color = Palette.GhostButton;

                // An outline already present means an earlier pass built this frame and registered
                // it, so it is not built or registered again.
                if (parentPanel.Find(OutlineName))
                {
                    continue;
                }

                var outline = PixelOutline.Add(parentPanel, OutlineName, Palette.Divider, OutlineEdge);
                recorder.Add(outline.gameObject);

                var edge = NewImage(EdgeName, parentPanel, Palette.Accent);
                var stripe = (RectTransform)edge.transform;
                // With anchorMax.x at 0 the strip sits on the left edge at full height, and
                // sizeDelta.x alone sets its width.
                stripe.anchorMax = new Vector2(0f, 1f);
                stripe.pivot = new Vector2(0f, 0.5f);
                stripe.sizeDelta = new Vector2(EdgeWidth, 0f);
                // The stripe goes first, then the outline goes in front of it. Both end up before
                // the text, so the text draws over them.
                stripe.SetAsFirstSibling();

                // Under the text, inside the border.
                outline.transform.SetAsFirstSibling();

                // Registered so Update can show and hide the frame along with the field.
                fields.Add((image, new Graphic[] { outline, edge.GetComponent<Image>() }));
            }
            chats.Clear();
            // Runs once now so a new frame matches its field at once, not one frame late.
            Update();
        }

        /// <summary>
        /// Shows each field's frame exactly while the game shows the field itself.
        /// </summary>
        public void Update()
        {
            foreach (var registered in fields)
            {
                var field = registered.field;
                var frame = registered.frame;
                // A destroyed field reads as false, which hides its frame.
                var shown = field && field.enabled;
                foreach (var piece in frame)
                {
                    // Writes only on a change, because each write to enabled runs the graphic's
                    // enable or disable handling.
                    if (piece && piece.enabled != shown)
                    {
                        piece.enabled = shown;
                    }
                }
            }
        }

        public void Restore()
        {
            recorder.Restore();
            // Cleared so Update stops toggling frames once the recorded state is undone.
            fields.Clear();
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  restyled chat values: {recorder.Count}, outlined input fields: {fields.Count}");
        }

        private Image NewImage(string name, Transform field, Color color)
        {
            var rect = UiFactory.NewObject(name, field);
            var self = rect.gameObject;
            recorder.Add(self);
            UiFactory.Stretch(rect);
            // Kept out of any layout group on the field, which would otherwise move or resize the
            // strip.
            self.AddComponent<LayoutElement>().ignoreLayout = true;
            var image = self.AddComponent<Image>();
            image.color = color;
            // Takes no clicks, so the input field under it still receives them.
            image.raycastTarget = false;
            return image;
        }
    }
}
