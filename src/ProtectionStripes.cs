/*
 * Keeps a tiled hatch overlay on a health bar's container. Each LateUpdate creates the overlay if
 * needed, rescans the container's direct Image children when the hierarchy count changes, and
 * finds the active layer drawn with the protection hatch sprite. It copies that layer's rect onto
 * the overlay, tints the overlay from the bar's trailing colour, and moves it in sibling order
 * just past the highest active layer drawn with the white or hatch sprite. OnDestroy removes the
 * overlay.
 */
using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Draws hatched stripes over the health bar's incoming-damage prediction layer, tinted with the bar's
    /// trailing colour, and keeps them just above the highest plain or hatched layer.
    /// </summary>
    internal sealed class ProtectionStripes : MonoBehaviour
    {
        public RoR2.UI.HealthBar Bar;

        public const string StripesName = "SevenUIProtectionStripes";
        private const float ColorTolerance = 0.01f;

        private Image stripes;
        private RectTransform cachedContainer;
        private readonly List<Image> bars = new List<Image>();
        private readonly List<Image> found = new List<Image>();
        /// <summary>
        /// Starting at −1 makes the first Refresh scan regardless of the count.
        /// </summary>
        private int cachedHierarchyCount = -1;

        private void LateUpdate()
        {
            RectTransform container = Bar ? Bar.barContainer : null;
            if (!container)
            {
                return;
            }
            if (!stripes)
            {
                stripes = NewStripes(container);
            }
            Refresh(container);
            Image prediction = null;
            // Stays −1 when no active white or hatch layer exists.
            int border = -1;
            foreach (Image layer in bars)
            {
                if (!layer || !layer.isActiveAndEnabled)
                {
                    continue;
                }
                // If several active layers use this sprite, the last one in sibling order wins.
                if (layer.sprite == FlatSprite.ProtectionHatch)
                {
                    prediction = layer;
                }
                else if (layer.sprite == FlatSprite.White || layer.sprite == FlatSprite.Hatch)
                {
                    border = Mathf.Max(border, layer.transform.GetSiblingIndex());
                }
            }
            // The stripes are shown only while the prediction layer is.
            stripes.enabled = prediction;
            if (!prediction)
            {
                return;
            }
            Tint(Bar.barInfoCollection.trailingOverHealthbarInfo.color);
            RectTransform predictionRect = prediction.rectTransform;
            RectTransform stripesRect = stripes.rectTransform;
            // Values are assigned only when one differs, so an unchanged rect is not rewritten
            // every frame.
            if (stripesRect.anchorMin != predictionRect.anchorMin || stripesRect.anchorMax != predictionRect.anchorMax
                || stripesRect.sizeDelta != predictionRect.sizeDelta || stripesRect.anchoredPosition != predictionRect.anchoredPosition)
            {
                stripesRect.anchorMin = predictionRect.anchorMin;
                stripesRect.anchorMax = predictionRect.anchorMax;
                stripesRect.pivot = predictionRect.pivot;
                stripesRect.sizeDelta = predictionRect.sizeDelta;
                stripesRect.anchoredPosition = predictionRect.anchoredPosition;
            }
            int above = stripes.transform.GetSiblingIndex();
            // Taking the stripes out of their slot shifts the later siblings down by one, so the
            // target is border when the stripes sit below it and border + 1 otherwise. For
            // example, with the stripes at 1 and border 3, index 3 lands just after that layer.
            // With border −1 and the stripes at 0, the target is 0.
            int target = above < border ? border : border + 1;
            if (above != target)
            {
                stripes.transform.SetSiblingIndex(target);
            }
        }

        private void Refresh(RectTransform container)
        {
            // hierarchyCount changes when transforms are added or removed under the container,
            // which triggers a rescan.
            int count = container.hierarchyCount;
            if (container == cachedContainer && count == cachedHierarchyCount)
            {
                return;
            }
            cachedContainer = container;
            cachedHierarchyCount = count;
            bars.Clear();
            container.GetComponentsInChildren(true, found);
            foreach (Image image in found)
            {
                // Only direct children of the container count, and the overlay itself is left out.
                if (image != stripes && image.transform.parent == container)
                {
                    bars.Add(image);
                }
            }
            found.Clear();
        }

        private void Tint(Color health)
        {
            bool plainHealth = SameColor(health, Palette.Health);
            // The plain health colour keeps the untinted sprite under white. Any other colour uses
            // the tinted sprite multiplied by that colour, with alpha forced to 1.
            Sprite sprite = plainHealth ? FlatSprite.ProtectionHatch : FlatSprite.TintedProtectionHatch;
            Color colour = plainHealth ? Color.white : new Color(health.r, health.g, health.b, 1f);
            if (stripes.sprite != sprite)
            {
                stripes.sprite = sprite;
            }
            if (stripes.color != colour)
            {
                stripes.color = colour;
            }
        }

        private static bool SameColor(Color a, Color b)
        {
            // Each channel may differ by less than 0.01, and alpha is ignored.
            return Mathf.Abs(a.r - b.r) < ColorTolerance
                && Mathf.Abs(a.g - b.g) < ColorTolerance
                && Mathf.Abs(a.b - b.b) < ColorTolerance;
        }

        private static Image NewStripes(RectTransform container)
        {
            RectTransform rect = UiFactory.NewObject(StripesName, container);
            Image img = rect.gameObject.AddComponent<Image>();
            img.sprite = FlatSprite.ProtectionHatch;
            img.type = Image.Type.Tiled;
            img.raycastTarget = false;
            // The overlay starts hidden until a prediction layer shows.
            img.enabled = false;
            return img;
        }

        private void OnDestroy()
        {
            if (stripes)
            {
                // The overlay is parented to the bar container, so this component removes it
                // explicitly when destroyed.
                Object.Destroy(stripes.gameObject);
            }
        }
    }
}
