/*
 * Restyles every item icon found under the root, including those on inactive displays. Each icon
 * has the game's sprite counter hidden by a zero-alpha CanvasGroup, gets a restyled stack text,
 * and gains a slot object holding a background and a tier strip. An ItemSlot component on the slot
 * then keeps the strip colour and count current each frame, which is why Update is empty. Every
 * change is registered with the recorder that Restore calls.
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
    /// Gives every item icon a slot behind it with a strip in the item's tier colour, and shows its count
    /// in white instead of the game's sprite counter.
    /// </summary>
    internal sealed class ItemIconsStyler : IStyler
    {
        /// <summary>The game's sprite counter, hidden behind a canvas group.</summary>
        private const string SpriteCountName = "Managed_Sprite_ItemCounter";

        private const string SlotName = "SevenUIItemSlot";
        private const float SlotInset = 1f;
        private const float TierStripHeight = 4f;
        private const float CountFontSize = 22f;
        private const float CountInsetRight = 4f;
        private const float CountInsetTop = 1f;

        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly List<ItemInventoryDisplay> displays = new List<ItemInventoryDisplay>();
        private readonly List<ItemIcon> icons = new List<ItemIcon>();

        public ItemIconsStyler(Transform root)
        {
            this.root = root;
        }

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        /// <summary>Nothing per frame — each slot keeps itself up to date.</summary>
        public void Update()
        {
        }

        public void Apply()
        {
            root.GetComponentsInChildren(true, displays);

            foreach (var display in displays)
            {
                display.GetComponentsInChildren(true, icons);
                foreach (var icon in icons)
                {
                    StyleIcon(icon);
                }
                icons.Clear();
            }

            displays.Clear();
        }

        public void Restore()
        {
            recorder.Restore();
        }

        private void StyleIcon(ItemIcon icon)
        {
            // The slot's name marks an icon as already styled, so a repeated Apply neither stacks
            // a second slot nor records the icon's values again.
            if (icon.transform.Find(SlotName))
            {
                return;
            }

            var counter = icon.transform.Find(SpriteCountName);
            // Skipped if the counter already has a CanvasGroup. Alpha 0 hides the counter without
            // deactivating it, and with blocksRaycasts off it catches no pointer input.
            if (counter && !counter.GetComponent<CanvasGroup>())
            {
                var hidden = counter.gameObject.AddComponent<CanvasGroup>();
                hidden.alpha = 0f;
                hidden.interactable = false;
                hidden.blocksRaycasts = false;
                recorder.Add(hidden);
            }

            TMP_Text count = icon.stackText;
            if (count)
            {
                // Recorded before any property below changes, so the game's own font, colour,
                // alignment and margin are what get kept.
                recorder.Record(count);
                recorder.SetActive(count.gameObject, true);
                count.fontSize = CountFontSize;
                count.fontStyle |= FontStyles.Bold;
                count.color = Color.white;
                count.alignment = TextAlignmentOptions.TopRight;
                // TMP margins run left, top, right, bottom, so the count sits 4 units in from the
                // right edge and 1 unit down from the top.
                count.margin = new Vector4(0f, CountInsetTop, CountInsetRight, 0f);

                // Cleared; the slot writes the count from now on.
                count.text = "";

                // Last, so it draws above everything else on the icon.
                var label = count.transform;
                // The original index is kept for restore. The callback checks that the label still
                // exists, since the icon may have been destroyed by then.
                var before = label.GetSiblingIndex();
                label.SetAsLastSibling();
                recorder.OnRestore(() =>
                {
                    if (label)
                    {
                        label.SetSiblingIndex(before);
                    }
                });
            }

            var slot = UiFactory.NewObject(SlotName, icon.transform).gameObject;

            // First, so everything else on the icon draws above it.
            slot.transform.SetAsFirstSibling();

            var rect = (RectTransform)slot.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            // Stretches to the icon with a 1-unit inset on every side, so a 50-unit icon gets a
            // 48-unit slot.
            rect.offsetMin = new Vector2(SlotInset, SlotInset);
            rect.offsetMax = new Vector2(-SlotInset, -SlotInset);

            Graphic background = slot.AddComponent<Image>();
            background.color = Palette.ItemSlot;
            background.raycastTarget = false;

            var strip = UiFactory.NewObject("TierStrip", slot.transform).gameObject;
            var stripRect = (RectTransform)strip.transform;
            stripRect.anchorMin = Vector2.zero;
            // Both anchors sit on the bottom edge, so offsetMax's 4 gives a full-width band
            // exactly 4 units tall along the bottom.
            stripRect.anchorMax = new Vector2(1f, 0f);
            stripRect.offsetMin = Vector2.zero;
            stripRect.offsetMax = new Vector2(0f, TierStripHeight);

            Image band = strip.AddComponent<Image>();
            band.raycastTarget = false;
            // Stays off until ItemSlot finds a tier for the drawn item, so items with no tier show
            // no strip.
            band.enabled = false;

            ItemSlot styled = slot.AddComponent<ItemSlot>();
            styled.Icon = icon;
            styled.TierStrip = band;
            // May be null when the icon has no stack text; ItemSlot checks Count before writing to
            // it.
            styled.Count = count;

            recorder.Add(slot);
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  restyled item icon values: {recorder.Count}");
        }
    }
}
