/*
 * Shows a daily-login gift button in one of two layouts: openable (full scale, "now" label shown,
 * gift label raised, box rattling in a loop) or waiting (scaled to 0.75, countdown shown, gift
 * label lowered). Start applies the first layout at once, without tweens. UpdateState tweens
 * between the layouts, but only when the model's CanBeOpened differs from the cached canBeOpened
 * flag. Update refreshes the countdown once per unscaled second while waiting and calls
 * UpdateState when it reaches zero. The player manager's reward event also calls UpdateState.
 */
using DG.Tweening;
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyLoginPresenter : MonoBehaviour
{
    /// <summary>
    /// Uniform scale of the whole presenter while the gift cannot be opened yet.
    /// </summary>
    private const float scaleDownValue = 0.75f;
    
    public Button button;
    public RectTransform box;
    public CanvasGroup counter;
    public TextMeshProUGUI counterLabel;
    public TextMeshProUGUI nowLabel;
    public RectTransform dailyGiftLabel;

    private DailyLogin dailyLogin;
    private Tween rattleBoxTween;

    private Vector2 dailyGiftPositionUp = new Vector2(0, 4.1f);
    private Vector2 dailyGiftPositionDown = new Vector2(0, -16.7f);
    private bool canBeOpened;
    private int secondsTillOpening;
    private int currentSecond;

    private void Start()
    {
        dailyLogin = GameManager.Player.DailyLogin;

        // With no daily-login model the presenter hides itself, so Update never runs against a
        // null model.
        if (dailyLogin == null)
        {
            gameObject.SetActive(false);
            return;
        }

        button.onClick.AddListener(() => { GameManager.PopupManager.PresentDailyLoginPopup(); });

        if (dailyLogin.CanBeOpened)
        {
            transform.localScale = Vector3.one;
            counter.alpha = 0;
            nowLabel.alpha = 1;

            dailyGiftLabel.anchoredPosition = dailyGiftPositionUp;
            rattleBoxTween = AnimateRattleBox();
        }
        else
        {
            transform.localScale = Vector3.one * scaleDownValue;
            counter.alpha = 1;
            nowLabel.alpha = 0;
            
            dailyGiftLabel.anchoredPosition = dailyGiftPositionDown;
            if (rattleBoxTween != null)
                rattleBoxTween.Kill(true);
        }

        // UpdateState compares against this cached flag, so it has to match the layout just
        // applied.
        canBeOpened = dailyLogin.CanBeOpened;
    }

    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so a disabled presenter ignores reward
        // events.
        GameManager.PlayerManager.OnDailyLoginRewarded += OnDailyLoginRewarded;
    }

    private void OnDisable()
    {
        GameManager.PlayerManager.OnDailyLoginRewarded -= OnDailyLoginRewarded;
    }

    private void Update()
    {
        if (!canBeOpened)
        {
            // currentSecond holds the whole second seen on the previous frame, so the countdown
            // refreshes only when the truncated time changes, e.g. 12.9 to 13.0 gives 13 - 12 = 1.
            // Unscaled time keeps the countdown running when timeScale is changed.
            if((int)Time.unscaledTime - currentSecond != 0)
            {
                secondsTillOpening = dailyLogin.SecondsTillOpening;
                counterLabel.text = Utils.FormatCountdownFullTime(secondsTillOpening);
                // At zero the layout changes only if the model already reports CanBeOpened;
                // otherwise the next second retries.
                if (secondsTillOpening == 0)
                    UpdateState();
            }

            currentSecond = (int) Time.unscaledTime;
        }
    }

    /// <summary>
    /// Punch rotation of 10 on each axis over 1 second, then a 1 second pause, looped without end
    /// (-1), so the caller must Kill it.
    /// </summary>
    private Tween AnimateRattleBox()
    {
        var sequence = DOTween.Sequence();
        sequence.Append(box.DOPunchRotation(Vector3.one * 10, 1)).AppendInterval(1);

        sequence.SetLoops(-1);

        return sequence;
    }

    private void OnDailyLoginRewarded(Player arg0, DailyLogin.Reward reward)
    {
        UpdateState();
    }

    public void UpdateState()
    {
        // Returning when nothing changed keeps repeated calls from restarting tweens or stacking
        // rattle sequences.
        if (dailyLogin == null || canBeOpened == dailyLogin.CanBeOpened)
        {
            return;
        }

        float targetCanvasGroupAlpha, targetLabelAlpha;
        Vector3 targetScale;
        Vector2 targetAnchoredPosition;
        if (dailyLogin.CanBeOpened)
        {
            targetScale = Vector3.one;
            targetAnchoredPosition = dailyGiftPositionUp;
            targetCanvasGroupAlpha = 0;
            targetLabelAlpha = 1;
            rattleBoxTween = AnimateRattleBox();
        }
        else
        {
            targetScale = Vector3.one * scaleDownValue;
            targetCanvasGroupAlpha = 1;
            targetLabelAlpha = 0;
            targetAnchoredPosition = dailyGiftPositionDown;
            // Kill(true) completes the sequence before killing it, and the rotation is then reset
            // so the box is not left tilted.
            if (rattleBoxTween != null)
                rattleBoxTween.Kill(true);
            box.rotation = Quaternion.identity;
        }

        canBeOpened = dailyLogin.CanBeOpened;
        // Scale and position take 0.5 s, the countdown fade 0.25 s and the label fade 0.1 s.
        // OutBack overshoots the target position slightly before settling.
        transform.DOScale(targetScale, 0.5f);
        counter.DOFade(targetCanvasGroupAlpha, 0.25f);
        nowLabel.DOFade(targetLabelAlpha, 0.1f);
        dailyGiftLabel.DOAnchorPos(targetAnchoredPosition, 0.5f).SetEase(Ease.OutBack);
    }
}
