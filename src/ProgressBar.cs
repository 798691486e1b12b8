/*
 * Drives a fill-image progress bar with optional percentage labels, and switches to an upgrade
 * state with a bouncing arrow once the fill reaches 1. Writes to Progress go through SetProgress,
 * which sets or tweens the fill and then calls SetReadyForUpgrade. That method records the upgrade
 * flag and starts or stops the arrow animation. When an upgrade sprite exists, it also empties the
 * fill and swaps the background. Awake records the arrow's rest position and scale so every bounce
 * restarts from there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DG.Tweening;

public class ProgressBar : MonoBehaviour 
{
	public Image backgroundProgressBar;
	public Image	progressBar;
	public Text		percentageLabel;
	public TextMeshProUGUI percentageLabel2;
	public Image	upgradeArrow;
	[Space(20.0f)]
	public Sprite	spriteEmpty;
	public Sprite	spriteUpgrade;

	private Sequence animSeq;
	private Vector3 initialArrowPosition;
	private Vector3 initialArrowScale;
	/// <summary>
	/// While true, it blocks animated fills and the tween's setter.
	/// </summary>
	private bool upgrade;



	public float		Progress
	{
		get
		{
			return progressBar.fillAmount;
		}
		set
		{
			SetProgress(value, false);
		}
	}

	/// <summary>
	/// True during the wait before the bounce as well as while the loop runs.
	/// </summary>
	public bool 		AnimationPlaying 	{ get { return animSeq != null; } }

	public void Awake ()
	{
		if(upgradeArrow)
		{
			RectTransform trans = upgradeArrow.transform as RectTransform;
			initialArrowPosition = trans.anchoredPosition;
			initialArrowScale = trans.localScale;
		}
	}

	public void SetProgress(float progress, bool animated = false)
	{
		// The clamped value feeds only the labels, rounded to a whole percent, so 0.456 shows as
		// 46.
		float prog = Mathf.Clamp(progress, 0, 1);

		if(upgradeArrow)
		{
			upgradeArrow.gameObject.SetActive(false);
		}
		backgroundProgressBar.sprite = spriteEmpty;

		if(progressBar)
		{
			if(animated && !upgrade)
			{
				// The setter ignores updates once upgrade turns true. On completion, the upgrade
				// state is worked out again from the final fill.
				DOTween.To(() => progressBar.fillAmount, x => { if(!upgrade) progressBar.fillAmount = x; }, progress, 0.15f).OnComplete(() => 
					{
						if(upgrade || (progressBar.fillAmount >= 1))
							SetReadyForUpgrade(true);
						else
							SetReadyForUpgrade(false);
					});
			}
			else 
			{
				progressBar.fillAmount = progress;
				if(progress >= 1)
					SetReadyForUpgrade(true);
				else
					SetReadyForUpgrade(false);
			}
		}

		if(percentageLabel)
		{
			percentageLabel.text = prog.ToString("P0");
		}
		if(percentageLabel2)
		{
			percentageLabel2.text = prog.ToString("P0");
		}
	}

	private void SetReadyForUpgrade(bool upgrade)
	{
		this.upgrade = upgrade;

		if(upgradeArrow)
		{
			upgradeArrow.gameObject.SetActive(upgrade);
			if(upgrade)
				PlayUpgradeAvailableAnimation();
			else
				StopAnimation();
		}

		if(spriteUpgrade != null)
		{
			if(upgrade)
			{
				// When an upgrade sprite exists, the full bar is emptied and only the background
				// shows readiness.
				progressBar.fillAmount = 0.0f;
			}
			backgroundProgressBar.sprite = upgrade ? spriteUpgrade : spriteEmpty;
		}
	}

	private void PlayUpgradeAvailableAnimation()
	{
		// Returns early while a wait or loop exists, so repeated ready calls don't stack bounces.
		if(animSeq != null)
			return;

		Vector3 pos;
		float ppu = 1.0f;
		RectTransform trans = upgradeArrow.transform as RectTransform;

		trans.anchoredPosition = initialArrowPosition;
		trans.localScale = initialArrowScale;

		// Bounce heights scale with the arrow width in units of 25. Example: width 50 gives ppu 2,
		// a dip of 3 and a rise of 7 above the rest height.
		ppu = trans.rect.width / 25.0f;

		pos = trans.anchoredPosition;

		float pos0 = pos.y - 1.5f * ppu,
			  pos1 = pos.y + 3.5f * ppu,
			  pos2 = pos.y;

		// Make sync through all arrows
		float delay = 1.0f - (Time.time - Mathf.Floor(Time.time));

		// Waits until the next whole second of game time so every arrow on screen bounces in
		// phase; animSeq holds this wait so it can be stopped before the loop starts.
		animSeq = DOTween.Sequence()
			.AppendInterval(delay)
			.OnComplete(() => 
					animSeq = DOTween.Sequence()
							.Append(trans.DOScale(new Vector3(1.05f, 0.95f, 1.0f), 0.10f))
							.Join(trans.DOAnchorPosY(pos0, 0.10f))
							.Append(trans.DOAnchorPosY(pos1, 0.25f))
							.Join(
									DOTween.Sequence()
										.Append(trans.DOScale(new Vector3(0.95f, 1.05f, 1.0f), 0.05f))
										.Append(trans.DOScale(new Vector3(0.85f, 1.15f, 1.0f), 0.20f))
								)
							.Append(trans.DOAnchorPosY(pos2, 0.30f))
							.Join(trans.DOScale(Vector3.one, 0.15f))
							.AppendInterval(0.35f)
							.SetLoops(-1)
					);
	}

	private void StopAnimation()
	{
		if(animSeq != null)
		{
			animSeq.Kill();
		}

		// The field is cleared even when nothing ran, so AnimationPlaying reports false and a
		// later ready state can start a fresh bounce.
		animSeq = null;
	}
}
