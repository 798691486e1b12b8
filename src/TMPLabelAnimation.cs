/*
 * Drives per-character TextMeshPro animations for subclasses. Animate calls Setup, then Reload to
 * capture the rest vertex positions and colours, then tweens t from 0 to 1 with OutQuad easing.
 * Each tween step runs UpdateText, which hands every visible character to CharacterAnimation and
 * writes the edited arrays back to the mesh. Subclasses edit vertNew and colors through
 * SetCharPosition, ScaleChar and SetCharColor, each covering a character's four corner vertices.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public abstract class TMPLabelAnimation : MonoBehaviour
{
    [System.NonSerialized]
    public Vector3[] vertOrigin;
    [System.NonSerialized]
    public Vector3[] vertNew;
    [System.NonSerialized]
    public Color32[] colors;

    [Range(0, 1)] public float t = 0;

    public TMP_Text text = null;

    private Vector3[] stackedArray;

    public abstract void Setup();
    public abstract void CharacterAnimation(int charIndex, int vertexIndex);

    public Tween Animate(float time)
    {
        // Setup runs before Reload, so colour changes made in Setup are included in the captured
        // colours.
        Setup();

        Reload();

        return DOTween.To(() =>
        {
            return 0;
        }, (float dt) =>
        {
            t = dt;

            UpdateText();
        }, 1, time).SetEase(Ease.OutQuad);
    }

    public void Reload()
    {
        if (text == null)
            return;

        text.ForceMeshUpdate();
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        // Mesh.vertices returns a copy, so vertOrigin keeps the rest positions while vertNew is
        // rewritten each frame.
        vertOrigin = text.mesh.vertices;
        colors = text.mesh.colors32;
    }

    public void UpdateText()
    {
        if (vertOrigin == null || vertOrigin.Length == 0) {
            Debug.Log("Couldn't find any vertices");

            Reload();

            if (vertOrigin == null || vertOrigin.Length == 0)
                return;
        }

        // The array is reallocated only when the mesh's vertex count differs from its length.
        if (vertNew == null || vertNew.Length != text.mesh.vertexCount)
            vertNew = new Vector3[text.mesh.vertexCount];

        int characterCount = text.textInfo.characterCount;

        for (int charIndex = 0; charIndex < characterCount; charIndex++)
        {
            TMP_CharacterInfo charInfo = text.textInfo.characterInfo[charIndex];

            if (!charInfo.isVisible)
                continue;

            int vertIndex = charInfo.vertexIndex;

            CharacterAnimation(charIndex, vertIndex);
        }

        text.mesh.vertices = vertNew;
        text.mesh.colors32 = colors;

        text.UpdateGeometry(text.mesh, 0);
    }

    public void SetCharPosition(int vertexIndex, Vector3 offset, bool stackEffect = false)
    {
        // With stackEffect true, the offset builds on what this frame already wrote to vertNew, so
        // effects can stack. With false, it starts from the rest position.
        stackedArray = stackEffect ? vertNew : vertOrigin;

        vertNew[vertexIndex] = stackedArray[vertexIndex] + offset;
        vertNew[vertexIndex + 1] = stackedArray[vertexIndex + 1] + offset;
        vertNew[vertexIndex + 2] = stackedArray[vertexIndex + 2] + offset;
        vertNew[vertexIndex + 3] = stackedArray[vertexIndex + 3] + offset;
    }

    public Vector3 GetCharCenter(int vertexIndex)
    {
        return (vertOrigin[vertexIndex] + vertOrigin[vertexIndex + 1] + vertOrigin[vertexIndex + 2] + vertOrigin[vertexIndex + 3]) * 0.25f;
    }

    public void ScaleChar(int vertexIndex, Vector3 pivot, float scale, bool stackEffect = false)
    {
        stackedArray = stackEffect ? vertNew : vertOrigin;

        // vertexIndex serves as the loop cursor, and each of the four corners moves scale units
        // directly away from pivot.
        for (int tl = vertexIndex + 4; vertexIndex < tl; vertexIndex++)
            vertNew[vertexIndex] = stackedArray[vertexIndex] + (stackedArray[vertexIndex] - pivot).normalized * scale;
    }

    public void SetCharColor(int vertexIndex, Color color)
    {
        colors[vertexIndex] = color;
        colors[vertexIndex + 1] = color;
        colors[vertexIndex + 2] = color;
        colors[vertexIndex + 3] = color;
    }
}
