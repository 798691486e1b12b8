/*
 * Exposes calls that fire chest animator triggers, play, stop or emit steam and blob particles,
 * and play the chest drop sound. Trigger ids are hashed once in Awake, so the trigger methods rely
 * on Awake having run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ChestAnimation : MonoBehaviour
{
	public ParticleSystem steamSystem;
	public ParticleSystem blobSystem;

	public Animator animator;
	public CanvasGroup canvasGroup;

	[Space(10)]
	public Image chestTop;
	public Image chestBottom;
	public Image chestClosed;
	public Image chestLight;

	private int appearParam;
	private int newCardParam;
	private int emptyParam;

	public void Appear()
	{
		animator.SetTrigger( appearParam );
	}

	public void LastCard()
	{
		animator.SetTrigger( newCardParam );
		// Both NewCard and Empty are set in the same call, so the animator has both triggers
		// pending at once.
		animator.SetTrigger( emptyParam );
	}

	public void NextCard()
	{
		animator.SetTrigger( newCardParam );
	}

	public void ShowParticles()
	{
		blobSystem.Play();
	}

	public void StopParticles()
	{
		blobSystem.Stop();
	}

	public void EmitSteam( int particles )
	{
		steamSystem.Emit( particles );
	}

	public void EmitParticles( int particles )
	{
		blobSystem.Emit( particles );
	}

	public void PlaySoundDropChest()
	{
		GameManager.Sound.Play( Sound.UI_Chest_Drop, true);
	}

	#region Unity Event Functions

	private void Awake()
	{
		appearParam = Animator.StringToHash( "Appear" );
		newCardParam = Animator.StringToHash( "NewCard" );
		emptyParam = Animator.StringToHash( "Empty" );
	}
		
	#endregion
}
