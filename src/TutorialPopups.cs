using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// The tutorial popup the HUD shows beside the skill row, drawn as a flat card like the others:
    /// the panel colour, its title as a header and its key as the skill slots' keys are drawn, at
    /// sizes taken from the row. It runs on every skill pass, and the recorder keeps only the first
    /// look it sees, so a repeat pass changes nothing.
    /// </summary>
    internal static class TutorialPopups
    {
        public const string PopupName = "TutorialPopup";
        private const string TitleName = "Title";
        private const string KeyName = "Key";

        /// <summary>
        /// Reused by every pass and emptied after it, so it holds no HUD objects between passes.
        /// </summary>
        private static readonly List<Transform> Scratch = new List<Transform>();

        public static void Style(HUD hud, SkillRow row, StyleRecorder recorder)
        {
            // Hidden popups are included, so one that opens later is already flat.
            hud.transform.root.GetComponentsInChildren(true, Scratch);
            var skillKey = SkillKey(hud);
            foreach (var popup in Scratch)
            {
                if (popup.name == PopupName)
                {
                    StylePopup(popup, row, skillKey, recorder);
                }
            }
            Scratch.Clear();
        }

        private static void StylePopup(Transform popup, SkillRow row, TMP_Text skillKey, StyleRecorder recorder)
        {
            var panel = popup.GetComponent<Image>();
            if (panel)
            {
                recorder.Record(panel);
                UiFactory.Flatten(panel, Palette.Panel);
            }

            var title = Text(popup, TitleName);
            if (title)
            {
                recorder.Record(title);
                HeaderStyle.Apply(title);
                title.fontSize = row.FontSize(title.transform, HeaderStyle.FontSize);
            }

            var key = Text(popup, KeyName);
            if (key)
            {
                recorder.Record(key);
                key.fontSize = row.FontSize(key.transform, SkillSlotsStyler.KeyFontSize);
                // The skill pass styles its keys before this runs, so the first slot's key already
                // carries their look.
                if (skillKey)
                {
                    key.fontStyle = skillKey.fontStyle;
                    key.characterSpacing = skillKey.characterSpacing;
                    key.color = skillKey.color;
                }
            }
        }

        private static TMP_Text Text(Transform popup, string name)
        {
            var child = popup.Find(name);
            return child ? child.GetComponent<TMP_Text>() : null;
        }

        /// <summary>The first skill slot's key text, or null while the row has none.</summary>
        private static TMP_Text SkillKey(HUD hud)
        {
            var skills = hud.skillIcons;
            var binding = skills != null && skills.Length > 0 && skills[0]
                ? skills[0].GetComponentInChildren<InputBindingDisplayController>(true)
                : null;
            return binding ? binding.GetComponent<TMP_Text>() : null;
        }
    }
}
