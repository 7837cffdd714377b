using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SevenUI
{
    /// <summary>
    /// Takes an item's description apart into its prose, a caption, and the labels and values of its
    /// stat lines.
    ///
    /// When no stat line is found, the description stays whole rather than losing text.
    /// </summary>
    internal static class ItemStatsText
    {
        /// <summary>The start of a line that names proc coefficients.</summary>
        private const string ProcCoefficients = "Proc Coefficients ";

        /// <summary>A label: plain text and styled runs, up to the value.</summary>
        private const string Label = "(?<label>(?:[^\\n<]|<style=\\w+>[^<\\n]*</style>)*?)";

        /// <summary>Opens a styled run.</summary>
        private const string StyleStart = "<style=";

        /// <summary>Ends a caption: the last paragraph above the stats, on one line.</summary>
        private const char CaptionEnd = ':';

        /// <summary>Separates paragraphs; a caption is the last paragraph before the stats.</summary>
        private const string ParagraphBreak = "\n\n";

        /// <summary>
        /// A description taken apart: its prose, a caption, and its stats' labels and values.
        /// </summary>
        internal sealed class Parts
        {
            public string Description = "";
            public string Caption = "";
            public readonly List<string> Labels = new List<string>();
            public readonly List<string> Values = new List<string>();

            public bool HasStats => Labels.Count > 0;
        }

        public static Parts Split(string text)
        {
            var result = new Parts();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            // A size wrapper around the whole text comes off first.
            var wrapper = SizeWrapper.Match(text.Trim());
            var body = wrapper.Success ? wrapper.Groups["inner"].Value : text;

            // Every pattern starts at a newline, so a stat on the very first line is never found.
            var lines = StatLine.Matches(body);
            if (lines.Count == 0)
            {
                // No stats: only a trailing caption is dropped, and only from wrapped text.
                result.Description = wrapper.Success ? WithoutEmptyCaption(text, body) : text;
                return result;
            }

            foreach (Match line in lines)
            {
                var (label, value) = LabelAndValue(line);
                result.Labels.Add(label);
                result.Values.Add(value);
            }

            // Everything before the newline that opens the first stat.
            var description = body.Substring(0, lines[0].Index).TrimEnd();

            // The last paragraph is the caption when it is one line ending in a colon.
            var cut = description.LastIndexOf(ParagraphBreak, System.StringComparison.Ordinal);
            var paragraph = cut >= 0 ? description.Substring(cut + ParagraphBreak.Length) : "";
            if (paragraph.Length > 0 && paragraph.IndexOf('\n') < 0 && paragraph[paragraph.Length - 1] == CaptionEnd)
            {
                result.Caption = paragraph;
                description = description.Substring(0, cut).TrimEnd();
            }

            // Whatever follows the last stat goes back into the description.
            var last = lines[lines.Count - 1];
            var tail = body.Substring(last.Index + last.Length).Trim();
            result.Description = tail.Length > 0 ? description + ParagraphBreak + tail : description;
            return result;
        }

        /// <summary>
        /// Separates a line's label from its value. A styled run inside the label moves, without its tags,
        /// to the front of the value.
        /// </summary>
        private static (string label, string value) LabelAndValue(Match line)
        {
            var label = line.Groups["label"].Value;
            var value = line.Groups["value"].Value;
            var start = label.IndexOf(StyleStart, System.StringComparison.Ordinal);
            if (start < 0)
            {
                // Trailing colons and spaces come off the label: "Damage: " becomes "Damage". The
                // value is left as matched.
                return (label.TrimEnd(LabelEnd), value);
            }

            // Only the first styled run splits the label. Label "Bonus <style=cIsDamage>12</style>
            // " with value "per stack." gives "Bonus" and "12 per stack".
            var style = Tag.Replace(label.Substring(start), "");
            return (label.Substring(0, start).TrimEnd(LabelEnd), (style + value).Trim().TrimEnd(SentenceEnd));
        }

        private static readonly char[] LabelEnd = { ':', ' ' };

        /// <summary>Trimmed off the end of a value.</summary>
        private const char SentenceEnd = '.';

        private static readonly Regex Tag = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// Styled runs in a label use unquoted style names, while a value's style name is quoted.
        /// </summary>
        private static readonly Regex StatLine = new Regex(
            "\\n(?:"

            // A label, optionally in white, and its styled value.
            + "(?:<color=\"white\">)?" + Label + "(?:</color>)?<style=\"\\w+\">(?<value>[^<\\n]*)</style>"

            // A white label with no value.
            + "|<color=\"white\">" + Label + "</color>(?=\\n|$)"

            // A proc coefficients line.
            + "|" + Label.Replace("(?<label>", "(?<label>" + ProcCoefficients) + "(?=\\n|$))",
            RegexOptions.Compiled);

        private static readonly Regex SizeWrapper = new Regex(
            "^<size=[\\d.]+%>(?<inner>[\\s\\S]*)</size>$",
            RegexOptions.Compiled);

        /// <summary>The text without a trailing caption, which has no stats to stand above.</summary>
        private static string WithoutEmptyCaption(string text, string inner)
        {
            var trimmed = inner.TrimEnd();
            var cut = trimmed.LastIndexOf(ParagraphBreak, System.StringComparison.Ordinal);
            if (cut < 0)
            {
                return text;
            }

            var paragraph = trimmed.Substring(cut + ParagraphBreak.Length);
            // The same caption rule as in Split: one line, ending in a colon.
            if (paragraph.Length == 0 || paragraph.IndexOf('\n') >= 0 || paragraph[paragraph.Length - 1] != CaptionEnd)
            {
                return text;
            }

            // Returns the inner text, so the size wrapper is dropped along with the caption.
            return trimmed.Substring(0, cut).TrimEnd();
        }

        /// <summary>
        /// Returns <paramref name="text"/> with the caption inserted above its first stat.
        /// </summary>
        public static string WithCaption(string text, string caption)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var stats = StatLine.Match(text);
            if (!stats.Success)
            {
                return text;
            }

            // Inserted at the newline opening the first stat, so the caption gets its own line:
            // "Prose\n<stat>" becomes "Prose\nOn hit:\n<stat>". An empty caption still adds an
            // empty line.
            return text.Insert(stats.Index, "\n" + caption);
        }
    }
}
