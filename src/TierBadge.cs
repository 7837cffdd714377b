/*
 * Draws a rounded, tier-tinted backing shape behind the first badge link in a TextMeshPro label.
 * Measure runs from the label's pre-render event and stores the link's center, advance width,
 * point size and tint. LateUpdate reads those fields, converts them into the parent's space, snaps
 * the sizes to whole screen pixels, and places an outline Image with an inset fill Image just
 * before the label. The Images are created on the first frame something is shown, live under the
 * label's parent, and are removed in OnDestroy.
 */
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // Put the flat button shape behind a tier-colored drone name.
    // Measured rather than guessed: the link's character quads, through the font's cap height, sized to a rounded rect.
    // Measures in a pre-render callback, and draws LateUpdate, after TextMeshPro has laid the mesh out.
    internal sealed class TierBadge : MonoBehaviour
    {
        /// <summary>
        /// Padding, corner radius and border are fractions of the link's point size, so the badge
        /// scales with the text.
        /// </summary>
        public const float PadXEm = 0.3f;
        private const float PadYEm = 0.34f;
        private const float RadiusEm = 0.24f;
        public const float BorderEm = 0.08f;
        private const float FillShade = 0.32f;
        private const float FillAlpha = 0.9f;
        private const float BorderShade = 0.55f;
        public const string OutlineName = "SevenUITierBadgeOutline";
        public const string FillName = "SevenUITierBadgeFill";

        private TMP_Text label;
        private Image outline;
        private Image fill;
        private bool shown;
        private Vector2 middle;
        private float width;
        private float em;
        private Color color;

        /// <summary>
        /// Adds at most one badge per label; a null label, or one that already has a badge, is left
        /// alone.
        /// </summary>
        public static void Attach(TMP_Text label)
        {
            if (label && !label.GetComponent<TierBadge>()) label.gameObject.AddComponent<TierBadge>();
        }

        private void OnEnable()
        {
            label = GetComponent<TMP_Text>();
            if (!label) return;
            label.OnPreRenderText += Measure;
            // Enable can come after the first pre-render, so measure what is already there.
            if (label.textInfo != null) Measure(label.textInfo);
        }

        private void OnDisable()
        {
            if (label) label.OnPreRenderText -= Measure;
            Show(false);
        }

        private void OnDestroy()
        {
            // The Images are children of the label's parent, not of this object, so they would
            // outlive it without this.
            if (outline) Destroy(outline.gameObject);
            if (fill) Destroy(fill.gameObject);
        }

        private void Measure(TMP_TextInfo info)
        {
            shown = false;
            if (info == null) return;
            for (int link = 0; link < info.linkCount; link++)
            {
                TMP_LinkInfo entry = info.linkInfo[link];
                // Only the first badge link is used; if its characters are out of range or
                // invisible the badge stays hidden and later links are not tried.
                if (!DroneTier.IsBadgeLink(entry.GetLinkID(), out color)) continue;
                int first = entry.linkTextfirstCharacterIndex;
                int last = first + entry.linkTextLength - 1;
                if (first < 0 || last >= info.characterCount || !info.characterInfo[first].isVisible || !info.characterInfo[last].isVisible) return;
                TMP_CharacterInfo head = info.characterInfo[first];
                TMP_CharacterInfo tail = info.characterInfo[last];
                float left = Mathf.Min(head.bottomLeft.x, head.topLeft.x);
                float right = Mathf.Max(tail.bottomRight.x, tail.topRight.x);
                float bottom = Mathf.Min(head.bottomLeft.y, tail.bottomRight.y);
                float top = Mathf.Max(head.topLeft.y, tail.topRight.y);
                middle = new Vector2((left + right) / 2f, (bottom + top) / 2f);
                // The advance, not the ink: the space that follows is outside the link, and the pad should read as one.
                width = tail.xAdvance - head.origin;
                em = head.pointSize;
                shown = em > 0f;
                return;
            }
        }

        private void LateUpdate()
        {
            Show(shown && label && label.isActiveAndEnabled);
            if (!shown || !outline) return;

            // The label lives in a layout group, whose own scale can differ from the parent we draw next to.
            Transform parent = label.transform.parent;
            Canvas canvas = label.canvas ? label.canvas.rootCanvas : null;
            float layout = canvas && canvas.transform.lossyScale.x > 0f ? label.transform.lossyScale.x / canvas.transform.lossyScale.x : 1f;
            // step is the length, in the label's units, of one screen pixel; for example a canvas
            // scale factor of 2 with no extra layout scale gives 0.5.
            float step = 1f / Mathf.Max((canvas ? canvas.scaleFactor : 1f) * layout, 0.000001f);
            // The border is rounded to whole pixels and is never thinner than one: at em 20 and
            // step 0.5, 0.08 × 20 = 1.6 becomes 3 pixels, a border of 1.5.
            float border = Mathf.Max(1f, Mathf.Round(BorderEm * em / step)) * step;
            float capHeight = CapHeight();
            // At em 20, step 0.5, a measured width of 100 and the 0.7 em fallback cap height, 100
            // + 12 by 14 + 13.6 snaps to 112 by 27.5.
            Vector2 size = new Vector2(Mathf.Round((width + PadXEm * 2f * em) / step) * step, Mathf.Round((capHeight + PadYEm * 2f * em) / step) * step);
            Vector3 position = parent.InverseTransformPoint(label.transform.TransformPoint(middle));
            float scale = parent.lossyScale.x > 0f ? label.transform.lossyScale.x / parent.lossyScale.x : 1f;

            // The badge is kept out of layout, so size it ourselves.
            Place(outline, position, size * scale, RadiusEm * em * scale);
            // The fill is inset by the border on every side and its radius shrinks by the same
            // amount, so the outline shows as an even ring; in the example above that is 109 by
            // 24.5 with radius 4.8 − 1.5 = 3.3.
            Place(fill, position, (size - 2f * border * Vector2.one) * scale, Mathf.Max(RadiusEm * em - border, 0f) * scale);

            float alpha = label.color.a;
            outline.color = Shade(color, BorderShade, alpha);
            fill.color = Shade(color, FillShade, FillAlpha * alpha);

            // Keeps the order outline, fill, label among the siblings so the label draws on top;
            // the indices are rewritten only when that order has been lost.
            int sibling = label.transform.GetSiblingIndex();
            if (fill.transform.GetSiblingIndex() != sibling - 1 || outline.transform.GetSiblingIndex() != sibling - 2)
            {
                outline.transform.SetSiblingIndex(sibling);
                fill.transform.SetSiblingIndex(label.transform.GetSiblingIndex());
            }
        }

        // Measured per font, not fixed.
        private float CapHeight()
        {
            TMP_FontAsset asset = label.font;
            // capLine over the font's point size gives the cap height as a fraction of an em;
            // without usable face data 0.7 em is used.
            if (asset && asset.faceInfo.pointSize > 0f && asset.faceInfo.capLine > 0f) return asset.faceInfo.capLine / asset.faceInfo.pointSize * em;
            return 0.7f * em;
        }

        private static void Place(Image image, Vector3 position, Vector2 size, float radius)
        {
            RectTransform rect = image.rectTransform;
            rect.localPosition = position;
            rect.sizeDelta = size;

            // Scales the sprite's corner to the requested radius.
            image.pixelsPerUnitMultiplier = radius > 0f ? 6f / radius : 100f;
        }

        private static Color Shade(Color color, float shade, float alpha)
        {
            return new Color(color.r * shade, color.g * shade, color.b * shade, alpha);
        }

        private void Show(bool show)
        {
            if (show && !outline)
            {
                outline = NewImage(OutlineName);
                fill = NewImage(FillName);
            }
            if (outline && outline.enabled != show)
            {
                outline.enabled = show;
                fill.enabled = show;
            }
        }

        private Image NewImage(string name)
        {
            RectTransform rect = UiFactory.NewObject(name, label.transform.parent);
            rect.gameObject.AddComponent<LayoutIgnorer>();
            rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(0.5f, 0.5f);
            Image image = rect.gameObject.AddComponent<Image>();
            image.sprite = FlatSprite.Rounded;
            image.type = Image.Type.Sliced;
            image.raycastTarget = false;
            image.enabled = false;
            return image;
        }
    }
}
