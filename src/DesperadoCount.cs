using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using EntityStates.Bandit2.Weapon;

namespace SevenUI
{
    // The Bandit's stacking skull buff, shown on the special's slot as a count beside the
    // buff's icon. Only shown while the special is Desperado and the buff has stacks.
    internal sealed class DesperadoCount
    {
        private const string ObjectName = "SevenUIDesperadoCount";
        public const string IconName = "SevenUIDesperadoIcon";

        // Space above the slot's top edge, in pixels.
        private const float Gap = 4f;

        // The icon's size in pixels; the count's font is sized from it too.
        public const float IconSize = 18f;

        // Space between the icon and the count, in pixels.
        public const float IconGap = 4f;
        private const float Half = 0.5f;

        // The caption's height as a share of the icon's size.
        private const float LineHeightShare = 1.2f;

        // A count at or below this shows nothing.
        private const int Hidden = 0;

        private readonly HUD hud;
        private readonly RectTransform slot;
        private readonly TMP_Text count;
        private readonly RectTransform icon;
        private readonly SkillRow row;
        /// <summary>
        /// Slot pixels per local unit. Pixel sizes are divided by it, so at 2 the 18-pixel icon is
        /// 9 units.
        /// </summary>
        private float perUnit;

        // The font size and font asset the caption was last laid out at, so it's laid out
        // again when either changes.
        private float laidOutFontSize;
        private TMP_FontAsset laidOutFontAsset;

        // The body and special def last looked at, so the skill check is only made again
        // when either changes.
        private GameObject shownBody;
        private RoR2.CharacterBody body;
        private SkillDef checkedDef;
        private bool checkedIsDesperado;

        // What's currently shown, so the text is only touched when the buff changes.
        private int shown;

        private DesperadoCount(HUD hud, RectTransform slot, TMP_Text count, RectTransform icon, SkillRow row, float perUnit)
        {
            this.hud = hud;
            this.slot = slot;
            this.count = count;
            this.icon = icon;
            this.row = row;
            this.perUnit = perUnit;
        }

        /// <summary>
        /// False once either the caption or the slot has been destroyed.
        /// </summary>
        public bool Alive => count && slot;

        // Null when the special has no stock text or the row has no scale for the slot.
        public static DesperadoCount Create(HUD hud, SkillIcon special, SkillRow row, StyleRecorder recorder)
        {
            if (!special || !special.stockText)
            {
                return null;
            }

            RectTransform slot = (RectTransform)special.transform;
            float perUnit = row.PixelsPer(slot);

            // A value of 0 or below would make every size below divide by zero or flip sign.
            if (perUnit <= 0f)
            {
                return null;
            }

            TMP_Text count = UiFactory.NewText(ObjectName, slot, special.stockText,
                                               row.FontSize(slot, IconSize), Palette.Text);
            count.fontStyle = FontStyles.Bold;
            count.alignment = TextAlignmentOptions.Right;
            UiFactory.KeepOnOneLine(count);
            count.gameObject.AddComponent<CondensedText>();

            // Puts the caption's middle Gap pixels plus half a line above the slot's top. At
            // perUnit 1 that is 4 + 18 * 1.2 / 2 = 14.8.
            float gap = Gap / perUnit + IconSize * LineHeightShare / perUnit * Half;
            count.rectTransform.anchorMin = count.rectTransform.anchorMax = new Vector2(Half, 1f);
            // The count hangs left from its right edge and the icon right from its left. Layout
            // then pushes them apart around the slot's middle.
            count.rectTransform.pivot = new Vector2(1f, 0.5f);
            count.rectTransform.anchoredPosition = new Vector2(0f, gap);
            count.rectTransform.sizeDelta = new Vector2(0f, IconSize * LineHeightShare / perUnit);
            // Both stay hidden until the buff has stacks.
            count.gameObject.SetActive(false);
            recorder.Add(count.gameObject);

            RectTransform icon = null;
            Sprite art = RoR2Content.Buffs.BanditSkull ? RoR2Content.Buffs.BanditSkull.iconSprite : null;

            // Left of the count, on the same line. Missing art leaves the count on its own.
            if (art)
            {
                Image image = UiFactory.NewImage(IconName, slot, Palette.Text);
                image.sprite = art;
                image.preserveAspect = true;
                icon = image.rectTransform;
                icon.anchorMin = icon.anchorMax = new Vector2(Half, 1f);
                icon.pivot = new Vector2(0f, 0.5f);
                icon.anchoredPosition = new Vector2(0f, gap);
                icon.sizeDelta = new Vector2(IconSize / perUnit, IconSize / perUnit);
                image.gameObject.SetActive(false);
                recorder.Add(image.gameObject);
            }

            return new DesperadoCount(hud, slot, count, icon, row, perUnit);
        }

