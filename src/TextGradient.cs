/*
 * Recolors a UI graphic's mesh as a vertical gradient. ModifyMesh first scans every vertex for the
 * lowest and highest y, then sets each vertex color by where its y falls between them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How to use this:
/// 1. Add this script to a Text object.
/// </summary>

[AddComponentMenu("UI/Effects/Gradient")]
public class TextGradient : BaseMeshEffect
{
    public Color32 topColor = Color.white;
    public Color32 bottomColor = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        float bottomY = -1f, topY = -1f;

        for (int i = 0; i < vh.currentVertCount; i++)
        {
            var vertex = new UIVertex();
            vh.PopulateUIVertex(ref vertex, i);

            // The first vertex sets both bounds, so the else-if below never misses a value.
            if (i == 0)
            {
                bottomY = vertex.position.y;
            }
            if (i == 0)
            {
                topY = vertex.position.y;
            }

            if (vertex.position.y > topY)
                topY = vertex.position.y;
            else if (vertex.position.y < bottomY)
                bottomY = vertex.position.y;
        }

        float height = topY - bottomY;

        for (int i = 0; i < vh.currentVertCount; i++)
        {
            var vertex = new UIVertex();
            vh.PopulateUIVertex(ref vertex, i);
            // With bottomY -10 and topY 10, a vertex at y 0 gets t = 0.5, halfway between
            // bottomColor and topColor.
            vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / height);
            vh.SetUIVertex(vertex, i);
        }
    }
}
