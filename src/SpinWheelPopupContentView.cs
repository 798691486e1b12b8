/*
 * Runs a reward wheel popup whose spins are unlocked by rewarded ads. Present builds the wheel's
 * rewards from the config row for the player's last unlocked island. After that, one popup button
 * moves a shared state field forward by one value on each press: the first press plays an ad and
 * spins the wheel, the end of the spin moves to the win panel, the next press can play a second ad
 * to double the reward, and the last press dismisses the popup. The reward is chosen and granted
 * when the spin starts, and OnDisable reports it to analytics.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game.Events;
using Game.Model;
using Game.Settings;
using Game.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SpinWheelPopupContentView : MonoBehaviour
{
    /// <summary>
    /// The order of these values matters: the button handler and the end of the spin both move to
    /// the next value by adding one, and OnDisable compares with &gt;= DoubleWon.
    /// </summary>
    private enum SpinnerPanelState
    {
        PreSpin,
        Spin,
        Won,
        DoubleWon,
        Dismissed
    }

    public SpinWheelRewardPresenter[] rewardPresenters;

    [Header("Spin Panel Variables")]
    public GameObject spinnerPanel;

    public RectTransform spinnerHandle;
    public RectTransform spinnerHead;
    public RectTransform rewardsContainer;
    public ScaleEffect headSpinEffect;

    public AnimationCurve[] spinAnimationCurves;

    [Header("Winning Panel Variables")]
    public GameObject winningPanel;

    public Image ribbon;
    public Text headlineLabel;
    public Text doubleLabel;
    public SpinWheelRewardPresenter rewardPresenter1;
    public SpinWheelRewardPresenter rewardPresenter2;
    public Text plusLabel;
    public Text doubleTipLabel;
    public Transform winBackground;
    public ParticleSystem confettiPS;
    public ParticleSystem rewardEffect;
    public ParticleSystem lightEffect;

    public int spinCount = 10;
    public float spinTime = 5.0f;

    static UnityAction<bool> bph;

    private PopupView popup;
    private TitlePopupButton popupButton;
    private Button closeButton;
    /// <summary>
    /// This is the current step. SetState's parameter hides this field, so code inside SetState
    /// writes this.state when it has to skip ahead.
    /// </summary>
    private SpinnerPanelState state;
    private UnityAction dismiss;
    /// <summary>
    /// Stays null until Spin picks a reward, so OnDisable only reports popups where a spin actually
    /// happened.
    /// </summary>
    private Reward reward;
    private Reward[] rewards;
    private UnityAction onSpin;
    /// <summary>
    /// True from the start of the spin animation until the flashing that follows it finishes; OnGUI
    /// checks it to warn the player while the wheel turns.
    /// </summary>
    private bool spinning;

    /// <summary>
    /// Runs however the popup closes. The DoubleButton value is 1 once the state reached DoubleWon
    /// or Dismissed, including the case where Won skipped straight to DoubleWon because no double
    /// was possible.
    /// </summary>
    private void OnDisable()
    {
        if (reward != null)
        {
            var spinEvent = new SpinwheelEvent();
            spinEvent.Init();
            spinEvent.Type = (int)reward.reward.type;
            spinEvent.Amount = reward.amount;
            spinEvent.DoubleButton = state >= SpinnerPanelState.DoubleWon ? 1 : 0;

            GameManager.Get.TrackEvent("SpinWheelEvent", spinEvent, false);
            GameManager.Get.TrackGA("SpinWheel");
            GameManager.Get.TrackFlurry("SpinWheelEvent", new Dictionary<string, object> { { "Type", reward.reward.type.ToString() }, { "Amount", reward.amount.ToString() }, { "DoubleButton", (state >= SpinnerPanelState.DoubleWon) ? "true" : "false" } });
        }

        // Always runs, even when no spin happened, so the ad listener and the spin wheel flag on
        // the player are cleared on every exit.
        GameManager.AdManager.RemoveListener();
        GameManager.Player.IsInSpinWheel = false;
    }

    /// <summary>
    /// Expects rewardPresenters to have at least as many entries as the chosen config row, because
    /// each reward is shown through rewardPresenters[i].
    /// </summary>
    public void Present(PopupView popup, TitlePopupButton popupButton, Button closeButton, UnityAction onSpin, UnityAction dismiss)
    {
        this.popup = popup;
        this.onSpin = onSpin;
        this.dismiss = dismiss;
        this.popupButton = popupButton;
        this.closeButton = closeButton;

        SetState(SpinnerPanelState.PreSpin);

        // Each press moves the state forward by one and applies it. For example, PreSpin goes to
        // Spin, Won goes to DoubleWon, and DoubleWon goes to Dismissed.
        popupButton.button.onClick.AddListener(() => SetState(state = (SpinnerPanelState)((int)state + 1)));

        var level = 1;
        // Islands count from 1 and config rows from 0. Rows past the end are clamped: with 3 rows
        // and last unlocked island 5, the index is 4, which becomes 2.
        var island = GameManager.PlayerManager.LastUnlockedIsland() - 1;

        if (island >= Config.SpinWheelRewards.Length)
            island = Config.SpinWheelRewards.Length - 1;

        var rewardsCount = Config.SpinWheelRewards[island].Length;

        rewards = new Reward[rewardsCount];

        var player = GameManager.Player;

        for (var i = 0; i < rewardsCount; i++)
        {
            var rwd = new Reward(Config.SpinWheelRewards[island][i]);

            // A chest slot whose definition exists is replaced by a Cards reward that keeps the
            // slot's probability, and its amount becomes the common card range's "from" value.
            if (rwd.reward.type == SpinWheelReward.RewardType.Chest)
            {
                var definition = rwd.chestDefinition;

                if (definition != null)
                {
                    rwd = new Reward(new SpinWheelReward((int)SpinWheelReward.RewardType.Cards, 9000, rwd.reward.prob, true));
                    // Because level starts at 1 and is increased after the comparison, the first
                    // chest converted passes false and every later one passes true.
                    rwd.chestDefinition = rwd.chestDefinition.ThisIsTerrible(level++ > 1);
                    rwd.amount = rwd.chestDefinition.commonCards.from;
                }
            }

            if (rwd.reward.type == SpinWheelReward.RewardType.Energy)
            {
                // When no energy is waiting to refill, the energy slot becomes a Cards reward
                // using the common card range's "to" value.
                if (GameManager.PlayerManager.GetTimeTillNextEnergy() == 0)
                {
                    rwd = new Reward(new SpinWheelReward((int)SpinWheelReward.RewardType.Cards, 10000, rwd.reward.prob, true));
                    rwd.chestDefinition = rwd.chestDefinition.ThisIsTerrible(true);
                    rwd.amount = rwd.chestDefinition.commonCards.to;
                }
                else
                {
                    // Otherwise the amount is capped at the missing energy. For example, an amount
                    // of 5 with max 20 and current 17 gives 3.
                    var diff = player.MaxEnergyNew - player.CurrentEnergy;
                    rwd.amount = Mathf.Min(rwd.amount, diff);
                }
            }

            rewards[i] = rwd;

            rewardPresenters[i].PresentSpinWheelReward(rewards[i]);
        }

        // The button stays disabled, showing the loading text set in SetState, until the ad
        // request below succeeds.
        popupButton.button.interactable = false;
        
        GameManager.Get.TrackFlurry("SpinWheelOpened", new Dictionary<string, object> { { "HasAd", GameManager.AdManager.HasAd().ToString() } });

        var analyticsEvent = new SpinWheelOpenEvent();
        analyticsEvent.HasAd = GameManager.AdManager.HasAd() ? 1 : 0;
        GameManager.Get.TrackEvent("SpinWheelOpenEvent", analyticsEvent, true);

        SpinWheelAnimationActive();

        GameManager.AdManager.RequestAd(success =>
        {
            if (success)
            {
                popupButton.button.interactable = true;
                popupButton.titleLabel.text = "spin".LocalizedString();
            }
            else
            {
                // If no ad can be loaded, the wheel cannot be spun, so the popup closes and an
                // error message is shown.
                dismiss();
                GameManager.PopupManager.PresentMessagePopup("ad_request_error".LocalizedString(), "ad_request_error_d".LocalizedString(), _success => { });
            }
        });
    }

    private void SetState(SpinnerPanelState state)
    {
        // Dismissed closes the popup and leaves the panels as they are.
        if (state == SpinnerPanelState.Dismissed)
        {
            dismiss();
            return;
        }

        // PreSpin and Spin show the wheel; Won and DoubleWon show the winning panel.
        var spinnerState = state == SpinnerPanelState.PreSpin || state == SpinnerPanelState.Spin;

        spinnerPanel.SetActive(spinnerState);
        winningPanel.SetActive(!spinnerState);

        if (state == SpinnerPanelState.PreSpin)
        {
            spinnerHandle.gameObject.SetActive(false);
            popupButton.titleLabel.text = "loading".LocalizedString();
            headSpinEffect.Animate((int)ScaleEffect.SpinWheelAnimationType.GiftBig);
            GameManager.Sound.Play(Sound.UI_SpinWheel_Stop);
        }
        else if (state == SpinnerPanelState.Spin)
        {
            closeButton.gameObject.SetActive(false);
            popupButton.button.interactable = false;

            // The ad only plays when the network is reachable. With no connection, the popup goes
            // straight to the ad error, which dismisses it.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                GameManager.AdManager.PlayAd((success, clicked) =>
                {
                    if (success)
                    {
                        TrackVideoWatch(clicked);
                        spinnerHandle.gameObject.SetActive(true);
                        Spin();
                    }
                    else
                    {
                        ShowWatchAdError();
                    }
                });

                // This is set right after the ad is requested, not inside its callback, so tapping
                // outside can no longer close the popup during the ad or the spin.
                popup.DismissTappingOutside = false;
            }
            else
            {
                ShowWatchAdError();
            }
        }
        else if (state == SpinnerPanelState.Won)
        {
            closeButton.gameObject.SetActive(true);

            // The reward, headline and ribbon start hidden, and the sequence below reveals them
            // one after another with punch-scale effects.
            rewardPresenter1.gameObject.SetActive(false);

            doubleTipLabel.enabled = false;
            headlineLabel.enabled = false;
            ribbon.enabled = false;
            GameManager.Sound.Play(Sound.UI_SpinWheel_Win);

            var sequence = DOTween.Sequence()
                .AppendInterval(0.1f)
                .AppendCallback(() =>
                {
                    headlineLabel.enabled = true;
                    headlineLabel.GetComponent<ScaleEffect>().Animate((int)ScaleEffect.ImpactType.MultiplierShowUpBool);
                    ribbon.enabled = true;
                })
                .Append(ribbon.transform.DOPunchScale(Vector3.one * 0.5f, 0.3f))
                .AppendCallback(() =>
                {
                    rewardPresenter1.gameObject.SetActive(true);
                    rewardEffect.Play();
                    confettiPS.Play();
                    lightEffect.Play();
                })
                .Append(rewardPresenter1.transform.DOPunchScale(Vector3.one * 0.1f, 0.4f));

            // The "double" tip is only revealed at the end of the sequence when this reward can be
            // doubled.
            if (reward.reward.canDouble)
                sequence.AppendCallback(() => doubleTipLabel.enabled = true);

            rewardPresenter2.gameObject.SetActive(false);
            doubleLabel.enabled = false;
            plusLabel.enabled = false;
            rewardPresenter1.PresentSpinWheelReward(reward);

            // A reward that can be doubled needs a second ad. Until that ad loads, the button
            // stays disabled with the loading text, because it was disabled when the spin started.
            if (reward.reward.canDouble)
            {
                popupButton.titleLabel.text = "loading".LocalizedString();
                
                GameManager.AdManager.RequestAd(success =>
                {
                    if (success)
                    {
                        popupButton.button.interactable = true;
                        popupButton.titleLabel.text = "double".LocalizedString();
                    }
                    else
                    {
                        // If no ad is available, the state jumps to DoubleWon without playing
                        // anything, so the next press adds one, reaches Dismissed and closes the
                        // popup.
                        this.state = SpinnerPanelState.DoubleWon;
                        doubleTipLabel.enabled = false;
                        popupButton.titleLabel.text = "ok".LocalizedString();
                        popupButton.button.interactable = true;
                    }
                });
            }
            else
            {
                // Rewards that cannot be doubled skip the same way: the button reads "ok" and the
                // next press dismisses the popup.
                this.state = SpinnerPanelState.DoubleWon;
                doubleTipLabel.enabled = false;
                popupButton.titleLabel.text = "ok".LocalizedString();
                popupButton.button.interactable = true;
            }
        }
        else if (state == SpinnerPanelState.DoubleWon)
        {
            closeButton.gameObject.SetActive(false);
            popupButton.button.interactable = false;
            // The light effect is paused, rewound and cleared so that it can play again from the
            // start in the doubling animation.
            lightEffect.Pause();
            lightEffect.time = 0;
            lightEffect.Clear();

            GameManager.AdManager.PlayAd((success,clicked) =>
            {
                if (success)
                {
                    TrackVideoWatch(clicked);
                    // The extra reward is only granted after the second ad finishes successfully;
                    // if the ad fails, the error path dismisses the popup.
                    GameManager.PlayerManager.DoubleReward(reward);

                    doubleLabel.enabled = false;
                    ribbon.enabled = false;
                    doubleTipLabel.gameObject.SetActive(false);
                    headlineLabel.enabled = false;
                    popupButton.titleLabel.text = "ok".LocalizedString();
                    popupButton.button.interactable = true;
                    rewardPresenter2.PresentSpinWheelReward(reward);
                    // Moves the label's parent down by 43 units on every successful double.
                    doubleLabel.transform.parent.localPosition += Vector3.down * 43f;


                    DOTween.Sequence()
                        .AppendInterval(0.1f)
                        .AppendCallback(() =>
                        {
                            doubleLabel.enabled = true;
                            ribbon.enabled = true;
                        })
                        .Append(ribbon.transform.DOPunchScale(Vector3.one * 0.5f, 0.4f))
                        .AppendCallback(() =>
                        {
                            plusLabel.enabled = true;
                            doubleLabel.GetComponent<ScaleEffect>().Animate((int)ScaleEffect.ImpactType.MultiplierShowUpBool);
                        })
                        .Append(plusLabel.transform.DOPunchScale(Vector3.one * 0.5f, 0.2f))
                        .AppendCallback(() =>
                        {
                            GameManager.Sound.Play(Sound.UI_SpinWheel_Win_Double);
                            rewardPresenter2.gameObject.SetActive(true);
                            confettiPS.Play();
                            lightEffect.Emit(1);
                            lightEffect.Play();
                            rewardEffect.Play();
                            rewardEffect.Emit(30);
                        })
                        .Append(rewardPresenter2.transform.DOPunchScale(Vector3.one * 0.1f, 0.4f));
                }
                else
                {
                    ShowWatchAdError();
                }
            });
        }
    }

    /// <summary>
    /// While the wheel turns, any touch-up shows a floating "spinning" message instead of doing
    /// anything else.
    /// </summary>
    private void OnGUI()
    {
        if (!spinning)
            return;

        if (Utils.GetTouchUp())
            GameManager.FloatingLabelManager.ShowMessage("spinning_w".LocalizedString());
    }

    /// <summary>
    /// Dismisses the popup first and then shows the error message.
    /// </summary>
    private void ShowWatchAdError()
    {
        dismiss();
        GameManager.PopupManager.PresentMessagePopup("ad_error".LocalizedString(), "ad_error_d".LocalizedString(), success => { });
    }

    /// <summary>
    /// Picks the reward, grants it and calls onSpin before any animation runs, so the reward is
    /// kept even if the popup closes during the spin.
    /// </summary>
    private void Spin()
    {
        var index = 0;
        GameManager.Sound.Play(Sound.UI_SpinWheel_Start);
        // Rolls a uniform integer that is compared below against the running total of the reward
        // probabilities.
        var i = MersenneTwister.generate_uniformi(0, 100);

        Log.d("prob = %d", i);

        Log.d("rewards.length: %@", rewards.Length);

        // Finds the slot whose probability range holds the roll. For example, with probabilities
        // 30, 20 and 50 and a roll of 40, slot 0 covers 0 to 29 and slot 1 covers 30 to 49, so
        // index 1 is chosen.
        for (int j = 0, cumProb = 0, len = rewards.Length; j < len; j++)
        {
            if (i >= cumProb && i < cumProb + rewards[j].reward.prob)
            {
                break;
            }

            cumProb += rewards[j].reward.prob;
            index++;
        }

        // If the probabilities do not cover the roll, the loop runs to the end and index equals
        // the length, so the clamp picks the last reward.
        index = Mathf.Clamp(index, 0, rewards.Length - 1);

        Log.d("Spinwheel Reward Selected: " + index);

        reward = rewards[index];
        GameManager.Player.SpinWheel.StartUnlocking();
        GameManager.PlayerManager.GiveReward(reward);

        onSpin();

        // Slots are 60 degrees apart with a 30 degree offset, and spinCount adds whole turns. For
        // example, index 2 with 10 turns gives -120 + 30 - 3600 = -3690 degrees.
        var spin = Vector3.forward * (index * -60f + 30f - 360 * spinCount);

        spinning = true;

        var count = rewardsContainer.childCount;
        var delta = 0f;
        var scaleUp = Vector3.one * 1.2f;
        var material = spinnerHandle.GetComponent<Image>().material;
        var flashState = true;
        var shaderId = Shader.PropertyToID("_HSBCVec");
        // One of the assigned curves is picked at random, so the speed profile changes from spin
        // to spin while the stopping angle does not.
        var ease = spinAnimationCurves[Random.Range(0, spinAnimationCurves.Length)];

        // This is the reference angle for the tick sounds.
        var lastRotation = spinnerHandle.localRotation.eulerAngles.z;

        DOTween.Sequence()
            .Append(
                spinnerHandle.DORotate(spin, spinTime, RotateMode.FastBeyond360)
                    .SetEase(ease)
                    .OnUpdate(() =>
                    {
                        var rot = spinnerHandle.localRotation.eulerAngles.z;

                        // When the signed angle from the reference reaches 60 degrees, a tick
                        // sound plays and the reference moves by 60.
                        if (Mathf.DeltaAngle(lastRotation, rot) >= 60f)
                        {
                            GameManager.Sound.Play(Sound.Stat_Tick);
                            lastRotation -= 60f;
                        }

                        for (var child = 0; child < count; child++)
                        {
                            // Measures how far each child slot's angle is from the handle. The
                            // closest slot grows: a difference of 0 gives a scale of 1.2, a
                            // difference of 30 gives 1.1, and 59 or more gives 1.
                            delta = Mathf.Abs(Mathf.DeltaAngle(rot, child * -60f + 30f));

                            if (delta < 59)
                            {
                                rewardsContainer.GetChild(child).transform.localScale = Vector3.Lerp(scaleUp, Vector3.one, delta / 60f);
                            }
                            else
                            {
                                rewardsContainer.GetChild(child).transform.localScale = Vector3.one;
                            }
                        }
                    })
            )
            .AppendCallback(() =>
            {
                GameManager.Sound.Play(Sound.UI_SpinWheel_Stop);

                // After the wheel stops, the handle's shader vector switches between two colours 8
                // times, 0.15 s apart, which takes about 1.2 s.
                DOTween.Sequence()
                    .AppendInterval(0.15f)
                    .AppendCallback(() =>
                    {
                        material.SetVector(shaderId, flashState ? new Color(0, 1, 0.5f, 0.5f) : new Color(0, 0.5f, 0.5f, 0.5f));
                        flashState = !flashState;
                    })
                    .SetLoops(8)
                    .OnComplete(() =>
                    {
                        // When the flashing ends, the state moves from Spin to Won, which shows
                        // the winning panel, and spinning is cleared.
                        SetState(state = (SpinnerPanelState) ((int) state + 1));
                        spinning = false;
                    });
            });

        // The head is rotated separately, with the same angle, duration and ease, so it turns
        // together with the handle.
        spinnerHead.DORotate(spin, spinTime, RotateMode.FastBeyond360).SetEase(ease);
    }

    /// <summary>
    /// Pulses each reward from the last to the first, scaling it to 1.25 and back, and then runs
    /// the same pass again. Each presenter starts 0.1 s after the previous one, so with 6
    /// presenters the first pass starts at 0.2 to 0.7 s and the second at 0.8 to 1.3 s.
    /// </summary>
    private void SpinWheelAnimationActive()
    {
        if (rewardPresenters.Length == 0)
            return;

        var waitTime = 0.1f;
        var showScale = 1.25f;
       
        var delay = 0.2f;
        var scaleTime = 0.15f;

        for (int i = rewardPresenters.Length - 1; i >= 0; i--)
        {
            var transform = rewardPresenters[i].transform;

            DOTween.Sequence().AppendInterval(delay)
                   .Append(transform.DOScale(showScale, scaleTime))
                   .AppendInterval(0.05f)
                   .Append(transform.DOScale(1, scaleTime));

            delay += waitTime;
        }

        for (int i = rewardPresenters.Length - 1; i >= 0; i--)
        {
            var transform = rewardPresenters[i].transform;

            DOTween.Sequence().AppendInterval(delay)
                   .Append(transform.DOScale(showScale, scaleTime))
                   .AppendInterval(0.05f)
                   .Append(transform.DOScale(1, scaleTime));

            delay += waitTime;
        }
    }

    /// <summary>
    /// The Flurry result is always sent. The AF view, and the click when there is one, are only
    /// tracked when GameManager.AF is set.
    /// </summary>
    protected void TrackVideoWatch(bool adClicked)
    {
        GameManager.Get.TrackFlurry("VideoWatchResult", new Dictionary<string, object> { { "Result", adClicked ? "click" : "no_click" } });

        if (GameManager.AF != null)
        {
            GameManager.AF.TrackAdView();

            if (adClicked)
            {
                GameManager.AF.TrackAdClick();
            }
        }
    }
}
