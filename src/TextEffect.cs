/*
 * Shifts every visible character of a TextMeshProUGUI up or down by a sine of t plus the
 * character's index, then pushes the mesh to the CanvasRenderer. It runs when an inspector value
 * changes (OnValidate) and when the A key is released.
 */
using UnityEngine;
using DG.Tweening;
using System;
using DG.Tweening.Core;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextEffect : MonoBehaviour
{
    [Range(0, 1)] public float t;

    private TextMeshProUGUI textLabel;
    public TextMeshProUGUI TextLabel
    {
        get
        {
            if (textLabel == null)
            {
                textLabel = GetComponent<TextMeshProUGUI>();
                // Forcing a mesh update on first access fills in the mesh and textInfo that
                // UpdateEffect reads.
                textLabel.ForceMeshUpdate();
            }

            return textLabel;
        }
    }

    private CanvasRenderer canvasRenderer;
    public CanvasRenderer CanvasRenderer
    {
        get
        {
            if (canvasRenderer == null)
            {
                canvasRenderer = GetComponent<CanvasRenderer>();
            }

            return canvasRenderer;
        }
    }

    private Vector3[] vertices;

    public float magnitude = 10;

    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.A))
        {
            UpdateEffect(t);
        }
    }

    public void UpdateEffect(float t)
    {
        if (TextLabel.mesh == null)
            return;

        vertices = TextLabel.mesh.vertices;

        IterateChars((int i, int v) =>
        {
            // Rad2Deg multiplies the sine by about 57. With magnitude 10 and t = 0, character 0
            // stays in place and character 1 rises by sin(1) × 57.3 × 10 ≈ 482 units.
            Vector3 pos = Vector3.up * (Mathf.Rad2Deg * Mathf.Sin(Mathf.PI * t + i)) * magnitude;
            vertices[v] += pos;
            vertices[v + 1] += pos;
            vertices[v + 2] += pos;
            vertices[v + 3] += pos;
        });

        TextLabel.SetVertices(vertices);
        TextLabel.SetVerticesDirty();

        CanvasRenderer.SetMesh(TextLabel.mesh);
    }

    private void IterateChars(Action<int, int> charSelected)
    {
        // Walks every entry of the characterInfo array and passes each visible one, with its first
        // vertex index, to the callback.
        for (int i = 0, lenght = TextLabel.textInfo.characterInfo.Length; i < lenght; i++)
        {
            TMP_CharacterInfo _charInfo = TextLabel.textInfo.characterInfo[i];

            if (!_charInfo.isVisible) continue;

            int v = _charInfo.vertexIndex;

            charSelected(i, v);
        }
    }

    public void OnValidate()
    {
        UpdateEffect(t);
    }
}
