/*
 * Builds a summary row laid over a container at an explicit offset, reading "+N more" on the right
 * with up to MaxIcons distinct portrait icons of the left-out cards on the left. The constructor
 * creates all children once: MaxIcons inactive icon slots, a flexible spacer and the count label.
 * Show places and refreshes the row and skips writes whose value has not changed; Hide deactivates
 * it and Destroy removes it.
 */
namespace SevenUI;

using System.Collections.Generic;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The `+N more` line for the cards a kind's compact view leaves out, with one icon per species
// among them up to MaxIcons - the body's own portrait icon.
internal sealed class AllyMoreRow {
    public const string Name = "SevenUIAllyMore";
    public const string IconName = "Kind";
    private const float Canvas = 1.0235415f;
    private const float IconSize = 22.517912f;  // 22 * Canvas
    private const float IconGap = 4.094166f;    // 4 * Canvas
    private const int PaddingRight = 8;
    private const float FontSize = 15.353122f;  // 15 * Canvas
    public const int MaxIcons = 5;

    private readonly RectTransform rect;
    private readonly HorizontalLayoutGroup layout;
    private readonly TextMeshProUGUI label;
    private readonly List<RawImage> icons = new List<RawImage>();
    private readonly List<Texture> kinds = new List<Texture>();
    /// <summary>
    /// -1 makes the first Show write the text.
    /// </summary>
    private int shownCount = -1;

    // `style` is a card's own label, read only for its font asset - never written to.
    public AllyMoreRow(RectTransform container, TMP_Text style, int paddingLeft, int index) {
        // Anchored to the container's top edge across its full width at one compact row's height;
        // Show sets the vertical place, so the row is kept out of the container's layout.
        rect = UiFactory.NewObject(Name + index, container);
        rect.gameObject.AddComponent<LayoutIgnorer>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0, 1);
        rect.sizeDelta = new Vector2(0, AllyCompactCard.RowHeight);
        var background = rect.gameObject.AddComponent<Image>();
        background.color = Palette.Panel;
        background.raycastTarget = false;

        layout = rect.gameObject.AddComponent<HorizontalLayoutGroup>();
        // RectOffset takes integers, so the right padding is rounded; the left padding comes from
        // the caller.
        layout.padding = new RectOffset(paddingLeft, Mathf.RoundToInt(PaddingRight * Canvas), 0, 0);
        layout.spacing = IconGap;
        layout.childAlignment = TextAnchor.MiddleLeft;
        // Icons take their fixed IconSize from their LayoutElements, and the spacer's flexible
        // width absorbs the leftover space, pushing the count to the right end.
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        for (int i = 0; i < MaxIcons; i++) {
            var iconRect = UiFactory.NewObject(IconName, rect);
            var icon = iconRect.gameObject.AddComponent<RawImage>();
            icon.raycastTarget = false;
            var size = iconRect.gameObject.AddComponent<LayoutElement>();
            size.preferredWidth = size.preferredHeight = IconSize;
            // Icons start hidden; Show activates only the ones that have a texture.
            iconRect.gameObject.SetActive(false);
            icons.Add(icon);
        }
        var spaceRect = UiFactory.NewObject("Space", rect);
        var space = spaceRect.gameObject.AddComponent<LayoutElement>();
        space.flexibleWidth = 1;

        var countRect = UiFactory.NewObject("Count", rect);
        label = countRect.gameObject.AddComponent<TextMeshProUGUI>();
        // With no style label, the count keeps TextMeshPro's default font.
        if (style) {
            label.font = style.font;
            label.fontSharedMaterial = style.fontSharedMaterial;
            HudFontSwapper.StartInGameFont(label);
        }
        label.fontSize = FontSize;
        label.fontStyle = TMPro.FontStyles.Bold;
        label.color = Palette.HeaderText;
        label.alignment = TMPro.TextAlignmentOptions.MidlineRight;
        label.enableWordWrapping = false;
        label.overflowMode = TMPro.TextOverflowModes.Overflow;
        label.raycastTarget = false;
    }

    /// <summary>
    /// Becomes false once the row's object is destroyed, through Unity's null check.
    /// </summary>
    public bool Alive => rect;

    // `allies` is how many cards the count stands for.
    public void Show(float top, List<AllyCardController> hidden, int allies, int paddingLeft, float indent) {
        if (!rect.gameObject.activeSelf) rect.gameObject.SetActive(true);
        if (layout.padding.left != paddingLeft) layout.padding = new RectOffset(paddingLeft, layout.padding.right, 0, 0);
        // top is measured downward from the container's top edge, so a top of 57.3 gives y -57.3.
        if (rect.anchoredPosition.y != -top) rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -top);
        // indent insets only the left edge; the right edge stays flush with the container.
        if (rect.offsetMin.x != indent || rect.offsetMax.x != 0) {
            rect.offsetMin = new Vector2(indent, rect.offsetMin.y);
            rect.offsetMax = new Vector2(0, rect.offsetMax.y);
        }
        if (allies != shownCount) {
            shownCount = allies;
            label.text = "+" + allies + " more";
        }
        // Icons are gathered in the order of the hidden list, skipping repeated textures, null
        // cards and missing bodies, until MaxIcons are found. Hidden icons A, A, B fill two slots,
        // A then B, and the rest are deactivated.
        kinds.Clear();
        for (int i = 0; i < hidden.Count && kinds.Count < MaxIcons; i++) {
            var master = hidden[i] ? hidden[i].sourceMaster : null;
            var body = master ? master.GetBody() : null;
            var icon = body ? body.portraitIcon : null;
            if (icon && !kinds.Contains(icon)) kinds.Add(icon);
        }
        for (int i = 0; i < icons.Count; i++) {
            var texture = i < kinds.Count ? kinds[i] : null;
            if (icons[i].texture != texture) icons[i].texture = texture;
            // A null texture converts to false, so slots beyond the gathered kinds are
            // deactivated.
            bool active = texture;
            if (icons[i].gameObject.activeSelf != active) icons[i].gameObject.SetActive(active);
        }
    }

    public void Hide() {
        if (rect && rect.gameObject.activeSelf) rect.gameObject.SetActive(false);
    }

    public void Destroy() {
        if (rect) Object.Destroy(rect.gameObject);
    }
}
