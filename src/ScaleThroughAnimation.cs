using UnityEngine;

/// <summary>
/// LabelScaleThroughAnimation for a FloatingLabel: a window of range characters on each side runs
/// through the text as t goes from 0 to 1, pushing its characters out by up to magnitud and
/// turning them from highlightColor to afterColor; characters ahead keep beforeColor.
/// </summary>
public class ScaleThroughAnimation : TextMeshProAnimation
{
    public Color beforeColor;
    public Color highlightColor;
    public Color afterColor;

    public float magnitud = 0.25f;
    public int range = 2;

    float length;

    public override void Setup()
    {
        length = FloatingLabel.text.text.Length + range * 2;
        FloatingLabel.text.color = beforeColor;
    }

    public override void CharacterAnimation(int charIndex, int vertexIndex)
    {
        float currentIndex = t * length;
        int index = charIndex + range;

        if (index <= currentIndex - range || index >= currentIndex + range)
        {
            FloatingLabel.ScaleChar(vertexIndex, FloatingLabel.GetCharCenter(vertexIndex), 0);
            FloatingLabel.SetCharColor(vertexIndex, index >= currentIndex + range ? beforeColor : afterColor);
        }
        else
        {
            float position = Mathf.Abs(currentIndex - index) / range;
            float colorPosition = (currentIndex - index + range) / (range * 2);

            FloatingLabel.ScaleChar(vertexIndex, FloatingLabel.GetCharCenter(vertexIndex), Mathf.Lerp(magnitud, 0, position));
            FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(highlightColor, afterColor, colorPosition));
        }
    }

    public override void FinishAnimation()
    {
        SetTextColor(afterColor);
    }
}
