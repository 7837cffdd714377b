using RoR2.UI;
using RoR2.UI.SkinControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Builds the pieces a picker's buttons are made of — the tier strip, the count, the marks, the
    /// words and their stat readout — plus the placing helpers.
    /// </summary>
    internal sealed class PickerUi
    {
        private readonly PickerPanel owner;

        public PickerUi(PickerPanel owner, PickerSource source, StyleRecorder recorder, RectTransform juice,
            TMP_Text title)
        {
            this.owner = owner;
            Source     = source;
            Recorder   = recorder;
            Juice      = juice;
            Title      = title;
        }

        /// <summary>What the picker reads its options from.</summary>
        public PickerSource Source { get; }

        public StyleRecorder Recorder { get; }

        /// <summary>The root the picker's pieces are added under.</summary>
        public RectTransform Juice { get; }

        /// <summary>The panel's title, for its font.</summary>
        public TMP_Text Title { get; }

        /// <summary>Whether options show their full descriptions.</summary>
        public bool FullDescriptions { get; set; }

        /// <summary>Reads the option's description and splits it, then restyles one of the game's buttons.</summary>
        public PickerButton StyleButton(MPButton button, PickerEntry entry, Color face)
        {
            // A null entry gets an empty description, and no pickup.
            string described = entry != null ? entry.Description(button, FullDescriptions) : "";
            PickerButton styled = new PickerButton
            {
                Button          = button,
                Hover           = button as HGButton,
                Entry           = entry,
                Pickup          = entry != null ? entry.Pickup : null,
                LookingGlassNote = Corruption.HasLookingGlassNote(described),
                DescriptionText = Corruption.StyleLookingGlassNote(described)
            };
            // The note check and its styling both read the raw text; the parts are split from the
            // styled text.
            styled.Parts = ItemStatsText.Split(styled.DescriptionText);

            // The skin controller and tooltips are switched off through the recorder, like every
            // change here, so the game's look can be put back.
            Recorder.SetEnabled(button.GetComponent<ButtonSkinController>(), false);
            foreach (TooltipProvider tip in button.GetComponents<TooltipProvider>())
            {
                Recorder.SetEnabled(tip, false);
            }

            // ColorBlock is a struct, so the restore closure holds the untouched original and
            // editing quiet leaves it alone.
            ColorBlock colors = button.colors;
            Recorder.OnRestore(() => { if (button) { button.colors = colors; } });
            // Selectable tints multiply the graphic's colour. With white in every state the face
            // colour shows unchanged. The disabled colour is kept, so a non-interactable button
            // still dims.
            ColorBlock quiet = colors;
            quiet.normalColor      = Color.white;
            quiet.highlightedColor = Color.white;
            quiet.pressedColor     = Color.white;
            quiet.selectedColor    = Color.white;
            button.colors          = quiet;

            // button.image may be unset; the Image on the same object is used then.
            Image frame = button.image ? button.image : button.GetComponent<Image>();
            if (frame)
            {
                Recorder.Record(frame);
                // No sprite on a Simple image gives a solid rect in the face colour.
                frame.sprite = null;
                frame.type   = Image.Type.Simple;
                frame.color  = face;

                // A custom material is dropped for the default one, and put back on restore.
                Material material = frame.material;
                // Reading material gives the default one when none is set, so only a custom
                // material differs here.
                if (material != frame.defaultMaterial)
                {
                    Recorder.OnRestore(() =>
                    {
                        if (frame)
                        {
                            frame.material = material;
                        }
                    });
                    frame.material = null;
                }
            }

            // The game's own outlines are hidden; the slot's PixelOutline marks the hovered option
            // instead.
            Transform baseOutline = button.transform.Find(PickerPanel.BaseOutlineName);
            Recorder.Disable(baseOutline ? baseOutline.GetComponent<Image>() : null);
            Transform hover = button.transform.Find(PickerPanel.HoverOutlineName);
            Recorder.Disable(hover ? hover.GetComponent<Image>() : null);

            HGButton hgButton = styled.Hover;
            // Nothing is recorded when there is no image to clear.
            if (hgButton && hgButton.imageOnInteractable)
            {
                Image interactable = hgButton.imageOnInteractable;
                Recorder.OnRestore(() => { if (hgButton) { hgButton.imageOnInteractable = interactable; } });
                hgButton.imageOnInteractable = null;
            }

            Transform quantity = button.transform.Find(PickerPanel.LookingGlassCountName);
            // Only an active quantity is switched off, so restore only touches what this changed.
            if (quantity && quantity.gameObject.activeSelf)
            {
                Recorder.SetActive(quantity.gameObject, false);
            }

            Transform icon = button.transform.Find(PickerPanel.IconName);
            if (icon)
            {
                // Recorded before StyleSlot moves and resizes it, so the rect can be put back.
                styled.Icon = (RectTransform)icon;
                Recorder.RecordRect(styled.Icon);
            }

            return styled;
        }

        /// <summary>The tier color along a slot's bottom edge.</summary>
        public void AddTierStrip(RectTransform slot, PickerEntry entry)
        {
            RectTransform strip = NewImage("TierStrip", slot, entry != null ? entry.Color : Palette.Text);
            strip.anchorMin = Vector2.zero;
            strip.anchorMax = new Vector2(1f, 0f);
            strip.pivot     = new Vector2(0.5f, 0f);
            // Spans the slot's full width along its bottom edge, at a fixed height.
            strip.sizeDelta = new Vector2(0f, PickerPanel.TierStripHeight);
        }

        /// <summary>The collected count, drawn over the icon's corner.</summary>
        public TMP_Text AddCount(RectTransform slot)
        {
            TMP_Text count          = AddText("Count", slot, PickerPanel.CountSize, Color.white);
            count.gameObject.AddComponent<CondensedText>();
            count.fontStyle         = FontStyles.Bold;
            count.alignment         = TextAlignmentOptions.BottomRight;
            // The bottom margin equals the tier strip's height, 3.0706244, so the count sits just
            // on top of the strip. The right margin is the same.
            count.margin            = new Vector4(0f, 0f, PickerPanel.CountInset, PickerPanel.CountInset);
            PickerPanel.Stretch(count.rectTransform);
            return count;
        }

        /// <summary>The corruption's corner mark, hidden until it is needed.</summary>
        public Image AddCorruptMark(RectTransform slot)
        {
            RectTransform holder = NewImage("CorruptMark", slot, Palette.CountVoid);
            holder.anchorMin        = new Vector2(0f, 1f);
            holder.anchorMax        = new Vector2(0f, 1f);
            holder.pivot            = new Vector2(0f, 1f);
            holder.anchoredPosition = Vector2.zero;
            holder.sizeDelta        = new Vector2(PickerPanel.CorruptMarkSize, PickerPanel.CorruptMarkSize);

            Image image             = holder.GetComponent<Image>();
            image.sprite            = FlatIcons.Corner;
            // Starts hidden; the caller turns it on where the option needs it.
            image.enabled           = false;

            return image;
        }

        /// <summary>The accent ring the hovered slot wears.</summary>
        public PixelOutline AddOutline(RectTransform holder)
        {
            // The default ring is Palette.Accent, 2.047083 wide.
            return AddOutline(holder, Palette.Accent, PickerPanel.OutlineEdge);
        }

        /// <summary>A ring in the colour given.</summary>
        public PixelOutline AddOutline(RectTransform holder, Color color, float edge)
        {
            PixelOutline outline = PixelOutline.Add(holder, "Outline", color, edge);
            Recorder.Add(outline.gameObject);
            return outline;
        }

        /// <summary>One of the panel's words, styled and anchored top-left; placed by the body, which sizes it.</summary>
        public TMP_Text AddText(string name, RectTransform holder, float size, Color color)
        {
            RectTransform rect     = owner.NewObject(name, holder);
            TextMeshProUGUI text   = rect.gameObject.AddComponent<TextMeshProUGUI>();

            // Without a title, the text keeps TextMeshPro's default font.
            if (Title)
            {
                text.font             = Title.font;
                text.fontSharedMaterial = Title.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(text);
                text.spriteAsset      = Title.spriteAsset;
            }

            text.fontSize             = size;
            text.color                = color;
            text.alignment            = TextAlignmentOptions.TopLeft;
            text.enableWordWrapping   = true;
            // Nothing is cut off; the body measures the text and sizes the rect to fit.
            text.overflowMode         = TextOverflowModes.Overflow;
            // Takes no clicks, so the words never block the buttons beneath.
            text.raycastTarget        = false;

            rect.pivot                = new Vector2(0f, 1f);
            // Pivot and both anchors sit top-left, so anchoredPosition and sizeDelta read as a
            // plain offset and size.
            rect.anchorMin            = rect.pivot;
            rect.anchorMax            = rect.pivot;
            return text;
        }

        /// <summary>The stat readout.</summary>
        public StatsSection NewStats(Transform holder)
        {
            return new StatsSection(holder, Title, PickerPanel.Canvas, PickerPanel.DescriptionSize,
                made => Recorder.Add(made));
        }

        /// <summary>A rect image of the color given, which takes no clicks.</summary>
        public RectTransform NewImage(string name, Transform holder, Color color)
        {
            RectTransform rect = owner.NewObject(name, holder);
            Graphic       shown = rect.gameObject.AddComponent<Image>();
            shown.color          = color;
            shown.raycastTarget  = false;
            return rect;
        }

        /// <summary>The height the text wraps to at the width it is placed in.</summary>
        public static float Measure(TMP_Text text, float width)
        {
            // A missing text measures 0, so an absent piece takes no room.
            return text ? text.GetPreferredValues(text.text, width, 0f).y : 0f;
        }

        /// <summary>Anchors a rect to the top edge, spanning the parent's width at the height given.</summary>
        public static void AcrossTop(RectTransform rect, float height)
        {
            rect.anchorMin        = new Vector2(0f, 1f);
            rect.anchorMax        = Vector2.one;
            rect.pivot            = new Vector2(0.5f, 1f);
            rect.anchoredPosition = Vector2.zero;
            // A width of 0 between anchors at 0 and 1 spans the parent exactly.
            rect.sizeDelta        = new Vector2(0f, height);
        }

        /// <summary>Anchors a rect to its parent's top-left, dropped a little into it and sized explicitly.</summary>
        public static void TopLeft(RectTransform rect, float x, float y, float width, float height)
        {
            rect.pivot            = new Vector2(0f, 1f);
            // Pivot and both anchors are all top-left; y is negated because anchoredPosition's y
            // points up.
            rect.anchorMax        = rect.anchorMin = rect.pivot;
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta        = new Vector2(width, height);
        }
    }
}
