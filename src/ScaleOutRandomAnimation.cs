using UnityEngine;

/// <summary>
/// The characters scatter, each toward its own random direction, and grow by up to scale; the
/// colour goes from startColor to endColor between t = colorStart and t = colorStart +
/// colorLength. The directions are drawn once and kept for later labels, unless resetRandom asks
/// for new ones at the next Setup.
/// </summary>
public class ScaleOutRandomAnimation : TextMeshProAnimation
{
    public Color startColor;
    public Color endColor;
    public float scale = 0.25f;
    public float colorStart;
    public float colorLength = 1f;
    public bool resetRandom;

    Vector3[] directions;

    public override void Setup()
    {
        int count = FloatingLabel.text.text.Length;
        if (!resetRandom && directions != null && directions.Length >= count)
        {
            return;
        }

        directions = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            directions[i] = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
        }
        resetRandom = false;
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        Vector3 direction = charIndex < directions.Length ? directions[charIndex] : Vector3.zero;

        FloatingLabel.SetCharPosition(vertexIndex, direction * t);
        FloatingLabel.ScaleChar(vertexIndex, FloatingLabel.GetCharCenter(vertexIndex) + direction * t, scale * t, true);
        FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(startColor, endColor, (t - colorStart) / colorLength));
    }

    public override void FinishAnimation()
    {
        SetTextColor(endColor);
    }
}
