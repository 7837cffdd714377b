// Stand-in for the game's player bars in the HUD (health bar and its style, level, buffs, money), so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

public partial class HealthBarStyle : ScriptableObject
{
    public struct BarStyle
    {
        public bool enabled;
        public Color baseColor;
        public Sprite sprite;
        public Image.Type imageType;
        public float sizeDelta;
    }

    public BarStyle trailingUnderHealthBarStyle, instantHealthBarStyle, trailingOverHealthBarStyle, regainableHealthStyle,
        shieldBarStyle, barrierBarStyle, curseBarStyle, ospStyle, lunarRuinStyle;
    public bool flashOnHealthCritical;
}

// Draws one Image per layer into barContainer from the current style and the source's health, every frame.
public partial class HealthBar : MonoBehaviour
{
    public struct BarInfo
    {
        public bool enabled;
        public Color color;
        public float normalizedXMin, normalizedXMax;
    }

    public struct BarInfoCollection
    {
        public BarInfo trailingUnderHealthbarInfo, instantHealthbarInfo, trailingOverHealthbarInfo, shieldBarInfo, barrierBarInfo,
            curseBarInfo, ospBarInfo, lunarRuinBarInfo;
    }

    public HealthBarStyle _style, _allyStyle;
    public RectTransform barContainer;
    public BarInfoCollection barInfoCollection;
    public Image deadImage;
    public HealthComponent altSource;
    public MonoBehaviour spriteAsNumberManager;
    public TMP_Text currentHealthText, fullHealthText;
    public float displayStringCurrentHealth, displayStringFullHealth, oldHealth, oldFullHealth;
    internal bool ally;
    readonly List<Image> layers = new();
    float trailing;

    public HealthComponent source { get; set; }
    HealthBarStyle style => ally && _allyStyle ? _allyStyle : _style;

    void Update()
    {
        HealthComponent health = source ? source : altSource;
        if (deadImage) deadImage.enabled = !health || !health.alive;
        HealthComponent.HealthBarValues values = health && health.body ? health.GetHealthBarValues() : default;
        trailing = values.healthFraction >= trailing ? values.healthFraction : Mathf.Max(values.healthFraction, trailing - Time.deltaTime * 0.5f);
        HealthBarStyle look = style;
        if (!look || !barContainer) return;
        float lit = values.healthFraction + values.shieldFraction;
        Color over = look.trailingOverHealthBarStyle.baseColor;
        if (look.flashOnHealthCritical && health && health.isHealthLow) over = Color.Lerp(over, Color.white, Mathf.PingPong(Time.time * 2f, 1f));
        barInfoCollection = new BarInfoCollection
        {
            trailingUnderHealthbarInfo = Info(look.trailingUnderHealthBarStyle, 0f, trailing),
            instantHealthbarInfo = Info(look.instantHealthBarStyle, 0f, values.healthFraction),
            trailingOverHealthbarInfo = Info(look.trailingOverHealthBarStyle, 0f, values.healthFraction, over),
            shieldBarInfo = Info(look.shieldBarStyle, values.healthFraction, lit),
            barrierBarInfo = Info(look.barrierBarStyle, 0f, values.barrierFraction),
            curseBarInfo = Info(look.curseBarStyle, 1f - values.curseFraction, 1f),
            ospBarInfo = Info(look.ospStyle, 0f, values.ospFraction),
            lunarRuinBarInfo = Info(look.lunarRuinStyle, values.hasLunarRuin ? lit * 0.5f : 0f, values.hasLunarRuin ? lit : 0f),
        };
        var c = barInfoCollection;
        int n = 0;
        Draw(ref n, look.trailingUnderHealthBarStyle, c.trailingUnderHealthbarInfo);
        Draw(ref n, look.instantHealthBarStyle, c.instantHealthbarInfo);
        Draw(ref n, look.trailingOverHealthBarStyle, c.trailingOverHealthbarInfo);
        Draw(ref n, look.shieldBarStyle, c.shieldBarInfo);
        Draw(ref n, look.curseBarStyle, c.curseBarInfo);
        Draw(ref n, look.barrierBarStyle, c.barrierBarInfo);
        Draw(ref n, look.ospStyle, c.ospBarInfo);
        Draw(ref n, look.lunarRuinStyle, c.lunarRuinBarInfo);
        for (; n < layers.Count; n++) layers[n].enabled = false;
        Numbers(health);
    }

    static BarInfo Info(HealthBarStyle.BarStyle bar, float min, float max, Color? color = null)
        => new() { enabled = bar.enabled && max > min, color = color ?? bar.baseColor, normalizedXMin = min, normalizedXMax = max };

    void Draw(ref int n, HealthBarStyle.BarStyle bar, BarInfo info)
    {
        if (!info.enabled) return;
        if (n == layers.Count) layers.Add(UiBuild.Image("HealthBarLayer", barContainer, Color.white));
        Image image = layers[n++];
        image.enabled = true;
        image.transform.SetSiblingIndex(n - 1);
        if (image.sprite != bar.sprite) image.sprite = bar.sprite;
        if (image.type != bar.imageType) image.type = bar.imageType;
        if (image.color != info.color) image.color = info.color;
        image.rectTransform.anchorMin = new Vector2(info.normalizedXMin, 0f);
        image.rectTransform.anchorMax = new Vector2(info.normalizedXMax, 1f);
        image.rectTransform.anchoredPosition = Vector2.zero;
        image.rectTransform.sizeDelta = new Vector2(0f, bar.sizeDelta);
    }

