using UnityEngine;
using UnityEngine.UI;

namespace SevenUI;

// The host paints the boss bar's fill on its own image. This reads the fraction it painted and
// stretches our fill bar to the same fraction. LateUpdate, so the value is read after the host's
// Update has written it.
internal sealed class ProgressRow : MonoBehaviour
{
    public Image GameBar;
    public RectTransform Fill;

    /// <summary>
    /// Starts outside 0..1, so the first frame always writes the anchor.
    /// </summary>
    private float shownShare = -1f;

    private void LateUpdate()
    {
        // Unity's destroyed-object check; either image may be torn down with the host.
        if (!GameBar || !Fill)
            return;

        // Stored only on change: overwriting it every frame keeps the anchor dirty, and a dirty rect
        // re-evaluates its whole parent chain at layout.
        float share = Mathf.Clamp01(GameBar.fillAmount);
        if (Mathf.Approximately(share, shownShare))
            return;
        shownShare = share;
        Fill.anchorMax = new Vector2(share, 1f);
    }
}
