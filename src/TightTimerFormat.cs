/*
 * Makes cached copies of game timer formatters in which every unit of a second or more is wrapped
 * in a 0.46 em monospace tag and every sub-second unit gets zero digits. Copies maps each source
 * formatter to its copy, and Made holds the copies, so a copy passed back in is returned unchanged
 * and IsTight can tell copies apart. MinutesSeconds builds a minutes-and-seconds template and
 * returns its copy.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RoR2;
using UnityEngine;

namespace SevenUI
{
    // A copy of a timer formatter with its own digit spacing and no sub-second units.
    internal static class TightTimerFormat
    {
        private const string DigitSpacing = "<mspace=0.46em>";
        private const string DigitSpacingEnd = "</mspace>";
        private const double SecondsPerMinute = 60d;
        private const uint MinuteDigits = 4u;
        private const string NameSuffix = " (SevenUI)";

        private static TimerStringFormatter minutesSeconds;

        private static readonly Regex SpacingTags = new Regex("</?mspace[^>]*>");
        private static readonly Dictionary<TimerStringFormatter, TimerStringFormatter> Copies = new Dictionary<TimerStringFormatter, TimerStringFormatter>();
        private static readonly HashSet<TimerStringFormatter> Made = new HashSet<TimerStringFormatter>();

        public static bool IsTight(TimerStringFormatter format)
        {
            return format && Made.Contains(format);
        }

        public static TimerStringFormatter MinutesSeconds()
        {
            // The copy is built once and reused while it survives; if Unity has destroyed it, the
            // bool check fails and it is rebuilt.
            if (minutesSeconds) return minutesSeconds;
            TimerStringFormatter format = ScriptableObject.CreateInstance<TimerStringFormatter>();
            format.name = "SevenUI mm:ss";
            format.hideFlags = HideFlags.HideAndDontSave;
            // The template has two units: minutes of 60 seconds shown with 2 to 4 digits, and
            // seconds shown with exactly 2 after a colon.
            format.format = new TimerStringFormatter.Format
            {
                prefix = "",
                suffix = "",
                units = new TimerStringFormatter.Format.Unit[]
                {
                    new TimerStringFormatter.Format.Unit { name = "minutes", conversionRate = SecondsPerMinute, minDigits = 2u, maxDigits = MinuteDigits, prefix = "", suffix = "" },
                    new TimerStringFormatter.Format.Unit { name = "seconds", conversionRate = 1d, minDigits = 2u, maxDigits = 2u, prefix = ":", suffix = "" }
                }
            };
            minutesSeconds = Of(format);
            minutesSeconds.hideFlags = HideFlags.HideAndDontSave;
            return minutesSeconds;
        }

        public static TimerStringFormatter Of(TimerStringFormatter original)
        {
            if (!original || Made.Contains(original)) return original;
            TimerStringFormatter copy;
            // A cached copy that Unity has since destroyed fails the bool check and is rebuilt
            // below, replacing the stale entry.
            if (Copies.TryGetValue(original, out copy) && copy) return copy;
            copy = Object.Instantiate(original);
            copy.name = original.name + NameSuffix;
            TimerStringFormatter.Format format = TimerStringFormatter.Format.Clone(ref original.format);
            format.prefix = Strip(format.prefix);
            format.suffix = Strip(format.suffix);
            if (format.units != null)
            {
                for (int i = 0; i < format.units.Length; i++)
                {
                    TimerStringFormatter.Format.Unit unit = format.units[i];
                    // A unit worth less than one second is hidden by giving it zero digits; every
                    // other unit keeps its digits inside the monospace tag.
                    if (unit.conversionRate < 1d)
                    {
                        unit.minDigits = 0;
                        unit.maxDigits = 0;
                    }
                    else
                    {
                        // Existing spacing tags are stripped before wrapping, so a format that
                        // already carried one does not end up with two.
                        unit.prefix = Strip(unit.prefix) + DigitSpacing;
                        unit.suffix = DigitSpacingEnd + Strip(unit.suffix);
                    }
                    format.units[i] = unit;
                }
            }
            copy.format = format;
            Copies[original] = copy;
            Made.Add(copy);
            return copy;
        }

        private static string Strip(string text)
        {
            // Null and empty strings are returned as they are; otherwise every mspace open or
            // close tag is removed.
            return string.IsNullOrEmpty(text) ? text : SpacingTags.Replace(text, "");
        }
    }
}
