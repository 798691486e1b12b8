/*
 * Runs the daily login gift popup. Present places the rewards on screen, keeping already-opened
 * ones in their recorded slots and shuffling the rest, then builds one viewer per reward and
 * lights the collected teeth. A tap on a closed box, when a gift can be opened, swaps the display
 * order so that box shows the next reward, plays the break animation (and a tooth flight if the
 * reward has teeth), and only then opens the gift in the model. Input is switched off during that
 * animation through the supplied enabler. Update refreshes the countdown labels about once per
 * second of unscaled time.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Game.Model;
using UnityEngine.Events;
using Random = UnityEngine.Random;


public class DailyLoginPopupContentView : MonoBehaviour
{
    #region Public Variables

    public GameObject dailyRewardPrefab;
    public TextMeshProUGUI timeLeftLabel;
    public Transform rewardContainer;
    public ParticleSystem breakBoxPS;
    public TextMeshProUGUI deadlineLabel;

    [Header("Special Prize Variables")]
    public CanvasGroup heroCanvasGroup;
    public Image heroImage;
    public CanvasGroup chestCanvasGroup;
    public Image chestImage;
    public TextMeshProUGUI specialPrizeLabel;

    public Image[] teethImages;

    #endregion

    #region Private Variables

    /// <summary>
    /// Set by Present and read by every other method.
    /// </summary>
    private DailyLogin dailyLogin;
	private DailyRewardViewer[] rewards;
	/// <summary>
	/// For each display position, the reward index shown there; -1 until filled.
	/// </summary>
	private List<sbyte> indexOrder;
	/// <summary>
	/// Set after the first collection in this popup, so later taps cannot collect again.
	/// </summary>
	private bool peeked;

    private UnityAction dismiss;
	private UnityAction<bool> inputEnabler;

	/// <summary>
	/// Unscaled seconds gathered since the last label refresh.
	/// </summary>
	private float cumulatedTime; // Optimisation for real-time timers

    #endregion

    #region Public Methods

	public void Present(UnityAction<bool> inputEnabler, UnityAction dismiss)
	{
		this.inputEnabler = inputEnabler;
		this.dismiss = dismiss;

		dailyLogin = GameManager.Player.DailyLogin;
		if(dailyLogin == null)
		{
			return;
		}
        GameManager.Get.TrackFabric("DailGiftPopup", null);
        GameManager.Get.TrackGA("DailyGiftPopup");

        timeLeftLabel.text = string.Empty;

        if (GameManager.PlayerManager.HasHero(Config.DailyLoginHeroID))
        {
            heroCanvasGroup.alpha = 0f;
            chestCanvasGroup.alpha = 1f;

            ChestDefinition chestDef = GameManager.Get.ChestWithID(Config.DailyLoginSpecialChestID);
            chestImage.sprite = chestDef.Icon;
            specialPrizeLabel.text = string.Format("dragon_teeth_collect_chest".LocalizedString(), Config.DailyDragonTeeth, chestDef.name);
        }
        else
        {
            heroCanvasGroup.alpha = 1f;
            chestCanvasGroup.alpha = 0f;

            specialPrizeLabel.text = string.Format("dragon_teeth_collect_hero".LocalizedString(), Config.DailyDragonTeeth);
        }

        // Reward Item Order

        indexOrder = new List<sbyte>() { -1, -1, -1, -1, -1, -1 };
		// Reward indices not yet placed. The fixed pass removes indices already taken, so the
		// shuffle pass draws each remaining index once. With slots {2,-1,-1,-1,-1,-1}, index 2
		// goes to position 0 and {0,1,3,4,5} are shuffled into the rest.
		List<sbyte> opened = new List<sbyte>() { 0, 1, 2, 3, 4, 5 };
		int length = dailyLogin.Rewards.Length;
		sbyte nextIndex = dailyLogin.GetNextIndex();
		rewards = new DailyRewardViewer[length];

		// Rewards that are fixed
		for(int i=0; i<length; i++)
		{
			// A slot value above -1 is a reward already opened into that position.
			if(dailyLogin.Slots[i] > -1)
			{
                indexOrder[i] = dailyLogin.Slots[i];
                opened.Remove(dailyLogin.Slots[i]);
			}
		}

		// Rewards that shuffle
		for(int i=0; i<length; i++)
		{
			if(dailyLogin.Slots[i] == -1)
			{
				// The int overload of Random.Range excludes the upper bound, so the result is a
				// valid index into opened.
				int index = UnityEngine.Random.Range(0, opened.Count);
				indexOrder[i] = opened[index];
				opened.RemoveAt(index);
			}
		}
		
        for(int i=0; i<length; i++)
		{								
			// Copied per iteration because the lambda would otherwise capture the shared loop
			// variable.
			int reserve = i;
			int orderIndex = indexOrder[i];
			GameObject element = Instantiate(dailyRewardPrefab, rewardContainer);
			element.transform.localScale = Vector3.one;
			rewards[i] = element.GetComponent<DailyRewardViewer>();
			// Rewards whose index is below the next index are presented as already opened.
			rewards[i].Present(dailyLogin.Rewards[orderIndex], nextIndex > orderIndex);
			rewards[i].button.onClick.AddListener(() => OnRewardTap(reserve));
		}

        // TeethCollected must not exceed teethImages.Length.
        for(int i=0; i<dailyLogin.TeethCollected; i++)
        {
            teethImages[i].enabled = true;
        }

        UpdateTimers();

        GameManager.Sound.Play(Sound.Popup_Open, true);
	}

    #endregion

    #region Private Methods

    private void OnRewardTap(int index)
    {
		sbyte nextIndex = dailyLogin.GetNextIndex();
		if(dailyLogin.IsGiftOpen(index))
		{
			return;
		}
		if(dailyLogin.CanBeOpened)
		{
			if(peeked)
			{
				return;
			}
            inputEnabler.Invoke(false);

			// Update Display Order
			int opposite = indexOrder.LastIndexOf(nextIndex);
			indexOrder[opposite] = indexOrder[index];
			indexOrder[index] = nextIndex;
			DailyLogin.Reward temp = rewards[opposite].Reward;
			rewards[opposite].Reward = rewards[index].Reward;
			rewards[index].Reward = temp;

			// Collect next gift
			DailyLogin.Reward reward = dailyLogin.Rewards[nextIndex];
			Sequence s = rewards[index].Collect(reward, breakBoxPS);
            
			// Claim the teeth if applicable
			if(reward.hasTeeth)
			{
                // Uses the count before OpenNextGift runs, so this is the next unlit tooth.
                Image tooth = teethImages[dailyLogin.TeethCollected];
				tooth.enabled = true;
				Vector3 finalPosition = tooth.transform.position;
                tooth.transform.position = rewards[index].tooth.transform.position;
                tooth.transform.localScale = Vector3.one * 0.5f;

                // Replacing s makes OnComplete wait for the tooth flight instead of the box
                // sequence.
                s = DOTween.Sequence()
				.AppendInterval(0.75f) // Waiting for the Box to break open
				.Append(tooth.transform.DOScale(1f, 1f))
                .AppendCallback(new TweenCallback(() =>
                {
                    GameManager.Sound.Play(Sound.Game_Wave_Next, true);
                }))
                .Append(tooth.transform.DOMove(finalPosition, 0.8f));
			}

            GameManager.Sound.Play(Sound.Game_BoxBreak, true);
			GameManager.Get.TrackFlurry("Daily Gift Claimed", new Dictionary<string, object> { { "GiftOrder", nextIndex } }, true);
            
            peeked = true;
			// The model changes only after the animation finishes.
			s.OnComplete( () => {
				inputEnabler.Invoke(true);
				dailyLogin.OpenNextGift(index, dismiss, out DailyLogin.Reward reward2, out bool allOpen);
				if(allOpen)
				{
					dismiss.Invoke();
				}
				else
				{
					for(int i=0, length=dailyLogin.Rewards.Length; i<length; i++)
					{
						rewards[i].Peek();
					}
				}
			});
		}
		else
		{
            GameManager.FloatingLabelManager.ShowMessage(string.Format("daily_gift_wait".LocalizedString(), Utils.FormatCountdownFullTime(dailyLogin.SecondsTillOpening)), true);
        }
    }

	private void UpdateTimers()
	{
		bool canOpen = dailyLogin.CanBeOpened;
		timeLeftLabel.text = canOpen? string.Empty : string.Format("next_in".LocalizedString(), Utils.FormatCountdownFullTime(dailyLogin.SecondsTillOpening));
		// No deadline is shown before any gift is opened; at zero seconds the restart message is
		// shown instead of a countdown.
		deadlineLabel.text = dailyLogin.GetNextIndex() == 0? string.Empty
		                   : dailyLogin.SecondsTillDeadline == 0? "restarts_next".LocalizedString() : string.Format("restarts_in".LocalizedString(), Utils.FormatCountdownDaily(dailyLogin.SecondsTillDeadline));
	}

    private void Update()
    {
        cumulatedTime += Time.unscaledDeltaTime;
        if(cumulatedTime > 1)
        {
            // Keeps only the fractional part, e.g. 1.3 becomes 0.3.
            cumulatedTime -= Mathf.Floor(cumulatedTime);
            UpdateTimers();
        }
    }
    #endregion
}
