using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // The open tab of a collapsed scoreboard, joined to the shelf its items are drawn on: an accent
    // wash inside one outline that runs round both, as one shape. Drawn behind the rows, whose
    // backgrounds stay clear while in the tab. The edges snap to the monitor's pixels as
    // PixelOutline's do.
    internal sealed class ScoreboardTabShape : MaskableGraphic
    {
        /// <summary>
        /// One pixel of the board's canvas.
        /// </summary>
        private const float Edge = 1.0235415f;

        // Measured down from the top-left of the rows' container, which this graphic covers.
        private Rect tab, shelf;
        private float rowsTop, rowsBottom;

        /// <summary>
        /// The screen box the current mesh was built for; a move off it redraws, as in PixelOutline.
        /// </summary>
        private Vector2 drawnMin, drawnMax;
        private readonly Vector3[] corners = new Vector3[4];

        /// <summary>
        /// The shape is redrawn only when one of its measures changes.
        /// </summary>
        public void Place(Rect tab, Rect shelf, float rowsTop, float rowsBottom)
        {
            if (tab == this.tab && shelf == this.shelf && rowsTop == this.rowsTop && rowsBottom == this.rowsBottom)
            {
                return;
            }
            this.tab = tab;
            this.shelf = shelf;
            this.rowsTop = rowsTop;
            this.rowsBottom = rowsBottom;
            SetVerticesDirty();
        }

        private void LateUpdate()
        {
            if (ScreenBox(out var min, out var max) && (min != drawnMin || max != drawnMax))
            {
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var own = rectTransform.rect;
            if (!ScreenBox(out var min, out var max) || own.width <= 0f || own.height <= 0f)
            {
                return;
            }
            drawnMin = min;
            drawnMax = max;

            // Screen pixels per unit of this rect. The board's y runs down from its top, the
            // screen's up from its bottom, and nothing reaches outside the rows.
            var perX = (max.x - min.x) / own.width;
            var perY = (max.y - min.y) / own.height;
            float X(float x) => Mathf.Round(min.x + x * perX);
            float Y(float y) => Mathf.Round(max.y - Mathf.Clamp(y, rowsTop, rowsBottom) * perY);
            var edge = Mathf.Max(1f, Mathf.Round(Edge * perX));
            float left = X(tab.xMin), join = X(tab.xMax), right = X(shelf.xMax);
            float tabTop = Y(tab.yMin), tabBottom = Y(tab.yMax), shelfTop = Y(shelf.yMin), shelfBottom = Y(shelf.yMax);
            // Either part too small to frame draws nothing.
            if (join - left <= 2f * edge || right - join <= 2f * edge
                || tabTop - tabBottom <= 2f * edge || shelfTop - shelfBottom <= 2f * edge)
            {
                return;
            }

            Quad(vh, min, perX, perY, left, tabBottom, join, tabTop, Palette.ScoreboardTab);
            Quad(vh, min, perX, perY, join, shelfBottom, right, shelfTop, Palette.ScoreboardTab);

            var line = Palette.ScoreboardTabLine;
            // Each edge lies inside its part: tops and bottoms full width, the outer sides between
            // them.
            Quad(vh, min, perX, perY, left, tabTop - edge, join, tabTop, line);
            Quad(vh, min, perX, perY, left, tabBottom, join, tabBottom + edge, line);
            Quad(vh, min, perX, perY, left, tabBottom + edge, left + edge, tabTop - edge, line);
            Quad(vh, min, perX, perY, join, shelfTop - edge, right, shelfTop, line);
            Quad(vh, min, perX, perY, join, shelfBottom, right, shelfBottom + edge, line);
            Quad(vh, min, perX, perY, right - edge, shelfBottom + edge, right, shelfTop - edge, line);

            // Where the parts meet, the line runs only beyond the shorter one, along the taller
            // one's inside, so the two read as one shape. The board's shelf always spans the tab's
            // row, so the two ranges overlap.
            if (shelfTop != tabTop)
            {
                var side = shelfTop > tabTop ? join : join - edge;
                Quad(vh, min, perX, perY, side, Mathf.Min(shelfTop, tabTop) - edge, side + edge, Mathf.Max(shelfTop, tabTop) - edge, line);
            }
            if (shelfBottom != tabBottom)
            {
                var side = shelfBottom < tabBottom ? join : join - edge;
                Quad(vh, min, perX, perY, side, Mathf.Min(shelfBottom, tabBottom) + edge, side + edge, Mathf.Max(shelfBottom, tabBottom) + edge, line);
            }
        }

        /// <summary>
        /// Whole screen pixels mapped back into the rect's own space, so each vertex lands on one.
        /// </summary>
        private void Quad(VertexHelper vh, Vector2 min, float perX, float perY,
            float left, float bottom, float right, float top, Color color)
        {
            var own = rectTransform.rect;
            int first = vh.currentVertCount;
            Color32 tint = color;
            float x0 = own.xMin + (left - min.x) / perX, x1 = own.xMin + (right - min.x) / perX;
            float y0 = own.yMin + (bottom - min.y) / perY, y1 = own.yMin + (top - min.y) / perY;
            vh.AddVert(new Vector3(x0, y0), tint, Vector2.zero);
            vh.AddVert(new Vector3(x0, y1), tint, Vector2.zero);
            vh.AddVert(new Vector3(x1, y1), tint, Vector2.zero);
            vh.AddVert(new Vector3(x1, y0), tint, Vector2.zero);
            vh.AddTriangle(first, first + 1, first + 2);
            vh.AddTriangle(first, first + 2, first + 3);
        }

        // The rect's corners on the screen, lower left first; false while it has no area there.
        private bool ScreenBox(out Vector2 min, out Vector2 max)
        {
            var rootCanvas = canvas ? canvas.rootCanvas : null;
            // An overlay canvas is drawn without a camera.
            var eye = rootCanvas && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? rootCanvas.worldCamera : null;
            rectTransform.GetWorldCorners(corners);
            var a = RectTransformUtility.WorldToScreenPoint(eye, corners[0]);
            var b = RectTransformUtility.WorldToScreenPoint(eye, corners[2]);
            min = Vector2.Min(a, b);
            max = Vector2.Max(a, b);
            return max.x > min.x && max.y > min.y;
        }
    }
}
