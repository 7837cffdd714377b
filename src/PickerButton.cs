/*
 * Holds the state behind one picker option and refreshes its visuals through Update, which is
 * meant to run once per frame. Update tracks the start of a hover, swaps the hover and rest
 * outlines, detects a lock sprite on the icon, refreshes the corruption strings and the count
 * badge, and dims the option's text when the button cannot be pressed. Each visual is rewritten
 * only when its value differs from the matching shown field, so a frame where nothing changed
 * writes nothing. Corruption links come from the game's item transformation table; they are read
 * on first need and kept for the life of the button.
 */
using RoR2;
using RoR2.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerButton
    {
        /// <summary>
        /// Alpha given to Name, Description and Key while Available is false.
        /// </summary>
        private const float UnavailableAlpha = 0.4f;
        /// <summary>
        /// An icon whose sprite has this name marks the option as locked, and a locked option shows
        /// no count.
        /// </summary>
        private const string LockSpriteName = "texUnlockIcon";

        public MPButton Button;
        public HGButton Hover;
        public PickerEntry Entry;
        public PickupDef Pickup;
        public StatsSection Stats;
        public string DescriptionText = "";
        public ItemStatsText.Parts Parts = new ItemStatsText.Parts();
        public RectTransform Icon;
        public PixelOutline Outline;
        public PixelOutline RestOutline;
        public TMP_Text Label;
        public TMP_Text Count;
        public Image CorruptMark;
        public TMP_Text Name;
        public TMP_Text Description;
        public string CorruptionLine { get; private set; } = "";
        public string Corrupts { get; private set; } = "";
        /// <summary>
        /// The shown fields hold the last values written to the UI. They start at -1, so any
        /// non-negative first result counts as a change and gets written.
        /// </summary>
        private int shownInto = -1;
        private int shownOriginals = -1;
        private int shownCount = -1;
        private int shownCorrupting = -1;
        private bool shownLocked;
        private Image iconImage;
        private Sprite seenSprite;
        private bool locked;
        public Transform LookingGlassCount;
        private ItemIndex corruptedInto = ItemIndex.None;
        /// <summary>
        /// Stays null until FindCorruption runs, and that null is how FindCorruption tells whether
        /// it has already run.
        /// </summary>
        private List<ItemIndex> corrupts;
        private Color corruptsColor;
        private bool wasHovered;
        public bool LookingGlassNote;
        /// <summary>
        /// Set by UpdateCorruption whenever the corruption strings are rebuilt. Nothing in this
        /// class clears it.
        /// </summary>
        public bool CorruptionChanged;
        public TMP_Text Key;
        /// <summary>
        /// Gives the number to show on an item the player does not own. If this item turns into
        /// another item and the player holds some of that, it returns that count in the void
        /// colour. Otherwise it adds up every item that turns into this one. Example: this is B,
        /// and the player holds 1 A and 3 C, both of which turn into B, so the result is 4 in A's
        /// tier colour.
        /// </summary>
        private int Corrupting(Inventory inventory, out Color color)
        {
            color = Color.white;
            // Non-item pickups and a missing inventory return 0 before FindCorruption, which reads
            // Pickup.itemIndex.
            if (!inventory || Pickup == null || Pickup.itemIndex == ItemIndex.None)
                return 0;
            FindCorruption();
            if (corruptedInto != ItemIndex.None)
            {
                int into = inventory.GetItemCountPermanent(corruptedInto);
                if (into > 0)
                {
                    color = Palette.CountVoid;
                    return into;
                }
            }
            int count = 0;
            foreach (ItemIndex original in corrupts)
                count += inventory.GetItemCountPermanent(original);
            color = corruptsColor;
            return count;
        }
        private void FindCorruption()
        {
            if (corrupts != null)
                return;
            corruptedInto = RoR2.Items.ContagiousItemManager.GetTransformedItemIndex(Pickup.itemIndex);
            corrupts = new List<ItemIndex>();
            foreach (RoR2.Items.ContagiousItemManager.TransformationInfo info in RoR2.Items.ContagiousItemManager.transformationInfos)
            {
                if (info.transformedItem == Pickup.itemIndex)
                    corrupts.Add(info.originalItem);
            }
            // The colour comes only from the first original item's tier. An empty list falls back
            // to Palette.Text.
            ItemDef original = corrupts.Count > 0 ? ItemCatalog.GetItemDef(corrupts[0]) : null;
            corruptsColor = original ? GameColors.OfTier(original.tier, Palette.Text) : Palette.Text;
        }

        /// <summary>
        /// Rebuilds CorruptionLine and Corrupts only when either count from Corruption.Counts has
        /// changed. CorruptMark is shown while the into count is above zero.
        /// </summary>
        private void UpdateCorruption(Inventory inventory)
        {
            ItemIndex item = Pickup != null ? Pickup.itemIndex : ItemIndex.None;
            int into, originals;
            Corruption.Counts(item, inventory, out into, out originals);
            if (into == shownInto && originals == shownOriginals)
                return;
            shownInto = into;
            shownOriginals = originals;
            CorruptionLine = Corruption.Line(item, inventory);
            Corrupts = Corruption.Corrupts(item, inventory);
            if (CorruptMark && CorruptMark.enabled != (into > 0))
                CorruptMark.enabled = into > 0;
            CorruptionChanged = true;
        }
        public string ShownDescription
        {
            get
            {
                string text = Corruption.WithCorrupts(Parts.Description, Corrupts);
                // The corruption line goes on its own line under the description, unless
                // LookingGlassNote is set.
                return CorruptionLine.Length > 0 && !LookingGlassNote ? text + "\n" + CorruptionLine : text;
            }
        }

        public bool Hovered
        {
            get
            {
                // Without an HGButton, the option counts as hovered when it is interactable and is
                // the event system's selected object, as happens with keyboard or gamepad
                // selection.
                if (Hover)
                    return Hover.hovering;
                MPEventSystem eventSystem = Button ? Button.eventSystem : null;
                return eventSystem && Button.interactable && eventSystem.currentSelectedGameObject == Button.gameObject;
            }
        }
        public bool JustHovered { get; private set; }

        public bool Available
        {
            get { return Button && Button.interactable; }
        }

        public void Update(Inventory inventory)
        {
            if (!Button)
                return;
            bool hovered = Hovered;
            // True only on the first frame of a hover, so the edge is right only if Update runs
            // every frame.
            JustHovered = hovered && !wasHovered;
            wasHovered = hovered;
            // Outline's enabled flag doubles as the cached hover state, so RestOutline and the
            // label colour change only when a hover Outline exists.
            if (Outline && Outline.enabled != hovered)
            {
                Outline.enabled = hovered;
                if (RestOutline)
                    RestOutline.enabled = !hovered;
                if (Label)
                    Label.color = hovered ? Palette.Text : Palette.HeaderText;
            }

            if (Icon && !iconImage)
                iconImage = Icon.GetComponent<Image>();
            Sprite sprite = iconImage ? iconImage.sprite : null;
            // The lock check runs again only when the sprite reference changes.
            if (sprite != seenSprite)
            {
                seenSprite = sprite;
                locked = sprite && sprite.name == LockSpriteName;
            }

            UpdateCorruption(inventory);
            if (Count)
            {
                int owned = !locked && inventory && Pickup != null && Pickup.itemIndex != ItemIndex.None ? inventory.GetItemCountPermanent(Pickup.itemIndex) : 0;
                Color color = Color.white;
                // Corruption counts are shown only when nothing is owned and the option isn't
                // locked. Owned 2 shows "2" in white. Owned 0 with corrupting 3 shows "3" in the
                // corruption colour. Both 0 shows empty text.
                int corrupting = owned == 0 && !locked ? Corrupting(inventory, out color) : 0;
                if (owned != shownCount || corrupting != shownCorrupting || locked != shownLocked)
                {
                    shownCount = owned;
                    shownCorrupting = corrupting;
                    shownLocked = locked;
                    if (corrupting > 0)
                    {
                        Count.text = corrupting.ToString();
                        Count.color = color;
                    }
                    else
                    {
                        Count.text = owned > 0 ? owned.ToString() : "";
                        Count.color = Color.white;
                    }
                }
            }

            bool available = Available;
            if (available != shownAvailable)
            {
                shownAvailable = available;
                float alpha = available ? 1f : UnavailableAlpha;
                foreach (TMP_Text text in new[] { Name, Description, Key })
                    if (text)
                        text.alpha = alpha;
            }
        }

        /// <summary>
        /// Starts true, so an option that is available on its first Update needs no write, and an
        /// unavailable one dims on that first Update.
        /// </summary>
        private bool shownAvailable = true;
    }
}
