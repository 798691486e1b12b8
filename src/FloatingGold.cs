/*
 * Shows a "+amount" label and coin that scale up, rise and fade out, then deactivate and pass this
 * instance to onComplete.
 */
using System;
using System.Security.Cryptography;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class FloatingGold : MonoBehaviour
{
	public TextMeshPro plus;
	public SpriteRenderer coin;
	public ParticleSystem coinEmmiter;
	
	public void Animate( int amount, Vector2 position, float yScaler, Action<FloatingGold> onComplete  )
	{
		transform.position = position;
		transform.localScale = Vector3.zero;
		plus.text = string.Format( "+{0}", amount );
		transform.gameObject.SetActive(true);
		plus.color = Color.white;
		coin.color = Color.white;

		DOTween.Sequence()
			.Append( transform.DOScale( 1.25f, 0.2f ) )
			.AppendInterval( 0.55f )
			.Append( plus.DOFade( 0, 0.25f ) )
			.Join( coin.DOFade( 0, 0.25f ) )
			.OnComplete( () =>
			{
				transform.gameObject.SetActive( false );
				onComplete?.Invoke( this );
			});

		// The rise runs alongside the sequence for the same 1s: a random 1 to 2.5 units times
		// yScaler, e.g. 2 * 0.5 gives 1 unit up.
		transform.DOLocalMoveY( transform.localPosition.y + UnityEngine.Random.Range( 1f, 2.5f ) * yScaler, 1f );
	}
}
