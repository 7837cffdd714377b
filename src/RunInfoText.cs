using System;
using System.Text.RegularExpressions;
using RoR2;
using TMPro;
using UnityEngine;

namespace SevenUI {
    /// <summary>
    /// Swaps text on the HUD's in-run info cluster: the run's difficulty name, and the
    /// stage name joined with the loop level ("Huntress's Hovel · 1"). Rewrites each element
    /// only when the underlying value changes.
    /// </summary>
    internal sealed class RunInfoText : MonoBehaviour {
        private const string Separator = " · ";

        /// <summary>Matches a " (1)" level suffix at the end of a difficulty name.</summary>
        private static readonly Regex BracketedLevel = new Regex(@"\s*\((?<level>\d+)\)\s*$");

        public TMP_Text GameStage;
        public TMP_Text GameLevel;
        public TMP_Text Difficulty;
        public TMP_Text StageAndLevel;

        private DifficultyIndex shownDifficulty = DifficultyIndex.Invalid;
        private string shownStage;
        private string shownLevel;

        /// <summary>The difficulty name last written, or null if none has been written yet. Read
        /// back out of the element rather than copied, so it can never disagree with the HUD.</summary>
        public string ShownDifficulty =>
            shownDifficulty == DifficultyIndex.Invalid ? null : Difficulty.text;

        private void Update() {
            // With no run this yields Invalid, which equals the initial shownDifficulty, so the
            // difficulty element is left untouched until a run starts.
            var difficulty = Run.instance ? Run.instance.selectedDifficulty : DifficultyIndex.Invalid;
            if (difficulty != shownDifficulty) {
                shownDifficulty = difficulty;
                var def = DifficultyCatalog.GetDifficultyDef(difficulty);
                Difficulty.text = Name(def);
            }

            // Unity's truth test treats a destroyed element as missing, giving null here.
            string stage = GameStage ? GameStage.text : null;
            string level = GameLevel ? GameLevel.text : null;
            if (!string.Equals(stage, shownStage, StringComparison.Ordinal) ||
                !string.Equals(level, shownLevel, StringComparison.Ordinal)) {
                shownStage = stage;
                shownLevel = level;
                // Joined only when both are non-empty; otherwise the stage is shown if non-null,
                // else the level, else an empty string.
                StageAndLevel.text = !string.IsNullOrEmpty(stage) && !string.IsNullOrEmpty(level)
                    ? stage + Separator + level
                    : stage ?? level ?? "";
            }
        }

        /// <summary>The difficulty's name token with its bracketed level number replaced by the
        /// bare number, so "Drizzle (1)" reads "Drizzle 1".</summary>
        public static string Name(DifficultyDef def) {
            if (def == null) {
                return "";
            }
            // The pattern is anchored at the end and consumes the spaces around the brackets, so
            // only a trailing level is rewritten, always with exactly one space before it.
            return BracketedLevel.Replace(Language.GetString(def.nameToken), " ${level}");
        }
    }
}
