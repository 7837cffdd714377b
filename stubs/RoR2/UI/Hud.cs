// Stand-in for the game's HUD component and its general parts (chat, interaction prompt, pickup notifications, the game's text),
// so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// On the root of the HUD tree. Every frame it follows the local user's master and hands the target to its parts, as the game does.
public partial class HUD : MonoBehaviour
{
    static readonly List<HUD> instances = new();
    public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = instances.AsReadOnly();
    public static event Action<HUD> onHudTargetChangedGlobal;

    public SkillIcon[] skillIcons;
    public HealthBar healthBar;
    public MoneyText moneyText, lunarCoinText;
    public GameObject scoreboardPanel;
    internal EquipmentIcon[] equipmentIcons;
    internal KeyItemIcon keyItemIcon;
    internal ItemInventoryDisplay itemInventoryDisplay;
    internal LevelText levelText;
    internal BuffDisplay buffDisplay;
    CharacterMaster master;

    public LocalUser localUserViewer { get; set; }
    public MPEventSystemProvider eventSystemProvider { get; set; }
    public GameObject targetBodyObject => master ? master.GetBodyObject() : null;

    public CharacterMaster targetMaster
    {
        get => master;
        set
        {
            if (master == value) return;
            master = value;
            onHudTargetChangedGlobal?.Invoke(this);
        }
    }

    void OnEnable() => instances.Add(this);
    void OnDisable() => instances.Remove(this);

    void Update()
    {
        if (localUserViewer != null) targetMaster = localUserViewer.cachedMaster;
        CharacterBody body = master ? master.GetBody() : null;
        Inventory inventory = master ? master.inventory : null;
        if (healthBar) healthBar.source = body ? body.healthComponent : null;
        levelText.source = buffDisplay.source = body;
        foreach (SkillIcon icon in skillIcons)
            icon.targetSkill = body && body.skillLocator ? body.skillLocator.GetSkill(icon.targetSkillSlot) : null;
        foreach (EquipmentIcon icon in equipmentIcons) icon.targetInventory = inventory;
        keyItemIcon.targetInventory = inventory;
        itemInventoryDisplay.SetSubscribedInventory(inventory);
        moneyText.targetValue = master ? (int)master.money : 0;
        lunarCoinText.targetValue = master && master.playerCharacterMasterController ? (int)master.playerCharacterMasterController.lunarCoins : 0;
    }
}

// The game's text component; while useLanguageDefaultFont is on, the game keeps it on the current language's font.
public partial class HGTextMeshProUGUI : TextMeshProUGUI
{
    public static TMP_FontAsset defaultLanguageFont => UiBuild.GameFont;
    public bool useLanguageDefaultFont = true;

    void LateUpdate()
    {
        if (useLanguageDefaultFont && font != defaultLanguageFont) font = defaultLanguageFont;
    }
}

// The chat: its input frame shows while the chat is open.
public partial class ChatBox : MonoBehaviour
{
    public RectTransform standardChatboxRect;
    internal Image inputField;
    internal bool showInput;

    void Update()
    {
        if (inputField.enabled != showInput) inputField.enabled = showInput;
    }
}

// The interaction prompt: the key and "Action (cost)" of what the viewed body's interaction driver points at.
public partial class ContextManager : MonoBehaviour
{
    public TMP_Text glyphTMP, descriptionTMP, inspectGlyphTMP, inspectDescriptionTMP;
    public GameObject contextDisplay, inspectDisplay;
    public HUD hud;

    void Update()
    {
        GameObject body = hud ? hud.targetBodyObject : null;
        InteractionDriver driver = body ? body.GetComponent<InteractionDriver>() : null;
        GameObject target = driver ? driver.currentInteractable : null;
        string text = target ? GameHost.ContextString(target) : "";
        if (contextDisplay.activeSelf != (text != "")) contextDisplay.SetActive(text != "");
        if (descriptionTMP.text != text) descriptionTMP.text = text;
        bool inspect = target && target.GetComponent<GenericPickupController>();
        if (inspectDisplay.activeSelf != inspect) inspectDisplay.SetActive(inspect);
    }
}

// One pickup notice: the item's or equipment's name in its colour, its pickup text and icon (and the icon it replaced).
public partial class GenericNotification : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public TMP_Text titleTMP;
    public Component descriptionText;
    public RawImage iconImage, previousIconImage;
    public RectTransform tempPanel, rentalPanel;
    internal float age;

    internal void Show(object data, object previous)
    {
        (string name, string pickup, Sprite icon, Color color) = Describe(data);
        titleTMP.text = Language.GetString(name);
        titleTMP.color = color;
        descriptionText.GetComponent<TMP_Text>().text = Language.GetString(pickup);
        iconImage.texture = icon ? icon.texture : null;
        if (previous != null && previousIconImage) previousIconImage.texture = Describe(previous).icon ? Describe(previous).icon.texture : null;
    }

    static (string, string, Sprite icon, Color) Describe(object data) => data switch
    {
        ItemDef item => (item.nameToken, item.pickupToken, item.pickupIconSprite,
            ItemTierCatalog.GetItemTierDef(item.tier) is { } tier && tier ? ColorCatalog.GetColor(tier.colorIndex) : Color.white),
        EquipmentDef equipment => (equipment.nameToken, equipment.pickupToken, equipment.pickupIconSprite, ColorCatalog.GetColor(equipment.colorIndex)),
        _ => ("", "", null, Color.white),
    };

    // Fades in, holds, then fades out over the notification's life.
    void Update()
    {
        age += Time.deltaTime;
        canvasGroup.alpha = Mathf.Clamp01(Mathf.Min(age / 0.2f, (6f - age) / 0.5f));
    }
}

// Shows the target master's current notification as a GenericNotification, and drops it when the queue moves on.
public partial class NotificationUIController : MonoBehaviour
{
    public HUD hud;
    GenericNotification shown;
    CharacterMasterNotificationQueue.NotificationInfo current;

    void Update()
    {
        CharacterMasterNotificationQueue queue = hud.targetMaster ? hud.targetMaster.GetComponent<CharacterMasterNotificationQueue>() : null;
        var info = queue ? queue.GetCurrentNotification() : null;
        if (info == current) return;
        current = info;
        if (shown) Destroy(shown.gameObject);
        shown = info == null ? null : UiBuild.Notification((RectTransform)transform, info.transformation != null);
        if (shown) shown.Show(info.data, info.transformation?.previousData);
    }
}

// Pulses the size of the text on its object (the countdowns' time).
public partial class AnimateFontSize : MonoBehaviour
{
    public float fontSize = 30f;

    void Update() => GetComponent<TMP_Text>().fontSize = fontSize * (1f + 0.08f * Mathf.Abs(Mathf.Sin(Time.time * Mathf.PI)));
}

// The Simulacrum's wave counter; its countdowns are the game's own.
public partial class InfiniteTowerTimeCounter : MonoBehaviour
{
}
