/*
 * Keeps one scoreboard row's extra UI in step with its strip's player during LateUpdate. It tints
 * the viewer's own row, shows survivor name and level, and shows item totals per tier group. It
 * also reserves room next to the name for the money text and toggles focus outlines. Cached
 * "shown" values mean each text or color is written only when its inputs change. Item counts are
 * rebuilt only after the inventory raises onInventoryChanged.
 */
using System.Text;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class ScoreboardRow : MonoBehaviour
    {
        private const string Separator = " · ";
        private const string LevelToken = "HUD_LEVEL_PREFIX";
        private const string ItemsWord = " items";
        private const string English = "en";
        private const float Canvas = 1.0235415f,
            MoneyGap = 8.188332f;
        private const ItemTier ExcludedTier = (ItemTier)13;

        public RoR2.UI.ScoreboardStrip Strip;
        public RoR2.UI.HUD Hud;
        public Image Background;
        public TMP_Text Survivor, Counts, Name, Money;
        public Image[] FocusOutlines;
        public bool InTab;

        /// <summary>
        /// One builder is shared by all rows, so CountsText must finish with it before another call
        /// reuses it.
        /// </summary>
        private static readonly StringBuilder Text = new StringBuilder();

        private int shownLevel = -1;
        private CharacterMaster shownMaster, shownViewer;
        private bool countsStale = true, tintedInTab;
        public static readonly Color OwnRowColor = CanvasBlend.Over(Palette.ScoreboardOwnRow, ScoreboardStyler.CanvasBoard);
        private CharacterBody shownBody;
        private RoR2.Inventory countedInventory;
        private string shownMoney;
        private TMP_FontAsset shownMoneyFont;

        private void LateUpdate()
        {
            if (!Strip) return;
            var master = Strip.master;
            var viewer = Hud && Hud.localUserViewer != null ? Hud.localUserViewer.cachedMaster : null;
            // The tint is recomputed only when the master, the viewing player or tab mode changes.
            // Only the viewer's own row gets a color, and only outside tab mode.
            if (master != shownMaster || viewer != shownViewer || InTab != tintedInTab)
            {
                shownMaster = master; shownViewer = viewer; tintedInTab = InTab;
                Background.color = master && master == viewer && !InTab
                    ? OwnRowColor : Color.clear;
            }
            var body = master ? master.GetBody() : null;
            // With no body, level is -1 and the survivor text is emptied. The result looks like
            // name · prefix 12.
            var level = body ? Mathf.FloorToInt(body.level) : -1;
            if (body != shownBody || level != shownLevel)
            {
                shownBody = body; shownLevel = level;
                Survivor.text = body
                    ? body.GetDisplayName() + Separator + LevelPrefix() + " " + level : "";
            }
            var inventory = master ? master.inventory : null;
            // Switching inventories moves the change subscription and forces a recount.
            if (inventory != countedInventory) Watch(inventory);
            if (countsStale) { countsStale = false; Counts.text = inventory ? CountsText(inventory) : ""; }
            if (Money && Name && (!string.Equals(Money.text, shownMoney) || Money.font != shownMoneyFont))
            {
                shownMoney = Money.text;
                shownMoneyFont = Money.font;
                var margin = Name.margin;
                // The right margin (z) is set to the money text's preferred width plus a gap so
                // the name doesn't run under the money.
                Name.margin = new Vector4(margin.x, margin.y,
                    Money.preferredWidth + MoneyGap, margin.w);
            }
            foreach (var outline in FocusOutlines)
                if (outline)
                {
                    // A red channel above 0.5 counts as focused, and enabled is assigned only when
                    // it differs.
                    var focused = outline.color.r > 0.5f;
                    if (outline.enabled != focused) outline.enabled = focused;
                }
        }

        private void Watch(RoR2.Inventory inventory)
        {
            if (countedInventory) countedInventory.onInventoryChanged -= MarkStale;
            countedInventory = inventory;
            if (inventory) inventory.onInventoryChanged += MarkStale;
            countsStale = true;
        }

        private void MarkStale() => countsStale = true;
        /// <summary>
        /// Detaches the handler from the last watched inventory so it no longer points at a
        /// destroyed row.
        /// </summary>
        private void OnDestroy() => Watch(null);

        private static string CountsText(RoR2.Inventory inventory)
        {
            var total = PermanentItemCount(inventory);
            Text.Clear().Append(Separator);
            foreach (var (tiers, color) in TierGroups.Main)
            {
                var count = 0;
                foreach (var tier in tiers) count += inventory.GetTotalItemCountOfTier(tier);
                Text.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(color)).Append('>')
                    .Append(count).Append("</color> ");
            }
            // The tier segment is copied out before Clear, and TrimEnd drops the space after the
            // last count. The final string looks like a bold total followed by the separator and
            // one colored number per tier group.
            var tierCounts = Text.ToString().TrimEnd();
            Text.Clear().Append("<b><color=#").Append(ColorUtility.ToHtmlStringRGB(Palette.Text))
                .Append('>').Append(total)
                .Append(Language.currentLanguageName == English ? ItemsWord : "")
                .Append("</color></b>").Append(tierCounts);
            return Text.ToString();
        }

        internal static int PermanentItemCount(RoR2.Inventory inventory)
        {
            var count = 0;
            // Items in tier 13, NoTier, hidden or consumed items are skipped. Each remaining entry
            // adds its permanent stack count.
            foreach (var index in inventory.itemAcquisitionOrder)
            {
                var def = ItemCatalog.GetItemDef(index);
                if (def && def.tier != ExcludedTier && def.tier != ItemTier.NoTier &&
                    !def.hidden && !def.isConsumed) count += inventory.GetItemCountPermanent(index);
            }
            return count;
        }

        private static string LevelPrefix() =>
            Language.GetString(LevelToken).TrimEnd(':', '：');
    }
}
