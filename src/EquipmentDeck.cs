using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SevenUI.UiFactory;

namespace SevenUI;

/// <summary>
/// The SevenUI-owned replacement for the stock equipment icon: the next three equipment swapped in,
/// stacked up above the slot. On each swap the previous head grows into the slot while the deck
/// slides down by one.
/// </summary>
/// <remarks>
/// The head icon's art is borrowed from the alternate stock icon, which already resolves it. That
/// stock icon stays in the layout, hidden through a canvas group, instead of being deleted.
/// </remarks>
internal sealed class EquipmentDeck
{
    public const string Name = "SevenUIEquipmentDeck";
    public const string IconName = "Icon";
    public const string KeysName = "Keys";
    public const string ArrowName = "Arrow";
    public const string SwapName = "SevenUIEquipmentSwap";
    public const int MaxShown = 3;
    public const float SwapSeconds = 0.25f;

    private readonly EquipmentIcon main;
    private readonly EquipmentIcon alternate;
    private readonly GameObject deck;
    private GameObject keys;
    private readonly TMP_Text cooldown;
    private readonly RawImage[] icons = new RawImage[MaxShown];
    private readonly GameObject swap;
    private readonly RawImage growing;
    private readonly List<EquipmentIndex> queue = new();

    /// <summary>The three icons' opacity from front to back.</summary>
    private static readonly float[] Fades = { 1f, 0.55f, 0.32f };

    private Inventory inventory;
    private EquipmentLocation location;
    private Texture lastNext;
    private float swapStart = -1f;
    private int swapCount;

    public EquipmentDeck(EquipmentIcon main, EquipmentIcon alternate, RectTransform slot, SkillRow row, StyleRecorder recorder)
    {
        this.main = main;
        this.alternate = alternate;
        // The alternate icon is hidden through a canvas group rather than removed, because it
        // keeps resolving the head's art and cooldown text, which this class reads every frame.
        CanvasGroup hidden = alternate.GetComponent<CanvasGroup>();
        if (!hidden) hidden = alternate.gameObject.AddComponent<CanvasGroup>();
        hidden.alpha = 0f;
        hidden.interactable = false;
        hidden.blocksRaycasts = false;
        recorder.OnRestore(() =>
        {
            // The canvas group goes away with the icon, and there is then nothing to restore.
            if (!hidden) return;
            hidden.alpha = 1f;
            hidden.interactable = hidden.blocksRaycasts = true;
        });

        RectTransform root = NewObject(Name, slot);
        SetAnchors(root, Vector2.zero, Vector2.one);
        // Each slot steps a measured distance (<see cref="StepShare"/>), not the icon's own height,
        // so the icons overlap.
        for (int i = MaxShown - 1; i >= 0; i--)
        {
            // The icons are created from the back slot down, so the head is the last sibling and
            // draws over the icons it overlaps.
            RawImage icon = NewObject(IconName + i, root).gameObject.AddComponent<RawImage>();
            icon.raycastTarget = false;
            // The icon stays invisible until ShowIcon gives it a texture.
            icon.color = Color.clear;
            Place(icon.rectTransform, i);
            icons[i] = icon;
        }

        // The label is parented to the head icon so it slides with the head during a swap.
        TMP_Text label = NewLabel("Cooldown", icons[0].rectTransform, main.cooldownText);
        SetAnchors(label.rectTransform, Vector2.zero, Vector2.one);
        label.fontSize = row.FontSize(label.transform, CooldownFontSize);
        label.fontStyle = FontStyles.Bold;
        label.alignment = TextAlignmentOptions.Center;
        label.gameObject.AddComponent<CondensedText>();
        // It is shown only while the alternate icon's cooldown text is showing.
        label.gameObject.SetActive(false);
        cooldown = label;

        Image arrow = NewObject(ArrowName, root).gameObject.AddComponent<Image>();
        arrow.sprite = FlatIcons.Down;
        arrow.color = Palette.HeaderText;
        arrow.raycastTarget = false;
        // The arrow is centred on the icon column. With IconShare 0.6, ArrowShare 0.4 and y 1.115,
        // the anchors run from (0.5, 0.915) to (0.9, 1.315), which sits just below the head's
        // bottom edge at 1.2.
        const float x = 1f - IconShare / 2f;
        const float y = 1.115f;
        SetAnchors(arrow.rectTransform, new Vector2(x - ArrowShare / 2f, y - ArrowShare / 2f), new Vector2(x + ArrowShare / 2f, y + ArrowShare / 2f));

        AddKeys(root, row);

        deck = root.gameObject;
        // The deck starts closed, and Update opens it once something real is queued.
        deck.SetActive(false);
        recorder.Add(deck);

        // The rig is added after the deck, so its plate and growing icon draw over deck icons that
        // pass through the slot.
        RectTransform rig = NewObject(SwapName, slot);
        SetAnchors(rig, Vector2.zero, Vector2.one);
        Graphic plate = rig.gameObject.AddComponent<Image>();
        plate.color = Palette.Trough;
        plate.raycastTarget = false;
        growing = NewObject("Next", rig).gameObject.AddComponent<RawImage>();
        growing.raycastTarget = false;
        swap = rig.gameObject;
        swap.SetActive(false);
        recorder.Add(swap);
    }

