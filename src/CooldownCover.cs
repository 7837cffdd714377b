using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Draws a skill button's cooldown as a flat cover over the top of the slot,
    /// sized each frame from the opacity of the game's own overlay, so the game
    /// stays the only thing that knows what the cooldown is.
    /// </summary>
    internal sealed class CooldownCover : MonoBehaviour
    {
        private const float Epsilon = 0.001f;

        public RawImage Overlay;
        public Image Cover;

        public float ShownRemaining => shownRemaining;

        private float shownRemaining = -1f;

        private void LateUpdate()
        {
            // The game's overlay fades in as the cooldown runs out, so remaining is 1 minus its
            // alpha. For example, alpha 0.25 gives a cover over the top 75%. A missing or disabled
            // overlay counts as no cooldown.
            var remaining = Overlay && Overlay.enabled ? Mathf.Clamp01(1f - Overlay.color.a) : 0f;
            // shownRemaining starts at -1, so the first frame always writes.
            if (Mathf.Abs(remaining - shownRemaining) <= Epsilon)
            {
                return;
            }
            shownRemaining = remaining;
            Cover.enabled = remaining > 0f;
            // The cover runs from 1 - remaining up to the slot's top edge.
            Cover.rectTransform.anchorMin = new Vector2(0f, 1f - remaining);
        }
    }
}
