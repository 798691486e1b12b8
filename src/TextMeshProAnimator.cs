/*
 * Animates a TextMeshPro mesh per character. It snapshots the original vertex positions and
 * colors, then hands each visible character's index and first vertex index to a
 * TextMeshProAnimation. The helper methods read vertOrigin and write vertNew and colors, each
 * touching the four vertices of one character quad. UpdateText allocates vertNew before the
 * animation runs.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class TextMeshProAnimator : MonoBehaviour
{
    public bool reload;
    TextMeshPro text;
    [System.NonSerialized, HideInInspector]
    public Vector3[] vertOrigin;
    [System.NonSerialized, HideInInspector]
    public Vector3[] vertNew;
    [System.NonSerialized, HideInInspector]
    public Color32[] colors;

    public TextMeshPro Text
    {
        get
        {
            // The first access snapshots the untouched vertices and colors. Offsets are then
            // applied to this original layout rather than accumulating.
            if (text == null)
            {
                text = GetComponent<TextMeshPro>();
                text.ForceMeshUpdate();
                vertOrigin = text.mesh.vertices;
                colors = text.mesh.colors32;
            }

            return text;
        }
    }

    /// <summary>
    /// Re-snapshots the base mesh. This is needed when the text changes, because vertOrigin would
    /// otherwise still describe the old glyph layout.
    /// </summary>
    public void Reload()
    {
        Text.ForceMeshUpdate();
        vertOrigin = Text.mesh.vertices;
        colors = Text.mesh.colors32;
    }

    //Update the text effect.
    public void UpdateText(TextMeshProAnimation animation)
    {
        Text.ForceMeshUpdate();
        Text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        // If the text had no glyphs when first read, the cache is refilled here. If there are
        // still no vertices, the method returns and nothing is animated.
        if (vertOrigin == null || vertOrigin.Length == 0)
        {
            if (Text.mesh.vertices.Length == 0)
                return;

            vertOrigin = Text.mesh.vertices;
            colors = Text.mesh.colors32;
        }

        // vertNew is reallocated only when the vertex count changes. Entries not written this call
        // keep their earlier values, or zero in a fresh array.
        if (vertNew == null || vertNew.Length != Text.mesh.vertexCount)
            vertNew = new Vector3[Text.mesh.vertexCount];

        int length = Text.textInfo.characterCount;

        for (int i = 0; i < length; i++)
        {
            TMP_CharacterInfo info = Text.textInfo.characterInfo[i];
            if (!info.isVisible)
                continue;

            int vertexIndex = info.vertexIndex;

            animation.CharacterAnimation(i, vertexIndex);
        }

        Text.mesh.vertices = vertNew;
        Text.mesh.colors32 = colors;
    }

    public void SetCharPosition(int vertexIndex, Vector3 offset)
    {
        vertNew[vertexIndex + 0] = vertOrigin[vertexIndex + 0] + offset;
        vertNew[vertexIndex + 1] = vertOrigin[vertexIndex + 1] + offset;
        vertNew[vertexIndex + 2] = vertOrigin[vertexIndex + 2] + offset;
        vertNew[vertexIndex + 3] = vertOrigin[vertexIndex + 3] + offset;
    }

    public Vector3 GetCharCenter(int vertexIndex)
    {
        // The center is the average of the four corners. For example, corners (0,0), (2,0), (2,2)
        // and (0,2) give a center of (1,1).
        return (vertOrigin[vertexIndex + 0] + vertOrigin[vertexIndex + 1] + vertOrigin[vertexIndex + 2] + vertOrigin[vertexIndex + 3]) / 4f;
    }

    public void ScaleChar(int vertexIndex, Vector3 pivot, float scale)
    {
        // Each corner moves a fixed distance, scale, away from pivot, so scale is an offset and
        // not a multiplier. For example, corner (2,0,0) with pivot (1,0,0) and scale 0.5 moves to
        // (2.5,0,0).
        for (int m = vertexIndex + 4; vertexIndex < m; ++vertexIndex)
        {
            vertNew[vertexIndex] = vertOrigin[vertexIndex] + (vertOrigin[vertexIndex] - pivot).normalized * scale;
        }
    }

    public void SetCharColor(int vertexIndex, Color color)
    {
        // This writes into the cached array that UpdateText assigns back to the mesh, so the color
        // persists across calls until it is set again.
        colors[vertexIndex + 0] = color;
        colors[vertexIndex + 1] = color;
        colors[vertexIndex + 2] = color;
        colors[vertexIndex + 3] = color;
    }
}
