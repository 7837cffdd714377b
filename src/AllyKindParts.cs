/*
 * Turns one card that stands for several allies into a ×N count after the name and one health
 * segment per member in place of the single bar. Add builds both parts and hides the original bar.
 * After that, Update runs with the member list: it rebuilds the count and the segment pool only
 * when the count or the name changes, re-places segments when their screen edges move, and
 * rewrites a segment's fill only when its health moves by FillEpsilon or more. Remove destroys the
 * parts and shows the original bar again. Segment slots are pooled, and surplus ones are
 * deactivated rather than destroyed.
 */
namespace SevenUI;

using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The per-card parts used in a kind's compact view: a `×N` count beside the name and N health
// segments where the full card has one bar.
internal sealed class AllyKindParts {
    public const string SegmentsName = "SevenUIAllySegments";
    public const string CountName = "SevenUIAllyCount";
    private const float Canvas = 1.0235415f;
    private const float SegmentGap = 2.047083f;  // 2 * Canvas
    private const float CountGap = 6.1412487f;   // 6 * Canvas
    /// <summary>
    /// Health below this share turns a fill LowHealth: 0.24 is low, while 0.25 keeps the normal
    /// colour.
    /// </summary>
    private const float LowHealthShare = 0.25f;
    private const float FillEpsilon = 0.001f;

    private readonly TMP_Text count;
    private readonly RectTransform segments;
    private string shownName;
    private readonly List<Image> fills = new List<Image>();
    private readonly List<GameObject> slots = new List<GameObject>();
    /// <summary>
    /// Starting at -1 makes the first Update rebuild, even for zero members.
    /// </summary>
    private int shownCount = -1;
    /// <summary>
    /// The fraction last written per segment; -1 forces the next write.
    /// </summary>
    private float[] shown = System.Array.Empty<float>();

    // Where each segment was last placed.
    private float[] spanLefts = System.Array.Empty<float>();
    private float[] spanWidths = System.Array.Empty<float>();
    /// <summary>
    /// NaN equals no value, so the first PlaceSegments call never takes the early return.
    /// </summary>
    private float placedLeft = float.NaN;
    private float placedRight = float.NaN;
    private int placedCount = -1;

    private AllyKindParts(TMP_Text count, RectTransform segments) {
        this.count = count;
        this.segments = segments;
    }

    /// <summary>
    /// Returns null when the card lacks a name label or health bar. The count sits at the name's
    /// left-middle edge with zero width, and its text overflows to the right; Update sets its x
    /// offset.
    /// </summary>
    public static AllyKindParts Add(AllyCardController card) {
        if (!card.nameLabel || !card.healthBar) return null;
        var countRect = UiFactory.NewObject(CountName, card.nameLabel.transform);
        countRect.anchorMin = countRect.anchorMax = new Vector2(0, 0.5f);
        countRect.pivot = new Vector2(0, 0.5f);
        countRect.sizeDelta = new Vector2(0, card.nameLabel.rectTransform.rect.height);
        var count = countRect.gameObject.AddComponent<TextMeshProUGUI>();
        count.font = card.nameLabel.font;
        count.fontSharedMaterial = card.nameLabel.fontSharedMaterial;
        HudFontSwapper.StartInGameFont(count);
        count.fontSize = card.nameLabel.fontSize;
        count.fontStyle = TMPro.FontStyles.Bold;
        count.color = Palette.Accent;
        count.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
        count.enableWordWrapping = false;
        count.overflowMode = TMPro.TextOverflowModes.Overflow;  // beside the name, not over it
        count.raycastTarget = false;
        countRect.gameObject.AddComponent<CondensedText>();

        var healthNode = card.healthBar.transform;
        var segments = UiFactory.NewObject(AllyKindParts.SegmentsName, healthNode.parent);
        // The segments are placed right after the health bar among its siblings, at the same
        // preferred height, so the bar group lays them out where the bar was.
        segments.SetSiblingIndex(healthNode.GetSiblingIndex() + 1);
        var layout = healthNode.GetComponent<LayoutElement>();
        segments.gameObject.AddComponent<LayoutElement>().preferredHeight = layout ? layout.preferredHeight : ((RectTransform)healthNode).rect.height;

        healthNode.gameObject.SetActive(false);
        return new AllyKindParts(count, segments);
    }

