/*
 * Gives a picker panel's grid a fixed column count and links its buttons for explicit keyboard and
 * gamepad navigation. Every original value goes to the shared recorder first, so a restore puts it
 * back. StyleGrid runs once when the panel is styled: it snapshots the grid settings, calls
 * KeepColumns and then changes spacing, padding and alignment. The owning panel calls KeepColumns
 * again on each Update while it is not empty, so Columns follows the option count or the source's
 * cap. Any change to Columns triggers a new layout, and Navigate links neighbours using the same
 * Columns.
 */
using System.Collections.ObjectModel;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerGrid
    {
        private readonly PickerPanel owner;
        private readonly PickerUi ui;

        public PickerGrid(PickerPanel owner, PickerUi ui)
        {
            this.owner = owner;
            this.ui = ui;
        }

        /// <summary>
        /// Column count that PickerLayout and Navigate read; the owner sets it when styling and
        /// KeepColumns keeps it current.
        /// </summary>
        public int Columns { get; set; }

        public void StyleGrid()
        {
            GridLayoutGroup grid = ui.Source.Grid;
            Vector2 cell = grid.cellSize;
            Vector2 spacing = grid.spacing;
            RectOffset padding = grid.padding;
            TextAnchor alignment = grid.childAlignment;
            GridLayoutGroup.Constraint constraint = grid.constraint;
            int constraintCount = grid.constraintCount;
            // The snapshot is taken before anything below changes, so the restore brings back the
            // game's settings; the check on grid skips the restore if the grid was destroyed
            // first.
            ui.Recorder.OnRestore(
                delegate
                {
                    if (!grid)
                    {
                        return;
                    }
                    grid.cellSize = cell;
                    grid.spacing = spacing;
                    grid.padding = padding;
                    grid.childAlignment = alignment;
                    grid.constraint = constraint;
                    grid.constraintCount = constraintCount;
                }
            );
            KeepColumns();
            // With no padding and upper-left alignment, cell positions depend only on the cellSize
            // and spacing that the layout sets.
            grid.padding = new RectOffset();
            grid.childAlignment = TextAnchor.UpperLeft;
            // These gaps match the ones PickerLayout uses when it computes grid widths, so the
            // measured width agrees with the real one.
            grid.spacing = owner.Cards ? new Vector2(PickerPanel.CardGap, PickerPanel.CardGap) : new Vector2(PickerPanel.SlotGap, PickerPanel.SlotGap);
            RectTransform buttons = ui.Source.ButtonContainer;
            ui.Recorder.RecordRect(buttons);
            buttons.anchorMin = buttons.anchorMax = buttons.pivot = new Vector2(0f, 1f);
        }

        public void KeepColumns()
        {
            GridLayoutGroup grid = ui.Source.Grid;
            int cap = ui.Source.ColumnCap;
            // Slots with no cap follow the game's own count, and this returns before touching the
            // constraint, so the game's constraint stays in place.
            if (!owner.Cards && cap <= 0)
            {
                int columns = GameColumns(owner.ShownOptionCount);
                if (columns != Columns)
                {
                    Columns = columns;
                    // Relayout only on a change, because Layout reads Columns for the panel width
                    // and the row count.
                    owner.Layout();
                }
                return;
            }
            if (!owner.Cards)
            {
                // For example, MaxColumnCount 8, cap 5 and 3 shown options give min 5, clamped to
                // 1..3, so 3; the Max(1, …) keeps the upper bound at 1 or more when nothing is
                // shown.
                int columns = Mathf.Clamp(Mathf.Min(ui.Source.MaxColumnCount, cap), 1, Mathf.Max(1, owner.ShownOptionCount));
                if (columns != Columns)
                {
                    Columns = columns;
                    owner.Layout();
                }
            }
            // Cards keep the Columns set at styling (one per card); both writes are skipped when
            // the value already matches.
            if (grid.constraint != GridLayoutGroup.Constraint.FixedColumnCount)
            {
                grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            }
            if (grid.constraintCount != Columns)
            {
                grid.constraintCount = Columns;
            }
        }

        // The game's own column count for this panel.
        public int GameColumns(int options)
        {
            GridLayoutGroup grid = ui.Source.Grid;
            int cap = grid.constraintCount;
            int columns;
            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount && cap > 0)
            {
                columns = cap;
            }
            else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount && cap > 0)
            {
                // Ceiling division: 10 options over 3 fixed rows give (10 + 2) / 3 = 4 columns.
                columns = (options + cap - 1) / cap;
            }
            else
            {
                columns = ui.Source.MaxColumnCount;
            }
            // A fixed 8 columns with 3 options gives 3; zero options still gives 1.
            return Mathf.Clamp(columns, 1, Mathf.Max(1, options));
        }

        public void Navigate(ReadOnlyCollection<MPButton> elements, int count)
        {
            if (ui.Source.AutomaticNavigation)
            {
                return;
            }
            // Only the first count elements are linked.
            for (int i = 0; i < count; i++)
            {
                MPButton button = elements[i];
                Navigation navigation = button.navigation;
                // Each button's original navigation is captured before it is overwritten, so the
                // restore puts it back.
                ui.Recorder.OnRestore(
                    delegate
                    {
                        if (button)
                        {
                            button.navigation = navigation;
                        }
                    }
                );
                // With Columns 4 and count 10, index 5 sits in column 1: left 4, right 6, up 1,
                // down 9; index 7 has no right neighbour, and index 6 has no down because 10 is
                // past count.
                int column = i % Columns;
                Navigation wanted = navigation;
                wanted.mode = Navigation.Mode.Explicit;
                wanted.selectOnLeft = column > 0 ? elements[i - 1] : null;
                wanted.selectOnRight = column < Columns - 1 && i + 1 < count ? elements[i + 1] : null;
                wanted.selectOnUp = i - Columns >= 0 ? elements[i - Columns] : null;
                wanted.selectOnDown = i + Columns < count ? elements[i + Columns] : null;
                button.navigation = wanted;
            }
        }
    }
}
