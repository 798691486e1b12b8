using UnityEngine;

/// <summary>
/// Every character jitters by a random offset whose size goes from startOffset to endOffset while
/// its colour goes from startColor to endColor.
/// </summary>
public class ShakingAnimation : TextMeshProAnimation
{
    public Color startColor;
    public Color endColor;
    public float startOffset;
    public float endOffset;

    public override void Setup()
    {
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        float offset = Mathf.Lerp(startOffset, endOffset, t);

        FloatingLabel.SetCharPosition(vertexIndex, new Vector3(Random.Range(-offset, offset), Random.Range(-offset, offset), 0));
        FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(startColor, endColor, t));
    }

    public override void FinishAnimation()
    {
        SetTextColor(endColor);
    }
}
