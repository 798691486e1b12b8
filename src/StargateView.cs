/*
 * Drives a stargate panel that shows a star count and hides itself through an unlock animation.
 * Show(true) fades the panel's CanvasGroup in over 0.25 s, while an animated Show(false) plays
 * UnlockStargateAnimation, whose final steps fade that group out. Present writes the count and
 * shows the counter only while stars are short. The unlock sequence restores its own visuals on
 * completion, and Show finishes any running tween first so that the restore still happens.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StargateView : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI label;
    public Image starUnlock;
    public CanvasGroup stargate;
    public RectTransform stargateImage;
    public RectTransform background;
    public RectTransform buttonImage;
    public CanvasGroup starCounterCG;
    public ParticleSystem sparklePS;

	/// <summary>
	/// Set at the start of Show, before any tween ends, so Visible reports the requested state
	/// rather than what is on screen.
	/// </summary>
	private bool visible;

    private CanvasGroup canvasGroup;
    private Tween fadeTween;

    public bool Visible { get { return visible; } }

    private void Awake()
    {
        // Show depends on this cached group, so it cannot run before Awake.
        canvasGroup = GetComponent<CanvasGroup>();
    }

	public Tween Show(bool visible, bool animated = true)
	{
		this.visible = visible;

        // Kill skips OnComplete by default, so the running tween is completed first to let the
        // unlock sequence run its reset.
        if (fadeTween != null && fadeTween.IsPlaying()) {
            fadeTween.Kill(true);
        }

        // When not animated, Show returns null, so callers must handle a null tween.
        if (animated) {
            if(visible)
                fadeTween = canvasGroup.DOFade(visible ? 1f : 0f, 0.25f);
            else
                fadeTween = UnlockStargateAnimation();
        } else
        {
            canvasGroup.alpha = visible ? 1f : 0f;
            fadeTween = null;
        }

        // These apply at once, so a panel being hidden stops taking input while the unlock
        // sequence is still playing.
        canvasGroup.interactable = visible;
        canvasGroup.blocksRaycasts = visible;

        return fadeTween;
    }

    public Sequence UnlockStargateAnimation()
    {
        // Starting at double scale lets the later scale to 1 shrink the star into place.
        starUnlock.transform.localScale = Vector3.one * 2f;
        var stargateI = stargateImage.GetComponent<Image>();
        var bgI = background.GetComponent<Image>();
        // Steps run back to back unless joined: 0.25, 0.25, 0.25, 0.1, 0.25, 0.5, 0.2, 0.7 and 0.5
        // seconds, about 3.0 s in total.
        return DOTween.Sequence()
            .Append(buttonImage.DOScale(0f, 0.25f))
            .Append(starUnlock.DOFade(1f, 0.1f))
            .Join(starUnlock.transform.DOScale(1f, 0.25f))
            .Join(starUnlock.transform.DORotate(Vector3.forward * 360f, 0.25f, RotateMode.FastBeyond360))
            .AppendCallback(() => { GameManager.Sound.Play(Sound.UI_UndefeatedMonsterClicked); })
            .Append(stargate.transform.DORotate(Vector3.forward * 15f, 0.25f, RotateMode.Fast))
            .AppendInterval(0.1f)
            .AppendCallback(() => { GameManager.Sound.Play(Sound.UI_UndefeatedMonsterClicked); })
            .Append(stargate.transform.DORotate(Vector3.forward * 30f, 0.25f, RotateMode.Fast))
            .Append(starCounterCG.DOFade(0f, 0.25f))
            .Join(background.DORotate(Vector3.forward * -360f, 0.5f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear))
            .Append(stargateI.DOFade(0f, 0.2f))
            .Join(bgI.DOFade(0f, 0.2f))
            .AppendCallback(() => { sparklePS.Play();
                GameManager.Sound.Play(Sound.UI_Tower_Unlock);
            })
            .Append(canvasGroup.DOFade(0f, 0.7f).SetEase(Ease.InQuad))
            .Join(starUnlock.transform.DORotate(Vector3.forward * -90f, 0.7f, RotateMode.LocalAxisAdd))
            .Join(starUnlock.transform.DOScale(2f, 0.7f))
            .AppendInterval(0.5f)
            .OnComplete(() => {
                // This resets everything the sequence changed except the panel alpha, which
                // Show(true) fades back to 1.
                buttonImage.localScale = Vector3.one;
                starUnlock.color = new Color(1,1,1,0);
                this.stargate.transform.localRotation = Quaternion.identity;
                this.background.transform.localRotation = Quaternion.identity;
                starCounterCG.alpha = 1f;
                starUnlock.transform.localScale = Vector3.one;
                bgI.color = Color.white;
                stargateI.color = Color.white;
            });
    }

	public void Present(int currentStars, int requiredStars)
	{
		label.text = $"{currentStars}/{requiredStars}";
        // For example, 3 of 5 stars shows "3/5" with the counter at alpha 1, while 5 of 5 hides
        // it.
        starCounterCG.alpha = currentStars < requiredStars ? 1: 0;
    }
}
