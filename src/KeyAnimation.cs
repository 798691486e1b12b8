/*
 * Plays a key reveal on three sprite renderers: the backdrop fades to 0.75 alpha and back, the
 * key's backing spins and pops in and out, and the key pops in and then either shrinks away or
 * flies to a world position. Awake hides everything, and ResetAnimation restores that hidden state
 * by clearing the backdrop colour and zeroing both scales. An optional callback fires after a
 * fixed delay matched to the tweens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class KeyAnimation : MonoBehaviour
{
	public SpriteRenderer background;
	public SpriteRenderer keyBackground;
	public SpriteRenderer key;

	#region Unity Event Functions

	private void Awake()
	{
		ResetAnimation();
	}

	#endregion

	public void ResetAnimation()
	{
		var transformKeyBackground = keyBackground.gameObject.transform;
		var transformKey = key.gameObject.transform;

		background.color = Color.clear;
		transformKeyBackground.localScale = Vector3.zero;
		transformKey.localScale = Vector3.zero;
	}


    public void StartAnimation( UnityAction onComplete )
    {
        var transformKeyBackground = keyBackground.gameObject.transform;
        var transformKey = key.gameObject.transform;

		DOTween.Sequence()
	        .Append( background.DOFade( 0.75f, 0.3f ) )
	        .AppendInterval( 1f )
	        .Append( background.DOFade( 0f, 0.3f ) );

		// The spin loops without end (-1), adding 360 degrees every 10s, and belongs to no
		// sequence, so it keeps running after the pop-out.
		transformKeyBackground.DOLocalRotate( new Vector3( 0, 0, 360f ), 10, RotateMode.LocalAxisAdd ).SetEase( Ease.Linear ).SetLoops( -1 );

		DOTween.Sequence()
			.Append( transformKeyBackground.DOScale( 1.2f, 0.3f ).SetEase( Ease.InOutElastic ) )
			.AppendInterval( 1f )
			.Append( transformKeyBackground.DOScale( 0f, 0.3f ) );

		DOTween.Sequence()
			.Append( transformKey.DOScale( 1f, 0.3f ).SetEase( Ease.InOutElastic ) )
			.AppendInterval( 1f )
			.Append( transformKey.DOScale( 0f, 0.3f ) );

		if( onComplete == null )
			return;
			
		// The 1.6s delay equals the pop sequences' length: 0.3 + 1 + 0.3.
		DOTween.Sequence()
			.AppendInterval( 1.6f )
			.AppendCallback( () => { onComplete.Invoke();  } );
    }

	public void StartAnimationWithMovement( Vector3 pos, UnityAction onComplete )
	{
		var transformKeyBackground = keyBackground.gameObject.transform;
		var transformKey = key.gameObject.transform;

		DOTween.Sequence()
			.Append( background.DOFade( 0.75f, 0.3f ) )
			.AppendInterval( 1f )
			.Append( background.DOFade( 0f, 0.3f ) ).SetId( "keyAnimationCallback" );

		// Every tween in this method gets the id "keyAnimationCallback", so they can be targeted
		// together through DOTween's id-based calls.
		transformKeyBackground.DOLocalRotate( new Vector3( 0, 0, 360f ), 10, RotateMode.LocalAxisAdd ).SetEase( Ease.Linear ).SetLoops( -1 ).SetId( "keyAnimationCallback" );

		DOTween.Sequence()
			.Append( transformKeyBackground.DOScale( 1.2f, 0.3f ).SetEase( Ease.InOutElastic ) )
			.AppendInterval( 1f )
			.Append( transformKeyBackground.DOScale( 0f, 0.3f ) ).SetId( "keyAnimationCallback" );
		
		DOTween.Sequence()
			.Append( transformKey.DOScale( 1f, 0.3f ).SetEase( Ease.InOutElastic ) )
			.AppendInterval( 1f )
			.Append( transformKey.DOScale( 0.21f, 0.5f ) )
			.Join( transformKey.DOMove( pos, 0.5f, false ) ).SetId( "keyAnimationCallback" );

		if( onComplete == null )
			return;
			
		// The 1.8s delay equals the moving key sequence: 0.3 + 1 + 0.5.
		DOTween.Sequence()
			.AppendInterval( 1.8f )
			.AppendCallback( () => { onComplete.Invoke();  } ).SetId("keyAnimationCallback");
	}

}