    public void Update(AllyCardController card, List<CharacterMaster> members) {
        var deadImage = card.healthBar ? card.healthBar.deadImage : null;
        // The original bar's dead overlay is kept off on every update; Remove decides it again.
        if (deadImage && deadImage.enabled) deadImage.enabled = false;

        int allies = members.Count;
        string name = card.nameLabel ? card.nameLabel.text : "";
        if (allies != shownCount || name != shownName) {
            shownCount = allies;
            shownName = name;
            count.text = '×' + allies.ToString();
            // The count goes after the name's measured width plus CountGap, so a name 80 wide puts
            // it at x 86.1412487.
            float nameWidth = card.nameLabel ? card.nameLabel.GetPreferredValues(name).x : 0;
            count.rectTransform.anchoredPosition = new Vector2(nameWidth + CountGap, 0);
            SetSegmentCount(allies);
        }
        // Runs on every call, because the segment edges can move on screen while the count stays
        // the same.
        PlaceSegments(allies);

        for (int i = 0; i < allies; i++) {
            var body = members[i] ? members[i].GetBody() : null;
            // A missing master, body or health component reads as 0, an empty segment. The clamped
            // fraction becomes the fill's right anchor, so 0.5 covers the left half in Health and
            // 0.2 shows LowHealth.
            float fraction = body && body.healthComponent ? Mathf.Clamp01(body.healthComponent.combinedHealthFraction) : 0;
            if (Mathf.Abs(fraction - shown[i]) < FillEpsilon) continue;
            shown[i] = fraction;
            fills[i].rectTransform.anchorMax = new Vector2(fraction, 1);
            fills[i].color = fraction < LowHealthShare ? Palette.LowHealth : Palette.Health;
        }
    }

    public void Remove(AllyCardController card) {
        if (count) Object.Destroy(count.gameObject);
        if (segments) Object.Destroy(segments.gameObject);
        if (card && card.healthBar) {
            card.healthBar.gameObject.SetActive(true);
            var bar = card.healthBar;
            // When the bar has no altSource, the overlay shows if the source master's body is
            // missing, has no health component or is not alive.
            if (bar.deadImage && !bar.altSource) {
                var body = card.sourceMaster ? card.sourceMaster.GetBody() : null;
                bar.deadImage.enabled = !body || !body.healthComponent || !body.healthComponent.alive;
            }
        }
    }

    private void PlaceSegments(int allies) {
        if (!segments) return;
        var eye = PixelSpans.Eye(segments);
        if (!PixelSpans.ScreenEdges(segments, eye, out float left, out float right)) return;
        // Edges are rounded so that sub-unit movement does not trigger another placement.
        left = Mathf.Round(left);
        right = Mathf.Round(right);
        if (allies == placedCount && left == placedLeft && right == placedRight) return;
        // The span arrays only grow, never shrink.
        if (spanLefts.Length < allies) {
            spanLefts = new float[allies];
            spanWidths = new float[allies];
        }
        // If the split fails, the placed values stay unchanged, so the next call tries again.
        if (!PixelSpans.Split(segments, eye, SegmentGap, spanLefts, spanWidths, allies)) return;
        placedCount = allies;
        placedLeft = left;
        placedRight = right;
        for (int i = 0; i < allies; i++) {
            var rect = (RectTransform)slots[i].transform;
            rect.anchoredPosition = new Vector2(spanLefts[i], 0);
            rect.sizeDelta = new Vector2(spanWidths[i], 0);
        }
    }

    /// <summary>
    /// Each new slot is a trough stretched to the parent's height with its pivot at left-middle, so
    /// PlaceSegments sets only its x and width. Its Fill child covers the whole slot until Update
    /// narrows the fill's right anchor to the health fraction.
    /// </summary>
    private void SetSegmentCount(int allies) {
        while (slots.Count < allies) {
            var slot = UiFactory.NewObject("Segment", segments);
            var trough = slot.gameObject.AddComponent<Image>();
            trough.color = Palette.Trough;
            trough.raycastTarget = false;
            slot.anchorMin = Vector2.zero;
            slot.anchorMax = Vector2.up;
            slot.pivot = new Vector2(0, 0.5f);
            var fillNode = UiFactory.NewObject("Fill", slot);
            fillNode.anchorMin = Vector2.zero;
            fillNode.anchorMax = Vector2.one;
            fillNode.offsetMin = fillNode.offsetMax = Vector2.zero;
            var fill = fillNode.gameObject.AddComponent<Image>();
            fill.color = Palette.Health;
            fill.raycastTarget = false;
            slots.Add(slot.gameObject);
            fills.Add(fill);
        }
        for (int i = 0; i < slots.Count; i++) {
            bool active = i < allies;
            if (slots[i].activeSelf != active) slots[i].SetActive(active);
        }
        // Resetting to -1 makes Update write every fill and colour after a count change.
        shown = new float[allies];
        for (int i = 0; i < allies; i++) shown[i] = -1;
    }
}
