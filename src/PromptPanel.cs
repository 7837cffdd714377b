using System.Text.RegularExpressions;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI;

// The interactor prompt, e.g. "[E] Open Terminal (25 LC)". The host's text is hidden and redrawn on
// our own panel, which measures and fits its parts whenever the text, the font or the right edge change.
internal sealed class PromptPanel
{
    public const string PanelName = "SevenUIPromptPanel";
    public const string StripName = "Strip";
    public const string KeyFaceName = "Face";

    // Geometry, in canvas units.
    private const float Canvas = 1.0235415f;
    /// <summary>
    /// Every size below is scaled by Canvas, e.g. PaddingX = 14 × 1.0235415 ≈ 14.33.
    /// </summary>
    private const float PaddingX = 14f * Canvas;
    private const float PaddingTop = 10f * Canvas;
    private const float PaddingBottom = 8f * Canvas;
    private const float StripHeight = 2f * Canvas;
    private const float TextFontSize = 18f * Canvas;
    private const float LookupInterval = 0.5f;
    private const float Gap = 12f * Canvas;
    private const float RowGap = 6f * Canvas;
    // Key box: its height is the row height and its width grows to fit the key. The cap, its lip and the
    // rounded face sit on that same rect, so the highlight and the edge keep their proportion whatever
    // the size. The highlight hugs the top and stops short of the corners, past the rounding's endcaps.
    private const float KeySize = 26f * Canvas;
    private const float KeyPaddingX = 7f * Canvas;
    /// <summary>
    /// The lip is as thick as the accent strip.
    /// </summary>
    private const float KeyLipHeight = StripHeight;
    private const float KeyHighlightHeight = 1f * Canvas;
    private const float KeyRadius = 3f * Canvas;
    private const float KeyFontSize = 14f * Canvas;
    // The lunar coin sprite the host puts in a cost is taken out of the text and drawn as an image
    // beside the price.
    public const string CoinName = "Coin";
    private const float CoinSize = 14f * Canvas;
    private const float CoinGap = 3f * Canvas;

    // A key drawn as a host sprite brings its own cap, so ours is hidden.
    private const string SpriteTag = "<sprite";

    // The host draws the current cost into the description, ending "(25 <LunarCoin>)". The lunar coin
    // is taken out of the cost text and shown as our own coin next to the number.
    private static readonly Regex LunarCoinSprite = new Regex(@"\s*<sprite name=""LunarCoin""[^>]*>");
    /// <summary>
    /// The text must end in ")" (optionally "&lt;/nobr&gt;"). The lazy action stops at the first
    /// "(" that still lets this match. "Open Terminal (25 &lt;sprite…&gt;)" gives action "Open
    /// Terminal" and cost "25 &lt;sprite…&gt;". Without a closing bracket there is no match and the
    /// whole text is the action. Singleline lets both groups span line breaks.
    /// </summary>
    private static readonly Regex Cost = new Regex(@"^(?<action>.*?)\s*(<nobr>)?\((?<cost>.*)\)(</nobr>)?\s*$", RegexOptions.Singleline);
    private static readonly Regex StyleTags = new Regex(@"</?style[^>]*>");

    private readonly ContextManager prompt;
    private readonly RectTransform parent;
    private readonly RectTransform panel;
    private readonly Image strip;
    private readonly System.Func<RectTransform> findRightEdge;
    private readonly Vector3[] corners = new Vector3[4];
    private RectTransform rightEdge;
    private float nextLookup;
    private readonly Row[] rows;

    private TMP_FontAsset shownFont;
    /// <summary>
    /// NaN never compares approximately equal, so the first Update always fits.
    /// </summary>
    private float shownRight = float.NaN;

    // One per game line: the interaction prompt and the inspect prompt.
    private sealed class Row
    {
        public TMP_Text GameKey;
        public TMP_Text GameText;
        public GameObject Display;
        public RectTransform Box;
        public GameObject Cap;
        public TMP_Text Key, Action, Price;
        public Image Coin;
        public bool PaysInCoins;
        public string ShownKey;
        public string ShownText;
        public bool ShownActive;
        public Color StripColor;
    }

