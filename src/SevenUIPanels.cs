/*
 * Builds a stats block of rows and lays it out inside a panel, and records UI state so that state
 * can be put back later. StatsSection creates a divider, an italic caption and pooled label/value
 * text pairs under one root. Set fills the rows and shows or hides them, and Layout then stacks
 * them top-down and returns the height used, so Set must run before Layout. StyleRecorder stores
 * the first-seen state of each image, text, behaviour, transform and layout component before a
 * change is made. Restore writes all of it back, runs the queued undo actions, destroys the added
 * objects and empties every store. Prune drops destroyed keys once the store grows past a
 * threshold that doubles each time.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// A divider, an optional caption and a list of label/value rows, all children of Root; the
    /// parent positions the whole block through Layout.
    /// </summary>
    internal sealed class StatsSection
    {
        public const string SectionName = "SevenUIStats";
        /// <summary>
        /// These spacing constants are in layout units, and Layout multiplies each one by unit;
        /// with unit 2 the gap above the divider is 16.
        /// </summary>
        private const float GapAbove = 8f;
        private const float DividerHeight = 1f;
        private const float GapBelow = 8f;
        private const float RowGap = 2f;
        private const float LabelValueGap = 12f;

        /// <summary>
        /// Root starts inactive and Set keeps it active only while at least one row is shown.
        /// </summary>
        public readonly RectTransform Root;
        private readonly TMP_Text style;
        private readonly float unit;
        private readonly float textSize;
        /// <summary>
        /// Called with every object built through NewObject, including Root itself, because the
        /// field is assigned before Root is created.
        /// </summary>
        private readonly Action<GameObject> created;
        private readonly RectTransform divider;
        private readonly TMP_Text caption;
        /// <summary>
        /// labels and values are parallel lists that always have the same length. They grow in
        /// pairs and never shrink, so entries at index rows and above are hidden spares kept for
        /// reuse.
        /// </summary>
        private readonly List<TMP_Text> labels = new List<TMP_Text>();
        private readonly List<TMP_Text> values = new List<TMP_Text>();
        private int rows;

        /// <summary>
        /// style may be missing, and then new texts keep their default font. Children are created
        /// in a fixed order (divider, then caption, then rows), which sets their sibling order
        /// under Root.
        /// </summary>
        public StatsSection(Transform parent, TMP_Text style, float unit, float textSize,
                            Action<GameObject> created = null)
        {
            this.style = style;
            this.unit = unit;
            this.textSize = textSize;
            this.created = created;
            Root = NewObject(SectionName, parent);
            divider = NewObject("Divider", Root);
            var image = divider.gameObject.AddComponent<Image>();
            image.color = Palette.Divider;
            image.raycastTarget = false;
            caption = NewText("Caption", Palette.HeaderSubtle, TextAlignmentOptions.TopLeft);
            caption.fontStyle = FontStyles.Italic;
            // Hidden until Set provides at least one row.
            Root.gameObject.SetActive(false);
        }

        public bool Shown { get { return rows > 0; } }
        public TMP_Text Caption { get { return caption; } }

        /// <summary>
        /// The caption's width as one unwrapped line, or 0 when the section or the caption is
        /// hidden.
        /// </summary>
        public float CaptionWidth
        {
            get
            {
                if (!Shown || !caption.gameObject.activeSelf)
                {
                    return 0f;
                }
                // Infinite bounds stop wrapping, so the result is the full single-line width.
                return caption.GetPreferredValues(caption.text, float.PositiveInfinity, float.PositiveInfinity).x;
            }
        }

        /// <summary>
        /// parts.Values must have at least as many entries as parts.Labels, and parts.Caption must
        /// not be null, because its Length is read.
        /// </summary>
        public void Set(ItemStatsText.Parts parts)
        {
            rows = parts.Labels.Count;
            // Only missing pairs are created: going from 3 rows to 5 adds two pairs, and going
            // from 5 to 2 creates none and hides indexes 2 to 4 in the loop below.
            while (labels.Count < rows)
            {
                labels.Add(NewText("Label", Palette.HeaderText, TextAlignmentOptions.TopLeft));
                var value = NewText("Value", Palette.Accent, TextAlignmentOptions.TopRight);
                value.fontStyle = FontStyles.Bold;
                values.Add(value);
            }
            for (int index = 0; index < labels.Count; index++)
            {
                bool shown = index < rows;
                labels[index].gameObject.SetActive(shown);
                values[index].gameObject.SetActive(shown);
                // Hidden spares get empty text so they keep no stale values.
                labels[index].text = shown ? parts.Labels[index] : "";
                values[index].text = shown ? parts.Values[index] : "";
            }
            caption.text = parts.Caption;
            // An empty caption is deactivated, and Layout and CaptionWidth then skip it.
            caption.gameObject.SetActive(parts.Caption.Length > 0);
            // A caption with zero rows still leaves the whole section hidden.
            Root.gameObject.SetActive(Shown);
        }

        /// <summary>
        /// Places every child relative to Root's top-left corner, then places Root at (x, top) in
        /// its parent. Returns the total height, or 0 when hidden, so the caller can stack the next
        /// element below.
        /// </summary>
        public float Layout(float x, float top, float width)
        {
            if (!Shown)
            {
                return 0f;
            }
            float y = GapAbove * unit;
            TopLeft(divider, 0f, y, width, DividerHeight * unit);
            // With unit 1 the divider sits at y 8 with height 1, so content starts at y 17.
            y += (DividerHeight + GapBelow) * unit;
            if (caption.gameObject.activeSelf)
            {
                // The caption's height is measured with wrapping at the full section width.
                float height = caption.GetPreferredValues(caption.text, width, 0f).y;
                TopLeft(caption.rectTransform, 0f, y, width, height);
                y += height + RowGap * unit;
            }
            for (int index = 0; index < rows; index++)
            {
                var value = values[index];
                // The value is measured unwrapped and capped at the width, and the label gets what
                // remains minus the gap. With width 200, a value 50 wide and unit 1, the label is
                // 138 wide.
                float valueWidth = Mathf.Min(value.GetPreferredValues(value.text).x, width);
                float labelWidth = Mathf.Max(0f, width - valueWidth - LabelValueGap * unit);
                // Each row is as tall as the taller of its two texts after wrapping, so a wrapped
                // label pushes later rows down.
                float height = Mathf.Max(labels[index].GetPreferredValues(labels[index].text, labelWidth, 0f).y,
                                         value.GetPreferredValues(value.text, valueWidth, 0f).y);
                TopLeft(labels[index].rectTransform, 0f, y, labelWidth, height);
                // The value is placed flush against the right edge.
                TopLeft(value.rectTransform, width - valueWidth, y, valueWidth, height);
                // No gap follows the last row, so y ends exactly at the bottom of the last row.
                y += height + (index < rows - 1 ? RowGap * unit : 0f);
            }
            // Root is sized to the full width and the measured height.
            TopLeft(Root, x, top, width, y);
            return y;
        }

        /// <summary>
        /// Anchors and pivot go to the top-left corner, so x grows rightward and y downward; that
        /// is why y is negated for anchoredPosition.
        /// </summary>
        public static void TopLeft(RectTransform rect, float x, float y, float width, float height)
        {
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Creates a text under Root. It copies the font, material and sprite asset from style when
        /// present, and keeps it non-wrapping-clipped (overflow) and ignored by raycasts.
        /// </summary>
        private TMP_Text NewText(string name, Color color, TextAlignmentOptions alignment)
        {
            var label = NewObject(name, Root).gameObject.AddComponent<TextMeshProUGUI>();
            if (style)
            {
                label.font = style.font;
                label.fontSharedMaterial = style.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(label);
                label.spriteAsset = style.spriteAsset;
            }
            label.fontSize = textSize;
            label.color = color;
            label.alignment = alignment;
            label.enableWordWrapping = true;
            label.overflowMode = TextOverflowModes.Overflow;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// Every object this class creates passes through here, so the created callback sees all of
        /// them.
        /// </summary>
        private RectTransform NewObject(string name, Transform holder)
        {
            var rect = UiFactory.NewObject(name, holder);
            if (created != null)
            {
                created(rect.gameObject);
            }
            return rect;
        }
    }

    /// <summary>
    /// Stores the original state of UI objects the first time they are touched, so Restore can put
    /// them back; later changes to the same object never overwrite the stored value.
    /// </summary>
    internal sealed class StyleRecorder
    {
        /// <summary>
        /// Each store is keyed by a Unity object and holds the value captured at first record.
        /// </summary>
        private readonly Dictionary<Image, ImageLook> images = new Dictionary<Image, ImageLook>();
        private readonly Dictionary<RawImage, (Texture texture, Color color)> rawImages = new Dictionary<RawImage, (Texture, Color)>();
        private readonly Dictionary<TMP_Text, LabelLook> labels = new Dictionary<TMP_Text, LabelLook>();
        private readonly Dictionary<TMP_Text, string> texts = new Dictionary<TMP_Text, string>();
        private readonly Dictionary<Behaviour, bool> enabledStates = new Dictionary<Behaviour, bool>();
        private readonly Dictionary<GameObject, bool> activeStates = new Dictionary<GameObject, bool>();
        private readonly Dictionary<Transform, Quaternion> rotations = new Dictionary<Transform, Quaternion>();
        private readonly Dictionary<Transform, Vector3> scales = new Dictionary<Transform, Vector3>();
        private readonly Dictionary<RectTransform, Vector2> positions = new Dictionary<RectTransform, Vector2>();
        private readonly Dictionary<RectTransform, RectLook> rects = new Dictionary<RectTransform, RectLook>();
        /// <summary>
        /// Extra restore actions queued by OnRestore; Restore runs them once and then drops them.
        /// </summary>
        private readonly List<Action> undos = new List<Action>();
        private readonly Dictionary<HorizontalOrVerticalLayoutGroup, LayoutLook> layouts = new Dictionary<HorizontalOrVerticalLayoutGroup, LayoutLook>();
        private readonly Dictionary<LayoutElement, ElementLook> elements = new Dictionary<LayoutElement, ElementLook>();
        private const int PruneMinimum = 256;
        /// <summary>
        /// Entry count that triggers the next scan for destroyed keys.
        /// </summary>
        private int pruneAt = PruneMinimum;
        /// <summary>
        /// Objects created while styling; Restore destroys them.
        /// </summary>
        private readonly List<UnityEngine.Object> added = new List<UnityEngine.Object>();

        /// <summary>
        /// Unlike the count Prune uses, this total also includes added objects and queued undos.
        /// </summary>
        public int Count { get { return images.Count + rawImages.Count + labels.Count + texts.Count + enabledStates.Count + activeStates.Count + rotations.Count + scales.Count + positions.Count + rects.Count + layouts.Count + elements.Count + added.Count + undos.Count; } }

        public struct ImageLook
        {
            public Sprite Sprite;
            public Image.Type Type;
            public Color Color;
        }

        public struct LabelLook
        {
            public float FontSize;
            public FontStyles FontStyle;
            public float CharacterSpacing;
            public Color Color;
            public TextAlignmentOptions Alignment;
            public Vector4 Margin;
            public bool WordWrapping;
            public TextOverflowModes Overflow;
            public bool AutoSize;
        }

        public struct LayoutLook
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
            public float Spacing;
        }

        public struct ElementLook
        {
            public float MinWidth;
            public float MinHeight;
            public float PreferredWidth;
            public float PreferredHeight;
            public float FlexibleWidth;
            public float FlexibleHeight;
        }

        public struct RectLook
        {
            public Vector2 AnchorMin;
            public Vector2 AnchorMax;
            public Vector2 Pivot;
            public Vector2 Position;
            public Vector2 Size;
        }

        /// <summary>
        /// The static Capture helpers only read state and store nothing, so callers can snapshot a
        /// look without recording it.
        /// </summary>
        public static ImageLook Capture(Image image)
        {
            return new ImageLook { Sprite = image.sprite, Type = image.type, Color = image.color };
        }

        public static LabelLook Capture(TMP_Text label)
        {
            return new LabelLook
            {
                FontSize = label.fontSize,
                FontStyle = label.fontStyle,
                CharacterSpacing = label.characterSpacing,
                Color = label.color,
                Alignment = label.alignment,
                Margin = label.margin,
                WordWrapping = label.enableWordWrapping,
                Overflow = label.overflowMode,
                AutoSize = label.enableAutoSizing
            };
        }

        public static ElementLook Capture(UnityEngine.UI.LayoutElement element) => new ElementLook { MinWidth = element.minWidth, MinHeight = element.minHeight, PreferredWidth = element.preferredWidth, PreferredHeight = element.preferredHeight, FlexibleWidth = element.flexibleWidth, FlexibleHeight = element.flexibleHeight };

        public static LayoutLook Capture(UnityEngine.UI.HorizontalOrVerticalLayoutGroup group) => new LayoutLook { Left = group.padding.left, Right = group.padding.right, Top = group.padding.top, Bottom = group.padding.bottom, Spacing = group.spacing };

        /// <summary>
        /// Only the first call per image stores its look, so repeated styling still restores the
        /// look from before any change.
        /// </summary>
        public void Record(Image image)
        {
            if (image && !images.ContainsKey(image))
            {
                Prune();
                images[image] = Capture(image);
            }
        }

        /// <summary>
        /// Gives image the look already recorded for original. Nothing happens if original was
        /// never recorded or image already has an entry.
        /// </summary>
        public void RecordAs(Image image, Image original)
        {
            if (image && !images.ContainsKey(image) && images.TryGetValue(original, out var look))
            {
                images[image] = look;
            }
        }

        public void Record(RawImage image)
        {
            if (image && !rawImages.ContainsKey(image))
            {
                Prune();
                rawImages[image] = (image.texture, image.color);
            }
        }

        public void Record(TMP_Text label)
        {
            if (label && !labels.ContainsKey(label))
            {
                Prune();
                labels[label] = Capture(label);
            }
        }

        /// <summary>
        /// Returns the recorded look, not the current one.
        /// </summary>
        public bool TryGet(TMP_Text label, out LabelLook look)
        {
            return labels.TryGetValue(label, out look);
        }

        /// <summary>
        /// Text content is kept apart from style, so a label's words and its look can be recorded
        /// independently.
        /// </summary>
        public void RecordText(TMP_Text label)
        {
            if (label && !texts.ContainsKey(label))
            {
                Prune();
                texts[label] = label.text;
            }
        }

        /// <summary>
        /// Saves the enabled flag before the first change only. If it was true, SetEnabled(false)
        /// then SetEnabled(true) still restores true.
        /// </summary>
        public void SetEnabled(Behaviour behaviour, bool enabled)
        {
            if (!behaviour)
            {
                return;
            }
            if (!enabledStates.ContainsKey(behaviour))
            {
                Prune();
                enabledStates[behaviour] = behaviour.enabled;
            }
            behaviour.enabled = enabled;
        }

        public void Disable(Behaviour behaviour)
        {
            SetEnabled(behaviour, false);
        }

        /// <summary>
        /// Saves activeSelf, not activeInHierarchy, which matches what SetActive later writes back.
        /// </summary>
        public void SetActive(GameObject gameObject, bool active)
        {
            if (!gameObject)
            {
                return;
            }
            if (!activeStates.ContainsKey(gameObject))
            {
                Prune();
                activeStates[gameObject] = gameObject.activeSelf;
            }
            gameObject.SetActive(active);
        }

        public void SetLocalRotation(Transform transform, Quaternion rotation)
        {
            if (!transform)
            {
                return;
            }
            if (!rotations.ContainsKey(transform))
            {
                Prune();
                rotations[transform] = transform.localRotation;
            }
            transform.localRotation = rotation;
        }

        public void SetLocalScale(Transform transform, Vector3 scale)
        {
            if (!transform)
            {
                return;
            }
            if (!scales.ContainsKey(transform))
            {
                Prune();
                scales[transform] = transform.localScale;
            }
            transform.localScale = scale;
        }

        /// <summary>
        /// Saves the first anchored position, then applies the new one.
        /// </summary>
        public void SetAnchoredPosition(RectTransform rect, Vector2 position)
        {
            if (!rect)
            {
                return;
            }
            if (!positions.ContainsKey(rect))
            {
                Prune();
                positions[rect] = rect.anchoredPosition;
            }
            rect.anchoredPosition = position;
        }

        public bool HasPosition(RectTransform rect) => positions.ContainsKey(rect);

        /// <summary>
        /// Records anchors, pivot, position and size without changing anything.
        /// </summary>
        public void RecordRect(RectTransform rect)
        {
            if (rect && !rects.ContainsKey(rect))
            {
                Prune();
                rects[rect] = new RectLook { AnchorMin = rect.anchorMin, AnchorMax = rect.anchorMax, Pivot = rect.pivot, Position = rect.anchoredPosition, Size = rect.sizeDelta };
            }
        }

        public bool HasRect(RectTransform rect) => rects.ContainsKey(rect);

        /// <summary>
        /// Adds a delegate only if an equal one is not already queued, so registering the same
        /// action twice runs it once.
        /// </summary>
        public void OnRestore(Action undo)
        {
            if (!undos.Contains(undo))
            {
                undos.Add(undo);
            }
        }

        /// <summary>
        /// Counts only dictionary entries. At 256 or more it removes destroyed keys and sets the
        /// next threshold to twice the count before removal; 300 entries makes the next check wait
        /// for 600.
        /// </summary>
        private void Prune()
        {
            int count = images.Count + rawImages.Count + labels.Count + texts.Count + enabledStates.Count
                      + activeStates.Count + rotations.Count + scales.Count + positions.Count + rects.Count
                      + layouts.Count + elements.Count;
            if (count < pruneAt)
            {
                return;
            }
            RemoveDestroyed(images);
            RemoveDestroyed(rawImages);
            RemoveDestroyed(labels);
            RemoveDestroyed(texts);
            RemoveDestroyed(enabledStates);
            RemoveDestroyed(activeStates);
            RemoveDestroyed(rotations);
            RemoveDestroyed(scales);
            RemoveDestroyed(positions);
            RemoveDestroyed(rects);
            RemoveDestroyed(layouts);
            RemoveDestroyed(elements);
            pruneAt = Math.Max(PruneMinimum, count * 2);
        }

        /// <summary>
        /// Keys are collected first because removing from a dictionary while enumerating it throws.
        /// A destroyed Unity object tests false even though the reference is not null.
        /// </summary>
        private static void RemoveDestroyed<TKey, TValue>(Dictionary<TKey, TValue> entries) where TKey : UnityEngine.Object
        {
            List<TKey> destroyed = null;
            foreach (var key in entries.Keys)
            {
                if (!key)
                {
                    if (destroyed == null)
                    {
                        destroyed = new List<TKey>();
                    }
                    destroyed.Add(key);
                }
            }
            if (destroyed == null)
            {
                return;
            }
            foreach (var key in destroyed)
            {
                entries.Remove(key);
            }
        }

        /// <summary>
        /// Layout groups and layout elements follow the same first-record-wins rule as the other
        /// stores.
        /// </summary>
        public void Record(UnityEngine.UI.HorizontalOrVerticalLayoutGroup group)
        { if (group && !layouts.ContainsKey(group)) { Prune(); layouts[group] = Capture(group); } }
        public bool TryGet(UnityEngine.UI.HorizontalOrVerticalLayoutGroup group, out LayoutLook look) => layouts.TryGetValue(group, out look);
        public void Record(UnityEngine.UI.LayoutElement element)
        { if (element && !elements.ContainsKey(element)) { Prune(); elements[element] = Capture(element); } }
        public bool TryGet(UnityEngine.UI.LayoutElement element, out ElementLook look) => elements.TryGetValue(element, out look);

        /// <summary>
        /// Stored without checks; Restore skips anything null or already destroyed.
        /// </summary>
        public void Add(UnityEngine.Object created)
        {
            added.Add(created);
        }

        public static void Apply(Image image, ImageLook look)
        {
            image.sprite = look.Sprite;
            image.type = look.Type;
            image.color = look.Color;
        }

        public static void ApplyStyle(TMP_Text label, LabelLook look)
        {
            label.fontSize = look.FontSize;
            label.fontStyle = look.FontStyle;
            label.characterSpacing = look.CharacterSpacing;
            label.color = look.Color;
            label.alignment = look.Alignment;
            label.margin = look.Margin;
            label.enableWordWrapping = look.WordWrapping;
            label.overflowMode = look.Overflow;
            label.enableAutoSizing = look.AutoSize;
        }

        public static void Apply(UnityEngine.UI.LayoutElement element, ElementLook look)
        {
            element.minWidth = look.MinWidth;
            element.minHeight = look.MinHeight;
            element.preferredWidth = look.PreferredWidth;
            element.preferredHeight = look.PreferredHeight;
            element.flexibleWidth = look.FlexibleWidth;
            element.flexibleHeight = look.FlexibleHeight;
        }

        public static void Apply(UnityEngine.UI.HorizontalOrVerticalLayoutGroup group, LayoutLook look)
        {
            // The padding is replaced with a new RectOffset built from the saved values.
            group.padding = new RectOffset(look.Left, look.Right, look.Top, look.Bottom);
            group.spacing = look.Spacing;
        }

        /// <summary>
        /// Writes every saved value back to objects that still exist. Active states follow enabled
        /// and layout values, and full rects follow anchored positions, so a rect record overrides
        /// a position record for the same transform.
        /// </summary>
        public void Restore()
        {
            foreach (var entry in images)
            {
                if (entry.Key) Apply(entry.Key, entry.Value);
            }
            foreach (var entry in rawImages)
            {
                if (entry.Key)
                {
                    entry.Key.texture = entry.Value.texture;
                    entry.Key.color = entry.Value.color;
                }
            }
            foreach (var entry in labels)
            {
                if (entry.Key) ApplyStyle(entry.Key, entry.Value);
            }
            foreach (var entry in texts)
            {
                if (entry.Key) entry.Key.text = entry.Value;
            }
            foreach (var entry in enabledStates)
            {
                if (entry.Key) entry.Key.enabled = entry.Value;
            }
            foreach (var entry in layouts)
            {
                if (entry.Key) Apply(entry.Key, entry.Value);
            }
            foreach (var entry in elements)
            {
                if (entry.Key) Apply(entry.Key, entry.Value);
            }
            foreach (var entry in activeStates)
            {
                if (entry.Key) entry.Key.SetActive(entry.Value);
            }
            foreach (var entry in positions)
            {
                if (entry.Key) entry.Key.anchoredPosition = entry.Value;
            }
            foreach (var entry in rects)
            {
                if (entry.Key)
                {
                    entry.Key.anchorMin = entry.Value.AnchorMin;
                    entry.Key.anchorMax = entry.Value.AnchorMax;
                    entry.Key.pivot = entry.Value.Pivot;
                    entry.Key.anchoredPosition = entry.Value.Position;
                    entry.Key.sizeDelta = entry.Value.Size;
                }
            }
            foreach (var entry in rotations)
            {
                if (entry.Key) entry.Key.localRotation = entry.Value;
            }
            foreach (var entry in scales)
            {
                if (entry.Key) entry.Key.localScale = entry.Value;
            }
            // Copying to an array lets an undo call OnRestore without breaking the loop; anything
            // added during the loop is dropped by the clear below.
            var pendingUndos = undos.ToArray();
            undos.Clear();
            foreach (var undo in pendingUndos)
            {
                undo();
            }
            foreach (var created in added)
            {
                if (created)
                {
                    // Destroy takes effect later in the frame, so a created GameObject is hidden
                    // and detached first, which removes it from the hierarchy at once.
                    if (created is GameObject gameObject)
                    {
                        gameObject.SetActive(false);
                        gameObject.transform.SetParent(null, false);
                    }
                    UnityEngine.Object.Destroy(created);
                }
            }
            // All stores are emptied so the next changes record fresh originals; pruneAt keeps its
            // current value.
            images.Clear();
            rawImages.Clear();
            labels.Clear();
            texts.Clear();
            enabledStates.Clear();
            activeStates.Clear();
            rotations.Clear();
            scales.Clear();
            positions.Clear();
            rects.Clear();
            undos.Clear();
            layouts.Clear();
            elements.Clear();
            added.Clear();
        }
    }
}
