using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Gives the HUD extra margin from the screen edge.
    ///
    /// The canvas the clusters hang from is stretched to the visible screen, and each cluster is then
    /// moved so that what it shows stands a set distance from its edge.
    /// </summary>
    internal sealed class HudMargins : IStyler
    {
        private const string UpperLeftName = "UpperLeftCluster";
        private const string UpperRightName = "UpperRightCluster";
        private const string BottomLeftName = "BottomLeftCluster";
        private const string BottomRightName = "BottomRightCluster";
        private const string LeftName = "LeftCluster";
        private const string BarsPath = "BarRoots";

        private readonly RoR2.UI.HUD hud;
        private readonly Transform root;
        private readonly SkillSlotsStyler skillSlots;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly Vector3[] corners = new Vector3[4];

        private Camera camera;
        private RectTransform area;
        private RectTransform spring;
        private RectTransform upperLeft, upperRight, bottomLeft, bottomRight, left;
        private RectTransform runInfo, bars, skillKey;

        /// <summary>The rect the spring canvas was last stretched to, so it is redone only on change.</summary>
        private Rect filledScreen;

        private const float SideMargin = 28f;
        private const float TopMargin = 24f;

        private const float AlliesTop = 300f;

        /// <summary>Below this, a cluster is already where it belongs.</summary>
        private const float MovePixels = 0.05f;

        public HudMargins(RoR2.UI.HUD hud, Transform root, SkillSlotsStyler skillSlots)
        {
            this.hud = hud;
            this.root = root;
            this.skillSlots = skillSlots;
        }

        /// <summary>
        /// Tight margins build on the flat panels, so both settings must be on.
        /// </summary>
        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value
            && SevenUIPlugin.Settings.TightMargins.Value;

        /// <summary>Finds the canvas the clusters hang from, the clusters, and what each of them is measured by.</summary>
        public void Apply()
        {
            spring = root.Find("MainContainer/MainUIArea/SpringCanvas") as RectTransform;
            area = root.Find("MainContainer/MainUIArea") as RectTransform;
            if (!spring || !area)
            {
                return;
            }

            var canvas = root.GetComponent<Canvas>();
            // Overlay canvases map straight to pixels, and the RectTransformUtility calls expect a
            // null camera for them. Other render modes project through the canvas's own camera.
            camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;

            // It is put back to exactly what the game gave it.
            recorder.RecordRect(spring);
            // Reset so the next Update always calls Fill, even if the screen rect matches the last
            // one filled.
            filledScreen = Rect.zero;

            upperLeft = spring.Find(UpperLeftName) as RectTransform;
            upperRight = spring.Find(UpperRightName) as RectTransform;
            bottomLeft = spring.Find(BottomLeftName) as RectTransform;
            bottomRight = spring.Find(BottomRightName) as RectTransform;
            left = spring.Find(LeftName) as RectTransform;

            // The run info panel can sit at any depth under the upper right cluster, so it is
            // searched for by name, inactive objects included.
            runInfo = upperRight ? FindDeep(upperRight, RunInfoStyler.BackgroundName) as RectTransform : null;

            bars = bottomLeft ? bottomLeft.Find(BarsPath) as RectTransform : null;

            var icon = hud.skillIcons != null && hud.skillIcons.Length > 0 && hud.skillIcons[0]
                ? hud.skillIcons[0].GetComponentInChildren<RoR2.InputBindingDisplayController>(true)
                : null;
            // The parent of the first skill's key binding display is what the bottom right
            // cluster's height is measured by.
            skillKey = icon ? icon.transform.parent as RectTransform : null;
        }

        /// <summary>Puts every rect the clusters hang from back the way the game had them.</summary>
        public void Restore()
        {
            recorder.Restore();
        }

        /// <summary>The screen — what is actually visible.</summary>
        private Rect Screen => UiFactory.ScreenRect(camera);

        /// <summary>Sizes the spring canvas to what is visible now, then holds every affected edge.</summary>
        public void Update()
        {
            if (!spring || !area)
            {
                return;
            }

            var slot = skillSlots.EquipmentSlot;
            var screen = Screen;
            if (screen != filledScreen)
            {
                Fill(screen);
            }

            // Each cluster is measured by one rect for its side edge and one for its top or bottom
            // edge. The bottom right uses the equipment slot, or else the last active skill,
            // sideways, and the key binding's parent upright.
            Fit(screen, upperLeft, upperLeft, upperLeft, false, true, TopMargin);
            Fit(screen, upperRight, runInfo, runInfo, true, true, TopMargin);
            Fit(screen, bottomLeft, bars, bars, false, false, TopMargin);
            Fit(screen, bottomRight, slot != null ? slot : LastSkill(), skillKey, true, false, TopMargin);
            Fit(screen, left, left, left, false, true, AlliesTop);
        }

        /// <summary>
        /// Makes the spring canvas cover the visible screen. It is a RectTransform, so its anchors can be
        /// set straight.
        /// </summary>
        private void Fill(Rect screen)
        {
            Vector2 min, max;
            // If either corner cannot be mapped onto the area's plane, the spring keeps its
            // anchors and filledScreen is left unchanged, so the fill is tried again next frame.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, screen.min, camera, out min)
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, screen.max, camera, out max))
            {
                return;
            }

            var r = area.rect;
            // Anchors are fractions of the area. For example, with the area spanning -960 to 960
            // and the visible edge at local -900, the left anchor is 60 / 1920 = 0.03125.
            spring.anchorMin = new Vector2((min.x - r.xMin) / r.width, (min.y - r.yMin) / r.height);
            spring.anchorMax = new Vector2((max.x - r.xMin) / r.width, (max.y - r.yMin) / r.height);
            // Zero offsets make the spring's rect equal its anchors exactly.
            spring.anchoredPosition = Vector2.zero;
            spring.sizeDelta = Vector2.zero;

            filledScreen = screen;
        }

        /// <summary>The last active skill icon.</summary>
        private RectTransform LastSkill()
        {
            if (hud.skillIcons == null)
            {
                return null;
            }

            // Goes backwards, so the last active icon in array order wins. Returns null when none
            // is active.
            for (int i = hud.skillIcons.Length - 1; i >= 0; i--)
            {
                if (hud.skillIcons[i] && hud.skillIcons[i].gameObject.activeInHierarchy)
                {
                    return hud.skillIcons[i].transform as RectTransform;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the cluster so that the horizontal rect stands SideMargin from its side edge and the
        /// vertical rect stands topMargin from the top (or SideMargin from the bottom), scaled to the
        /// screen's height.
        /// </summary>
        /// <remarks>
        /// Accounts for the canvas possibly not being 1:1 with the screen.
        /// </remarks>
        private void Fit(Rect screen, RectTransform cluster, RectTransform horizontal, RectTransform vertical,
            bool right, bool top, float topMargin = TopMargin)
        {
            // Only direct children of the spring are moved, since the margins are measured against
            // the spring's fill of the screen.
            if (!cluster || !horizontal || !vertical || cluster.parent != spring)
            {
                return;
            }

            // Margins are given for a 1080-pixel-high screen. At 1440 high, 28 becomes about 37.3
            // pixels.
            var scale = screen.height / 1080f;
            var x = OnScreen(horizontal);
            var y = OnScreen(vertical);
            // Example on the right: screen.xMax 1920 and rect xMax 1900 give 20. The wanted 28
            // makes moveBy.x = -8, which moves the cluster 8 pixels left. Screen y runs upward, so
            // a positive moveBy.y moves up.
            var leftOfEdge = right ? screen.xMax - x.xMax : x.xMin - screen.xMin;
            var aboveEdge = top ? screen.yMax - y.yMax : y.yMin - screen.yMin;
            var desired = (top ? topMargin : SideMargin) * scale;
            var moveBy = new Vector2(
                right ? leftOfEdge - SideMargin * scale : SideMargin * scale - leftOfEdge,
                top ? aboveEdge - desired : desired - aboveEdge);
            // Within a twentieth of a pixel on both axes nothing is written, so a settled cluster
            // stops being moved.
            if (Mathf.Abs(moveBy.x) < MovePixels && Mathf.Abs(moveBy.y) < MovePixels)
            {
                return;
            }

            // On-screen pixels per local unit of the spring, taken along its x axis and used for
            // both axes. If one unit spans 0.5 pixels, an 8-pixel move becomes 16 units.
            var projected = Project(spring.TransformPoint(Vector3.right)) - Project(spring.TransformPoint(Vector3.zero));
            // A collapsed or zero-scaled spring would divide by zero.
            if (projected.magnitude <= 0f)
            {
                return;
            }

            // The move is added to where the cluster is now, so later frames correct what is left
            // rather than jumping.
            recorder.SetAnchoredPosition(cluster, cluster.anchoredPosition + moveBy / projected.magnitude);
        }

        private Vector2 Project(Vector3 world)
        {
            return RectTransformUtility.WorldToScreenPoint(camera, world);
        }

        /// <summary>The bounds of the rect's corners on screen.</summary>
        private Rect OnScreen(RectTransform rect)
        {
            // The shared corners array avoids an allocation per call.
            rect.GetWorldCorners(corners);

            // Bounds are taken over all four projected corners, because a camera projection can
            // put any corner at the minimum.
            var min = Project(corners[0]);
            var max = min;
            for (int i = 1; i < corners.Length; i++)
            {
                var point = Project(corners[i]);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private static Transform FindDeep(Transform parent, string name)
        {
            // Inactive children count, and the parent itself is checked first. The first match
            // wins.
            foreach (var t in parent.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == name)
                {
                    return t;
                }
            }
            return null;
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  tight margins: {Enabled}");
            output.AppendLine("  margins: spring canvas " + (spring ? $"{spring.anchorMin}-{spring.anchorMax}" : "none") + ", "
                + $"camera={(camera ? camera.name : "none")}, run info={runInfo != null}, bars={bars != null}, "
                + $"skill key={skillKey != null}");
        }
    }
}
