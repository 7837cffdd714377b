/*
 * Shrinks one ally card into a single compact row, or hides it, and restores its full layout
 * afterwards. The constructor records each layout value that compacting overwrites: portrait
 * width, badge positions and scales, bar-group height, row alignment and the name's font limits.
 * Set is the only entry point, and it calls ApplyCompact and RevertCompact so that every change is
 * undone from those recorded values. Height goes through the card's LayoutElement: zero when
 * hidden, RowHeight when compact, otherwise the height captured at construction. Because the
 * originals are read once, the card must still be in its full layout when this object is built.
 */
namespace SevenUI;

using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

// The numbers the card is rebuilt with, in canvas units scaled by Canvas.
internal sealed class AllyCompactCard {
    private const float Canvas = 1.0235415f;
    public const float RowHeight = 28.65916f;  /* 28 * Canvas */
    private const float NameSize = 15.353122f; /* 15 * Canvas */
    private const float NameLeft = 6.1412487f; /* 6 * Canvas */
    private const float BarGap = 8.188332f;    /* 8 * Canvas */
    private const float BarRight = 8.188332f;  /* 8 * Canvas */
    private const float BarHeight = 5.1177073f; /* 5 * Canvas */
    /// <summary>
    /// Share of the bar group's width given to the name; the health bar starts at this anchor and
    /// takes the rest.
    /// </summary>
    private const float NameShare = 0.58f;
    /// <summary>
    /// Flexible width given to the bar group's LayoutElement while compact; the earlier value is
    /// kept in barsFlexibleWidth and written back on revert.
    /// </summary>
    private const float BarsFlexibleWidth = 1f;

    public readonly AllyCardController Card;
    public readonly float FullHeight;
    private readonly LayoutElement portraitLayout;
    private readonly float portraitWidth;
    private readonly RectTransform[] badges;
    private readonly Vector2[] badgePositions;
    private readonly Vector3[] badgeScales;
    private readonly RectTransform bars;
    private readonly VerticalLayoutGroup barsLayout;
    private readonly float barsHeight;
    private readonly HorizontalLayoutGroup row;
    private readonly TextAnchor rowAlignment;
    private readonly bool rowExpandsWidth;
    /// <summary>
    /// Not readonly because it is found or added only in ApplyCompact, and it is cleared to null on
    /// revert.
    /// </summary>
    private LayoutElement barsElement;
    private float barsFlexibleWidth;
    private readonly float paddingY;
    private readonly float nameMaxSize;
    private readonly float nameMinSize;
    private readonly TMPro.TextAlignmentOptions nameAlignment;
    private readonly TMPro.TextOverflowModes nameOverflow;

    public bool Compact { get; private set; }
    public bool Hidden { get; private set; }

    public AllyCompactCard(AllyCardController card) {
        Card = card;
        // A card without a LayoutElement records 0 here, and Set then never writes a height for
        // it.
        FullHeight = card.layoutElement ? card.layoutElement.preferredHeight : 0;
        row = card.GetComponent<HorizontalLayoutGroup>();
        rowAlignment = row ? row.childAlignment : TextAnchor.UpperLeft;
        rowExpandsWidth = row && row.childForceExpandWidth;
        paddingY = row ? row.padding.vertical : 0;
        if (card.portraitIconImage) {
            portraitLayout = card.portraitIconImage.GetComponent<LayoutElement>();
            portraitWidth = portraitLayout ? portraitLayout.preferredWidth : 0;
            var portrait = card.portraitIconImage.transform;
            // Each direct child of the portrait image counts as a badge; a child that is not a
            // RectTransform leaves a null slot, which both badge loops skip.
            badges = new RectTransform[portrait.childCount];
            badgePositions = new Vector2[badges.Length];
            badgeScales = new Vector3[badges.Length];
            for (int i = 0; i < badges.Length; i++) {
                badges[i] = portrait.GetChild(i) as RectTransform;
                if (badges[i]) {
                    badgePositions[i] = badges[i].anchoredPosition;
                    badgeScales[i] = badges[i].localScale;
                }
            }
        }
        // The bar group is taken to be the name label's parent; its height and VerticalLayoutGroup
        // are recorded for revert.
        bars = card.nameLabel ? card.nameLabel.transform.parent as RectTransform : null;
        barsLayout = bars ? bars.GetComponent<VerticalLayoutGroup>() : null;
        barsHeight = bars ? bars.sizeDelta.y : 0;
        if (card.nameLabel) {
            nameMaxSize = card.nameLabel.fontSizeMax;
            nameMinSize = card.nameLabel.fontSizeMin;
            nameAlignment = card.nameLabel.alignment;
            nameOverflow = card.nameLabel.overflowMode;
        }
    }

    /// <summary>
    /// The mode changes only when it differs and CanCompact holds, so Set(true, false) on a card
    /// with no health bar leaves Compact false and the height at FullHeight. Hidden is applied
    /// either way.
    /// </summary>
    public void Set(bool compact, bool hidden) {
        if (!Card) return;
        if (compact != Compact && CanCompact) {
            Compact = compact;
            if (compact) ApplyCompact(); else RevertCompact();
        }
        Hidden = hidden;
        float height = hidden ? 0 : Compact ? RowHeight : FullHeight;
        if (Card.layoutElement && Card.layoutElement.preferredHeight != height)
            Card.layoutElement.preferredHeight = height;
        // activeSelf equal to hidden means the active state is wrong, so SetActive runs only when
        // it must change.
        if (Card.gameObject.activeSelf == hidden) Card.gameObject.SetActive(!hidden);
    }

