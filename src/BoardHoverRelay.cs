using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SevenUI
{
    // Pointer enter and exit bracket the icon grid. Selection goes with pointer
    // enter and deselection with pointer exit, so keyboard or gamepad focus
    // cannot strand a tooltip after the pointer has left.
    internal sealed class BoardHoverRelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public ScoreboardItemsBoard? Board;
        public TooltipProvider? Provider;

        public void OnPointerEnter(PointerEventData eventData) => Enter();
        public void OnPointerExit(PointerEventData eventData) => Leave();
        /// <summary>
        /// Focus uses the same pair as the pointer, so both paths end the same way.
        /// </summary>
        public void OnSelect(BaseEventData eventData) => Enter();
        public void OnDeselect(BaseEventData eventData) => Leave();

        private void Enter()
        {
            // With no board set, the event is dropped; Provider is passed on as it is.
            if (Board) Board.Hover(Provider);
        }

        private void Leave()
        {
            if (Board) Board.Unhover(Provider);
        }
    }
}
