/*
 * Levels small tilts under a HUD root. Apply sets every descendant, inactive ones included, whose
 * local rotation is a slight turn about the y axis back to identity, and records the old rotation
 * so Restore can put it back. Update does nothing; the work happens only in Apply.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SevenUI
{
    internal sealed class TiltFlattener : IStyler
    {
        private const float MaxTiltDegrees = 30f;
        private const float AxisTolerance = 0.001f;
        private const float MinTiltDegrees = 0.01f;
        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly List<Transform> scratch = new List<Transform>();

        public TiltFlattener(Transform root)
        {
            this.root = root;
        }

        public int LeveledCount { get { return recorder.Count; } }
        public bool Enabled { get { return SevenUIPlugin.Settings.FlatPanels.Value && SevenUIPlugin.Settings.LevelHud.Value; } }
        public void Update()
        {
        }

        public void Apply()
        {
            root.GetComponentsInChildren(true, scratch);
            foreach (Transform transform in scratch)
            {
                if (transform != root && IsLean(transform.localRotation)) recorder.SetLocalRotation(transform, Quaternion.identity);
            }
            scratch.Clear();
        }

        public void Restore()
        {
            recorder.Restore();
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine(string.Format("  leveled tilts: {0}", LeveledCount));
        }

        // Only a pure rotation about y counts, and only a small one.
        private static bool IsLean(Quaternion rotation)
        {
            if (Mathf.Abs(rotation.x) > AxisTolerance || Mathf.Abs(rotation.z) > AxisTolerance) return false;
            // For a turn about y alone, the quaternion's y is sin(angle/2): 15 degrees gives y ≈
            // 0.1305 and is leveled, while 45 degrees falls outside the 0.01 to 30 degree band.
            float degrees = 2f * Mathf.Asin(Mathf.Min(1f, Mathf.Abs(rotation.y))) * Mathf.Rad2Deg;
            return degrees > MinTiltDegrees && degrees < MaxTiltDegrees;
        }
    }
}
