/*
 * Restyles the game's hover tooltip once for each new tooltip shown from under this HUD's root.
 * Update polls the HUD's event system each frame and returns until the current tooltip changes. It
 * then attaches a badge to drone titles and, if enabled, rebuilds the panel with its own
 * background, header band, tier strip, padding, stack count and a separate stats section. It swaps
 * fonts last of all and then lays out that stats section inside the body.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // The hover card: an opaque body panel, a header band, a strip in the hovered item's tier color, a stack count, and the item's stats in their own section.
    internal sealed class TooltipStyler
    {
        private const string PanelPath = "TooltipOffset/Panel";
        private const string OutlineName = "Outline";
        private const string TitleRectName = "TitleRect";
        private const string BodyRectName = "BodyRect";
        private const float GameWidth = 400f;
        private const float CanvasWidth = 340f;
        /// <summary>
        /// Unit equals GameWidth / CanvasWidth (400 / 340); the font sizes are 16 and 12.5 of it
        /// and the strip height is 2 of it.
        /// </summary>
        private const float Unit = 1.1764706f;
        private const float TitleSize = 18.82353f;
        private const float CountSize = 18.82353f;
        private const float BodySize = 14.705883f;
        private const float StripHeight = 2.3529413f;
        private const int PaddingX = 14;
        private const int TitlePaddingY = 9;
        private const int BodyPaddingTop = 9;
        private const int BodyPaddingBottom = 11;
        private readonly HUD hud;
        private readonly Transform root;
        /// <summary>
        /// The tooltip handled last; while the current tooltip is still this one, Update returns at
        /// once.
        /// </summary>
        private TooltipController seen;

        public TooltipStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        public int StyledCount { get; private set; }

        public void Update()
        {
            bool barlow = SevenUIPlugin.Settings.BarlowFont.Value;
            bool restyle = SevenUIPlugin.Settings.FlatPanels.Value && SevenUIPlugin.Settings.RestyleTooltips.Value;
            MPEventSystem events = hud.eventSystemProvider != null ? hud.eventSystemProvider.resolvedEventSystem : null;
            TooltipController tooltip = events ? events.currentTooltip : null;
            if (tooltip == seen) return;
            // seen is updated before the checks below, so a tooltip that is rejected for its
            // provider is not looked at again.
            seen = tooltip;

            TooltipProvider provider = events ? events.currentTooltipProvider : null;
            if (!tooltip || !provider || !provider.transform.IsChildOf(root)) return;

            if (tooltip.titleLabel && DroneTier.HasBadge(tooltip.titleLabel.text)) TierBadge.Attach(tooltip.titleLabel);
            StatsSection stats = restyle ? Restyle(tooltip, provider) : null;
            if (barlow) new HudFontSwapper(hud, tooltip.transform).Apply();
            if (stats != null) LayoutStats(stats);
            StyledCount++;
        }

        private static StatsSection Restyle(TooltipController tooltip, TooltipProvider provider)
        {
            Transform panel = tooltip.transform.Find(PanelPath);
            if (!panel) return null;
            Transform outline = panel.Find(OutlineName);
            Image outlineImage = outline ? outline.GetComponent<Image>() : null;
            if (outlineImage) outlineImage.enabled = false;

            RectTransform title = panel.Find(TitleRectName) as RectTransform;
            RectTransform body = panel.Find(BodyRectName) as RectTransform;
            if (!title || !body || !tooltip.titleLabel || !tooltip.bodyLabel) return null;

            Image box = UiFactory.NewObject("SevenUIBodyPanel", body).gameObject.AddComponent<Image>();
            box.color = Palette.TooltipPanel;
            box.raycastTarget = false;
            Fill((RectTransform)box.transform);
            // First sibling, so the panel draws behind the body's existing children; Fill keeps it
            // out of the layout group.
            box.transform.SetAsFirstSibling();

            if (tooltip.colorHighlightImage) tooltip.colorHighlightImage.color = Palette.TooltipPanel;

            Image band = UiFactory.NewObject("SevenUIHeaderBand", title).gameObject.AddComponent<Image>();
            band.color = CanvasBlend.Over(Palette.TooltipHeader, Palette.TooltipPanel);
            band.raycastTarget = false;
            Fill((RectTransform)band.transform);
            band.transform.SetAsFirstSibling();
            
            Image strip = UiFactory.NewObject("SevenUITierStrip", title).gameObject.AddComponent<Image>();
            strip.color = StripColor(provider);
            strip.raycastTarget = false;
            RectTransform rect = (RectTransform)strip.transform;
            // Fill stretches the strip across the title, then the lower anchor is raised to the
            // top edge and the height is set, leaving a 2.35-unit line along the title's top.
            Fill(rect);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(0f, StripHeight);
            
            Pad(title, TitlePaddingY, TitlePaddingY);
            Pad(body, BodyPaddingTop, BodyPaddingBottom);

            tooltip.titleLabel.fontSize = TitleSize;
            tooltip.titleLabel.fontStyle |= FontStyles.Bold;

            int stackCount = StackCount(provider);
            // Only item icons give a count, so equipment and other providers get no count label.
            if (stackCount > 0)
            {
                TMP_Text count = UiFactory.NewText("SevenUIStackCount", title, tooltip.titleLabel, CountSize, Palette.HeaderText);
                count.gameObject.AddComponent<CondensedText>();
                count.alignment = TextAlignmentOptions.Right;
                count.text = "×" + stackCount;
                RectTransform countRect = count.rectTransform;
                Fill(countRect);
                // The count text ends PaddingX from the right edge, and the title's right margin
                // reserves the count's preferred width plus the same padding; a count 20 wide
                // leaves a margin of 34, so the title text stops short of it.
                countRect.offsetMax = new Vector2(-PaddingX, 0f);
                tooltip.titleLabel.margin = new Vector4(0f, 0f, count.GetPreferredValues().x + PaddingX, 0f);
            }

            // The body keeps only the description; the stats go into a StatsSection under the body
            // that its layout group ignores, placed later by LayoutStats.
            ItemStatsText.Parts parts = ItemStatsText.Split(tooltip.bodyLabel.text);
            tooltip.bodyLabel.text = parts.Description;
            tooltip.bodyLabel.fontSize = BodySize;
            tooltip.bodyLabel.color = Palette.TooltipBody;
            // Returns null, which skips LayoutStats, when the text has no stats or a needed part
            // of the tooltip is missing.
            if (!parts.HasStats) return null;
            StatsSection section = new StatsSection(body, tooltip.bodyLabel, Unit, BodySize, null);
            section.Root.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            section.Set(parts);
            return section;
        }

        private static void LayoutStats(StatsSection stats)
        {
            HorizontalOrVerticalLayoutGroup card = ((RectTransform)stats.Root.parent).GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (!card) return;

            float width = GameWidth - 2f * PaddingX;
            float height = stats.Layout(0f, 0f, width);
            // The bottom padding grows by the stats height, rounded up, so the card makes room: a
            // height of 40.2 gives 11 + 41 = 52.
            card.padding = new RectOffset(PaddingX, PaddingX, BodyPaddingTop, BodyPaddingBottom + Mathf.CeilToInt(height));

            RectTransform rect = stats.Root;
            // Anchored and pivoted at the body's bottom-left, the stats sit in that extra padding,
            // 14 in from the left and 11 up from the bottom, 372 wide.
            rect.anchorMax = rect.anchorMin = rect.pivot = Vector2.zero;
            rect.anchoredPosition = new Vector2(PaddingX, BodyPaddingBottom);
            rect.sizeDelta = new Vector2(width, height);
        }

        private static Color StripColor(TooltipProvider provider)
        {
            // Items use the pickup's base color; otherwise equipment uses the palette's equipment
            // color, and anything else uses the provider's title color.
            ItemIcon icon = provider.GetComponent<ItemIcon>();
            if (icon && icon.itemIndex != ItemIndex.None)
            {
                PickupDef pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(icon.itemIndex));
                if (pickup != null) return GameColors.ToCanvas(pickup.baseColor);
            }
            return provider.GetComponent<EquipmentIcon>() ? Palette.Equipment : GameColors.ToCanvas(provider.titleColor);
        }

        private static int StackCount(TooltipProvider provider)
        {
            ItemIcon icon = provider.GetComponent<ItemIcon>();
            return icon ? icon.itemCount : 0;
        }

        private static void Pad(RectTransform rect, int top, int bottom)
        {
            HorizontalOrVerticalLayoutGroup group = rect.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (!group) return;
            group.padding = new RectOffset(PaddingX, PaddingX, top, bottom);
        }

        private static void Fill(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            // Stretched to the parent with zero offsets and ignored by its layout group, so the
            // layout neither sizes nor moves it.
            rect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        }
    }
}
