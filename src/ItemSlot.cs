using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Keeps an item icon's tier strip in the tier colour of the item being drawn and its count up to date.
    ///
    /// It reads the icon's state each frame rather than hooking the setters.
    /// </summary>
    internal sealed class ItemSlot : MonoBehaviour
    {
        public ItemIcon Icon;
        public Image TierStrip;
        public TMP_Text Count;

        /// <summary>-1 is no count at all, so the first frame always writes one.</summary>
        private ItemIndex shownItem = ItemIndex.None;
        private int shownCount = -1;

        /// <summary>The count last written.</summary>
        public int ShownCount => shownCount;

        private void LateUpdate()
        {
            if (!Icon)
            {
                return;
            }

            // Starting at None means an icon still showing no item writes nothing, and its strip
            // stays off as built.
            if (Icon.itemIndex != shownItem)
            {
                shownItem = Icon.itemIndex;
                var def = ItemCatalog.GetItemDef(shownItem);
                var tier = def ? ItemTierCatalog.GetItemTierDef(def.tier) : null;
                // An item with no def or no tier hides the strip rather than keeping the old
                // colour.
                TierStrip.enabled = tier;
                if (tier)
                {
                    TierStrip.color = GameColors.ToCanvas(ColorCatalog.GetColor(tier.colorIndex));
                }
            }

            // Counts of 0 and 1 both leave the text empty.
            if (Count && Icon.itemCount != shownCount)
            {
                shownCount = Icon.itemCount;

                // A count of 1 is left off: a single item does not need its count to say it.
                Count.text = shownCount > 1 ? shownCount.ToString() : "";
            }
        }
    }
}
