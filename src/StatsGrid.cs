using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Splits a stats text into a title and two columns of name and value rows.
    /// </summary>
    internal sealed class StatsGrid : MonoBehaviour
    {
        private const char LineBreak = '\n';
        private const char NameEnd = ':';

        public TMP_Text Source;
        public TMP_Text Title;
        public TMP_Text[] Names;
        public TMP_Text[] Values;

        /// <summary>
        /// The box the two columns span - sized to whole rows.
        /// </summary>
        public LayoutElement Height;

        /// <summary>
        /// What a row steps by, written into the columns as their line height.
        /// </summary>
        public float RowPitch;

        /// <summary>
        /// The room the box takes besides its rows.
        /// </summary>
        public float Around;

        private readonly List<(string Name, string Value)> entries = new List<(string, string)>();
        private static readonly Regex Tags = new Regex("<[^>]*>");
        private readonly StringBuilder[] columnNames = { new StringBuilder(), new StringBuilder() };
        private readonly StringBuilder[] columnValues = { new StringBuilder(), new StringBuilder() };

        private string shownSource;

        public int ShownEntries => entries.Count;

        private void LateUpdate()
        {
            if (!Source)
            {
                return;
            }

            var text = Source.text;

            // Only when the source text changes.
            if (string.Equals(text, shownSource, System.StringComparison.Ordinal))
            {
                return;
            }

            shownSource = text;
            Read(text);
        }

        private void Read(string text)
        {
            entries.Clear();

            string title = null;
            foreach (var raw in (text ?? "").Split(LineBreak))
            {
                // Rich-text tags are stripped and blank lines skipped.
                var line = Tags.Replace(raw, "").Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                var colon = line.IndexOf(NameEnd);
                // Only a colonless line before any entry becomes the title. Later colonless lines
                // become names with an empty value.
                if (title == null && entries.Count == 0 && colon < 0)
                {
                    title = line;
                    continue;
                }

                // A colon at position 0 also keeps the whole line as the name.
                entries.Add(colon > 0 ? (line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()) : (line, ""));
            }

            // A text with no title line leaves the previous title shown.
            if (title != null && Title.text != title)
            {
                Title.text = title;
            }

            // Each column opens with the row pitch as its line height; 22.5 gives
            // <line-height=22.5> in any locale, as the text engine reads only a point.
            var pitch = System.FormattableString.Invariant($"<line-height={RowPitch:0.###}>");
            for (var column = 0; column < 2; column++)
            {
                columnNames[column].Clear().Append(pitch);
                columnValues[column].Clear().Append(pitch);
            }

            for (var i = 0; i < entries.Count; i++)
            {
                // Entries alternate columns, with 0, 2, 4 on the left and 1, 3, 5 on the right.
                // Each column breaks a line before every entry but its first.
                var column = i % 2;
                if (i >= 2)
                {
                    columnNames[column].Append(LineBreak);
                    columnValues[column].Append(LineBreak);
                }

                columnNames[column].Append(entries[i].Name);
                columnValues[column].Append(entries[i].Value);
            }

            for (var column = 0; column < 2; column++)
            {
                Names[column].SetText(columnNames[column]);
                Values[column].SetText(columnValues[column]);
            }

            // The box is claimed in whole rows.
            var rows = (entries.Count + 1) / 2;
            // Five entries take 3 rows; with Around 20 and RowPitch 24 the box is 92 high.
            var height = Around + rows * RowPitch;
            Height.minHeight = height;
            Height.preferredHeight = height;
        }
    }
}
