using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
	// Where a panel falls on the screen, for its bars and backdrops to snap onto the monitor's
	// pixels - measured rather than derived from the canvas, because the grid is the monitor's.
	static class PixelSpans
	{
		/// <summary>
		/// One buffer shared by all calls, so measuring allocates nothing.
		/// </summary>
		static readonly Vector3[] Corners = new Vector3[4];

		// The panel's edges on the screen, left to right; false if it has no width there.
		public static bool ScreenEdges(RectTransform row, Camera eye, out float left, out float right)
		{
			row.GetWorldCorners(Corners);
			left = RectTransformUtility.WorldToScreenPoint(eye, Corners[0]).x;
			right = RectTransformUtility.WorldToScreenPoint(eye, Corners[2]).x;
			return right > left;
		}

		// The panel's left edges and widths in its own units: in whole pixels on the monitor apart
		// from a number of gaps between them, evenly divided. False if the panel is too narrow to
		// snap this way; the rounded widths can cover at most the panel's own, so when it returns
		// they fit.
		public static bool Split(RectTransform row, Camera eye, float gap, float[] lefts,
			float[] widths, int count)
		{
			if (count <= 0 || !ScreenEdges(row, eye, out var edgeL, out var edgeR))
				return false;

			var rect = row.rect;
			var scale = (edgeR - edgeL) / rect.width;
			// Both ends are rounded to the grid separately, so the span is a whole number of
			// pixels.
			float startS = Mathf.Round(edgeL), span = Mathf.RoundToInt(edgeR) - startS;
			// With two or more pieces, the gap between them is at least one pixel; a single piece
			// has no gaps.
			int gaps = count > 1 ? Mathf.Max(1, Mathf.RoundToInt(gap * scale)) : 0;
			int per = (int)span - gaps * (count - 1);
			if (per < count)
				return false;

			// The leftover pixels go one each to the first pieces. For example, a span of 101 with
			// three pieces and 2-pixel gaps gives 97 pixels, split 33, 32, 32.
			int width = per / count, extra = per - width * count;
			var at = startS;
			for (var i = 0; i < count; i++)
			{
				int pixels = width + (i < extra ? 1 : 0);
				// Measured from the panel's unrounded left edge, since the panel's own units start
				// there.
				lefts[i] = (at - edgeL) / scale;
				widths[i] = pixels / scale;
				at += pixels + gaps;
			}

			return true;
		}

		// The camera a HUD's canvas is drawn by, for a rect's world corners; null off a canvas or
		// on one drawn as a screen-space overlay.
		public static Camera Eye(Component at)
		{
			var canvas = at.GetComponentInParent<Canvas>();
			var root = canvas ? canvas.rootCanvas : null;
			return root && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
		}
	}
}
