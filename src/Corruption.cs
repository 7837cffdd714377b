using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using RoR2;
using RoR2.Items;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// The Void lines a tooltip shows: "Corrupted by X" on an item that has a Void
    /// form the player holds, and "Corrupts your X" on the Void form itself.
    ///
    /// Both read through <see cref="ContagiousItemManager"/>'s transformation table.
    /// </summary>
    internal static class Corruption
    {
        // The "Has been corrupted by:" block the game composes into a description,
        // with the item named inside its cIsVoid style.
        private static readonly Regex LookingGlassNote = new Regex(@"\s*(Has been corrupted by:) <style=cIsVoid>(.*?)</style>\s*");

        // The last cIsVoid sentence in a description, with the styled runs that follow it.
        private static readonly Regex CorruptsSentence = new Regex(
            @"<style=cIsVoid>(?!</style>)[^<]*</style>(?:<style=[^>]*>[^<]*</style>)*(?:<style=cIsVoid></style>)?",
            RegexOptions.RightToLeft);

        /// <summary>
        /// For example, "Corrupted by X".
        /// </summary>
        private const string CorruptedByText = "Corrupted by {0}";
        private const string CorruptsText = "Corrupts your {0}";
        /// <summary>
        /// For example, "X x3".
        /// </summary>
        private const string HeldText = "{0} x{1}";

        // A short blank line that sets the note off from the rest of the text.
        private const string NoteGap = "\n<line-height=60%>\n</line-height>";

        /// <summary>True when the paragraph is the block <see cref="StyleLookingGlassNote"/> rewrites.</summary>
        public static bool HasLookingGlassNote(string text) =>
            !string.IsNullOrEmpty(text) && LookingGlassNote.IsMatch(text);

        /// <summary>
        /// Redraws the game's "Has been corrupted by:" block in the palette's Void
        /// color, as a block of its own with a short gap above and below.
        /// </summary>
        public static string StyleLookingGlassNote(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Every block is rewritten. The whitespace the pattern takes around a block is
            // replaced by the gaps.
            return LookingGlassNote.Replace(text, m =>
            {
                // Group 1 is the label and group 2 is the item name. The style tag is dropped and
                // the whole line takes the CountVoid color.
                var line = Colored(Palette.CountVoid, m.Groups[1].Value + " " + m.Groups[2].Value);
                return NoteGap + "\n" + line + NoteGap + "\n";
            });
        }

        /// <summary>
        /// How many of the Void form of an item are held, and how many of the
        /// originals that turn into the item are held.
        /// </summary>
        public static void Counts(ItemIndex item, Inventory inventory, out int into, out int originals)
        {
            into = 0;
            originals = 0;
            // A missing inventory or ItemIndex.None leaves both counts at zero.
            if (!inventory || item == ItemIndex.None)
            {
                return;
            }

            // ItemIndex.None when the item has no Void form.
            var voidItem = ContagiousItemManager.GetTransformedItemIndex(item);
            if (voidItem != ItemIndex.None)
            {
                into = inventory.GetItemCountPermanent(voidItem);
            }

            // Several originals can turn into the same Void item, so their counts add up. For
            // example, 2 of one and 3 of another give 5.
            foreach (var info in ContagiousItemManager.transformationInfos)
            {
                if (info.transformedItem == item)
                {
                    originals += inventory.GetItemCountPermanent(info.originalItem);
                }
            }
        }

        /// <summary>The "Corrupted by" line, or empty when no Void form is held.</summary>
        public static string Line(ItemIndex item, Inventory inventory)
        {
            // Only the Void form's count decides whether the line is shown.
            Counts(item, inventory, out var into, out _);
            if (into <= 0)
            {
                return "";
            }

            // Looked up again only to get the Void form's name.
            var voidItem = ContagiousItemManager.GetTransformedItemIndex(item);
            return Colored(Palette.CountVoid, string.Format(CorruptedByText, Name(voidItem)));
        }

        /// <summary>The mirror of <see cref="Line"/>: which held items a Void item corrupts.</summary>
        public static string Corrupts(ItemIndex item, Inventory inventory)
        {
            if (!inventory || item == ItemIndex.None)
            {
                return "";
            }

            var parts = new List<string>();
            foreach (var info in ContagiousItemManager.transformationInfos)
            {
                if (info.transformedItem != item)
                {
                    continue;
                }
                var corrupted = inventory.GetItemCountPermanent(info.originalItem);
                // Originals the player does not hold are left out of the list.
                if (corrupted > 0)
                {
                    parts.Add(string.Format(HeldText, Name(info.originalItem), corrupted));
                }
            }

            // Empty when none are held. Otherwise, for example, "Corrupts your X x2, Y x1".
            return parts.Count <= 0 ? "" : string.Format(CorruptsText, string.Join(", ", parts));
        }

        /// <summary>
        /// Puts the "Corrupts your" line into a tooltip description, replacing the game's
        /// own Void sentence when it draws one and appending it otherwise.
        /// </summary>
        public static string WithCorrupts(string description, string corrupts)
        {
            // A null description comes back as null, and an empty line leaves the description
            // unchanged.
            if (string.IsNullOrEmpty(corrupts) || description is null)
            {
                return description;
            }

            var colored = "<style=cIsVoid>" + corrupts + "</style>";
            // RightToLeft, so the sentence the game draws last is the one found.
            var block = CorruptsSentence.Match(description);
            // Only the matched run is replaced. Without a match the line goes on a new line at the
            // end, even when the description is empty.
            return block.Success
                ? description.Substring(0, block.Index) + colored + description.Substring(block.Index + block.Length)
                : description + "\n" + colored;
        }

        private static string Name(ItemIndex item)
        {
            var def = ItemCatalog.GetItemDef(item);
            // An index with no definition gives an empty name.
            return def ? Language.GetString(def.nameToken) : "";
        }

        private static string Colored(Color color, string text) =>
            "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
    }
}
