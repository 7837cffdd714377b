/*
 * Keeps the HUD's top-center cluster at 46.875% of the screen width. Apply finds the cluster,
 * picks the canvas camera (none for an overlay canvas), records the rect so Restore can undo the
 * resize, and hands the item bar to ItemBarRepair. Update then runs that repair and resizes the
 * cluster each frame.
 */
using System.Text;
using RoR2.UI;
using UnityEngine;

namespace SevenUI
{
    internal sealed class TopBarsWidth : IStyler
    {
        private const float ScreenShare = 0.46875f;
        private const float FitPixels = 0.5f;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly Transform root;
        private readonly Vector3[] corners = new Vector3[4];
        private readonly ItemBarRepair itemBar = new ItemBarRepair();
        private Camera camera;
        private RectTransform topCenter;

        public TopBarsWidth(Transform root)
        {
            this.root = root;
        }

        public ItemBarRepair ItemBar { get { return itemBar; } }
        public bool Enabled { get { return SevenUIPlugin.Settings.FlatPanels.Value; } }
        public void Apply()
        {
            topCenter = root.Find("MainContainer/MainUIArea/SpringCanvas/TopCenterCluster") as RectTransform;
            if (!topCenter) return;
            Canvas canvas = root.GetComponent<Canvas>();
            camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            recorder.RecordRect(topCenter);
            itemBar.Attach(topCenter.GetComponentInChildren<ItemInventoryDisplay>(true));
        }

        public void Restore()
        {
            recorder.Restore();
        }

        private Rect Screen { get { return UiFactory.ScreenRect(camera); } }

        public void Update()
        {
            if (!topCenter) return;
            itemBar.Update();
            Rect screen = Screen;
            topCenter.GetWorldCorners(corners);
            // Corners 0 and 2 are the bottom-left and top-right, so this is the cluster's width in
            // screen pixels.
            float current = (Project(corners[2]) - Project(corners[0])).x;
            float width = topCenter.rect.width;
            if (current <= 0f || width <= 0f) return;

            // The elements are sized relative to this width, so the entire bar gains in proportion.
            float target = screen.width * ScreenShare;
            // Within half a pixel the width is left alone, so a near fit is not resized again each
            // frame.
            if (Mathf.Abs(current - target) < FitPixels) return;
            // The rect width is scaled by target / current: on a 1920-pixel screen the target is
            // 900, so a cluster 800 pixels wide with a rect width of 600 grows by 75 to 675.
            topCenter.sizeDelta += new Vector2(target * width / current - width, 0f);
        }

        private Vector2 Project(Vector3 world)
        {
            return RectTransformUtility.WorldToScreenPoint(camera, world);
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine(string.Format("  top bars: {0}, camera={1}, item bar laid out again {2} times",
                topCenter ? string.Format("{0:0} wide", topCenter.rect.width) : "none", camera ? camera.name : "none", itemBar.Repairs));
        }
    }
}
