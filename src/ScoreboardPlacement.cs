/*
 * Positions a scoreboard panel each frame in one of two ways. The first way restores the game's
 * own anchors and centers the rows through equal left and right padding. The second way pins the
 * panel into the space between the screen's left edge and a run-info column, below the item bar.
 * The constructor hands the panel rect and layout group to the recorder and keeps the game's
 * anchors and offsets, which the first way returns to. Screen-space targets are converted into the
 * panel's parent space, and writes are skipped when nothing changed.
 */
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class ScoreboardPlacement
    {
        /// <summary>
        /// Board width and top distance are given in 1080-pixel-high screen units and multiplied by
        /// screen height / 1080, so at 1440 pixels high the board is about 1626.7 pixels wide.
        /// </summary>
        private const float BoardWidth = 1220f;
        private const float BoardTop = 110f;
        public const float ItemBarGap = 8f;
        private const float MinMargin = 16f;
        private const float Tolerance = 0.5f;

        private readonly RectTransform panel;
        private readonly VerticalLayoutGroup container;
        private readonly Transform hud;
        private readonly Camera camera;
        private readonly Vector2 gameAnchorMin, gameAnchorMax, gameOffsetMin, gameOffsetMax;
        private RectTransform column;
        private ItemInventoryDisplay itemBar;
        /// <summary>
        /// Shared scratch buffer for GetWorldCorners, reused by ColumnLeft and ItemBarBottom.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];

        public ScoreboardPlacement(RectTransform panel, VerticalLayoutGroup container, Transform hud, StyleRecorder recorder)
        {
            this.panel = panel;
            this.container = container;
            this.hud = hud;
            var canvas = hud.GetComponent<Canvas>();
            // In an overlay canvas the camera stays null, which the RectTransformUtility calls
            // treat as plain screen space.
            camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            recorder.RecordRect(panel);
            recorder.Record((HorizontalOrVerticalLayoutGroup)container);
            gameAnchorMin = panel.anchorMin;
            gameAnchorMax = panel.anchorMax;
            gameOffsetMin = panel.offsetMin;
            gameOffsetMax = panel.offsetMax;
        }

        public bool Alive => panel && container;

        private Rect Screen => UiFactory.ScreenRect(camera);

        public void Update(bool besideRunInfo)
        {
            if (!panel.gameObject.activeInHierarchy) return;
            var parent = panel.parent as RectTransform;
            if (!parent) return;
            var screen = Screen;
            var scale = screen.height / 1080f;
            // NaN means no usable column, so the panel falls back to the game's layout.
            var left = besideRunInfo ? ColumnLeft() : float.NaN;
            if (float.IsNaN(left))
            {
                Place(gameAnchorMin, gameAnchorMax, gameOffsetMin, gameOffsetMax);
                if (!ToLocal(parent, new Vector2(screen.center.x - BoardWidth * scale / 2f, screen.center.y), out var from) ||
                    !ToLocal(parent, new Vector2(screen.center.x + BoardWidth * scale / 2f, screen.center.y), out var to))
                    return;
                // Panel width in parent space comes from the anchor span times the parent width
                // plus the offset span. The padding is half of what is left after subtracting the
                // converted board width, so a 1920-wide panel with a 1220-wide board gets 350 on
                // each side.
                var width = parent.rect.width * (gameAnchorMax.x - gameAnchorMin.x) + gameOffsetMax.x - gameOffsetMin.x;
                Pad(Mathf.Max(0, Mathf.RoundToInt((width - (to.x - from.x)) / 2f)));
                return;
            }
            var room = left - screen.xMin;
            // The board shrinks to leave at least a 16-unit scaled margin on each side of the
            // room. With room 1500 at scale 1.333, the width is min(1626.7, 1457.3) = 1457.3 and
            // the left edge is at 21.3.
            var boardWidth = Mathf.Min(BoardWidth * scale, room - 2f * MinMargin * scale);
            var boardLeft = screen.xMin + (room - boardWidth) / 2f;
            var top = screen.yMax - BoardTop * scale;
            var barBottom = ItemBarBottom();
            // Screen y grows upward, so taking the smaller value moves the top down to sit one
            // scaled gap below the item bar.
            if (!float.IsNaN(barBottom)) top = Mathf.Min(top, barBottom - ItemBarGap * scale);
            if (!ToLocal(parent, new Vector2(boardLeft, top), out var topLeft) ||
                !ToLocal(parent, new Vector2(boardLeft + boardWidth, top), out var topRight))
                return;
            var rect = parent.rect;
            // Horizontal anchors are both at the parent's left edge, so the x offsets are
            // distances from rect.xMin. The top is anchored to the parent top, which makes
            // offsetMax.y = topLeft.y - rect.yMax. The bottom keeps the game's anchor and offset.
            Place(new Vector2(0f, gameAnchorMin.y), new Vector2(0f, 1f),
                new Vector2(topLeft.x - rect.xMin, gameOffsetMin.y),
                new Vector2(topRight.x - rect.xMin, topLeft.y - rect.yMax));
            Pad(0);
        }

        /// <summary>
        /// Projects the screen point onto the container's plane and then maps that world point into
        /// the space rect. It returns false when the point can't be projected, and callers then
        /// leave the layout untouched for that frame.
        /// </summary>
        private bool ToLocal(RectTransform space, Vector2 screenPoint, out Vector2 local)
        {
            var rect = (RectTransform)container.transform;
            local = Vector2.zero;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, camera, out var point))
                return false;
            local = space.InverseTransformPoint(rect.TransformPoint(point));
            return true;
        }

        private void Place(Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            // Changes under half a unit are ignored, so small float drift from frame to frame
            // doesn't reassign the rect.
            if (panel.anchorMin == anchorMin && panel.anchorMax == anchorMax &&
                (panel.offsetMin - offsetMin).sqrMagnitude < Tolerance * Tolerance &&
                (panel.offsetMax - offsetMax).sqrMagnitude < Tolerance * Tolerance)
                return;
            panel.anchorMin = anchorMin;
            panel.anchorMax = anchorMax;
            panel.offsetMin = offsetMin;
            panel.offsetMax = offsetMax;
        }

        private void Pad(int side)
        {
            var padding = container.padding;
            if (padding.left == side && padding.right == side) return;
            container.padding = new RectOffset(side, side, padding.top, padding.bottom);
        }

        private float ColumnLeft()
        {
            // The search runs again on each call until the column is found. After that the cached
            // transform is reused while it stays alive.
            if (!column) column = FindDeep(hud, RunInfoStyler.BackgroundName) as RectTransform;
            if (!column || !column.gameObject.activeInHierarchy) return float.NaN;
            column.GetWorldCorners(corners);
            // The column's left edge is the smallest screen x of its four corners.
            var left = float.MaxValue;
            foreach (var corner in corners)
                left = Mathf.Min(left, RectTransformUtility.WorldToScreenPoint(camera, corner).x);
            return left;
        }

        private float ItemBarBottom()
        {
            if (!itemBar)
            {
                var cluster = hud.Find("MainContainer/MainUIArea/SpringCanvas/TopCenterCluster");
                itemBar = cluster ? cluster.GetComponentInChildren<ItemInventoryDisplay>(true) : null;
            }
            if (!itemBar || !itemBar.isActiveAndEnabled) return float.NaN;
            var bar = itemBar.transform;
            // Children are scanned from last to first. Only the last active child with an ItemIcon
            // is measured, and its lowest corner gives the bar's bottom.
            for (var i = bar.childCount - 1; i >= 0; i--)
            {
                var child = bar.GetChild(i);
                if (!child.gameObject.activeSelf || !child.GetComponent<ItemIcon>()) continue;
                ((RectTransform)child).GetWorldCorners(corners);
                var bottom = float.MaxValue;
                foreach (var corner in corners)
                    bottom = Mathf.Min(bottom, RectTransformUtility.WorldToScreenPoint(camera, corner).y);
                return bottom;
            }
            return float.NaN;
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant with a matching name.
        /// </summary>
        private static Transform FindDeep(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name) return child;
                var found = FindDeep(child, name);
                if (found) return found;
            }
            return null;
        }
    }
}
