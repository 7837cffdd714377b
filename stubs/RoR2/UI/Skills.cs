// Stand-in for the game's skill, equipment and key item slots of the HUD, so SevenUI builds and runs without the game.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// One skill slot: icon, ready lamp, stock, and while recharging the cooldown seconds and the fading cover.
public partial class SkillIcon : MonoBehaviour
{
    public SkillSlot targetSkillSlot;
    public GameObject isReadyPanelObject;
    public RawImage cooldownRemapPanel;
    public Image iconImage;
    public TMP_Text cooldownText, stockText;
    internal GenericSkill targetSkill;

    void Update()
    {
        GenericSkill skill = targetSkill;
        iconImage.sprite = skill ? skill.icon : null;
        float interval = skill ? skill.finalRechargeInterval : 0f, remaining = skill ? skill.cooldownRemaining : 0f;
        bool cooling = skill && skill.stock < 1 && remaining > 0f;
        Set(isReadyPanelObject, skill && skill.IsReady());
        cooldownRemapPanel.enabled = cooling;
        cooldownRemapPanel.color = new Color(1f, 1f, 1f, interval > 0f ? 1f - remaining / interval : 1f);
        Set(cooldownText.gameObject, cooling);
        if (cooling) Write(cooldownText, Mathf.CeilToInt(remaining).ToString());
        Set(stockText.gameObject, skill && skill.maxStock > 1);
        if (skill) Write(stockText, skill.stock.ToString());
    }

    internal static void Set(GameObject gameObject, bool active)
    {
        if (gameObject.activeSelf != active) gameObject.SetActive(active);
    }

    internal static void Write(TMP_Text label, string text)
    {
        if (label.text != text) label.text = text;
    }
}

// The equipment in the inventory's active slot (or the other slot for the alternate icon): icon, charges, the cooldown
// seconds while recharging without a charge, and tooltip.
public partial class EquipmentIcon : MonoBehaviour
{
    public GameObject displayRoot, isReadyPanelObject;
    public TMP_Text cooldownText, stockText;
    public bool displayAlternateEquipment;
    public Inventory targetInventory;
    public RawImage iconImage;
    public TooltipProvider tooltipProvider;

    void Update()
    {
        EquipmentState state = EquipmentState.empty;
        if (targetInventory && (!displayAlternateEquipment || targetInventory.accessibleEquipmentSetCount > 1))
        {
            // the alternate icon shows the next equipment set (Functional Coupler); the stand-in's inventory has one slot
            EquipmentLocation location = targetInventory.activeEquipmentLocation;
            if (displayAlternateEquipment) location.set = (location.set + 1) % (uint)targetInventory.accessibleEquipmentSetCount;
            state = targetInventory.GetEquipment(ref location);
        }
        EquipmentDef def = state.equipmentDef;
        SkillIcon.Set(displayRoot, def);
        if (!def) return;
        Sprite icon = def.GetIcon();
        iconImage.texture = icon ? icon.texture : null;
        bool disabled = targetInventory.GetEquipmentDisabled();
        iconImage.color = disabled ? Color.gray : Color.white;
        SkillIcon.Set(isReadyPanelObject, state.charges > 0 && !disabled);
        float remaining = state.chargeFinishTime - Time.time;
        bool cooling = state.charges < 1 && remaining > 0f;
        SkillIcon.Set(cooldownText.gameObject, cooling);
        if (cooling) SkillIcon.Write(cooldownText, Mathf.CeilToInt(remaining).ToString());
        SkillIcon.Set(stockText.gameObject, state.charges > 1);
        SkillIcon.Write(stockText, state.charges.ToString());
        tooltipProvider.titleToken = disabled ? "EQUIPMENT_DISABLED_NAME" : def.nameToken;
        tooltipProvider.bodyToken = def.descriptionToken;
        tooltipProvider.titleColor = ColorCatalog.GetColor(def.colorIndex);
    }
}

// The held key item: its icon (through an AsyncRawImage) and tooltip; the display hides without one.
public partial class KeyItemIcon : MonoBehaviour
{
    public struct DisplayData
    {
        public KeyItemDef keyItemDef;
        public bool isReady;
    }

    public GameObject displayRoot;
    public Transform extraDisplayHolder;
    public TooltipProvider tooltipProvider;
    public AsyncRawImage asyncIconImage;
    public Inventory targetInventory;

    public DisplayData currentDisplayData { get; private set; }

    void Update()
    {
        KeyItemDef def = targetInventory ? targetInventory.keyItem : null;
        currentDisplayData = new DisplayData { keyItemDef = def, isReady = def };
        SkillIcon.Set(displayRoot, def);
        if (!def) return;
        asyncIconImage.renderer.texture = def.iconSprite ? def.iconSprite.texture : null;
        tooltipProvider.titleToken = def.nameToken;
        tooltipProvider.bodyToken = def.descriptionToken;
        tooltipProvider.titleColor = ColorCatalog.GetColor(def.colorIndex);
    }
}

// A RawImage whose texture the game loads asynchronously; the stand-in sets it at once.
public partial class AsyncRawImage : MonoBehaviour
{
    public RawImage renderer;
}