    public void Revert() => Set(false, false);

    private bool CanCompact => portraitLayout && bars && barsLayout && Card.nameLabel && Card.healthBar;

    private void ApplyCompact() {
        // The portrait becomes square at the row height minus the row's vertical padding; for
        // example, padding of 4 gives 24.65916.
        float size = RowHeight - paddingY;
        portraitLayout.preferredWidth = size;
        // Badges follow the portrait's shrink: a 48-wide portrait at size 24 gives a scale of 0.5,
        // so a badge at (20, -10) moves to (10, -5) at half its size. A recorded width of 0 keeps
        // the scale at 1.
        float scale = portraitWidth > 0 ? size / portraitWidth : 1;
        for (int i = 0; i < badges.Length; i++) {
            if (!badges[i]) continue;
            badges[i].anchoredPosition = badgePositions[i] * scale;
            badges[i].localScale = badgeScales[i] * scale;
        }
        // The vertical layout is switched off so that it does not override the explicit anchors
        // set on the name and health bar below.
        barsLayout.enabled = false;
        if (row) {
            row.childAlignment = LeftOf(rowAlignment);
            row.childForceExpandWidth = false;  // else a lone alive card spans the whole line
        }
        barsElement = bars.GetComponent<LayoutElement>();
        if (!barsElement) barsElement = bars.gameObject.AddComponent<LayoutElement>();
        // The prior width is saved before it is overwritten; a LayoutElement added just above
        // stays on the object after revert.
        barsFlexibleWidth = barsElement.flexibleWidth;
        barsElement.flexibleWidth = BarsFlexibleWidth;
        bars.sizeDelta = new Vector2(bars.sizeDelta.x, size);
        var nameLabel = Card.nameLabel;
        // Setting the minimum and maximum to the same value pins the name to a single size.
        nameLabel.fontSizeMax = NameSize;
        nameLabel.fontSizeMin = NameSize;
        nameLabel.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
        nameLabel.overflowMode = TMPro.TextOverflowModes.Ellipsis;
        var nameRect = nameLabel.rectTransform;
        nameRect.anchorMin = Vector2.zero;
        // The name fills the left NameShare of the group, inset NameLeft from its left edge. The
        // health bar fills the rest, centred vertically at BarHeight, with BarGap after the name
        // and BarRight from the right edge.
        nameRect.anchorMax = new Vector2(NameShare, 1);
        nameRect.offsetMin = new Vector2(NameLeft, 0);
        nameRect.offsetMax = Vector2.zero;
        var healthRect = (RectTransform)Card.healthBar.transform;
        healthRect.anchorMin = new Vector2(NameShare, 0.5f);
        healthRect.anchorMax = new Vector2(1, 0.5f);
        healthRect.offsetMin = new Vector2(BarGap, -BarHeight / 2);
        healthRect.offsetMax = new Vector2(-BarRight, BarHeight / 2);
        FlatHealthStyles.SetCompact(Card.healthBar, true);
        LayoutRebuilder.MarkLayoutForRebuild(Card.rectTransform);
    }

    private void RevertCompact() {
        portraitLayout.preferredWidth = portraitWidth;
        for (int i = 0; i < badges.Length; i++) {
            if (!badges[i]) continue;
            badges[i].anchoredPosition = badgePositions[i];
            badges[i].localScale = badgeScales[i];
        }
        bars.sizeDelta = new Vector2(bars.sizeDelta.x, barsHeight);
        var nameLabel = Card.nameLabel;
        nameLabel.fontSizeMax = nameMaxSize;
        nameLabel.fontSizeMin = nameMinSize;
        nameLabel.alignment = nameAlignment;
        nameLabel.overflowMode = nameOverflow;
        barsLayout.enabled = true;
        // barsElement is set only by ApplyCompact; the check also covers an element destroyed in
        // the meantime.
        if (barsElement) barsElement.flexibleWidth = barsFlexibleWidth;
        barsElement = null;
        FlatHealthStyles.SetCompact(Card.healthBar, false);
        if (row) {
            row.childAlignment = rowAlignment;
            row.childForceExpandWidth = rowExpandsWidth;
        }
        LayoutRebuilder.MarkLayoutForRebuild(Card.rectTransform);
    }

    /// <summary>
    /// Moves centre and right anchors to the left anchor of the same row, so MiddleRight becomes
    /// MiddleLeft; anchors already on the left are returned unchanged.
    /// </summary>
    private static TextAnchor LeftOf(TextAnchor anchor) {
        switch (anchor) {
            case TextAnchor.UpperCenter:
            case TextAnchor.UpperRight: return TextAnchor.UpperLeft;
            case TextAnchor.MiddleCenter:
            case TextAnchor.MiddleRight: return TextAnchor.MiddleLeft;
            case TextAnchor.LowerCenter:
            case TextAnchor.LowerRight: return TextAnchor.LowerLeft;
            default: return anchor;
        }
    }
}
