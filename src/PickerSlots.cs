/*
 * Builds one picker's pieces under the shared root: a backdrop and top strip, a restyled slot for
 * each option, and a details area that shows one option's name, description and stats. Creation of
 * images, text and slot parts is delegated to PickerUi, while object creation, stretching and
 * layout go through the owning PickerPanel. AddDetails must run before ShowDetails, which writes
 * into the text and stats it creates. DetailsIndex records which option is shown, so repeat calls
 * do nothing; Clear drops every reference and resets it.
 */
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// What one picker is built from: its frame, its slots and the details under them.
    /// </summary>
    internal sealed class PickerSlots
    {
        private readonly PickerPanel owner;
        private readonly PickerUi    ui;

        public PickerSlots(PickerPanel owner, PickerUi ui)
        {
            this.owner = owner;
            this.ui    = ui;
        }

        public RectTransform Strip { get; private set; }

        public RectTransform Divider { get; private set; }

        public TMP_Text DetailsName { get; private set; }

        public TMP_Text DetailsDescription { get; private set; }

        public StatsSection DetailsStats { get; private set; }

        /// <summary>
        /// -1 means no option is shown, so the next ShowDetails call for any valid index always
        /// draws.
        /// </summary>
        public int DetailsIndex { get; private set; } = -1;

        public void Clear()
        {
            Strip          = null;
            Divider        = null;
            DetailsName    = null;
            DetailsDescription = null;
            DetailsStats   = null;
            DetailsIndex   = -1;
        }

        /// <summary>A backdrop behind the options and a strip across the top.</summary>
        public void AddFrame()
        {
            RectTransform backdrop = ui.NewImage(PickerPanel.BackdropName, ui.Juice, Palette.ScoreboardPanel);
            // As first sibling the backdrop draws behind everything else under the root; the strip
            // at index 1 sits just above it.
            backdrop.SetAsFirstSibling();
            PickerPanel.Stretch(backdrop);

            Strip = ui.NewImage("SevenUIPickerStrip", ui.Juice, CanvasBlend.Over(Palette.HeaderStrip, ScoreboardStyler.CanvasBoard));
            Strip.SetSiblingIndex(1);
            // Anchors and pivot pin the strip across the full top edge; its height is not set
            // here.
            Strip.anchorMin = new Vector2(0f, 1f);
            Strip.anchorMax = Vector2.one;
            Strip.pivot     = new Vector2(0.5f, 1f);
        }

        /// <summary>Styles an option's button, then shows its icon bare inside a flat slot of its own.</summary>
        public PickerButton StyleSlot(MPButton button, PickerEntry entry)
        {
            PickerButton option = ui.StyleButton(button, entry, Palette.ItemSlot);

            if (option.Icon)
            {
                PickerPanel.Stretch(option.Icon);
                // Insets the icon on every side, so an inset of 4 leaves it 8 units smaller than
                // the slot each way.
                option.Icon.offsetMin = new Vector2(PickerPanel.IconInset, PickerPanel.IconInset);
                option.Icon.offsetMax = new Vector2(-PickerPanel.IconInset, -PickerPanel.IconInset);
            }

            // The holder is added after the icon child, so its tier strip, count, mark and outline
            // draw above the icon.
            RectTransform holder = owner.NewObject(PickerPanel.SlotName, button.transform);
            PickerPanel.Stretch(holder);
            ui.AddTierStrip(holder, entry);
            option.Count       = ui.AddCount(holder);
            option.CorruptMark = ui.AddCorruptMark(holder);
            option.Outline     = ui.AddOutline(holder);
            return option;
        }

        /// <summary>Adds the details under the options.</summary>
        public void AddDetails()
        {
            RectTransform holder = owner.NewObject(PickerPanel.DetailsName, ui.Juice);
            PickerPanel.Stretch(holder);
            Divider = ui.NewImage("Divider", holder, Palette.Divider);

            DetailsName                 = ui.AddText("Name", holder, PickerPanel.NameSize, Palette.Text);
            DetailsName.fontStyle       = FontStyles.Bold;
            DetailsDescription          = ui.AddText("Description", holder, PickerPanel.DescriptionSize, Palette.HeaderText);
            DetailsStats                = ui.NewStats(holder);
            // New text fields show nothing yet, so the index is reset to let the first ShowDetails
            // draw.
            DetailsIndex                = -1;
        }

        /// <summary>Shows the current option's details again.</summary>
        public void ShowDetailsAgain()
        {
            int last     = DetailsIndex;
            // Clearing the index defeats the repeat check in ShowDetails, forcing a redraw of the
            // same option.
            DetailsIndex = -1;
            ShowDetails(last);
        }

        public void ShowDetails(int index)
        {
            // With 3 buttons, an index of 3 returns without changes, as does the index already
            // shown.
            if (index == DetailsIndex || index >= owner.Buttons.Count)
            {
                return;
            }

            DetailsIndex = index;

            PickerEntry entry            = owner.Buttons[index].Entry;
            // A button without an entry shows an empty name in the plain text colour.
            DetailsName.text             = entry != null ? entry.Name : "";
            DetailsName.color            = entry != null ? entry.Color : Palette.Text;
            DetailsDescription.text      = owner.Buttons[index].ShownDescription;
            DetailsStats.Set(owner.Buttons[index].Parts);

            // The text has changed size, so the panel is laid out again around it.
            owner.Layout();
        }
    }
}
