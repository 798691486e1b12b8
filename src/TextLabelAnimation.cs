using UnityEngine;

/// <summary>
/// Reveals the text one character after another: as t goes from 0 to 1 each character runs
/// through the color gradient in turn, so at t = 1 every character shows the gradient's end.
/// </summary>
public class TextLabelAnimation : TextMeshProAnimation
{
    public Gradient color = new Gradient();

    float length;

    public override void Setup()
    {
        length = Mathf.Max(1, FloatingLabel.text.text.Length);
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        FloatingLabel.SetCharPosition(vertexIndex, Vector3.zero);
        FloatingLabel.SetCharColor(vertexIndex, color.Evaluate(Mathf.Clamp01(t * length - charIndex)));
    }

    public override void FinishAnimation()
    {
        SetTextColor(color.Evaluate(1f));
    }
}
