/*
 * Drives the visuals of a free pouch button from the player's free pouch status. Closed shows the
 * locked background, the locked overlay and a countdown, while Ready and any other status show the
 * unlocked background, the open label and a looping pulse. RefreshTimer pulls the current status
 * and, while closed, the remaining seconds; SetState redraws only when the status changes.
 */
using DG.Tweening;
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FreePouchPresenter : MonoBehaviour
{
    [Header("Sprite References")]
    public Sprite _LockedBackground;
    public Sprite _UnlockedBackground;

    [Header("UI References")]
    public Button _Button;
    public Image _BackgroundImage;
    public TextMeshProUGUI _OpenLabel;
    public CanvasGroup _LockedContainer;
    public TextMeshProUGUI _TimerLabel;

    Tween m_OpenAnimation;

    FreePouch.Status m_Status;

    public void Awake()
    {
        SetState(m_Status);
    }

    public void SetState(FreePouch.Status status)
    {
        // An unchanged status returns early, so the pulse is not restarted on every refresh.
        if (status == m_Status)
        {
            return;
        }

        switch (status)
        {
            case FreePouch.Status.Closed:
                _BackgroundImage.sprite = _LockedBackground;
                _LockedContainer.alpha = 1;
                _OpenLabel.enabled = false;
                break;
            // default is stacked with Ready, so any other status gets the unlocked look.
            default:
            case FreePouch.Status.Ready:
                _BackgroundImage.sprite = _UnlockedBackground;
                _LockedContainer.alpha = 0;
                _OpenLabel.enabled = true;
                break;
        }

        m_Status = status;

        if (m_OpenAnimation != null)
        {
            // Kill(true) completes the running pulse before removing it, so the scale ends at its
            // finished value before the new state begins.
            m_OpenAnimation.Kill(true);
        }

        if (status == FreePouch.Status.Ready)
        {
            // Loops forever as a 0.35 s punch of 1% scale followed by 0.75 s of rest, giving one
            // pulse every 1.1 s.
            m_OpenAnimation = DOTween.Sequence()
                .Append(transform.DOPunchScale(Vector3.one * 0.01f, 0.35f, 10, 1))
                .AppendInterval(0.75f)
                .SetLoops(-1);
        }
    }

    public void RefreshTimer()
    {
        // Inactive objects are skipped, so their status and label can lag behind until the next
        // refresh while active.
        if (!gameObject.activeSelf)
        {
            return;
        }

        SetState(GameManager.Player.FreePouch.CurrentStatus);

        switch (m_Status)
        {
            default:
                break;
            case FreePouch.Status.Closed:
                _TimerLabel.text = string.Format(Utils.FormatCountdownFullTime(GameManager.Player.FreePouch.SecondsTillOpening));
                break;
        }
    }
}