    /// <summary>Whether the deck and both icons still exist, which is the contract for keeping this alive.</summary>
    public bool Alive => deck && main && alternate;

    /// <summary>Whether the swap animation is on screen.</summary>
    public bool Swapping => swapStart >= 0f;

    public void Update()
    {
        if (!Alive) return;

        Inventory now = main.targetInventory;
        EquipmentLocation at = now ? now.activeEquipmentLocation : default;
        // No targetInventory, so there is nothing to compare the fresh one with: this frame's move is
        // already lost, and the update claims another.
        bool moved = now && now == inventory && (at.slot != location.slot || at.set != location.set);
        inventory = now;
        location = at;
        ReadQueue(now, at);

        // Before anything else: <see cref="lastNext"/> still holds the head shown last frame, which
        // is what the swap grows from.
        if (moved && lastNext) StartSwap();

        bool queued = false;
        // Empty sets queue EquipmentIndex.None, so the deck opens only if at least one queued
        // entry is a real equipment.
        foreach (EquipmentIndex index in queue) queued |= index != EquipmentIndex.None;
        bool open = alternate.displayRoot && alternate.displayRoot.activeSelf && queued;
        if (deck.activeSelf != open) deck.SetActive(open);

        // The keys only apply when there are several equipment sets to cycle through.
        bool bound = now && now.accessibleEquipmentSetCount > 1;
        if (keys.activeSelf != bound) keys.SetActive(bound);

        // When equipment is blocked, the live art for queued icons is dropped, but the head still
        // mirrors the alternate icon.
        bool blocked = now && (now.GetEquipmentDisabled() || now.inventoryDisabled);
        for (int i = 0; i < MaxShown; i++) ShowIcon(i, blocked);

        // The head mirrors the alternate icon's cooldown text while that text is showing.
        TMP_Text shown = alternate.cooldownText;
        bool showsCooldown = shown && shown.gameObject.activeSelf && icons[0].texture;
        if (cooldown.gameObject.activeSelf != showsCooldown) cooldown.gameObject.SetActive(showsCooldown);
        if (showsCooldown && cooldown.text != shown.text) cooldown.text = shown.text;
        // Sampled whatever the deck is doing: the swap reads the last frame's head, which is what was on screen.
        lastNext = icons[0].texture;

        Animate();
    }

    private void ReadQueue(Inventory now, EquipmentLocation at)
    {
        queue.Clear();
        if (!now) return;

        // Every set but the one the head plays, walked upward from "at" with the end wrapping around.
        int sets = now.accessibleEquipmentSetCount;
        // Example: with 3 sets and at.set 2, the queue reads sets 0 and then 1. With 5 sets it
        // holds 4 entries, but only MaxShown are drawn.
        if (sets > 1)
        {
            for (int step = 1; step < sets; step++)
            {
                EquipmentLocation slot = at;
                slot.set = (uint)((at.set + step) % (uint)sets);
                queue.Add(now.GetEquipment(ref slot).equipmentIndex);
            }
        }
        else if (now.equipmentSlotCount > 1)
        {
            EquipmentLocation next = now.nextSlotEquipmentLocation;
            queue.Add(now.GetEquipment(ref next).equipmentIndex);
        }
    }

    /// <summary>Fills one icon and its opacity: the stock's own art in the head, live art after it.</summary>
    private void ShowIcon(int index, bool disabled)
    {
        RawImage icon = icons[index];
        Texture texture = null;
        Color color = Color.clear;
        if (index < queue.Count)
        {
            // The head copies the alternate icon's texture and colour, including whatever tint
            // that icon applies when disabled.
            if (index == 0 && alternate.iconImage)
            {
                texture = alternate.iconImage.texture;
                color = alternate.iconImage.color;
            }
            else if (!disabled && queue[index] != EquipmentIndex.None)
            {
                texture = EquipmentIcons.Get(queue[index]);
                color = Color.white;
            }
        }
        // A missing texture forces the colour to clear, so an empty icon never shows a leftover
        // tint.
        if (!texture) color = Color.clear;
        // Example: the third icon at full colour ends up with alpha 0.32.
        color.a *= Fades[index];
        if (icon.texture != texture) icon.texture = texture;
        if (icon.color != color) icon.color = color;
    }

    private void StartSwap()
    {
        growing.texture = lastNext;
        growing.color = Color.white;
        // The count is capped at the shown icons. Icons at or past swapCount - 1 slide out of the
        // whole slot instead of a neighbour.
        swapCount = Mathf.Min(queue.Count, MaxShown);
        // Unscaled time keeps the animation running at the same speed when the game's time scale
        // changes.
        swapStart = Time.unscaledTime;
        swap.SetActive(true);
    }