    public PromptPanel(ContextManager prompt, System.Func<RectTransform> findRightEdge, StyleRecorder recorder)
    {
        this.prompt = prompt;
        this.findRightEdge = findRightEdge;
        parent = (RectTransform)prompt.transform;

        var holder = UiFactory.NewObject(PanelName, parent).gameObject;
        // Kept out of the host's layout, so the panel positions and sizes itself.
        holder.AddComponent<LayoutIgnorer>();
        panel = (RectTransform)holder.transform;
        // First sibling draws behind the host's other children.
        panel.SetAsFirstSibling();
        panel.anchorMin = panel.anchorMax = new Vector2(0f, 0.5f);
        // The pivot is top-right, so anchoredPosition places the panel's top-right corner.
        panel.pivot = Vector2.one;

        var background = holder.AddComponent<Image>();
        background.color = Palette.Panel;
        background.raycastTarget = false;

        strip = UiFactory.NewImage(StripName, panel, Palette.Accent);
        var bar = strip.rectTransform;
        bar.anchorMin = new Vector2(0f, 1f);
        bar.anchorMax = Vector2.one;
        bar.pivot = new Vector2(0.5f, 1f);
        bar.anchoredPosition = Vector2.zero;
        bar.sizeDelta = new Vector2(0f, StripHeight);

        // Stays hidden until Fit finds a row to show.
        holder.SetActive(false);
        recorder.Add(holder);

        rows = new[] { AddRow(prompt.glyphTMP, prompt.descriptionTMP, prompt.contextDisplay, recorder),
                       AddRow(prompt.inspectGlyphTMP, prompt.inspectDescriptionTMP, prompt.inspectDisplay, recorder) };
    }

    public bool Alive => prompt && panel;
    public ContextManager Prompt => prompt;
    public RectTransform Panel => panel;
    public Color StripColor => strip.color;

    private Row AddRow(TMP_Text gameKey, TMP_Text gameText, GameObject display, StyleRecorder recorder)
    {
        var row = new Row { GameKey = gameKey, GameText = gameText, Display = display, StripColor = Palette.Accent };

        foreach (var target in new[] { gameKey, gameText })
        {
            if (!target)
                continue;
            recorder.Record(target);
            // Only made transparent, so the host keeps writing the text this panel reads each
            // frame.
            target.alpha = 0f;
        }

        // The [E] box: a rounded lip with the rounded face drawn over it, raised by the lip's height,
        // and a highlight along the face's top.
        row.Box = UiFactory.NewObject("Key", panel);
        row.Box.anchorMin = row.Box.anchorMax = new Vector2(0f, 1f);
        row.Box.pivot = new Vector2(0f, 1f);

        row.Cap = UiFactory.NewObject("Cap", row.Box).gameObject;
        Stretch((RectTransform)row.Cap.transform, 0f);

        Stretch(Rounded(UiFactory.NewImage("Lip", row.Cap.transform, Palette.KeyLip)).rectTransform, 0f);

        var face = Rounded(UiFactory.NewImage(KeyFaceName, row.Cap.transform, Palette.ItemSlot));
        // Raised by the lip height, so the lip shows as an edge below the face.
        Stretch(face.rectTransform, KeyLipHeight);

        var light = UiFactory.NewImage("Light", face.transform, Palette.KeyHighlight).rectTransform;
        light.anchorMin = new Vector2(0f, 1f);
        light.anchorMax = Vector2.one;
        light.pivot = new Vector2(0.5f, 1f);
        light.anchoredPosition = Vector2.zero;
        // One radius shorter at each end, e.g. 2 × 3.07 ≈ 6.14 narrower than the face.
        light.sizeDelta = new Vector2(-KeyRadius * 2f, KeyHighlightHeight);

        row.Key = AddText("Glyph", row.Box, gameKey, KeyFontSize, TextAlignmentOptions.Midline);
        row.Key.fontStyle = FontStyles.Bold;

        row.Action = AddText("Action", panel, gameText, TextFontSize, TextAlignmentOptions.MidlineLeft);
        row.Price = AddText("Cost", panel, gameText, TextFontSize, TextAlignmentOptions.MidlineLeft);
        row.Price.fontStyle = FontStyles.Bold;

        row.Price.color = Palette.Money;

        row.Coin = UiFactory.NewImage(CoinName, panel, Palette.LunarCoin);
        row.Coin.sprite = FlatSprite.LunarCoin;
        var icon = row.Coin.rectTransform;
        icon.pivot = new Vector2(0f, 1f);
        icon.anchorMin = icon.anchorMax = new Vector2(0f, 1f);
        icon.sizeDelta = new Vector2(CoinSize, CoinSize);
        // Fit decides whether the coin shows.
        row.Coin.gameObject.SetActive(false);

        return row;
    }

