using System.Collections.ObjectModel;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Where a picker's options live; this is the one way everything restyles them.
    /// </summary>
    internal abstract class PickerSource
    {
        /// <summary>
        /// Identifies the picker. PickerStyler compares it to tell panels already styled from new
        /// ones.
        /// </summary>
        public abstract Component Component { get; }

        public abstract GridLayoutGroup Grid { get; }

        public abstract RectTransform ButtonContainer { get; }

        public abstract int MaxColumnCount { get; }

        public abstract bool AutomaticNavigation { get; }

        /// <summary>
        /// The live options, how many there are, and the buttons behind them.
        /// </summary>
        public abstract bool TryGetOptions(out object options, out int count, out ReadOnlyCollection<MPButton> elements);

        public abstract PickerEntry Entry(int index);

        /// <summary>
        /// Unity's bool conversion makes this false once the component is destroyed, not only when
        /// it is null.
        /// </summary>
        public bool Alive => Component;

        /// <summary>
        /// Reading transform on a destroyed component throws, so check Alive first.
        /// </summary>
        public Transform Transform => Component.transform;

        /// <summary>The panel that names this picker and holds the buttons.</summary>
        public RectTransform MainPanel { get; protected set; }

        /// <summary>The root its title sits under.</summary>
        public RectTransform Juice { get; protected set; }

        /// <summary>Whether the grid is asked for directly instead of handing the choice to it.</summary>
        public virtual bool AlwaysGrid => false;

        /// <summary>How tall the picker may grow before the grid is given its cap; float.MaxValue for never.</summary>
        public virtual float MaxContentHeight => float.MaxValue;

        /// <summary>A fixed column count, where there is one; 0 otherwise.</summary>
        public virtual int ColumnCap => 0;

        /// <summary>The narrowest the strip is.</summary>
        public virtual float MinWidth => PickerPanel.MinPanelWidth;

        public virtual bool Exchanges => false;

        /// <summary>
        /// Null means the option has no exchange. With Exchanges false, every index gives null.
        /// </summary>
        public virtual Exchange ExchangeOf(int index)
        {
            return null;
        }

        /// <summary>The root belonging to the picker's content.</summary>
        public virtual Transform ContentRoot => ButtonContainer;

        /// <summary>Prepares the source's own buttons before they are restyled.</summary>
        public virtual void Prepare(StyleRecorder recorder)
        {
        }

        /// <summary>Places the grid inside the strip, given its own size at the picker's width.</summary>
        public virtual void PlaceContent(float x, float y, float width, float height, float contentHeight)
        {
            // y counts down from the top, while anchoredPosition's y points up, hence the
            // negation.
            ButtonContainer.anchoredPosition = new Vector2(x, -y);
            ButtonContainer.sizeDelta        = new Vector2(width, height);
        }

        /// <summary>Hides a button's own selection marks.</summary>
        public virtual void HideSelection(MPButton button)
        {
        }

        /// <summary>Holds its state while it is shown.</summary>
        public virtual void KeepShown()
        {
        }

        /// <summary>Called once the source's state has been put back.</summary>
        public virtual void Restored()
        {
        }
    }
}
