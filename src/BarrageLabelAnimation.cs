/*
 * Per-character drop-in text animation. Each character starts raised by baseHeight times
 * fallingCurve at its relative position and falls to rest, and characters raised higher land
 * later. Colour switches or blends from startColor to endColor as each character lands.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class BarrageLabelAnimation : TextMeshProAnimation
{
    public float baseHeight;

    public Color startColor;
    public Color endColor;

    public AnimationCurve fallingCurve;

    public bool colorLerp;

    public Ease ease;

    public float magnitud = 1f;
    public float colorMagnitud = 0.5f;

    public override void Setup()
    {
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        // This is the position along the string: with 5 characters, index 2 gives 2 / 4 = 0.5.
        float distancePct = charIndex / (FloatingLabel.text.text.Length - 1f);

        Vector3 charCenter = FloatingLabel.GetCharCenter(vertexIndex);

        float height = baseHeight * fallingCurve.Evaluate(distancePct);

        // With height 0.5 and magnitud 1, delayPct is 0.5. At t = 0 the eased value is 0, so the
        // full height applies. At t = 0.5 it reaches 1 and the character rests.
        float delayPct = height / magnitud;

        Vector3 targetOffset = charCenter;

        if (t <= delayPct)
        {
            targetOffset += Vector3.up * Mathf.LerpUnclamped(height, 0, DOVirtual.EasedValue(1, 0, (delayPct - t) / delayPct, ease));
        }

        Vector3 offset = targetOffset - charCenter;

        FloatingLabel.SetCharPosition(vertexIndex, offset);

        if (colorLerp)
        {
            // Color.Lerp clamps, so offset.y of 0 gives endColor, and offset.y at or above
            // colorMagnitud gives startColor.
            FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(endColor, startColor, offset.y / colorMagnitud));
        }
        else
        {
            FloatingLabel.SetCharColor(vertexIndex, offset == Vector3.zero ? endColor : startColor);
        }
    }

    public override void FinishAnimation()
    {
        FloatingLabel.text.color = endColor;
        FloatingLabel.text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }
}