    private static Image Rounded(Image image)
    {
        image.sprite = FlatSprite.Rounded;
        image.type = Image.Type.Sliced;
        image.pixelsPerUnitMultiplier = 1.954f;
        return image;
    }

    private static void Stretch(RectTransform rect, float bottom)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = new Vector2(0f, bottom);
        rect.offsetMax = Vector2.zero;
    }

    // A TextMeshProUGUI component, so the text draws on the canvas with the rest of the panel. Takes
    // the font, material and sprites of the game text it stands in for, where there is one.
    private static TMP_Text AddText(string name, Transform holder, TMP_Text like, float size, TextAlignmentOptions alignment)
    {
        var text = UiFactory.NewObject(name, holder).gameObject.AddComponent<TextMeshProUGUI>();

        if (like)
        {
            text.font = like.font;
            text.fontSharedMaterial = like.fontSharedMaterial;
            HudFontSwapper.StartInGameFont(text);
            text.spriteAsset = like.spriteAsset;
        }

        text.fontSize = size;
        text.color = Palette.Text;
        text.alignment = alignment;
        text.enableWordWrapping = false;
        // A single unwrapped line, so GetPreferredValues returns the width Place uses.
        text.overflowMode = TextOverflowModes.Overflow;
        text.raycastTarget = false;

        var rect = (RectTransform)text.transform;
        // Top-left pivot: Place's x and y give the top-left corner, with y growing downward as
        // negative values.
        rect.pivot = new Vector2(0f, 1f);
        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        return text;
    }

    // ----------------------------------------------------------------------------------- update/layout

    public void Update()
    {
        if (!Alive)
            return;

        bool changed = false;
        foreach (var row in rows)
        {
            bool active = row.Display && row.Display.activeInHierarchy;
            string key = row.GameKey ? row.GameKey.text : null;
            string text = row.GameText ? row.GameText.text : null;
            // A change in visibility, key or text re-parses that row. An unchanged row is left
            // alone.
            if (active != row.ShownActive || key != row.ShownKey || text != row.ShownText)
            {
                row.ShownActive = active;
                row.ShownKey = key;
                row.ShownText = text;
                Copy(row);
                changed = true;
            }
        }

        float rightEdge = RightEdge();
        // A new font or a moved right edge re-fits.
        if (rows[0].Action.font != shownFont || !Mathf.Approximately(rightEdge, shownRight))
        {
            shownFont = rows[0].Action.font;
            shownRight = rightEdge;
            MatchKeyFonts();
            changed = true;
        }

        if (changed)
            Fit();
    }

    // Keys use the action text's font, without its shadow.
    private void MatchKeyFonts()
    {
        foreach (var row in rows)
        {
            // Skipped until the action text has a font and material.
            if (row.Action.font && row.Action.fontSharedMaterial)
            {
                row.Key.font = row.Action.font;
                row.Key.fontSharedMaterial = FontLibrary.WithoutShadow(row.Action.fontSharedMaterial);
            }
        }
    }

    private void Copy(Row row)
    {
        row.Key.text = row.ShownKey != null ? StyleTags.Replace(row.ShownKey, "") : "";

        string text = row.ShownText ?? "";
        var cost = Cost.Match(text);
        // With no cost the price stays empty, and Fit hides price and coin.
        string costText = cost.Success ? cost.Groups["cost"].Value : "";

        row.Action.text = GameColors.Retag(cost.Success ? cost.Groups["action"].Value : text);

        string price = LunarCoinSprite.Replace(costText, "");
        row.Price.text = GameColors.Retag(price);

        // The strip colour comes from the cost's first colour tag, else the pickup's colour, else
        // the accent.
        row.StripColor = GameColors.FirstTag(costText, out var coinColor) ? coinColor : PickupColor();
        row.Coin.color = row.StripColor;

        // Only a cost that carried the lunar coin sprite gets our coin.
        row.PaysInCoins = price.Length != costText.Length;
    }

    // The colour of the pickup the player is interacting with, for a cost without a colour tag of its own.
    private Color PickupColor()
    {
        var hud = prompt.hud;
        // Any missing link in this chain falls back to the accent colour.
        var driver = hud && hud.targetBodyObject ? hud.targetBodyObject.GetComponent<InteractionDriver>() : null;
        var interactable = driver ? driver.currentInteractable : null;
        var pickup = interactable ? interactable.GetComponent<GenericPickupController>() : null;
        var def = pickup ? PickupCatalog.GetPickupDef(pickup.pickup.pickupIndex) : null;
        return def != null ? GameColors.ToCanvas(def.baseColor) : Palette.Accent;
    }

    private float RightEdge()
    {
        // While no edge is known, the lookup runs at most every LookupInterval seconds of unscaled
        // time, so it still runs while the game is paused.
        if (!rightEdge && Time.unscaledTime >= nextLookup)
        {
            rightEdge = findRightEdge();
            nextLookup = Time.unscaledTime + LookupInterval;
        }

        // Without a visible edge, the panel aligns to the parent's right edge less padding.
        if (!rightEdge || !rightEdge.gameObject.activeInHierarchy)
            return parent.rect.xMax - PaddingX;

        rightEdge.GetWorldCorners(corners);
        // corners[2] is the top-right corner, converted to the parent's local x.
        return parent.InverseTransformPoint(corners[2]).x;
    }

    private void Fit()
    {
        bool any = false;
        foreach (var row in rows)
        {
            bool shown = Shown(row);
            row.Box.gameObject.SetActive(shown);
            row.Action.gameObject.SetActive(shown);
            row.Price.gameObject.SetActive(shown && row.Price.text.Length > 0);

            // The coin shows only for a price paid in lunar coins.
            row.Coin.gameObject.SetActive(shown && row.PaysInCoins && row.Price.text.Length > 0);
            any |= shown;
        }

        panel.gameObject.SetActive(any);
        if (!any)
            return;

        // The actions line up after the widest key; the strip takes the first shown row's colour.
        float keyWidth = 0f;
        bool first = true;
        foreach (var row in rows)
        {
            if (!Shown(row))
                continue;
            bool sprite = row.Key.text.Contains(SpriteTag);
            row.Cap.SetActive(!sprite);
            // A sprite key fills the whole box. Text on a cap sits above the lip.
            Stretch(row.Key.rectTransform, sprite ? 0f : KeyLipHeight);
            // Width is at least KeySize. A key 20 wide gives 20 + 2 × 7.17 ≈ 34.3, over KeySize ≈
            // 26.6.
            row.Box.sizeDelta = new Vector2(Mathf.Max(KeySize, row.Key.GetPreferredValues(row.Key.text).x + KeyPaddingX * 2f), KeySize);
            keyWidth = Mathf.Max(keyWidth, row.Box.sizeDelta.x);
            if (first)
            {
                strip.color = row.StripColor;
                first = false;
            }
        }

        // Rows stack downward from the top padding, so y runs negative.
        float y = -PaddingTop;
        float width = 0f;
        first = true;
        foreach (var row in rows)
        {
            if (!Shown(row))
                continue;
            if (!first)
                y -= RowGap;
            first = false;

            row.Box.anchoredPosition = new Vector2(PaddingX, y);
            float x = PaddingX + keyWidth + Gap;
            x = Place(row.Action, x, y);
            if (row.Price.gameObject.activeSelf)
            {
                x += Gap;
                if (row.Coin.gameObject.activeSelf)
                {
                    // Dropped by RowGap so it sits about centred: (26.6 − 14.3) / 2 ≈ 6.1, the
                    // same as RowGap.
                    row.Coin.rectTransform.anchoredPosition = new Vector2(x, y - RowGap);
                    x += CoinSize + CoinGap;
                }
                x = Place(row.Price, x, y);
            }
            width = Mathf.Max(width, x);
            // Every row is one key height tall.
            y -= KeySize;
        }
        // Width adds the right padding. Height for one row: 10.24 + 26.61 + 8.19 ≈ 45.0.
        panel.sizeDelta = new Vector2(width + PaddingX, -y + PaddingBottom);

        float lift = 23f * Canvas;
        // x is measured from the parent's left edge, where the panel is anchored. The panel's
        // right side lands on the edge found above, lifted 23.5 units above the vertical middle.
        panel.anchoredPosition = new Vector2(shownRight - parent.rect.xMin, lift);
    }

    /// <summary>
    /// A row with no action text is hidden even when the host shows it.
    /// </summary>
    private static bool Shown(Row row) => row.ShownActive && row.Action.text.Length > 0;

    // The text's natural width, from its own preferred size; its height is the key's.
    private static float Place(TMP_Text text, float x, float y)
    {
        // Sized to its own single-line width, at the key's height so text and key share a midline.
        float width = text.GetPreferredValues(text.text).x;
        text.rectTransform.anchoredPosition = new Vector2(x, y);
        text.rectTransform.sizeDelta = new Vector2(width, KeySize);
        return x + width;
    }
}
