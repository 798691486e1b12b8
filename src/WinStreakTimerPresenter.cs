/*
 * Every frame, rewrites the label with the win-streak seconds remaining, formatted by
 * Utils.FormatCountdownFullTime, and exposes the CanvasGroup fetched from this object in Awake.
 */
using TMPro;
using UnityEngine;

public class WinStreakTimerPresenter : MonoBehaviour {
    [SerializeField] protected TextMeshProUGUI label;
    protected CanvasGroup canvasGroup;
    public CanvasGroup CanvasGroup { get { return canvasGroup; } }

    private void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Update() {
        UpdateLabel();
    }

    protected void UpdateLabel() {
        // With no label assigned, or one that has been destroyed, the method returns before
        // reading the booster state.
        if (!label) {
            return;
        }
        BoosterManager boosterManager = GameManager.BoosterManager;
        // Shows 0 when no streak is active, so the expiration is read only while a streak exists.
        int winStreakExpirationInSeconds = boosterManager.HasWinStreak() ? boosterManager.WinStreakExpirationInSeconds() : 0;
        label.text = Utils.FormatCountdownFullTime(winStreakExpirationInSeconds);
    }
}
