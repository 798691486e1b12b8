/*
 * Mesh effect for a single-quad UI graphic that widens the quad's uv0 range by offset on every
 * side, so the same rectangle samples a larger area of the texture. For example, offset 0.1 on UVs
 * 0..1 samples -0.1..1.1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExpandImage: BaseMeshEffect
{
    public float offset;

    private Vector2 bottomLeftUV;
    private Vector2 topLeftUV;
    private Vector2 topRightUV;
    private Vector2 bottomRightUV;

    public override void ModifyMesh (VertexHelper vh)
    {
        if (!IsActive()) {
            return;
        }

        List<UIVertex> vertexList = new List<UIVertex>();

        vh.GetUIVertexStream(vertexList);

        // Only a plain quad (two triangles, six stream vertices) is changed; a mesh with any other
        // count is left as generated.
        if (vertexList.Count != 6)
            return;

        bottomLeftUV = new Vector2(-offset, -offset);
        topLeftUV = new Vector2(-offset, offset);
        topRightUV = new Vector2(offset, offset);
        bottomRightUV = new Vector2(offset, -offset);

        vertexList[0] = SetVertex(vertexList[0], bottomLeftUV);
        vertexList[1] = SetVertex(vertexList[1], topLeftUV);
        vertexList[2] = SetVertex (vertexList[2], topRightUV);
        vertexList [3] = SetVertex (vertexList[3], topRightUV);
        vertexList [4] = SetVertex (vertexList[4], bottomRightUV);
        vertexList [5] = SetVertex (vertexList[5], bottomLeftUV);

        vh.Clear();
        vh.AddUIVertexTriangleStream(vertexList);
    }

    private UIVertex SetVertex(UIVertex v, Vector2 offset)
    {
        v.uv0 += offset;
        return v;
    }
}
