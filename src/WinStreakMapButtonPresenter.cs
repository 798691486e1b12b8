/*
 * A map button for the win streak that opens the win streak popup when clicked. It shows a timer
 * layout while a streak runs and a plain label otherwise. Present reads the level, visibility and
 * timer state from the booster manager. OnWinStreakEnd is subscribed to the player manager's
 * streak-stopped event in Awake and removed in OnDestroy; it animates from the timer look to the
 * plain look. While this object is active, Update calls the booster manager's win streak time
 * update every frame.
 */
using DG.Tweening;
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinStreakMapButtonPresenter : MonoBehaviour {

    [SerializeField]
    protected Button button;

    [SerializeField]
    protected CanvasGroup timer;

    [SerializeField]
    protected WinStreakLevelPresenter icon;

    [SerializeField]
    protected TextMeshProUGUI labelNoTimer;

    [SerializeField]
    protected TextMeshProUGUI labelWithTimer;

    /// <summary>
    /// At 1 the timer layout keeps normal size; Present applies this scale whenever a streak is
    /// active.
    /// </summary>
    protected float scaleDownValue = 1f;

    void Awake() {

        if (button) {
            button.onClick.AddListener(OnButtonClick);
        }
        GameManager.PlayerManager.OnWinStreakStopped += OnWinStreakEnd;
    }

    void Update() {
        GameManager.BoosterManager.UpdateTimeWinStreak();
    }

    void OnDestroy() {
        GameManager.PlayerManager.OnWinStreakStopped -= OnWinStreakEnd;
    }

    public void Present() {
        var boosterManager = GameManager.BoosterManager;
        int winStreakLevel = boosterManager.WinStreakLevel();
        bool active = boosterManager.IsWSMapButtonEnabledForLastGameLevel();
        bool withTimer = boosterManager.HasWinStreak();
        bool scaleDown = withTimer;

        // Deactivating the object also stops Update, so the streak time update runs only while the
        // button is shown.
        gameObject.SetActive(active);

        if (icon && active) {
            PresentIcon(winStreakLevel, withTimer);
        }

        if (labelNoTimer) {
            labelNoTimer.alpha = !scaleDown ? 1f : 0f;
        }

        if (labelWithTimer) {
            labelWithTimer.alpha = scaleDown ? 1f : 0f;
        }

        if (timer) {
            timer.alpha = scaleDown ? 1f : 0f;
        }

        transform.localScale = scaleDown ? Vector3.one * scaleDownValue : Vector3.one;
    }

    protected void OnButtonClick() {
        GameManager.PopupManager.PresentWinStreakPopup();
    }

    protected void OnWinStreakEnd() {

        // The event can arrive while the button is hidden; then nothing is animated.
        if (!gameObject || !gameObject.activeInHierarchy) {
            return;
        }

        // The full animation needs all four parts; otherwise the button is simply presented again
        // from the current state.
        if (timer && icon && labelNoTimer && labelWithTimer) {
            DOTween.Sequence().
                Append(timer.DOFade(0f, 0.25f)).
                Join(labelWithTimer.DOFade(0f, 0.25f)).
                Join(icon.transform.DOScale(0.5f, 0.25f).SetEase(Ease.OutCubic)).
                AppendCallback(() => {
                    // The icon is swapped while it is scaled down to half size, so the scale-up
                    // that follows covers the change.
                    PresentIcon(0, false);
                }).
                Append(labelNoTimer.DOFade(1f, 0.25f)).
                Join(icon.transform.DOScale(1f, 0.75f).SetEase(Ease.OutBack));
        }

        else { // animation fallback
            Present();
        }
    }

    protected void PresentIcon(int winStreakLevel, bool activeWinStreak) {
        if (!icon) {
            return;
        }

        // With no active streak, the icon shows the max-level sprite without a halo; during a
        // streak, it shows the current level with the halo on.
        int levelToShow = activeWinStreak ? winStreakLevel : Config.WinStreakMaxLevel; // max level by default
        icon.Present(
            levelToShow, // win streak level
            activeWinStreak // enable halo
            );
    }

}
