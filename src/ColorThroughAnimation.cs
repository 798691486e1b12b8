using UnityEngine;

/// <summary>
/// A highlight runs through the text as t goes from 0 to 1: characters within range of it take
/// color, strongest at its centre, and all others keep baseColor.
/// </summary>
public class ColorThroughAnimation : TextMeshProAnimation
{
    public Color color;
    public Color baseColor;
    public int range = 2;

    float length;

    public override void Setup()
    {
        // Padded by range on both sides, so the highlight starts before the first character and
        // ends past the last.
        length = FloatingLabel.text.text.Length + range * 2;
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        float distance = Mathf.Abs(t * length - (charIndex + range));

        FloatingLabel.SetCharPosition(vertexIndex, Vector3.zero);
        FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(color, baseColor, distance / range));
    }

    public override void FinishAnimation()
    {
        SetTextColor(baseColor);
    }
}
