/*
 * Reparents a transparent, zero-scale text label at an anchored position, pops it in, holds it,
 * fades it out, then destroys its object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class CritLabel : MonoBehaviour
{
	public Text text;
	public RectTransform rect;

	public void PlayAnimationAt( Transform parent, Vector2 position )
	{
		var color = text.color;
		var source = ( RectTransform )transform;
		color.a = 0;
		text.color = color;
		source.SetParent( parent );
		source.localScale = Vector3.zero;
		source.anchoredPosition = position;

		// Runs about 1.55s: a 0.2s grow with fade-in, a 0.2s settle to scale 1, a 0.95s hold and a
		// 0.2s fade-out.
		DOTween.Sequence()
			.Append( source.DOScale( new Vector3( 1.5f, 1.5f, 1.5f ), 0.2f ) )
			.Join( text.DOFade( 1f, 0.2f ) )
			.Append( source.DOScale( new Vector3( 1f, 1f, 1f ), 0.2f ) )
			.AppendInterval( 0.95f )
			.Append( text.DOFade( 0f, 0.2f ) )
			.AppendCallback( () =>
			{
				Destroy( gameObject );
			} );
	}
}
