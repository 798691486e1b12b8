using UnityEngine;

/// <summary>
/// Every character grows outward from its centre by up to scale while its colour goes from
/// startColor to endColor.
/// </summary>
public class ScaleOutLabelAnimation : TextMeshProAnimation
{
    public Color startColor;
    public Color endColor;
    public float scale = 0.25f;

    public override void Setup()
    {
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        FloatingLabel.ScaleChar(vertexIndex, FloatingLabel.GetCharCenter(vertexIndex), scale * t);
        FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(startColor, endColor, t));
    }

    public override void FinishAnimation()
    {
        SetTextColor(endColor);
    }
}
