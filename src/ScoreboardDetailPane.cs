/*
 * Shows a panel describing one item, equipment or key item, with the players who hold it. Each of
 * the three Show overloads calls Describe to fill the colour, icon, title, description and stats.
 * It then records which thing is shown, collects holders from the grids into a reusable pool, and
 * calls Finish to reveal the pane. Each Show also stores a closure that repeats it. Place uses
 * that closure to rebuild when the player count changes, picks up a late equipment icon, and
 * redoes Layout only when the contents, the width or the holder font have changed. Hide clears
 * what is shown but keeps the pooled holders.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI;

// The panel that describes what the capsule underneath is showing: an item, an equipment, or a key
// item. An icon slot and the name beside it, the description and the stats, then a divider and the
// players holding it.
internal sealed class ScoreboardDetailPane {
    /// <summary>
    /// The pane's own object; it stays inactive from construction until the first Finish and again
    /// after Hide.
    /// </summary>
    public readonly RectTransform Root;
    public bool Shown { get; private set; }
    public float Height { get; private set; }
    /// <summary>
    /// At most one of these three is set at a time, because Describe resets all three to None
    /// before the caller sets its own.
    /// </summary>
    public RoR2.ItemIndex Item { get; private set; } = ItemIndex.None;
    public RoR2.EquipmentIndex Equipment { get; private set; } = EquipmentIndex.None;
    public RoR2.KeyItemIndex KeyItem { get; private set; } = RoR2.KeyItemIndex.None;
    public string Title => title.text;
    public string Description => description.text;
    public Texture IconTexture => icon.texture;
    /// <summary>
    /// Number of pooled holders in use; the holders list may contain more, kept inactive.
    /// </summary>
    public int HolderCount => holderCount;
    public string HolderText(int index) => holders[index].Label.text;

    public const string PaneName = "SevenUIItemPane";
    public const string HolderName = "SevenUIItemHolder";

    private const float Canvas = 1.0235415f;
    private const float StripHeight = 3.0706244f;
    private const float PaddingX = 16.376663f;
    private const float PaddingY = 14.32958f;
    private const float IconSlot = 49.12999f;
    private const float IconInset = 4.094166f;
    private const float IconStripHeight = 3.0706244f;
    private const float TitleGap = 12.282497f;
    private const float TitleSize = 20.470829f;
    private const float DescriptionGap = 10.2354145f;
    private const float DescriptionSize = 15.353122f;
    private const float StatsSize = 14.32958f;
    private const float HoldersGap = 12.282497f;
    private const float HoldersBelowDivider = 10.2354145f;
    private const float PortraitSize = 22.517912f;
    private const float PortraitGap = 6.1412487f;
    private const float HolderSize = 14.32958f;
    private const float HolderGap = 14.32958f;
    private const float HolderLineGap = 6.1412487f;
    private const float StatsUnit = 1.0235415f;

    private const string Times = "×";

    private readonly Image strip;
    private readonly Image iconStrip;
    private readonly RectTransform iconSlot;
    private readonly RawImage icon;
    private readonly TMP_Text title;
    private readonly TMP_Text description;
    private readonly StatsSection stats;
    private readonly RectTransform divider;
    private readonly TMP_Text style;
    private readonly List<Holder> holders = new List<Holder>();
    private int holderCount;
    /// <summary>
    /// Player count when the holders were last collected; Place compares it with the live count.
    /// </summary>
    private int playersListed;
    /// <summary>
    /// Repeats the last Show with the same arguments; null after Hide, so Place never rebuilds a
    /// hidden pane.
    /// </summary>
    private System.Action rebuild;
    /// <summary>
    /// Together with stale starting true, the -1 forces a layout on the first Place.
    /// </summary>
    private float laidOutWidth = -1f;
    private TMP_FontAsset laidOutFont;
    /// <summary>
    /// Set when an equipment was shown without a loaded icon; Place keeps polling while it holds.
    /// </summary>
    private bool iconLoading;
    private bool stale = true;

    public ScoreboardDetailPane(Transform parent, TMP_Text style, StyleRecorder recorder) {
        this.style = style;
        Root = UiFactory.NewObject(PaneName, parent);
        recorder.Add(Root.gameObject);
        Image background = Root.gameObject.AddComponent<Image>();
        background.color = Palette.TooltipPanel;
        background.raycastTarget = false;
        strip = UiFactory.NewImage("TierStrip", Root, Palette.Text);
        RectTransform stripRect = strip.rectTransform;
        // The tier strip spans the top edge, StripHeight tall.
        stripRect.anchorMin = new Vector2(0, 1);
        stripRect.anchorMax = Vector2.one;
        stripRect.pivot = new Vector2(0.5f, 1);
        stripRect.anchoredPosition = Vector2.zero;
        stripRect.sizeDelta = new Vector2(0, StripHeight);
        iconSlot = UiFactory.NewImage("Slot", Root, Palette.ItemSlot).rectTransform;
        icon = UiFactory.NewObject("Icon", iconSlot).gameObject.AddComponent<RawImage>();
        icon.raycastTarget = false;
        RectTransform iconRect = icon.rectTransform;
        iconRect.anchorMin = Vector2.zero;
        iconRect.anchorMax = Vector2.one;
        // The icon is inset by IconInset on every side of its slot.
        iconRect.offsetMin = new Vector2(IconInset, IconInset);
        iconRect.offsetMax = new Vector2(-IconInset, -IconInset);
        iconStrip = UiFactory.NewImage("TierStrip", iconSlot, Palette.Text);
        RectTransform iconStripRect = iconStrip.rectTransform;
        iconStripRect.anchorMin = Vector2.zero;
        // The icon's strip runs along the bottom of the slot.
        iconStripRect.anchorMax = new Vector2(1, 0);
        iconStripRect.pivot = new Vector2(0.5f, 0);
        iconStripRect.anchoredPosition = Vector2.zero;
        iconStripRect.sizeDelta = new Vector2(0, IconStripHeight);
        title = NewText("Title", Root, TitleSize, Palette.Text);
        title.fontStyle = FontStyles.Bold;
        description = NewText("Description", Root, DescriptionSize, Palette.TooltipBody);
        stats = new StatsSection(Root, description, StatsUnit, StatsSize, recorder.Add);
        divider = UiFactory.NewImage("Divider", Root, Palette.Divider).rectTransform;
        // Hidden until a Show reaches Finish.
        Root.gameObject.SetActive(false);
    }

    public void Show(ItemIcon shown, IReadOnlyList<ScoreboardItemGrid> grids) {
        ItemDef item = ItemCatalog.GetItemDef(shown.itemIndex);
        // With no ItemDef for the index, the pane is left exactly as it was.
        if (!item) {
            return;
        }
        Describe(
            GameColors.OfTier(item.tier, Palette.HeaderText),
            shown.image ? shown.image.texture : null,
            shown.tooltipProvider,
            item.nameToken,
            item.descriptionToken);
        // Must come after Describe, which resets every shown index to None.
        Item = item.itemIndex;

        rebuild = () => Show(shown, grids);
        holderCount = 0;
        foreach (ScoreboardItemGrid grid in Listed(grids)) {
            // Grids that are not alive are skipped. The suffix shows the holder's stack count in
            // bold, after the × sign.
            ItemIcon mine = grid.Alive ? grid.Find(Item) : null;
            if (mine) {
                AddHolder(grid.Strip, " <b>" + Times + mine.itemCount + "</b>");
            }
        }
        Finish();
    }

    public void Show(
        EquipmentDef equipment,
        EquipmentIcon shown,
        IReadOnlyList<ScoreboardItemGrid> grids) {
        // Lunar is checked before boss, so an equipment that is both gets the lunar colour.
        Color color = equipment.isLunar
            ? Palette.CountLunar
            : equipment.isBoss ? Palette.CountBoss : Palette.Equipment;
        Texture iconTexture = EquipmentIcons.Get(equipment.equipmentIndex);
        Describe(color, iconTexture,
            EquipmentDescriptions.Title(equipment, shown.tooltipProvider),
            EquipmentDescriptions.Body(equipment, shown));
        Equipment = equipment.equipmentIndex;
        // The icon may not be loaded yet; Place keeps checking until it is.
        iconLoading = !iconTexture;

        rebuild = () => Show(equipment, shown, grids);
        holderCount = 0;
        foreach (ScoreboardItemGrid grid in Listed(grids)) {
            Inventory inventory = grid.Alive && grid.Strip.master
                ? grid.Strip.master.inventory
                : null;
            // Holds only when a living player's master has an inventory whose current equipment is
            // the shown one.
            if (inventory && inventory.currentEquipmentIndex == Equipment) {
                AddHolder(grid.Strip, "");
            }
        }
        Finish();
    }

    public void Show(
        KeyItemDef keyItem,
        KeyItemIcon shown,
        IReadOnlyList<ScoreboardItemGrid> grids) {
        Describe(GameColors.ToCanvas(ColorCatalog.GetColor(keyItem.colorIndex)),
            AsyncTexture(shown.asyncIconImage), shown.tooltipProvider, keyItem.nameToken, keyItem.descriptionToken);
        KeyItem = keyItem.keyItemIndex;

        rebuild = () => Show(keyItem, shown, grids);
        holderCount = 0;
        foreach (ScoreboardItemGrid grid in Listed(grids)) {
            Inventory inventory = grid.Alive && grid.Strip.master
                ? grid.Strip.master.inventory
                : null;
            if (inventory && inventory.keyItemIndex == KeyItem) {
                AddHolder(grid.Strip, "");
            }
        }
        Finish();
    }

    // The holder line names a player, so it shows only when two or more play.
    private IReadOnlyList<ScoreboardItemGrid> Listed(IReadOnlyList<ScoreboardItemGrid> grids) {
        // Saved so Place can spot a join or leave. With a single player, the empty array yields no
        // holders, and so no divider.
        playersListed = PlayerCharacterMasterController.instances.Count;
        return playersListed > 1 ? grids : NoGrids;
    }

    private static readonly ScoreboardItemGrid[] NoGrids = new ScoreboardItemGrid[0];

    // The image's renderer may not be there yet, so there is often nothing to read.
    private static Texture AsyncTexture(AsyncRawImage image) {
        // Falls back to null when the image or its renderer is absent.
        return image && image.renderer ? image.renderer.texture : null;
    }

    private void Describe(
        Color color,
        Texture texture,
        TooltipProvider provider,
        string nameToken,
        string descriptionToken) {
        // A non-empty override body from the tooltip wins over the description token. The title
        // comes from the provider whenever one exists, otherwise from the name token.
        string body = provider && !string.IsNullOrEmpty(provider.overrideBodyText)
            ? provider.overrideBodyText
            : Language.GetString(descriptionToken);
        Describe(color, texture, provider ? provider.titleText : Language.GetString(nameToken), body);
    }

    private void Describe(Color color, Texture texture, string titleText, string body) {
        iconLoading = false;
        Item = ItemIndex.None;
        Equipment = EquipmentIndex.None;
        KeyItem = RoR2.KeyItemIndex.None;
        strip.color = color;
        iconStrip.color = color;
        icon.texture = texture;
        title.text = titleText;
        title.color = color;
        // The body is split into plain description text and the stats part that StatsSection
        // shows.
        ItemStatsText.Parts parts = ItemStatsText.Split(body);
        description.text = parts.Description;
        stats.Set(parts);
    }

    // One player holding the shown item, equipment or key item: the portrait and which player.
    private void AddHolder(ScoreboardStrip row, string suffix) {
        // The pool grows by one only when every existing holder is in use; otherwise an earlier
        // holder is reused and overwritten.
        if (holderCount == holders.Count) {
            holders.Add(NewHolder());
        }
        Holder holder = holders[holderCount++];
        holder.Portrait.texture = row.classIcon ? row.classIcon.texture : null;
        // A missing name label leaves only the suffix.
        holder.Label.text = (row.nameLabel ? row.nameLabel.text : "") + suffix;
    }

    private void Finish() {
        for (int i = 0; i < holders.Count; i++) {
            // Pooled holders past holderCount are switched off, and the divider shows only with at
            // least one holder.
            holders[i].Rect.gameObject.SetActive(i < holderCount);
        }
        divider.gameObject.SetActive(holderCount > 0);
        Root.gameObject.SetActive(true);
        Shown = true;
        // Forces the next Place to lay out again, since the contents changed even if the width and
        // font did not.
        stale = true;
    }

    public void Hide() {
        // The pooled holders and the stale flag are left alone; the next Finish sets stale anyway.
        iconLoading = false;
        Item = ItemIndex.None;
        Equipment = EquipmentIndex.None;
        KeyItem = RoR2.KeyItemIndex.None;
        Shown = false;
        rebuild = null;
        Root.gameObject.SetActive(false);
    }

    // The layout is redone only when the contents, the width or the font change.
    public void Place(float x, float y, float width) {
        // An equipment icon that was not loaded yet is picked up here once it is.
        if (iconLoading) {
            // If no equipment is recorded, the wait ends with an empty icon rather than polling
            // forever.
            Texture loaded = Equipment != EquipmentIndex.None ? EquipmentIcons.Get(Equipment) : null;
            if (loaded || Equipment == EquipmentIndex.None) {
                icon.texture = loaded;
                iconLoading = false;
            }
        }
        // The holders are rebuilt when the number of players changes.
        if (rebuild != null && playersListed != PlayerCharacterMasterController.instances.Count) {
            // Rebuilding runs the stored Show again, which refreshes playersListed and ends in
            // Finish, so the layout below is redone.
            rebuild();
        }
        // New holder labels start on the game's font and turn to Barlow after their first layout.
        TMP_FontAsset font = holderCount > 0 ? holders[holderCount - 1].Label.font : description.font;
        if (stale || !Mathf.Approximately(width, laidOutWidth) || font != laidOutFont) {
            stale = false;
            laidOutWidth = width;
            laidOutFont = font;
            Height = Layout(width);
        }
        // Position is applied on every call, while the measured Height is reused until something
        // changes.
        StatsSection.TopLeft(Root, x, y, width, Height);
    }

    private float Layout(float width) {
        float inset = 2 * PaddingX;
        // Example: width 300 gives a body width of 300 − 32.75 = 267.25. Content starts at 17.40,
        // the padding plus the strip.
        float bodyWidth = Mathf.Max(0, width - inset);
        float height = PaddingY + StripHeight;
        StatsSection.TopLeft(iconSlot, PaddingX, height, IconSlot, IconSlot);

        float titleX = PaddingX + IconSlot + TitleGap;
        // Continuing the example, the title gets 267.25 − 49.13 − 12.28 = 205.84 of width beside
        // the icon.
        float titleWidth = Mathf.Max(0, bodyWidth - IconSlot - TitleGap);
        // A height of 0 asks TMP for the wrapped height at titleWidth.
        float titleHeight = title.GetPreferredValues(title.text, titleWidth, 0).y;
        StatsSection.TopLeft(
            title.rectTransform,
            titleX,
            height + Mathf.Max(0, (IconSlot - titleHeight) / 2),
            titleWidth,
            titleHeight);
        // The row is as tall as the larger of the icon and the title.
        height += Mathf.Max(IconSlot, titleHeight) + DescriptionGap;

        float descriptionHeight = description.GetPreferredValues(description.text, bodyWidth, 0).y;
        StatsSection.TopLeft(description.rectTransform, PaddingX, height, bodyWidth, descriptionHeight);
        height += descriptionHeight;

        // StatsSection lays itself out below the description and returns the height it used.
        height += stats.Layout(PaddingX, height, bodyWidth);

        // With no holders the divider and its space are not there at all.
        if (holderCount > 0) {
            height += HoldersGap;
            StatsSection.TopLeft(divider, PaddingX, height, bodyWidth, Canvas);
            height += Canvas + HoldersBelowDivider;
            height = LayOutHolders(height, bodyWidth);
        }
        return height + PaddingY;
    }

    // Holders wrap at the pane's width.
    private float LayOutHolders(float top, float width) {
        // Example: in a 267-wide body, two holders 120 wide fit on the first line at x 0 and
        // 134.33. A third would reach x 268.66, so it wraps down by 22.52 + 6.14.
        float x = 0;
        float y = top;
        for (int i = 0; i < holderCount; i++) {
            Holder holder = holders[i];
            Vector2 line = holder.Label.GetPreferredValues(
                holder.Label.text, float.PositiveInfinity, float.PositiveInfinity);
            float holderWidth = PortraitSize + PortraitGap + line.x;
            // Checking x > 0 means a holder wider than the pane still goes on its own line, never
            // on an empty one before it.
            if (x > 0 && x + holderWidth > width) {
                x = 0;
                y += PortraitSize + HolderLineGap;
            }
            StatsSection.TopLeft(holder.Rect, PaddingX + x, y, holderWidth, PortraitSize);
            StatsSection.TopLeft(holder.Slot, 0, 0, PortraitSize, PortraitSize);
            StatsSection.TopLeft(holder.Label.rectTransform,
                PortraitSize + PortraitGap, (PortraitSize - line.y) / 2, line.x, line.y);
            x += holderWidth + HolderGap;
        }
        // Bottom of the last holder line.
        return y + PortraitSize;
    }

    private Holder NewHolder() {
        Holder holder = new Holder();
        holder.Rect = UiFactory.NewObject(HolderName, Root);
        holder.Slot = UiFactory.NewImage("PortraitSlot", holder.Rect, Palette.ItemSlot).rectTransform;
        holder.Portrait = UiFactory.NewObject("Portrait", holder.Slot).gameObject.AddComponent<RawImage>();
        holder.Portrait.raycastTarget = false;
        RectTransform portraitRect = holder.Portrait.rectTransform;
        portraitRect.anchorMin = Vector2.zero;
        portraitRect.anchorMax = Vector2.one;
        portraitRect.offsetMin = portraitRect.offsetMax = Vector2.zero;
        holder.Label = NewText("Label", holder.Rect, HolderSize, Palette.Text);
        // Holder labels stay on one line, matching their measurement with unbounded width.
        holder.Label.enableWordWrapping = false;
        return holder;
    }

    private TMP_Text NewText(string name, Transform parent, float size, Color color) {
        TextMeshProUGUI text = UiFactory.NewObject(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        // Without a style text, the new label keeps TMP's default font and material.
        if (style) {
            text.font = style.font;
            text.fontSharedMaterial = style.fontSharedMaterial;
            HudFontSwapper.StartInGameFont(text);
            text.spriteAsset = style.spriteAsset;
        }
        text.fontSize = size;
        text.color = color;
        text.alignment = TextAlignmentOptions.TopLeft;
        text.enableWordWrapping = true;
        text.overflowMode = TextOverflowModes.Overflow;
        text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// The objects of one pooled holder: its container, portrait slot, portrait picture and name
    /// label.
    /// </summary>
    private sealed class Holder {
        public RectTransform Rect;
        public RectTransform Slot;
        public RawImage Portrait;
        public TMP_Text Label;
    }
}
