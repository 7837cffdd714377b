using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // The HUD's skill slot row, measured in 1080-line canvas pixels, and the resize that lays the
    // slots out at a fixed size and spacing.
    internal sealed class SkillRow
    {
        public const string DividerName = "SevenUISkillDivider";
        private const string UtilityAreaName = "UtilityArea";
        public const string DroneOverlayName = "DroneTechDronesOverlay";
        public const string DroneSlotName = "DroneSlot";
        public const float SlotSize = 68f;
        public const float Gap = 8f;
        private const float KeyGap = 5f;
        private const float KeyLineHeight = 1.2f;
        private const float DividerWidth = 2f;
        private const float DividerMargin = 4f;
        public const float DividedExtraGap = 18f;
        /// <summary>
        /// Equals DividedExtraGap over SlotSize: 18 / 68 = 0.2647059.
        /// </summary>
        public const float DividedExtraGapShare = 0.2647059f;

        private readonly RectTransform scaler;
        /// <summary>
        /// ScalerLength and Measure use this as canvas pixels per scaler unit. For example, 1.5
        /// makes a 68 px slot 45.33 scaler units.
        /// </summary>
        private readonly float unit;

        // Relative scale differences under this are left alone.
        private const float FitTolerance = 0.01f;

        // The slot row's bounds before and after the resize, so the displays filled in later can follow.
        private Rect rowBefore;
        private Rect rowAfter;
        private bool applied;
        private readonly HashSet<RectTransform> followed = new HashSet<RectTransform>();
        private readonly System.Collections.Generic.List<RoR2.UI.BaggedCardController> bagCards = new System.Collections.Generic.List<RoR2.UI.BaggedCardController>();
        private SkillRow(RectTransform scaler, float unit)
        {
            this.scaler = scaler;
            this.unit = unit;
        }

        /// <summary>The row's geometry, or null while RoR2 has not laid it out.</summary>
        public static SkillRow Measure(HUD hud, Transform root)
        {
            SkillIcon[] slots = hud.skillIcons;
            if (slots == null || slots.Length == 0) return null;
            RectTransform row = slots[0] ? slots[0].transform.parent as RectTransform : null;
            if (!row) return null;
            foreach (SkillIcon slot in slots)
                if (!slot || slot.transform.parent != row) return null; // mid-rebuild: try next frame

            Canvas canvas = root.GetComponent<Canvas>();
            // With a null camera, WorldToScreenPoint treats world space as screen space, which is
            // what an overlay canvas needs.
            Camera camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Rect screen = UiFactory.ScreenRect(camera);
            if (screen.height <= 0) return null;

            Vector2 origin = RectTransformUtility.WorldToScreenPoint(camera, row.TransformPoint(Vector3.zero));
            // This is the screen length of one row unit rescaled to a 1080-line screen. At 2160
            // lines, a unit spanning 3 screen pixels gives 3 / 2 = 1.5.
            float unit = (RectTransformUtility.WorldToScreenPoint(camera, row.TransformPoint(Vector3.up)) - origin).magnitude
                         / (screen.height / 1080f);
            return unit > 0f ? new SkillRow(row, unit) : null;
        }

        /// <summary>A length in 1080-space converted into the HUD's own scaler units.</summary>
        public float ScalerLength(float canvasPixels) { return canvasPixels / unit; }

        /// <summary>How many canvas pixels one of this object's units spans.</summary>
        public float PixelsPer(Transform transform)
        {
            float row = scaler.lossyScale.y;
            // A zero row scale returns 0, and callers treat 0 or less as "skip". For example, unit
            // 1.5, text scale 0.5 and row scale 1 give 0.75.
            return row > 0f ? unit * transform.lossyScale.y / row : 0f;
        }

        /// <summary>
        /// The font size that draws a glyph as tall as <paramref name="canvasSize"/> canvas pixels.
        /// </summary>
        public float FontSize(Transform text, float canvasSize)
        {
            float per = PixelsPer(text);
            // At 0.75 pixels per unit, a 20 px glyph needs size 26.67. With no measurable scale,
            // the pixel size is returned unchanged.
            return per > 0f ? canvasSize / per : canvasSize;
        }

        /// <summary>
        /// Expects a HUD that Measure just accepted. The first and last slots are dereferenced
        /// without checks.
        /// </summary>
        public void Apply(HUD hud, Transform extraButtons, StyleRecorder recorder)
        {
            SkillIcon[] slots = hud.skillIcons;
            RectTransform lastSlot = (RectTransform)slots[slots.Length - 1].transform;
            Rect before = InScaler(lastSlot);
            float firstLeft = InScaler((RectTransform)slots[0].transform).xMin;
            Rect barBefore = Rect.MinMaxRect(firstLeft, before.yMin, before.xMax, before.yMax);

            followed.Clear();
            float slotSide = SlotSize / unit;
            // One band is SlotSize plus Gap, 68 + 8 = 76 canvas pixels.
            float rowBand = (SlotSize + Gap) / unit;
            for (int index = 0; index < slots.Length; index++)
            {
                RectTransform rect = (RectTransform)slots[index].transform;
                // A zero-height slot would divide by zero below, so it is skipped and nothing is
                // recorded for it.
                if (rect.rect.height <= 0f) continue;
                Vector3 scale = rect.localScale;
                Vector2 anchored = rect.anchoredPosition;
                recorder.OnRestore(() =>
                {
                    if (!rect) return;
                    rect.localScale = scale;
                    rect.anchoredPosition = anchored;
                });

                // Measured from the rect rather than assumed.
                float factor = slotSide / rect.rect.height;
                rect.localScale = new Vector3(factor, factor, scale.z);

                // Slots line up from the last slot's right edge leftwards, one band apart.
                Rect measured = InScaler(rect);
                // Slot i sits (count - 1 - i) bands left of the old right edge, bottom-aligned.
                // With four slots, slot 0's left edge lands 3 × 76 + 68 = 296 px left of it.
                Vector2 target = new Vector2(before.xMax - (slots.Length - 1 - index) * rowBand - slotSide, before.yMin);
                rect.anchoredPosition += target - measured.min;
                PlaceKey(slots[index], recorder);
            }

            // The extra buttons follow the first slot's shift.
            float firstShift = firstLeft - InScaler((RectTransform)slots[0].transform).xMin;
            RectTransform area = extraButtons as RectTransform;
            // This applies only when the area shares the slots' parent, so the same offset means
            // the same distance.
            if (area != null && area.parent == scaler && firstShift != 0f)
                recorder.SetAnchoredPosition(area, area.anchoredPosition - new Vector2(firstShift, 0f));

            // The lookup keeps a repeated Apply from stacking a second divider.
            if (!lastSlot.Find(DividerName)) AddDivider(lastSlot, recorder);

            Rect rowAfter = Rect.MinMaxRect(InScaler((RectTransform)slots[0].transform).xMin, before.yMin,
                before.xMax, InScaler(lastSlot).yMax);
            FollowRow(scaler.Find(UtilityAreaName) as RectTransform, barBefore, rowAfter, recorder);
            this.rowBefore = barBefore;
            this.rowAfter = rowAfter;
            applied = true;

            // The overlays the skill widgets fill in later are followed here and again on later calls.
            FollowDisplays(hud, recorder);
        }

        /// <summary>
        /// Follow the displays the skill widgets fill in once they have bounds: the drone
        /// overlay and the equipment-bag card.
        /// </summary>
        public void FollowDisplays(HUD hud, StyleRecorder recorder)
        {
            // Both heights are divided by below, so zero heights, or running before Apply, do
            // nothing.
            if (!applied || rowAfter.height <= 0f || rowBefore.height <= 0f) return;
            RectTransform area = scaler.Find(UtilityAreaName) as RectTransform;
            if (hud.targetBodyObject && hud.targetBodyObject.GetComponent<DroneTechController>() && area)
                FollowDroneDisplay(area, recorder);
            FollowBagDisplay(area, recorder);
        }

        private void FollowDroneDisplay(RectTransform area, StyleRecorder recorder)
        {
            foreach (RectTransform overlay in area.GetComponentsInChildren<RectTransform>(true))
            {
                if (!overlay.name.StartsWith(DroneOverlayName) || followed.Contains(overlay)) continue;
                System.Collections.Generic.List<RectTransform> slots = overlay.GetComponentsInChildren<RectTransform>(true)
                    .Where(slot => slot.name.StartsWith(DroneSlotName) && slot.rect.width > 0f && slot.rect.height > 0f).ToList();
                // An overlay with no sized drone slot yet is left unmarked, so a later call can
                // still follow it.
                if (slots.Count == 0) continue;
                followed.Add(overlay);
                FitAboutCorner(overlay, slots, rowBefore.height / rowAfter.height, AreaDrift(), recorder);
            }
        }

        /// <summary>
        /// Follow each bagged card's overlay once the card has a size. An overlay directly under
        /// the utility area also takes the area's drift.
        /// </summary>
        private void FollowBagDisplay(RectTransform area, StyleRecorder recorder)
        {
            // The list is reused between calls and cleared afterwards so it holds no cards.
            scaler.GetComponentsInChildren<BaggedCardController>(true, bagCards);
            foreach (BaggedCardController card in bagCards)
            {
                RectTransform rect = (RectTransform)card.transform;
                RectTransform overlay = OverlayRoot(rect, area);
                if (!overlay || followed.Contains(overlay) || rect.rect.width <= 0f || rect.rect.height <= 0f) continue;
                followed.Add(overlay);
                // Only an overlay directly under the utility area was carried by FollowRow's scale
                // about the center, so only it needs the drift undone.
                float drift = area && overlay.parent == area ? AreaDrift() : 0f;
                FitAboutCorner(overlay, new System.Collections.Generic.List<RectTransform> { rect }, rowBefore.height / rowAfter.height, drift, recorder);
            }
            bagCards.Clear();
        }

        /// <summary>The overlay's root: the transform whose parent is the scaler or the utility area.</summary>
        private RectTransform OverlayRoot(RectTransform part, RectTransform area)
        {
            for (Transform t = part; t && t != scaler; t = t.parent)
                if (t.parent == scaler || (area && t.parent == area)) return t as RectTransform;
            return null;
        }

        /// <summary>How far, in the row's space, the area's bounds moved about their corner.</summary>
        private float AreaDrift()
        {
            // This is where the old right edge lands after scaling about the center, minus the
            // row's real right edge (both rows share xMax). For example, 68 / 80 × 300 / 2 − 290 /
            // 2 = −17.5, so the display is shifted 17.5 units right.
            return rowAfter.height / rowBefore.height * rowBefore.width / 2f - rowAfter.width / 2f;
        }

        /// <summary>
        /// Resize the display about its own corner, then nudge it by the area's travel so the slots
        /// land where they were. A ratio inside the tolerance falls back to drift alone.
        /// </summary>
        private void FitAboutCorner(RectTransform display, System.Collections.Generic.List<RectTransform> slots,
            float factor, float drift, StyleRecorder recorder)
        {
            // The factor passed in is the inverse of FollowRow's, so a display inside the scaled
            // area returns to its old size.
            bool resize = Mathf.Abs(factor - 1f) >= FitTolerance;
            // When there is nothing to change, no restore is recorded.
            if (!resize && Mathf.Abs(drift) < FitTolerance / unit) return;

            Vector3 scale = display.localScale;
            Vector2 position = display.anchoredPosition;
            recorder.OnRestore(() =>
            {
                if (!display) return;
                display.localScale = scale;
                display.anchoredPosition = position;
            });

            Vector2 shift = new Vector2(-drift, 0f);
            if (resize)
            {
                Rect reference = InScaler(slots);
                display.localScale = new Vector3(scale.x * factor, scale.y * factor, scale.z);
                Rect measured = InScaler(slots);
                // This pins the bottom-right corner of the slots' bounds, as it stood before the
                // rescale.
                shift += new Vector2(reference.xMax - measured.xMax, reference.yMin - measured.yMin);
            }
            // The shift is measured in scaler space and converted to world space, so it holds
            // whatever the display's parent is.
            display.position += scaler.TransformVector(shift); // in the row's space
        }

        private Rect InScaler(System.Collections.Generic.List<RectTransform> rects)
        {
            // Expects at least one rect; both callers pass a non-empty list.
            Rect bounds = InScaler(rects[0]);
            foreach (RectTransform rect in rects)
            {
                Rect other = InScaler(rect);
                bounds = Rect.MinMaxRect(Mathf.Min(bounds.xMin, other.xMin), Mathf.Min(bounds.yMin, other.yMin),
                    Mathf.Max(bounds.xMax, other.xMax), Mathf.Max(bounds.yMax, other.yMax));
            }
            return bounds;
        }

        /// <summary>
        /// Fit the utility area to follow the slot row's resize, scaling it by the row's height
        /// change about the row's top center.
        /// </summary>
        private static void FollowRow(RectTransform area, Rect before, Rect after, StyleRecorder recorder)
        {
            if (!area || before.height <= 0f) return;
            float factor = after.height / before.height;
            Vector3 scale = area.localScale;
            Vector2 position = area.anchoredPosition;
            recorder.OnRestore(() =>
            {
                if (!area) return;
                area.localScale = scale;
                area.anchoredPosition = position;
            });

            area.localScale = new Vector3(scale.x * factor, scale.y * factor, scale.z);
            Vector2 reference = new Vector2(before.center.x, before.yMax);
            Vector2 corner = new Vector2(after.center.x, after.yMax);
            Vector2 anchor = area.localPosition;
            // The area is a direct child of the scaler, so localPosition is its pivot in row
            // space. The pivot is moved to corner + (pivot − reference) × factor. For example,
            // reference (0, 100), corner (10, 90), pivot (40, 120) and factor 0.85 give (44, 107).
            area.anchoredPosition += corner + (anchor - reference) * factor - anchor;
        }

        private void PlaceKey(SkillIcon skill, StyleRecorder recorder)
        {
            InputBindingDisplayController controller = skill.GetComponentInChildren<InputBindingDisplayController>(true);
            RectTransform keyRoot = controller ? controller.transform.parent as RectTransform : null;
            float keyPer = PixelsPer(skill.transform);
            // The key root must sit directly under the slot, so its anchoredPosition moves in the
            // slot's own space.
            if (!keyRoot || keyRoot.parent != skill.transform || keyPer <= 0f) return;

            RectTransform slotRect = (RectTransform)skill.transform;
            // The key label's center sits a fixed distance under the slot's bottom edge.
            float targetLocalY = slotRect.rect.yMin - 12.200001f / keyPer;
            float currentLocalY = slotRect.InverseTransformPoint(keyRoot.TransformPoint(keyRoot.rect.center)).y;
            recorder.SetAnchoredPosition(keyRoot, keyRoot.anchoredPosition + new Vector2(0f, targetLocalY - currentLocalY));
        }

        public void AddDivider(RectTransform slot, StyleRecorder recorder)
        {
            float per = PixelsPer(slot);
            if (per <= 0f) return;

            RectTransform divider = UiFactory.NewObject(DividerName, slot);
            GameObject gameObject = divider.gameObject;
            divider.anchorMin = new Vector2(1f, 0f);
            divider.anchorMax = Vector2.one;
            divider.pivot = new Vector2(0.5f, 0.5f);
            // The divider is anchored to the slot's right edge at full height, centered half the
            // extra gap plus the margin (9 + 4 = 13 px) to the right of it.
            divider.anchoredPosition = new Vector2((DividedExtraGap / 2f + DividerMargin) / per, 0f);
            divider.sizeDelta = new Vector2(DividerWidth / per, 0f);
            Graphic image = gameObject.AddComponent<Image>();
            image.color = Palette.Divider;
            // It is left out of pointer raycasts, so it never takes clicks meant for the slots.
            image.raycastTarget = false;
            recorder.Add(gameObject);
        }

        /// <summary>Rect in the scaler's own space, so rects under different parents compare directly.</summary>
        private Rect InScaler(RectTransform rect)
        {
            Vector2 a = scaler.InverseTransformPoint(rect.TransformPoint(rect.rect.min));
            Vector2 b = scaler.InverseTransformPoint(rect.TransformPoint(rect.rect.max));
            return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
        }
    }
}
