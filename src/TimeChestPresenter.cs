/*
 * Drives an Animator and labels for a time-locked chest in four looks: no chest, locked, unlocking
 * with a countdown, or ready to open. PresentTimeChest sets the icon, its size tier and the locked
 * duration once, then calls UpdateChestUi. UpdateChestUi maps the chest status to an animator
 * state and refreshes the countdown. While the chest is unlocking, Update reruns UpdateChestUi on
 * the cached chest about once a second, until the status becomes locked or ready.
 */
using DG.Tweening;
using Game.Model;

using UnityEngine;
using UnityEngine.UI;

public class TimeChestPresenter : MonoBehaviour {

  public Animator chestStateAnimator;

  public GameObject ChestContainer;
  public GameObject NoChestContainer;
  public Image ChestIcon;

  [Space(10)]
  public GameObject LockedContainer;
  public Text LockedTitleLabel;
  public Text LockedDurationLabel;

  [Space(10)]
  public GameObject UnlockingContainer;
  public Text UnlockingTimeLeftLabel;
  public Text GemUnlockCost;

  [Space(10)]
  public GameObject ReadyToOpenContainer;
  public Text ReadyToOpenTitleLabel;

  private TimeChest _displayedTimeChest;
  private bool _continuousUpdating;
  private float _cumulatedTime;

  private int stateParam   = Animator.StringToHash("State");
  private int changeParam  = Animator.StringToHash("Change");
  /// <summary>
  /// -1 matches no state that is ever set, so the first SetAnimationState call always reaches the
  /// animator.
  /// </summary>
  private int animationState = -1;

  private Vector3 woodSize = Vector3.one * 0.75f;
  private Vector3 silverSize = Vector3.one * 0.9f;
  private Vector3 goldSize = Vector3.one;

  void Awake() {
    _cumulatedTime = 0;

    if (LockedTitleLabel) {
      LockedTitleLabel.text = "locked".LocalizedString();
    }

    if (ReadyToOpenTitleLabel) {
      ReadyToOpenTitleLabel.text = "open".LocalizedString();
    }

    // Any animator assigned to this field is replaced by the Animator component on this object.
    chestStateAnimator = GetComponent<Animator>();
  }

  void Update() {
    if (_continuousUpdating) {
      _cumulatedTime += Time.unscaledDeltaTime;
      if (_cumulatedTime > 1) {
        // Only whole seconds are removed, so the remainder carries over; for example, 1.25 s
        // leaves 0.25 s.
        float addDelta = Mathf.Floor(_cumulatedTime);
        _cumulatedTime -= addDelta;
        UpdateChestUi(_displayedTimeChest);
      }
    }
  }


  public void PresentTimeChest(TimeChest timeChest) {
    // Updates stop before the null check, so a null chest leaves Update idle instead of passing
    // null to UpdateChestUi.
    _continuousUpdating = false;
    _displayedTimeChest = timeChest;

    if (timeChest == null) {
      // State 0 is kept for "no chest"; real statuses are shifted up by one in UpdateChestUi.
      SetAnimationState(0);
      return;
    }

    if (ChestIcon) {
      ChestIcon.sprite = timeChest.Definition.Icon;
      // The size tier comes from identifier thresholds: below FirstSilverChestID gives wood at
      // 0.75, below FirstGoldChestID gives silver at 0.9, and anything else gives gold at 1; the
      // scale goes on the icon's parent.
      if(timeChest.Definition.Identifier < Config.FirstSilverChestID) {
        ChestIcon.transform.parent.localScale = woodSize;
      }else if (timeChest.Definition.Identifier < Config.FirstGoldChestID) {
        ChestIcon.transform.parent.localScale = silverSize;
      }
      else {
        ChestIcon.transform.parent.localScale = goldSize;
      }
    }

    if (LockedDurationLabel) {
      LockedDurationLabel.text = Utils.FormatChestTime(timeChest.Definition.secondsToUnlock);
    }

    _continuousUpdating = timeChest.CurrentStatus == TimeChest.Status.Unlocking;
    UpdateChestUi(timeChest);

  }

  private void UpdateChestUi(TimeChest timeChest) {
    bool isCurrentlyLocked = timeChest.CurrentStatus == TimeChest.Status.Locked;
    bool isCurrentlyUnlocking = timeChest.CurrentStatus == TimeChest.Status.Unlocking;
    bool isCurrentlyReadyToOpen = timeChest.CurrentStatus == TimeChest.Status.ReadyToOpen;

    // The animator state is the status enum value plus one, so the enum order must match the
    // animator's states from 1 upward.
    SetAnimationState((int)timeChest.CurrentStatus + 1);

    if (UnlockingTimeLeftLabel && isCurrentlyUnlocking) {
      long seconds = timeChest.SecondsTillOpening;
      string format = Utils.FormatCountdownTime(seconds);
      UnlockingTimeLeftLabel.text = format;
    }
    // Only the unlocking status keeps the per-second refresh running.
    if (isCurrentlyLocked || isCurrentlyReadyToOpen) {
      _continuousUpdating = false;
    }
  }

  void SetAnimationState(int state) {
    // Skipping an unchanged state keeps the Change trigger from firing again on every countdown
    // tick.
    if (state == animationState) {
      return;
    }
    animationState = state;
    chestStateAnimator.SetInteger(stateParam, animationState);
    chestStateAnimator.SetTrigger(changeParam);
  }

  public void PlaySoundDropChest() {
    GameManager.Sound.Play(Sound.UI_Chest_Drop_Quiet);
  }

}
