/*
 * Shows the win-streak popup. Present highlights the bonus line for the current streak level,
 * fills the gauge, and shows the timer only during a streak. OnWinStreakEnd is subscribed to the
 * player manager's event from Awake until OnDestroy; it clears the highlight, empties the gauge
 * and fades the timer out.
 */
using DG.Tweening;
using UnityEngine;

public class WinStreakPopupContentView : MonoBehaviour
{
    public WinStreakBonusLinePresenter[] winStreaks;
    public WinStreakGaugePresenter gauge;
    public WinStreakTimerPresenter timer;

    private void Awake()
    {
        GameManager.PlayerManager.OnWinStreakStopped += OnWinStreakEnd;
    }
    private void OnDestroy()
    {
        GameManager.PlayerManager.OnWinStreakStopped -= OnWinStreakEnd;
    }

    public void Present()
    {
        bool hasWinstreak = GameManager.BoosterManager.HasWinStreak();
        int winStreakLevel = GameManager.BoosterManager.WinStreakLevel();
        int currentWinStreakIndex = winStreakLevel - 1;
        PresentLines(currentWinStreakIndex);

        if (gauge)
        {
            gauge.Present(winStreakLevel, true);
        }

        if (timer)
        {
            timer.CanvasGroup.alpha = hasWinstreak ? 1 : 0;
        }

        GameManager.Sound.Play(Sound.Popup_Open, true);
    }

    protected void PresentLines(int currentWinStreakIndex)
    {
        for (int i = 0; i < winStreaks.Length; ++i)
        {
            var line = winStreaks[i];
            if (line)
            {
                line.Present(i, i == currentWinStreakIndex);
            }
        }
    }

    protected void OnWinStreakEnd()
    {
        PresentLines(-1);

        if (gauge)
        {
            gauge.Present(0, true);
        }

        if (timer)
        {
            DOTween.Sequence()
                .Append(timer.CanvasGroup.DOFade(0, 0.5f))
            ;
        }
    }
}
