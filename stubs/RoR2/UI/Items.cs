// Stand-in for the game's item bar, item icons and boss health bar in the HUD, so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// An ItemIcon per held visible item, in pickup order, as direct children placed in rows that fit the display's width.
public partial class ItemInventoryDisplay : MonoBehaviour
{
    public List<ItemIcon> itemIcons = new();
    public GameObject itemIconPrefab;
    public float itemIconPrefabWidth = 64f, maxIconWidth = 64f, maxHeight = 128f;
    // Raised once the icons show the inventory: a mod may rewrite their tooltips' bodies for its holder.
    public static event Action<ItemInventoryDisplay, Inventory> onDisplayUpdated;
    Inventory inventory;
    bool dirty;
    float laidOutWidth;

    public void SetSubscribedInventory(Inventory newInventory)
    {
        if (inventory == newInventory) return;
        if (inventory) inventory.onInventoryChanged -= MarkDirty;
        inventory = newInventory;
        if (inventory) inventory.onInventoryChanged += MarkDirty;
        dirty = true;
    }

    void MarkDirty() => dirty = true;
    void OnEnable() => LayoutAllIcons();
    void OnDestroy() => SetSubscribedInventory(null);

    // The game lays the bar out again when its width changes, as well as on an inventory change.
    void Update()
    {
        if (dirty) UpdateDisplay();
        else if (((RectTransform)transform).rect.width != laidOutWidth) LayoutAllIcons();
    }

    public void UpdateDisplay()
    {
        dirty = false;
        var shown = new List<ItemIndex>();
        if (inventory)
            foreach (ItemIndex index in inventory.itemAcquisitionOrder)
                if (!ItemCatalog.GetItemDef(index).hidden) shown.Add(index);
        while (itemIcons.Count > shown.Count)
        {
            Destroy(itemIcons[shown.Count].gameObject);
            itemIcons.RemoveAt(shown.Count);
        }
        for (int i = 0; i < shown.Count; i++)
        {
            if (i == itemIcons.Count) itemIcons.Add(UiBuild.ItemIcon(transform));
            itemIcons[i].SetItemIndex(shown[i], inventory.GetItemCountPermanent(shown[i]));
        }
        LayoutAllIcons();
        onDisplayUpdated?.Invoke(this, inventory);
    }

    // Icons shrink from maxIconWidth until their rows fit in maxHeight; rows run left to right from the top.
    public void LayoutAllIcons()
    {
        Rect rect = ((RectTransform)transform).rect;
        laidOutWidth = rect.width;
        float width = Mathf.Min(maxIconWidth, itemIconPrefabWidth);
        int perRow = 1;
        for (; width > 4f; width *= 0.9f)
        {
            perRow = Mathf.Max(1, Mathf.FloorToInt(rect.width / width));
            if (Mathf.Ceil(itemIcons.Count / (float)perRow) * width <= maxHeight) break;
        }
        float scale = width / itemIconPrefabWidth;
        for (int i = 0; i < itemIcons.Count; i++)
        {
            RectTransform icon = itemIcons[i].rectTransform;
            icon.localScale = new Vector3(scale, scale, 1f);
            icon.localPosition = new Vector3(rect.xMin + (i % perRow + 0.5f) * width, rect.yMax - (i / perRow + 0.5f) * width, 0f);
        }
    }
}

// One held item: its icon, its count in the sprite counter (stackText stays inactive) and tooltip; clicking it raises OnItemClicked.
public partial class ItemIcon : MonoBehaviour
{
    public TMP_Text stackText;
    internal SpriteAsNumberManager spriteCounter;
    public RawImage image;
    public TooltipProvider tooltipProvider;
    public event Action OnItemClicked;

    public ItemIndex itemIndex { get; private set; } = ItemIndex.None;
    public int itemCount { get; private set; }
    public RectTransform rectTransform => (RectTransform)transform;

    internal void Click() => OnItemClicked?.Invoke();

    public void SetItemIndex(ItemIndex newIndex, int newCount)
    {
        if (itemIndex == newIndex && itemCount == newCount) return;
        itemIndex = newIndex;
        itemCount = newCount;
        ItemDef def = ItemCatalog.GetItemDef(newIndex);
        image.texture = def && def.pickupIconSprite ? def.pickupIconSprite.texture : null;
        spriteCounter.SetItemCount(newCount);
        tooltipProvider.titleToken = def ? def.nameToken : "";
        tooltipProvider.bodyToken = def ? def.descriptionToken : "";
        ItemTierDef tier = def ? ItemTierCatalog.GetItemTierDef(def.tier) : null;
        tooltipProvider.titleColor = tier ? ColorCatalog.GetColor(tier.colorIndex) : Color.white;
    }
}

// Shows the first live boss group: its name and subtitle, the health share in the fill (the delay fill trails it) and "cur / max".
public partial class HUDBossHealthBarController : MonoBehaviour
{
    public GameObject container;
    public TMP_Text bossNameLabel, bossSubtitleLabel, healthLabel;
    public Image fillRectImage, delayRectImage;

    public BossGroup currentBossGroup { get; private set; }

    void Update()
    {
        currentBossGroup = null;
        foreach (BossGroup group in BossGroup.instancesList)
            if (group && group.totalMaxObservedMaxHealth > 0f) { currentBossGroup = group; break; }
        SkillIcon.Set(container, currentBossGroup);
        if (!currentBossGroup) return;
        float health = currentBossGroup.totalObservedHealth, max = currentBossGroup.totalMaxObservedMaxHealth;
        fillRectImage.fillAmount = health / max;
        delayRectImage.fillAmount = Mathf.Max(fillRectImage.fillAmount, delayRectImage.fillAmount - Time.deltaTime * 0.5f);
        SkillIcon.Write(bossNameLabel, currentBossGroup.bestObservedName);
        SkillIcon.Write(bossSubtitleLabel, currentBossGroup.bestObservedSubtitle);
        SkillIcon.Write(healthLabel, TextSerialization.ToStringNumeric(Mathf.FloorToInt(health)) + " / " + TextSerialization.ToStringNumeric(Mathf.FloorToInt(max)));
    }
}
