/*
 * A mesh effect that swaps a Simple Image's four-vertex quad for the sprite's own tight mesh, so
 * areas outside the sprite's outline produce no geometry. Each sprite vertex is placed by its
 * relative position in the sprite's bounds, stretched over the quad's rectangle. It keeps the
 * sprite's UV and takes the Image's colour.
 */
namespace UnityEngine.UI
{
    using System.Collections.Generic;

    [AddComponentMenu("UI/Effects/PolygonImage", 16)]
    [RequireComponent(typeof(Image))]
    public class PolygonImage : BaseMeshEffect
    {
        protected PolygonImage()
        {
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            var image = GetComponent<Image>();

            // 有効範囲
            if (image.type != Image.Type.Simple) return;
            var sprite = image.overrideSprite;
            // A sprite with exactly 6 indices is already a two-triangle quad, so it is left as is.
            if (sprite == null || sprite.triangles.Length == 6) return;

            // 頂点座標リストを作成
            if (vh.currentVertCount != 4) return;
            var vertex = new UIVertex();
            // Vertices 0 and 2 are read as opposite corners of the rectangle, giving its minimum
            // and maximum x and y.
            vh.PopulateUIVertex(ref vertex, 0);
            var p0 = vertex.position;
            vh.PopulateUIVertex(ref vertex, 2);
            var p1 = vertex.position;

            var vertexCount = sprite.vertices.Length;
            var vertices = new List<UIVertex>(vertexCount);

            var spriteCenter = sprite.bounds.center;
            var spriteSize = new Vector2(1.0f / sprite.bounds.size.x, 1.0f / sprite.bounds.size.y);

            for (var i = 0; i < vertexCount; i++)
            {
                vertex = new UIVertex();
                // For bounds centred at 0 with size 2, a vertex at (1, -1) gives x = 1 and y = 0,
                // landing at the rectangle's bottom-right corner.
                var x = (sprite.vertices[i].x - spriteCenter.x) * spriteSize.x + 0.5f;  // 0.0f～1.0fの係数
                var y = (sprite.vertices[i].y - spriteCenter.y) * spriteSize.y + 0.5f;
                vertex.position = new Vector2(Mathf.Lerp(p0.x, p1.x, x), Mathf.Lerp(p0.y, p1.y, y));
                vertex.color = image.color;
                vertex.uv0 = sprite.uv[i];
                vertices.Add(vertex);
            }

            // 頂点番号リストを作成
            var indexCount = sprite.triangles.Length;
            var indices = new List<int>(indexCount);
            for (var i = 0; i < indexCount; i++)
            {
                indices.Add(sprite.triangles[i]);
            }

            vh.Clear();
            vh.AddUIVertexStream(vertices, indices);
        }
    }
}
