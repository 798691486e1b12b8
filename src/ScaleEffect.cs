/*
 * Legacy Text mesh effect that pushes each glyph's corners outward from the glyph centre. The push
 * is strongest at the glyph whose index equals delta and fades to nothing range glyphs away.
 * Animate tweens delta across the text so the bulge travels along it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;

[RequireComponent(typeof(Text))]
public class ScaleEffect : BaseMeshEffect
{
    public float delta = 0f;
    public float magnitud = 7;
    public int range = 2;
    public float time = 1;
    public enum ImpactType { MultiplierShowUpBool = 1 } // Each value is the loop count Animate is given.
    public enum SpinWheelAnimationType { GiftBig = 2 }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive()) {
            return;
        }

        var vertexList = new List<UIVertex>();
        vh.GetUIVertexStream(vertexList);

        ModifyVerticesWrapper(vertexList);

        vh.Clear();
        vh.AddUIVertexTriangleStream(vertexList);
    }

    public void ModifyVerticesWrapper(List<UIVertex> vertexList)
    {
        int step = 6;
        int index = 0;

        for (int i = 0, count = vertexList.Count; i < count; i += step)
        {
            // Glyph quads are read six stream vertices at a time. With delta 3.5 and range 2,
            // quads 2 to 5 pass this strict test, and quad 3 is pushed Lerp(7, 0, 0.25) = 5.25
            // units.
            if (index > delta - range && index < delta + range)
            {
                Vector3 center = Vector3.zero;

                for (int v = 0; v < step; v++)
                {
                    center += vertexList[i + v].position;
                }

                center /= step;

                for (int v = 0; v < step; v++)
                {
                    vertexList[i + v] = Scale(vertexList[i + v], center, Mathf.Lerp(magnitud, 0, Mathf.Abs(delta - index) / range));
                }
                index++;
            }
            else
            {
                index++;
            }
        }
    }

    public UIVertex Scale(UIVertex vertex, Vector3 center, float magnitud)
    {
        // Every corner moves the same distance along its direction from the centre, so the push
        // does not grow with glyph size.
        vertex.position = vertex.position + (vertex.position - center).normalized * magnitud;
        return vertex;

    }

    public void Animate(int loops = 1)
    {
        DOTween.Sequence()
        .AppendInterval(0.25f)
        .Append(DOTween.To(() => { return -range; }, (float x) =>
        {
            delta = x;
            OnDidApplyAnimationProperties();
        }, GetComponent<Text>().text.Length + range, time).SetLoops(loops));
    }
}
