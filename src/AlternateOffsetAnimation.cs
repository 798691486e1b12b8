/*
 * Zigzag per-character text animation that offsets alternating characters in opposite directions,
 * then settles them back while blending their colour.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class AlternateOffsetAnimation : TextMeshProAnimation
{
	public float offset;

	public Color startColor;
	public Color endColor;

    public Vector3 offsetDirection;
    
	public override void Setup()
	{
	}

	public override void CharacterAnimation(int charIndex, int vertexIndex)
	{
		// LerpUnclamped(±offset, 0, t) gives the full offset at t = 0 and none at t = 1, so with
		// offset 4, character 1 starts at -4 × offsetDirection.
		FloatingLabel.SetCharPosition(vertexIndex, offsetDirection * Mathf.LerpUnclamped(charIndex % 2 == 0 ? offset : -offset, 0, t));
		FloatingLabel.SetCharColor(vertexIndex, Color.Lerp(startColor, endColor, t));
	}

    public override void FinishAnimation()
    {
    }
}