        public void Update()
        {
            if (!Alive)
            {
                return;
            }

            int stacks = Stacks();

            // Text, visibility and layout are only touched when the count changes.
            if (stacks == shown)
            {
                // The caption's font asset can change without the count doing, so it's
                // watched here too.
                if (stacks > Hidden && count.font != laidOutFontAsset)
                {
                    Layout();
                }

                return;
            }

            shown = stacks;

            if (stacks > Hidden)
            {
                count.text = stacks.ToString();
                count.gameObject.SetActive(true);

                if (icon)
                {
                    icon.gameObject.SetActive(true);
                }

                Layout();
            }
            else
            {
                count.gameObject.SetActive(false);

                if (icon)
                {
                    icon.gameObject.SetActive(false);
                }
            }
        }

        // The slot's scale is only read again when the caption's font size has moved.
        private void Layout()
        {
            laidOutFontAsset = count.font;

            // laidOutFontSize starts at 0, so the first Layout always reads the scale.
            if (!Mathf.Approximately(count.fontSize, laidOutFontSize))
            {
                float perUnit = row.PixelsPer(slot);

                if (perUnit > 0f)
                {
                    // A non-positive reading keeps the last good scale.
                    this.perUnit = perUnit;
                }
            }

            laidOutFontSize = count.fontSize;

            float textWidth = count.preferredWidth;
            // The icon plus its gap, in local units.
            float iconWidth = icon ? (IconSize + IconGap) / perUnit : 0f;

            // Icon and count together are centred on the slot's middle.
            float reach = (iconWidth + textWidth) * Half;
            count.rectTransform.sizeDelta = new Vector2(textWidth, count.rectTransform.sizeDelta.y);
            Vector2 position = count.rectTransform.anchoredPosition;
            count.rectTransform.anchoredPosition = new Vector2(reach, position.y);

            if (icon)
            {
                // Resized because perUnit may have just changed.
                icon.sizeDelta = new Vector2(IconSize / perUnit, IconSize / perUnit);
                icon.anchoredPosition = new Vector2(-reach, position.y);
            }
        }

        private int Stacks()
        {
            // Follows whichever body the HUD is showing.
            GameObject bodyObject = hud.targetBodyObject;

            // GetComponent is only called when the HUD's target changes.
            if (bodyObject != shownBody)
            {
                shownBody = bodyObject;
                body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            }

            if (!body || !body.skillLocator || !body.skillLocator.special)
            {
                return Hidden;
            }

            SkillDef def = body.skillLocator.special.skillDef;

            if (def != checkedDef)
            {
                checkedDef = def;
                // The special counts as Desperado when its activation state is
                // PrepSidearmSkullRevolver. The check is cached per def.
                checkedIsDesperado = def && def.activationState.stateType == typeof(PrepSidearmSkullRevolver);
            }

            return checkedIsDesperado ? body.GetBuffCount(RoR2Content.Buffs.BanditSkull) : Hidden;
        }
    }
}
