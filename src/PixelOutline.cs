using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
	// A border of four strips along the rect's edges, each a whole number of pixels on the
	// monitor wide, snapped to the monitor's pixel grid as the mesh is built.
	sealed class PixelOutline : MaskableGraphic
	{
		// The strips' width in the rect's own units; set by whoever holds the outline.
		public float Edge;
		/// <summary>
		/// The screen box the current mesh was built for. Both start at zero, so the first
		/// LateUpdate that finds a box with area marks the mesh for a rebuild.
		/// </summary>
		Vector2 drawnMin;
		Vector2 drawnMax;
		/// <summary>
		/// Reused by every ScreenBox call, so the per-frame check allocates nothing.
		/// </summary>
		readonly Vector3[] corners = new Vector3[4];

		// The whole pixels the strips frame on the screen: left, bottom, right and top.
		public Rect DrawnPixels { get; private set; }

		// The strips' width in pixels.
		public float DrawnWidth { get; private set; }

		// Stretched over its holder, outside any layout, not a raycast target, and disabled
		// until its holder turns it on.
		public static PixelOutline Add(Transform holder, string name, Color color, float edge)
		{
			var rect = UiFactory.NewObject(name, holder);
			var obj = rect.gameObject;
			UiFactory.Stretch(rect);
			obj.AddComponent<LayoutElement>().ignoreLayout = true;
			var outline = obj.AddComponent<PixelOutline>();
			outline.Edge = edge;
			outline.color = color;
			outline.raycastTarget = false;
			outline.enabled = false;
			return outline;
		}

		// The mesh snaps to the monitor's pixels as it is drawn, and nothing in Unity redraws a
		// graphic that has not changed - so track where the screen rect falls and redraw when it
		// has moved off where OnPopulateMesh last left it.
		void LateUpdate()
		{
			// No box, or the same box as last drawn, means the mesh still fits and no rebuild is
			// needed.
			if (!ScreenBox(Eye, out var min, out var max) || (min == drawnMin && max == drawnMax))
				return;

			SetVerticesDirty();
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			var eye = Eye;
			var rect = rectTransform.rect;
			if (!ScreenBox(eye, out var min, out var max) || rect.width <= 0)
				return;

			// Recorded before the size check, so a rect too small to frame does not mark itself
			// dirty again every frame.
			drawnMin = min;
			drawnMax = max;
			// Edge in screen pixels, rounded and at least one. For example, Edge 2 on a rect 100
			// units wide that covers 150 pixels gives 3 pixels.
			var edge = Mathf.Max(1, Mathf.Round(Edge * (max.x - min.x) / rect.width));
			float left = Mathf.Round(min.x), right = Mathf.Round(max.x);
			float bottom = Mathf.Round(min.y), top = Mathf.Round(max.y);
			// When the strips would meet or overlap, nothing is drawn, and DrawnPixels and
			// DrawnWidth keep their last values.
			if (right - left <= 2 * edge || top - bottom <= 2 * edge)
				return;

			DrawnPixels = Rect.MinMaxRect(left, bottom, right, top);
			DrawnWidth = edge;
			// The top and bottom strips span the full width, and the sides fill only the height
			// between them, so no corner pixel is covered twice.
			Quad(vh, eye, left, top - edge, right, top);
			Quad(vh, eye, left, bottom, right, bottom + edge);
			Quad(vh, eye, left, bottom + edge, left + edge, top - edge);
			Quad(vh, eye, right - edge, bottom + edge, right, top - edge);
		}

		// The camera the rect is drawn by; null on a screen-space overlay canvas.
		Camera Eye
		{
			get
			{
				var root = canvas ? canvas.rootCanvas : null;
				return root && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
			}
		}

		// The rect's corners on the screen, lower left first; false while it has no area there.
		bool ScreenBox(Camera eye, out Vector2 min, out Vector2 max)
		{
			rectTransform.GetWorldCorners(corners);
			var a = RectTransformUtility.WorldToScreenPoint(eye, corners[0]);
			var b = RectTransformUtility.WorldToScreenPoint(eye, corners[2]);
			min = Vector2.Min(a, b);
			max = Vector2.Max(a, b);
			return max.x > min.x && max.y > min.y;
		}

		void Quad(VertexHelper vh, Camera eye, float left, float bottom, float right, float top)
		{
			int first = vh.currentVertCount;
			var color = (Color32)this.color;
			vh.AddVert(Local(eye, left, bottom), color, Vector2.zero);
			vh.AddVert(Local(eye, left, top), color, Vector2.zero);
			vh.AddVert(Local(eye, right, top), color, Vector2.zero);
			vh.AddVert(Local(eye, right, bottom), color, Vector2.zero);
			vh.AddTriangle(first, first + 1, first + 2);
			vh.AddTriangle(first, first + 2, first + 3);
		}

		/// <summary>
		/// Maps a whole screen pixel back into the rect's local space, so each vertex lands on that
		/// pixel when drawn.
		/// </summary>
		Vector3 Local(Camera eye, float x, float y)
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, new Vector2(x, y), eye, out var point);
			return point;
		}
	}
}