    private void Animate()
    {
        if (!Swapping) return;
        // Example: 0.1 s into a 0.25 s swap gives a fraction of 0.4.
        float fraction = (Time.unscaledTime - swapStart) / SwapSeconds;
        if (fraction >= 1f)
        {
            swapStart = -1f;
            swap.SetActive(false);
            // The icons are snapped back to their rest boxes so no partial lerp is left behind.
            for (int i = 0; i < MaxShown; i++) Place(icons[i].rectTransform, i);
            return;
        }
        float eased = Mathf.SmoothStep(0f, 1f, fraction);

        // The growing icon starts in the head's box and eases out to fill the whole slot, from (0,
        // 0) to (1, 1).
        IconBox(0, out Vector2 headMin, out Vector2 headMax);
        SetAnchors(growing.rectTransform, Vector2.Lerp(headMin, Vector2.zero, eased), Vector2.Lerp(headMax, Vector2.one, eased));

        // Each icon slides down from the slot behind it; the last one comes out of the whole slot.
        for (int i = 0; i < MaxShown; i++)
        {
            IconBox(i, out Vector2 min, out Vector2 max);
            Vector2 fromMin = Vector2.zero, fromMax = Vector2.one;
            // Example: with swapCount 3, icons 0 and 1 come from boxes 1 and 2, while icon 2 comes
            // from the slot.
            if (i < swapCount - 1) IconBox(i + 1, out fromMin, out fromMax);
            SetAnchors(icons[i].rectTransform, Vector2.Lerp(fromMin, min, eased), Vector2.Lerp(fromMax, max, eased));
        }
    }

    /// <summary>Puts an icon into slot <paramref name="i"/>.</summary>
    private static void Place(RectTransform icon, int i)
    {
        IconBox(i, out Vector2 min, out Vector2 max);
        SetAnchors(icon, min, max);
    }

    private static void IconBox(int i, out Vector2 min, out Vector2 max)
    {
        // Example: i = 0 gives anchors from (0.4, 1.2) to (1, 1.8), and i = 1 starts at 1.56.
        // Neighbouring icons overlap by 0.6 - 0.36 = 0.24 of the height.
        float origin = 1f + GapShare + StepShare * i;
        min = new Vector2(1f - IconShare, origin);
        max = new Vector2(1f, origin + IconShare);
    }

    private const float IconShare = 0.6f;
    private const float GapShare = 0.2f;
    private const float IconPaddingShare = 0.05f;
    /// <summary>The step between slots, as a share of the height; smaller than the icon, so the icons overlap.</summary>
    private const float StepShare = 0.36f;
    private const float KeysGapShare = 0.1f;
    private const float KeysWidthShare = 2f;
    private const float ArrowShare = 0.4f;
    private const float KeySpacing = 1f;
    private const float CooldownFontSize = 18f;

    /// <summary>The key hint for cycling the equipment sets.</summary>
    private void AddKeys(RectTransform root, SkillRow row)
    {
        RectTransform group = NewObject(KeysName, root);
        keys = group.gameObject;
        const float right = 1f - IconShare - KeysGapShare;
        // The group has zero height at y 1.5, the head's vertical middle. Its right edge is at 1 -
        // 0.6 - 0.1 = 0.3 and its left edge at -1.7, so it sits left of the icons.
        SetAnchors(group, new Vector2(right - KeysWidthShare, 1.5f), new Vector2(right, 1.5f));
        HorizontalLayoutGroup layout = group.gameObject.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.MiddleRight;
        layout.spacing = row.ScalerLength(KeySpacing);
        // The layout sizes each label to its preferred size instead of stretching it.
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;

        // The stock binding display's text supplies the labels' style.
        InputBindingDisplayController display = main.GetComponentInChildren<InputBindingDisplayController>(true);
        // With no stock display, the labels keep TextMeshPro's default look.
        TMP_Text style = display ? display.GetComponent<TMP_Text>() : null;
        NewKey(group, style, "Interact");
        NewLabel("Plus", group, style).text = "+";
        NewKey(group, style, "Equipment");
    }

    private static void NewKey(Transform parent, TMP_Text style, string action)
    {
        Component hinted = NewLabel(action, parent, style);
        // The object is inactive while the component is added, so the controller's Awake and
        // OnEnable run only after actionName is set.
        hinted.gameObject.SetActive(false);
        hinted.gameObject.AddComponent<InputBindingDisplayController>().actionName = action;
        hinted.gameObject.SetActive(true);
    }

    private static TMP_Text NewLabel(string name, Transform parent, TMP_Text style)
    {
        TextMeshProUGUI label = NewObject(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        if (style)
        {
            label.font = style.font;
            label.fontSharedMaterial = style.fontSharedMaterial;
            HudFontSwapper.StartInGameFont(label);
            label.fontSize = style.fontSize;
            label.fontStyle = style.fontStyle;
            label.characterSpacing = style.characterSpacing;
            label.color = style.color;
        }
        label.alignment = TextAlignmentOptions.Center;
        label.enableWordWrapping = false;
        label.overflowMode = TextOverflowModes.Overflow;
        label.raycastTarget = false;
        return label;
    }

    private static void SetAnchors(RectTransform rect, Vector2 min, Vector2 max)
    {
        rect.anchorMin = min;
        rect.anchorMax = max;
        // Zero offsets make the rect exactly match its anchors.
        rect.offsetMin = rect.offsetMax = Vector2.zero;
    }
}
