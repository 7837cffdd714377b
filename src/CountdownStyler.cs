using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Restyles stage countdowns in the top-center cluster into panels stacked
    /// under the item bar and any live boss bar, measured off the canvas each frame.
    ///
    /// A countdown is recognized by its timer component. Roots with more than one
    /// timer, an infinite tower counter, the item display or the boss bar are left
    /// as the game draws them.
    /// </summary>
    internal sealed class CountdownStyler : IStyler
    {
        /// <summary>
        /// Space between the bars and the first panel, and between panels.
        /// </summary>
        private const float Gap = 8f;
        private const float MoveTolerance = 0.1f;

        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly HashSet<RectTransform> seen = new HashSet<RectTransform>();
        private readonly List<CountdownPanel> panels = new List<CountdownPanel>();
        private readonly List<TimerText> timers = new List<TimerText>();
        private readonly Vector3[] corners = new Vector3[4];

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public CountdownStyler(Transform root)
        {
            this.root = root;
        }

        public IReadOnlyList<CountdownPanel> Panels => panels;

        public void Apply()
        {
            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/TopCenterCluster");
            if (!cluster)
            {
                return;
            }

            cluster.GetComponentsInChildren(includeInactive: true, timers);
            foreach (var timer in timers)
            {
                var panelRoot = RootOf(cluster, timer);
                // Declined roots are also kept in seen, so they are neither retried nor logged
                // again until the root is gone or restored.
                if (!panelRoot || !seen.Add(panelRoot)) // a root is only taken once
                {
                    continue;
                }

                var declined = Problem(panelRoot, timer);
                // Problem is checked first. Style can still decline, which is reported as the
                // timer having no text.
                var countdown = declined == null ? CountdownPanel.Style(panelRoot, timer, recorder) : null;
                if (countdown == null)
                {
                    if (SevenUIPlugin.Settings.DebugLogging.Value)
                    {
                        SevenUIPlugin.Log.LogInfo($"Countdown '{panelRoot.name}' left as the game draws it: {declined ?? "no text for its timer"}");
                    }
                    continue;
                }

                panels.Add(countdown);
            }
            // Cleared so the list holds no timers between passes.
            timers.Clear();
        }

        public void Restore()
        {
            recorder.Restore();
            panels.Clear();
            // Cleared so a later Apply can take the same roots again.
            seen.Clear();
        }

        /// <summary>Each frame: update the panels and keep their slots in the column.</summary>
        public void Update()
        {
            // Destroyed objects compare equal to null here.
            seen.RemoveWhere(rect => !rect); // a root that is gone can be replaced by a new one
            // Dead panels are dropped before any layout, so gone roots leave no gaps in the
            // column.
            panels.RemoveAll(panel => !panel.Alive);
            if (panels.Count == 0)
            {
                return;
            }

            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/TopCenterCluster") as RectTransform;
            if (!cluster)
            {
                return;
            }

            var barsBottom = BarsBottom(cluster);
            foreach (var panel in panels)
            {
                panel.Update();
                // Example: cluster top 100, bars bottom 40 gives -(60) - 8 = -68, so the panel's
                // top sits 68 below the cluster's top.
                var correction = -(cluster.rect.yMax - barsBottom) - Gap;
                var rect = panel.Root;
                // Writes only on a real move or when x is off center, so the rect is not dirtied
                // every frame.
                if (Mathf.Abs(rect.anchoredPosition.y - correction) > MoveTolerance || rect.anchoredPosition.x != 0f)
                {
                    rect.anchoredPosition = new Vector2(0f, correction);
                }
                // Panels stack in list order. Continuing the example, 100 - 68 - 112 = -80, so the
                // next panel starts at -(180) - 8 = -188.
                barsBottom = cluster.rect.yMax + correction - CountdownPanel.Height;
            }
        }

        /// <summary>The direct child of the cluster the timer sits under.</summary>
        private static RectTransform RootOf(Transform cluster, TimerText timer)
        {
            var node = timer.transform;
            // Climbs to the cluster's direct child. If the cluster is never reached, node ends as
            // null.
            while (node && node.parent != cluster)
            {
                node = node.parent;
            }
            return node as RectTransform; // null, if the timer ever sits outside the cluster
        }

        /// <summary>Why a root is left to the game's own drawing, or null when the panel can take it.</summary>
        private static string Problem(RectTransform panelRoot, TimerText timer)
        {
            // The count includes this timer, so exactly one timer is required.
            if (panelRoot.GetComponentsInChildren<TimerText>(true).Length != 1)
            {
                return "more than one timer in it";
            }
            // Ancestors are checked as well as children, so a counter above the root also declines
            // it.
            if (panelRoot.GetComponentInChildren<InfiniteTowerTimeCounter>(true) || panelRoot.GetComponentInParent<InfiniteTowerTimeCounter>())
            {
                return "an infinite tower's counter";
            }
            if (panelRoot.GetComponentInChildren<ItemInventoryDisplay>(true) || panelRoot.GetComponentInChildren<HUDBossHealthBarController>(true))
            {
                return "it holds the item or boss bar";
            }
            if (!timer.targetLabel)
            {
                return "its timer has no text";
            }
            return null;
        }

        /// <summary>
        /// The lowest point the item bar and a live boss bar currently reach, in the
        /// cluster's own space; the cluster's top edge when neither is there.
        /// </summary>
        private float BarsBottom(RectTransform cluster)
        {
            var low = cluster.rect.yMax;

            // Inactive displays are skipped, so a hidden bar takes no space.
            var displays = cluster.GetComponentsInChildren<ItemInventoryDisplay>(false);
            foreach (var display in displays)
            {
                low = Mathf.Min(low, BottomOf(cluster, display.transform as RectTransform));
            }

            var bosses = cluster.GetComponentsInChildren<HUDBossHealthBarController>(false);
            foreach (var boss in bosses)
            {
                if (boss.container && boss.container.activeInHierarchy) // a dead boss's container is inactive while the controller stays enabled
                {
                    low = Mathf.Min(low, BottomOf(cluster, boss.container.transform as RectTransform));
                }
            }
            return low;
        }

        private float BottomOf(RectTransform cluster, RectTransform rect)
        {
            if (!rect)
            {
                // MaxValue drops out of the Min, so a missing rect does not lower the bottom.
                return float.MaxValue;
            }
            rect.GetWorldCorners(corners);
            // Corners 0 and 1 are the bottom-left and top-left. The lower of the two, taken in the
            // cluster's space, is the bottom even when the rect is flipped.
            return Mathf.Min(cluster.InverseTransformPoint(corners[0]).y, cluster.InverseTransformPoint(corners[1]).y);
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  restyled countdown values: {recorder.Count}, panels {panels.Count}");
            foreach (var panel in panels)
            {
                output.AppendLine($"  countdown '{panel.Root.name}': '{panel.ShownText}' of {panel.Total:0.#} s");
            }
        }
    }
}
