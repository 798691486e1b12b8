/*
 * Drives one UI stone made of a background and two fill images, setting their colors, sprite and
 * fill amounts, and shows or hides it through its CanvasGroup alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressStone : MonoBehaviour 
{
	public CanvasGroup		_CanvasGroup;

	[Header("Stone Image References")]
	public Image			_Background;
	public Image			_ForegroundSelection;
	public Image			_ForegroundDone;

	[Header("Colors")]
	public Color			_TintColor = Color.white;
	public Color			_BackgroundTintColor = Color.white;

	void Awake()
	{
		_ForegroundSelection.color = _TintColor;
		_Background.color = _BackgroundTintColor;
		_Background.fillAmount = 0f;		
		_Background.color = _BackgroundTintColor;
	}

	private void SetProgress(Image image, float progress)
	{
		if (image == null)
			return;		

		// Only values above 1 are clamped here, so 1.4 becomes 1.
		if (progress > 1f) 
		{
			progress = 1f;
		}

		image.fillAmount = progress;
	}

	public void SetProgressDone(float progress)
	{
		SetProgress (_ForegroundDone, progress);		
	}

	public void SetProgressSelection(float progress)
	{
		SetProgress (_ForegroundSelection, progress);
	}

	public void SetSprite(Sprite sprite)
	{
		_Background.sprite = sprite;		
		_ForegroundDone.sprite = sprite;		
		_ForegroundSelection.sprite = sprite;	
		_ForegroundSelection.color = _TintColor;	
	}

	public void SetActive(bool active)
	{
		_CanvasGroup.alpha = active ? 1f : 0f;
	}

	public bool isActive()
	{
		// Exact comparison: only an alpha of exactly 1, as SetActive(true) sets, counts as active.
		return _CanvasGroup.alpha == 1f ? true : false;
	}
}
