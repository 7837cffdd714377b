/*
 * Builds and updates a clickable line that stacks up to four ally portraits, overlapping, with a
 * count label after them and an outline around the whole line. Add creates the object hidden. The
 * owner then calls Show, which turns the line on or off. Show calls Draw only when the ally total,
 * the shape or the label's font differs from what was last drawn, and it recolours the outline
 * separately from the open flag. Draw sets the portraits, the label text and every position, and
 * finally sizes the summary's own rect to fit them.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SevenUI;

// A clickable summary of a player's allies: up to four portraits stacked into one line, the count beside them.
internal sealed class ScoreboardAlliesSummary : MonoBehaviour {
    /// <summary>
    /// True only when the button exists, Draw has made it interactable (which needs at least one
    /// ally) and the object is active.
    /// </summary>
    public bool Clickable => button && button.interactable && gameObject.activeSelf;
    public string Text => label ? label.text : "";
    public int Stacked { get; private set; }
    /// <summary>
    /// Show gives the outline the accent colour only while the open flag is set, so this reads back
    /// that flag as drawn.
    /// </summary>
    public bool Lit => outline && outline.color == Palette.Accent;
    public Button Button => button;

    public const string SummaryName = "SevenUIAlliesSummary";

    private MPButton button;
    private TMP_Text label;
    private PixelOutline outline;
    private TMP_FontAsset shownFont;
    private bool shownOpen;

    private const float Canvas = 1.0235415f;
    private const float PaddingLeft = 3.0706244f;
    private const float PaddingRight = 8.188332f;
    private const float Cell = 20.470829f;
    private const float CellBorder = 2.047083f;
    private const float Overlap = 7.16479f;
    private const float TextGap = 6.1412487f;
    private const float TextSize = 13.306039f;
    private const float OutlineEdge = Canvas;
    private const int MaxStacked = 4;

    private const string AlliesWord = " allies";
    private const string AllyWord = " ally";
    private const string NoAllies = "No allies";

    private static readonly Color Rest = new Color(1, 1, 1, 0.04f);

    /// <summary>
    /// Parallel arrays: cells[i] is the bordered frame and portraits[i] the picture inside it for
    /// the same stacked ally.
    /// </summary>
    private readonly RawImage[] portraits = new RawImage[MaxStacked];
    private readonly RectTransform[] cells = new RectTransform[MaxStacked];
    private Image face;
    /// <summary>
    /// The -1 starting values differ from the zeros used when allies is null, so even that case
    /// draws on its first visible Show.
    /// </summary>
    private int shownShape = -1;
    private int shownTotal = -1;

    /// <summary>
    /// Creates the named child under texts, attaches and builds the summary on it, and returns it
    /// inactive; nothing shows until the owner calls Show with line set.
    /// </summary>
    public static ScoreboardAlliesSummary Add(Transform texts, TMP_Text like, System.Action onClick) {
        RectTransform rect = UiFactory.NewObject(SummaryName, texts);
        rect.gameObject.AddComponent<LayoutIgnorer>();
        ScoreboardAlliesSummary summary = rect.gameObject.AddComponent<ScoreboardAlliesSummary>();
        summary.Build(rect, like, onClick);
        rect.gameObject.SetActive(false);
        return summary;
    }

    private void Build(RectTransform rect, TMP_Text like, System.Action onClick) {
        face = rect.gameObject.AddComponent<Image>();
        face.color = Color.white;
        rect.gameObject.AddComponent<MPEventSystemLocator>();
        button = rect.gameObject.AddComponent<MPButton>();
        rect.gameObject.AddComponent<UIInputPassthrough>().OnlyAllowMovement = true;
        button.targetGraphic = face;
        ColorBlock colors = button.colors;
        // The rest colour is a faint white, and hover, selection and press share one colour. The
        // clear disabled colour hides the face whenever Draw turns the button off, and a zero fade
        // makes each change instant.
        colors.normalColor = Rest;
        colors.highlightedColor = Palette.HoverFace;
        colors.selectedColor = Palette.HoverFace;
        colors.pressedColor = Palette.HoverFace;
        colors.disabledColor = Color.clear;
        colors.colorMultiplier = 1;
        colors.fadeDuration = 0;
        button.colors = colors;
        button.onClick.AddListener(() => onClick());

        for (int i = 0; i < MaxStacked; i++) {
            Image shadow = UiFactory.NewImage("Portrait" + i, rect, Palette.KeyLip);
            cells[i] = shadow.rectTransform;
            Image slot = UiFactory.NewImage("Slot", cells[i], Palette.ItemSlot);
            // The slot is inset by CellBorder on every side, so the shadow image underneath shows
            // as a border around it.
            UiFactory.Stretch(slot.rectTransform, Vector2.zero, Vector2.one, CellBorder * Vector2.one, -CellBorder * Vector2.one);
            portraits[i] = UiFactory.NewObject("Picture", slot.rectTransform).gameObject.AddComponent<RawImage>();
            // Pictures ignore raycasts so a click over a portrait still lands on the button's
            // face.
            portraits[i].raycastTarget = false;
            UiFactory.Stretch(portraits[i].rectTransform);
        }

        // Lower indexes in front, then the count over them: a later sibling paints over an earlier one.
        for (int i = MaxStacked - 1; i >= 0; i--) {
            cells[i].SetAsLastSibling();
        }
        // The label and outline are created after the reordering loop, so they become later
        // siblings and paint over all portraits.
        label = UiFactory.NewText("Count", rect, like, TextSize, Palette.HeaderText);
        label.alignment = TextAlignmentOptions.MidlineLeft;
        UiFactory.KeepOnOneLine(label);
        outline = PixelOutline.Add(rect, "Outline", Palette.Divider, OutlineEdge);
    }

    /// <summary>
    /// line decides whether the summary is on screen at all; a null allies counts as zero. The font
    /// is part of the change check because Draw measures the label's width with it.
    /// </summary>
    public void Show(ScoreboardAllies.PlayerAllies allies, bool line, bool open) {
        if (gameObject.activeSelf != line) {
            gameObject.SetActive(line);
        }
        if (!line) {
            return;
        }
        int total = allies?.Total ?? 0;
        int shape = allies?.Shape ?? 0;
        if (total != shownTotal || shape != shownShape || label.font != shownFont) {
            shownTotal = total;
            shownShape = shape;
            shownFont = label.font;
            Draw(allies, total);
        }
        // The outline appears only when there are allies. It is redone when the open flag changes
        // or when its enabled state no longer matches the total.
        if (open != shownOpen || outline.enabled != total > 0) {
            shownOpen = open;
            outline.enabled = total > 0;
            outline.color = open ? Palette.Accent : Palette.Divider;
        }
    }

    /// <summary>
    /// Example: two kinds give Stacked 2. The cells sit at x 3.07 and 16.38, each step being Cell
    /// minus Overlap, 13.31. The loop leaves x at 29.68.
    /// </summary>
    private void Draw(ScoreboardAllies.PlayerAllies allies, int total) {
        bool any = total > 0;
        button.interactable = any;
        face.enabled = any;
        face.raycastTarget = any;
        // allies is dereferenced only when total is above zero, and a positive total can only come
        // from a non-null allies.
        Stacked = any ? Mathf.Min(MaxStacked, allies.Kinds.Count) : 0;

        float x = PaddingLeft;
        float height = ScoreboardStyler.AlliesLineHeight;
        for (int i = 0; i < MaxStacked; i++) {
            bool shown = i < Stacked;
            if (cells[i].gameObject.activeSelf != shown) {
                cells[i].gameObject.SetActive(shown);
            }
            if (!shown) {
                continue;
            }
            portraits[i].texture = allies.Kinds[i].Portrait;
            // Each cell is centred vertically in the line's height.
            StatsSection.TopLeft(cells[i], x, (height - Cell) / 2f, Cell, Cell);
            x += Cell - Overlap;
        }
        // One more step puts the label about 6.14 past the last cell's right edge: 29.68 + 13.31 =
        // 42.99, against 16.38 + 20.47 = 36.85. With no portraits, the label starts at 0.
        x = Stacked > 0 ? x + (Cell - Overlap) : 0f;

        // The number is bold and tinted with Palette.Text through a rich-text tag; a total of 1
        // takes the singular word.
        label.text = any
            ? "<color=#" + ColorUtility.ToHtmlStringRGB(Palette.Text) + "><b>" + total + "</b></color>" + (total == 1 ? AllyWord : AlliesWord)
            : NoAllies;
        label.color = any ? Palette.HeaderText : Palette.HeaderSubtle;
        // Measured with unlimited width so the label's rect, and the summary's width after it, fit
        // the text on one line.
        float labelWidth = label.GetPreferredValues(label.text, float.PositiveInfinity, height).x;
        StatsSection.TopLeft(label.rectTransform, x, 0f, labelWidth, height);
        // Right padding is added only when there are allies, so "No allies" ends flush with its
        // text.
        float full = x + labelWidth + (any ? PaddingRight : 0f);

        // Places the whole summary below the name block and its gap, as wide as the portraits and
        // label need.
        StatsSection.TopLeft((RectTransform)transform, 0f, ScoreboardStyler.NameBlockHeight + ScoreboardStyler.AlliesLineGap, full, height);
    }
}
