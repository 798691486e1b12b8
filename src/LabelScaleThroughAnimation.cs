/*
 * Sweeps a window 2 × range characters wide across the text as t goes from 0 to 1. Characters
 * ahead of it keep beforeColor and characters behind it get afterColor. Characters inside swell up
 * to magnitud at the centre and blend from highlightColor toward afterColor.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class LabelScaleThroughAnimation : TMPLabelAnimation
{
    public Color beforeColor;
    public Color highlightColor;
    public Color afterColor;

    float length;

    public float magnitud = 0.25f;
    public int range = 2;

    public override void Setup()
    {
        // Padding by range at both ends keeps the window wholly before the first character at t =
        // 0 and past the last at t = 1. For example, 10 characters with range 2 give 14.
        length = text.text.Length + range * 2;

        text.color = beforeColor;
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        float currentIndex = t * length;

        int index = charIndex + range;

        if (index <= currentIndex - range || index >= currentIndex + range)
        {
            ScaleChar(vertexIndex, GetCharCenter(vertexIndex), 0, false);

            if (index >= currentIndex + range)
                SetCharColor(vertexIndex, beforeColor);
            else
                SetCharColor(vertexIndex, afterColor);
        }
        else
        {
            float position = Mathf.Abs(currentIndex - index) / range;
            float colorPosition = (currentIndex - index + range) / (range * 2);

            ScaleChar(vertexIndex, GetCharCenter(vertexIndex), Mathf.Lerp(magnitud, 0, position), false);

            SetCharColor(vertexIndex, Color.Lerp(highlightColor, afterColor, colorPosition));
        }
    }

    public void FinishAnimation()
    {
        text.color = afterColor;

        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }
}
