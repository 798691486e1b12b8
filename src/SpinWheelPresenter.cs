/*
 * Shows the player's spin wheel as either a countdown while it is waiting or a pulsing ready state
 * with the spin label visible. PresentSpinWheel reads the wheel from the game manager and must run
 * before UpdateChestUI or Update can use it. While the wheel is waiting, Update adds up unscaled
 * time and refreshes the display about once per second.
 */
using DG.Tweening;
using Game.Model;
using TMPro;

using UnityEngine;

public class SpinWheelPresenter : MonoBehaviour {

    public TextMeshProUGUI UnlockingTimeLeftLabel;
    public LocalTextMeshUGUI readyInLabel;
    public GameObject spinLabel;

    private SpinWheel spinWheel;
    private bool _continuousUpdating;

    private float _cumulatedTime;
    private Sequence pulsate;

    void Update() {
        if (_continuousUpdating) {
            _cumulatedTime += Time.unscaledDeltaTime;
            if (_cumulatedTime > 1f) {
                // Subtracting the floored whole seconds keeps the fraction, so 1.3 s becomes 0.3 s
                // and ticks stay on whole seconds; a single 2.5 s frame still triggers only one
                // refresh.
                float addDelta = Mathf.Floor(_cumulatedTime);
                _cumulatedTime -= addDelta;
                UpdateChestUI();
            }
        }
    }

    public void PresentSpinWheel() {
        spinWheel = GameManager.Player.SpinWheel;

        _continuousUpdating = spinWheel.CurrentStatus == SpinWheel.Status.Waiting;
        UpdateChestUI();
    }

    public void UpdateChestUI() {
        bool isCurrentlyUnlocking = spinWheel.CurrentStatus == SpinWheel.Status.Waiting;
        
        SetSpinWheelState(spinWheel.CurrentStatus);

        if (UnlockingTimeLeftLabel && isCurrentlyUnlocking) {
            long seconds = spinWheel.SecondsTillOpening;
            string format = Utils.FormatCountdownTime(seconds);
            UnlockingTimeLeftLabel.text = format;
        }
        // Once the wheel leaves Waiting, the per-second refresh stops until PresentSpinWheel runs
        // again.
        _continuousUpdating = isCurrentlyUnlocking;
    }

    private void SetSpinWheelState(SpinWheel.Status status) {
        if(status == SpinWheel.Status.ReadyToSpin) {
            readyInLabel.Key = "ready_to";
            UnlockingTimeLeftLabel.text = string.Empty;
            spinLabel.SetActive(true);
            // The old pulse is killed and the scale reset, so repeated ready updates neither stack
            // pulses nor start from a mid-pulse scale.
            if (pulsate != null) {
                pulsate.Kill();
            }
            transform.localScale = Vector3.one;
            pulsate = AnimUtil.Pulsate(transform, 0.05f);
        }else {
            if (pulsate != null) {
                pulsate.Kill();
            }
            readyInLabel.Key = "ready_in";
            spinLabel.SetActive(false);
        }
    }    
}
