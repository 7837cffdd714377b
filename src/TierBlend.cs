/*
 * Tints a UI graphic's mesh with a left-to-right gradient, multiplying each vertex color by a
 * blend of two colors picked by the vertex's horizontal place in the graphic's rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class TierBlend : BaseMeshEffect
    {
        private Color from = Color.white;
        private Color to = Color.white;
        public Color From { get { return from; } }
        public Color To { get { return to; } }
        public void SetColors(Color left, Color right)
        {
            // Unchanged colors return early, so the mesh is rebuilt only when the gradient really
            // changes.
            if (left == from && right == to) return;
            from = left;
            to = right;
            if (graphic) graphic.SetVerticesDirty();
        }
        public override void ModifyMesh(VertexHelper vertices)
        {
            if (!IsActive() || vertices.currentVertCount == 0) return;
            Rect rect = graphic.rectTransform.rect;
            UIVertex vertex = new UIVertex();
            for (int i = 0; i < vertices.currentVertCount; i++)
            {
                vertices.PopulateUIVertex(ref vertex, i);
                // Clamped to 0..1: a vertex at the center gets the average of both colors, and one
                // past an edge gets that edge's color.
                float x = Mathf.InverseLerp(rect.xMin, rect.xMax, vertex.position.x);
                vertex.color = (Color32)((Color)vertex.color * Color.Lerp(from, to, x));
                vertices.SetUIVertex(vertex, i);
            }
        }
    }
}