    // The numbers are rewritten only when they change (or when the caches are reset to -1).
    void Numbers(HealthComponent health)
    {
        float current = health ? Mathf.Ceil(health.combinedHealth) : 0f, full = health ? Mathf.Ceil(health.fullHealth) : 0f;
        if (current == displayStringCurrentHealth && full == displayStringFullHealth && current == oldHealth && full == oldFullHealth) return;
        displayStringCurrentHealth = oldHealth = current;
        displayStringFullHealth = oldFullHealth = full;
        if (spriteAsNumberManager is SpriteAsNumberManager digits)
        {
            digits.SetHitPointValues((int)current, (int)full);
            if (currentHealthText) currentHealthText.text = fullHealthText.text = "";
        }
        else if (currentHealthText)
        {
            currentHealthText.text = current.ToString("0");
            fullHealthText.text = full.ToString("0");
        }
    }
}

// Draws "current/full" (the game's bitmap health numbers) or an item's count as a row of digit sprites.
public partial class SpriteAsNumberManager : MonoBehaviour
{
    readonly List<Image> digits = new();

    public void SetHitPointValues(int current, int full) => Draw(current + "/" + full);

    // A single item draws no count.
    internal void SetItemCount(int count) => Draw(count > 1 ? count.ToString() : "");

    void Draw(string text)
    {
        for (int i = 0; i < Math.Max(text.Length, digits.Count); i++)
        {
            if (i == digits.Count)
            {
                digits.Add(UiBuild.Image("Digit", transform, Color.white));
                digits[i].rectTransform.Place(new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(8f + 14f * i, 0f), new Vector2(14f, 20f));
            }
            digits[i].gameObject.SetActive(i < text.Length);
            if (i < text.Length) digits[i].sprite = UiBuild.Sprite(text[i] == '/' ? "texHealthNumberSlash" : "texHealthNumber" + text[i]);
        }
    }
}

// Writes the body's level into targetText; the experience bar fills with the level's fraction.
public partial class LevelText : MonoBehaviour
{
    public TMP_Text targetText;
    internal RectTransform expFill;
    internal CharacterBody source;

    void Update()
    {
        float level = source ? source.level : 1f;
        string text = Mathf.FloorToInt(level).ToString();
        if (targetText.text != text) targetText.text = text;
        expFill.anchorMax = new Vector2(level - Mathf.Floor(level), 1f);
    }
}

// A BuffIcon per active buff of the body, as direct children in a row iconWidth apart (laid out again only when the list changes).
public partial class BuffDisplay : MonoBehaviour
{
    public struct BuffIconDisplayData
    {
        public BuffIcon buffIconComponent;
        public BuffDef buffDef;
    }

    public List<BuffIconDisplayData> buffIconDisplayData = new();
    public float iconWidth = 28f;
    public GameObject buffIconPrefab;
    internal CharacterBody source;

    void Update()
    {
        var active = new List<BuffDef>();
        for (int i = 0; source && i < source.activeBuffsListCount; i++) active.Add(BuffCatalog.GetBuffDef(source.activeBuffsList[i]));
        bool changed = active.Count != buffIconDisplayData.Count;
        for (int i = 0; i < active.Count; i++)
        {
            if (i == buffIconDisplayData.Count) buffIconDisplayData.Add(new BuffIconDisplayData { buffIconComponent = UiBuild.BuffIcon(transform) });
            changed |= buffIconDisplayData[i].buffDef != active[i];
            BuffIcon icon = buffIconDisplayData[i].buffIconComponent;
            buffIconDisplayData[i] = new BuffIconDisplayData { buffIconComponent = icon, buffDef = active[i] };
            icon.Show(active[i], source.GetBuffCount(active[i]), source.GetBuffTimer(active[i].buffIndex));
        }
        while (buffIconDisplayData.Count > active.Count)
        {
            Destroy(buffIconDisplayData[active.Count].buffIconComponent.gameObject);
            buffIconDisplayData.RemoveAt(active.Count);
        }
        if (!changed) return;
        for (int i = 0; i < buffIconDisplayData.Count; i++)
            buffIconDisplayData[i].buffIconComponent.rectTransform.anchoredPosition = new Vector2(i * iconWidth, 0f);
    }
}

// One buff: its icon in the buff's colour; stackCount shows the stacks, after the time left (in a smaller size) of a timed buff.
public partial class BuffIcon : MonoBehaviour
{
    public BuffDef buffDef;
    public int buffCount;
    public TMP_Text stackCount;
    internal Image iconImage;

    public RectTransform rectTransform => (RectTransform)transform;

    internal void Show(BuffDef def, int count, float timeLeft)
    {
        if (buffDef != def)
        {
            buffDef = def;
            iconImage.sprite = def.iconSprite;
            iconImage.color = def.buffColor;
        }
        buffCount = count;
        int shown = count + def.displayOffset;
        string text = def.stackingDisplayMethod == BuffDef.StackingDisplayMethod.Percentage ? shown + "%"
            : def.canStack && shown > 1 ? shown.ToString() : "";
        if (timeLeft > 0f) text = "<size=70%>" + timeLeft.ToString("0.0", CultureInfo.InvariantCulture) + "</size>" + text;
        if (stackCount.text != text) stackCount.text = text;
    }
}

// A currency amount written into targetText; the HUD sets the value from its master.
public partial class MoneyText : MonoBehaviour
{
    public TMP_Text targetText;
    internal int targetValue;

    /// <summary>
    /// The full value is written at once here, whereas the game's money counter steps the shown
    /// amount toward targetValue.
    /// </summary>
    void Update()
    {
        string text = targetValue.ToString();
        if (targetText.text != text) targetText.text = text;
    }
}
