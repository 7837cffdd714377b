/*
 * Draws a strip under Juice for one option. On the left it shows the option's icon, name and a
 * line from HeldText or CarryingText, then an arrow, and on the right the scrap pickup's icon,
 * name and count. Add builds the child objects once. Show fills them for an option index and skips
 * the rebuild while the index and held count stay the same. Place sets the strip's top and width,
 * and Layout positions the children inside it. NeededWidth measures the widest text across all
 * options so the caller can size the strip. Show, Place and NeededWidth do nothing until Add has
 * created the strip, and Clear forgets everything.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerExchange
    {
        public const string StripName = "SevenUIPickerExchange";

        /// <summary>
        /// The strip's fixed height, which Lines also uses to centre each pair of text lines
        /// vertically.
        /// </summary>
        internal const float Height = 81.883316f;
        private const float Padding = 14.32958f;
        private const float Slot = 57.31832f;
        private const float ScrapIcon = 45.035824f;
        private const float ArrowSize = 24.564995f;
        private const float Gap = 12.282497f;
        private const float LineGap = 3.0706244f;
        private const float NameSize = 17.400204f;
        private const float ScrapNameSize = 15.353122f;
        private const float SubSize = 13.306039f;
        private const float TextX = 83.930405f;
        private const float ScrapGap = 6.1412487f;
        /// <summary>
        /// {0} is the scrap count capped at the held count, and {1} is the held count.
        /// </summary>
        private const string HeldText = "Scraps {0} of your {1}";
        private const string CarryingText = "Carrying items";
        private const string CountText = "×{0}";

        private readonly PickerPanel owner;
        private readonly PickerUi ui;
        private readonly PickerSource source;

        public PickerExchange(PickerPanel owner, PickerUi ui, PickerSource source)
        {
            this.owner = owner;
            this.ui = ui;
            this.source = source;
        }

        public RectTransform Strip { get { return strip; } }
        public TMP_Text NameText { get { return name; } }
        public TMP_Text SubText { get { return sub; } }
        public Image ScrapIconImage { get { return scrap; } }
        public TMP_Text ScrapNameText { get { return scrapName; } }
        public TMP_Text ScrapCountText { get { return scrapCount; } }
        public Image OptionIcon { get { return icon; } }
        public RectTransform ArrowRect { get { return arrow; } }
        private RectTransform strip;
        private RectTransform slot;
        private Image icon;
        private Image tierStrip;
        private TMP_Text name;
        private TMP_Text sub;
        private RectTransform arrow;
        private Image scrap;
        private TMP_Text scrapName;
        private TMP_Text scrapCount;
        /// <summary>
        /// Kept so a scrap sprite that was missing on the rebuild frame can be filled in on a later
        /// frame.
        /// </summary>
        private RoR2.PickupDef shownScrap;
        /// <summary>
        /// neededFont and neededCount are the keys for the cached neededWidth.
        /// </summary>
        private TMP_FontAsset neededFont;
        private float neededWidth;
        private const int NeededHeld = 99;                  // two digits are the widest the needed width reserves for
        private int shownIndex = -1;
        private int shownHeld = -1;
        private int neededCount = -1;

        /// <summary>
        /// Only drops references and resets the caches. shownIndex at -1 forces the next Show to
        /// rebuild.
        /// </summary>
        public void Clear()
        {
            strip = null;
            shownScrap = null;
            neededCount = -1;
            shownIndex = -1;
            shownHeld = -1;
        }

        public void Add()
        {
            strip = ui.NewImage(StripName, ui.Juice, Palette.ExchangeStrip);
            // A divider image is stretched across the top of the strip.
            PickerUi.AcrossTop(ui.NewImage("Line", strip, Palette.Divider), PickerPanel.Canvas);

            slot = ui.NewImage("Slot", strip, Palette.ItemSlot);
            icon = ui.NewImage("Icon", slot, Color.white).GetComponent<Image>();
            icon.preserveAspect = true;
            PickerPanel.Stretch(icon.rectTransform);
            icon.rectTransform.offsetMin = new Vector2(PickerPanel.IconInset, PickerPanel.IconInset);
            icon.rectTransform.offsetMax = new Vector2(-PickerPanel.IconInset, -PickerPanel.IconInset);
            tierStrip = ui.NewImage("TierStrip", slot, Palette.Text).GetComponent<Image>();
            tierStrip.rectTransform.anchorMin = Vector2.zero;
            tierStrip.rectTransform.anchorMax = new Vector2(1f, 0f);
            tierStrip.rectTransform.pivot = new Vector2(0.5f, 0f);
            tierStrip.rectTransform.sizeDelta = new Vector2(0f, PickerPanel.TierStripHeight);

            name = ui.AddText("Name", strip, NameSize, Palette.Text);
            name.fontStyle = FontStyles.Bold;
            name.enableWordWrapping = false;
            name.overflowMode = TextOverflowModes.Ellipsis;
            sub = ui.AddText("Held", strip, SubSize, Palette.HeaderSubtle);
            sub.enableWordWrapping = false;

            arrow = ui.NewImage("Arrow", strip, Palette.HeaderText);
            arrow.GetComponent<Image>().sprite = FlatIcons.Arrow;

            scrap = ui.NewImage("ScrapIcon", strip, Color.white).GetComponent<Image>();
            scrap.preserveAspect = true;
            scrapName = ui.AddText("ScrapName", strip, ScrapNameSize, Palette.Text);
            scrapName.fontStyle = FontStyles.Bold;
            scrapName.enableWordWrapping = false;
            scrapCount = ui.AddText("ScrapCount", strip, SubSize, Palette.HeaderSubtle);
            scrapCount.enableWordWrapping = false;
            // Resets shownIndex so the first Show after Add fills the new objects, even for the
            // same index as before.
            shownIndex = -1;
        }

        public void Show(int index, Inventory inventory)
        {
            // Does nothing before Add or for an index outside owner.Buttons.
            if (!strip || index < 0 || index >= owner.Buttons.Count)
                return;

            // The row repeats itself every frame a hover is steady: rebuild only when
            // the option or what you hold changes.
            Exchange exchange = source.ExchangeOf(index);
            int held = exchange != null ? exchange.Held : 0;
            if (index == shownIndex && held == shownHeld)
            {
                // When the cache matches, only sprites that were still empty are tried again, for
                // example an icon that was not loaded on the first frame.
                if (!scrap.sprite && shownScrap != null)
                {
                    scrap.sprite = PickupIcons.Get(shownScrap);
                    scrap.enabled = scrap.sprite;
                }
                if (!icon.sprite)
                    ShowIcon(owner.Buttons[index]);
                return;
            }
            shownIndex = index;
            shownHeld = held;

            PickerButton option = owner.Buttons[index];
            PickerEntry entry = option.Entry;
            ShowIcon(option);

            Color color = entry != null ? entry.Color : Palette.Text;
            tierStrip.color = color;
            name.color = color;
            // A drone's own grade is what is on offer, so it gets its own mark.
            if (entry?.Drone)
                TierBadge.Attach(name);
            name.text = NameOf(entry, exchange);
            sub.text = SubOf(exchange, held);

            PickupDef scrapPickup = exchange != null ? exchange.Scrap : null;
            shownScrap = scrapPickup;
            scrap.sprite = PickupIcons.Get(scrapPickup);
            scrap.enabled = scrap.sprite;
            scrapName.text = scrapPickup != null ? RoR2.Language.GetString(scrapPickup.nameToken) : "";
            scrapName.color = scrapPickup != null ? GameColors.OfTier(scrapPickup.itemTier, Palette.Text) : Palette.Text;
            // For example, ScrapCount 2 gives "×2".
            scrapCount.text = exchange != null ? string.Format(CountText, exchange.ScrapCount) : "";
            // Layout must follow the text changes because it sizes columns from the preferred
            // widths of the current text.
            Layout();
        }

        // The repeat carries the drone's grade when it has one.
        private static string NameOf(PickerEntry entry, Exchange exchange)
        {
            if (entry == null)
                return "";
            // The grade badge is added only when there is an exchange and the drone has a tier.
            if (entry.Drone && exchange != null && DroneTier.HasTier(entry.Drone))
                return DroneTier.WithBadge(entry.Name, exchange.DroneUpgrades);
            return entry.Name;
        }

        /// <summary>
        /// No exchange gives "". An exchange with no item gives the carrying line when
        /// CarryingItems is set, and "" otherwise. Example: ScrapCount 3 with held 2 gives "Scraps
        /// 2 of your 2".
        /// </summary>
        private static string SubOf(Exchange exchange, int held)
        {
            if (exchange == null)
                return "";
            if (exchange.Item == ItemIndex.None)
                return exchange.CarryingItems ? CarryingText : "";
            return string.Format(HeldText, Mathf.Min(exchange.ScrapCount, held), held);
        }

        /// <summary>
        /// Recomputed only when the option count or the name font changes. The held line is
        /// measured with NeededHeld in both slots, so the width does not depend on what the player
        /// holds at the moment.
        /// </summary>
        public float NeededWidth()
        {
            if (!strip)
                return 0f;
            int count = owner.Buttons.Count;
            if (count == neededCount && name.font == neededFont)
                return neededWidth;
            neededCount = count;
            neededFont = name.font;
            float textWidth = 0f;
            float scrapWidth = 0f;
            for (int i = 0; i < count; i++)
            {
                Exchange exchange = source.ExchangeOf(i);
                textWidth = Mathf.Max(textWidth, name.GetPreferredValues(NameOf(owner.Buttons[i].Entry, exchange)).x);
                textWidth = Mathf.Max(textWidth, sub.GetPreferredValues(exchange != null && exchange.Item != ItemIndex.None
                    ? string.Format(HeldText, NeededHeld, NeededHeld) : SubOf(exchange, NeededHeld)).x);
                if (exchange?.Scrap != null)
                {
                    scrapWidth = Mathf.Max(scrapWidth, scrapName.GetPreferredValues(RoR2.Language.GetString(exchange.Scrap.nameToken)).x);
                    scrapWidth = Mathf.Max(scrapWidth, scrapCount.GetPreferredValues(string.Format(CountText, exchange.ScrapCount)).x);
                }
            }
            // The terms follow Layout's order: text at TextX, gap, arrow, gap, scrap icon, scrap
            // gap, scrap text, then right padding.
            neededWidth = TextX + textWidth + Gap + ArrowSize + Gap + ScrapIcon + ScrapGap + scrapWidth + Padding;
            return neededWidth;
        }

        /// <summary>
        /// Copies the sprite from the option button's icon image. With no sprite, the strip's icon
        /// is hidden.
        /// </summary>
        private void ShowIcon(PickerButton option)
        {
            Image image = option.Icon ? option.Icon.GetComponent<Image>() : null;
            icon.sprite = image ? image.sprite : null;
            icon.enabled = icon.sprite;
        }

        /// <summary>
        /// y is measured down from the top of the parent. Layout runs again because child positions
        /// depend on the strip's width.
        /// </summary>
        public void Place(float y, float width)
        {
            if (!strip)
                return;
            PickerUi.TopLeft(strip, 0f, y, width, Height);
            Layout();
        }

        /// <summary>
        /// The scrap column is right-aligned and the name column starts at TextX, capped to stop
        /// two arrow widths short of the scrap icon, and the arrow is centred in the space between.
        /// Example: width 600 and scrap text 80 give scrapIconX = 600 - 14.33 - 80 - 6.14 - 45.04 ≈
        /// 454.49. With text 200 wide, arrowX ≈ (83.93 + 200 + 454.49 - 24.56) / 2 ≈ 356.93.
        /// </summary>
        private void Layout()
        {
            float width = strip.rect.width;
            // Before the first Place the strip may have no width yet, and in that case nothing is
            // laid out.
            if (width <= 0f)
                return;

            const float Left = Padding;
            PickerUi.TopLeft(slot, Left, Gap, Slot, Slot);

            float scrapWidth = Mathf.Max(scrapName.GetPreferredValues(scrapName.text).x,
                scrapCount.GetPreferredValues(scrapCount.text).x);
            float scrapRight = width - Padding - scrapWidth;
            float scrapIconX = scrapRight - ScrapGap - ScrapIcon;
            Lines(scrapName, scrapCount, scrapRight, scrapWidth);
            PickerUi.TopLeft(scrap.transform as RectTransform, scrapIconX, 18.423746f, ScrapIcon, ScrapIcon);

            float textX = TextX;
            float textWidth = Mathf.Min(
                Mathf.Max(0f, scrapIconX - ArrowSize - ArrowSize - textX),
                Mathf.Max(name.GetPreferredValues(name.text).x, sub.GetPreferredValues(sub.text).x));
            Lines(name, sub, textX, textWidth);

            float arrowX = (textX + textWidth + scrapIconX - ArrowSize) / 2f;
            PickerUi.TopLeft(arrow, arrowX, 28.65916f, ArrowSize, ArrowSize);
        }

        /// <summary>
        /// Line heights are measured from "A", so they do not depend on the text's content. An
        /// empty bottom line takes no height and gap, so the top line centres on its own. Example:
        /// heights 20 and 15 with the 3.07 gap give a pair of 38.07 and an inset of (81.88 - 38.07)
        /// / 2 ≈ 21.91.
        /// </summary>
        private static void Lines(TMP_Text top, TMP_Text bottom, float x, float width)
        {
            // The pair of lines is centred vertically within the strip.
            float topHeight = top.GetPreferredValues("A").y;
            float bottomHeight = string.IsNullOrEmpty(bottom.text) ? 0f : bottom.GetPreferredValues("A").y;
            float pair = topHeight + (bottomHeight > 0f ? LineGap + bottomHeight : 0f);
            float spare = Height - pair;
            float inset = spare / 2f;
            PickerUi.TopLeft(top.rectTransform, x, inset, width, topHeight);
            PickerUi.TopLeft(bottom.rectTransform, x, inset + topHeight + LineGap, width, bottomHeight);
        }
    }
}
