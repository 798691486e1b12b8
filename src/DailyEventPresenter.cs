/*
 * Shows the daily event widget. PresentDailyEvent fills the enemy and reward images from the event
 * in progress and sets which containers are visible for the event's status. While the event is in
 * cooldown, Update refreshes the countdown about once per second. UpdateDailyEventUi turns that
 * refresh off as soon as the status is no longer cooldown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Model;

//---------------------------------------------------------------------
//---------------------------------------------------------------------
public class DailyEventPresenter : MonoBehaviour
{
	//---------------------------------------------------------------------
	// UI Elements
	//---------------------------------------------------------------------
	public GameObject DailyEventContainer;

	public GameObject EventAvailableContainer;
	public GameObject EventCooldownContainer;

	[Space(10)]
	public Text EventAvailableTitleLabel;
	public Text EventAvailablePlayLabel;

	[Space(10)]
	public Text EventCooldownTitleLabel;
	public Text EventCooldownPlayInLabel;
	public Text EventCooldownTimeLeftLabel;

	[Space(10)]
	public GameObject EnemiesContainer;
	public Image[] EnemyImages;

	[Space(10)]
	public GameObject RewardsContainer;
	public Image[] RewardImages;

	DailyEvent _displayedDailyEvent;
	/// <summary>
	/// Set by PresentDailyEvent for the cooldown status and cleared by UpdateDailyEventUi for any
	/// other status.
	/// </summary>
	bool _continuouslyUpdating = false;
	/// <summary>
	/// Time accumulated since the last refresh; the fractional part carries over.
	/// </summary>
	float _secondCounter = 0f;

	//---------------------------------------------------------------------
	private void Awake()
	{
		if (EventCooldownTitleLabel)
		{
			EventCooldownTitleLabel.text = "event".LocalizedString();
		}

		if (EventCooldownPlayInLabel)
		{
			EventCooldownPlayInLabel.text = "play_in".LocalizedString();
		}

		if (EventAvailableTitleLabel)
		{
			EventAvailableTitleLabel.text = "event".LocalizedString();
		}

		if (EventAvailablePlayLabel)
		{
			EventAvailablePlayLabel.text = "play".LocalizedString();
		}
	}

	//---------------------------------------------------------------------
	// MonoBehaviour
	//---------------------------------------------------------------------
	private void Update()
	{
		if (_continuouslyUpdating)
		{
			// Unscaled time keeps the countdown moving even when the game's time scale is slowed
			// or zero.
			_secondCounter += Time.unscaledDeltaTime;
			if (_secondCounter > 1f)
			{
				// Whole seconds are removed and the fraction is kept. For example, 2.3 becomes 0.3
				// after a single refresh, even after a long frame.
				float extraSeconds = Mathf.Floor(_secondCounter);
				_secondCounter -= extraSeconds;

				UpdateDailyEventUi(_displayedDailyEvent);
			}
		}
	}

	//---------------------------------------------------------------------
	public void PresentDailyEvent(DailyEvent dailyEvent)
	{
		GameEvent gameEvent = dailyEvent.EventInProgress;

		bool wasInCooldown = (dailyEvent.CurrentStatus == DailyEvent.Status.Cooldown);
		_continuouslyUpdating = wasInCooldown;

		_displayedDailyEvent = dailyEvent;

		// Update UI
		if (EnemyImages != null)
		{
			for (int i = 0; i < EnemyImages.Length; ++i)
			{
				// MonsterDefinitions must have at least as many entries as EnemyImages. A null
				// entry gives that image a null sprite.
				MonsterDefinition monsterDef = gameEvent.MonsterDefinitions[i];
				Sprite enemyIcon = monsterDef != null ? monsterDef.Icon : null;

				EnemyImages[i].sprite = enemyIcon;
			}
		}
		if (RewardImages != null)
		{
			for (int i = 0; i < RewardImages.Length; ++i)
			{
				// Every reward image gets the same reward chest icon.
				Sprite chestIcon = gameEvent.RewardChestDefinition.Icon;
				RewardImages[i].sprite = chestIcon;
			}
		}

		UpdateDailyEventUi(dailyEvent);
	}

	//---------------------------------------------------------------------
	public void UpdateDailyEventUi(DailyEvent dailyEvent)
	{
		DailyEvent.Status dailyEventStatus = dailyEvent.CurrentStatus;

		bool waitingForEvent = (dailyEventStatus == DailyEvent.Status.WaitingForEvent);
		bool rewardReceived = (dailyEventStatus == DailyEvent.Status.Received);
		bool inCooldown = (dailyEventStatus == DailyEvent.Status.Cooldown);

		// Hide root container if not appropriate
		if (DailyEventContainer)
		{
			// The root is hidden only while waiting for an event. Received shows the available
			// container and Cooldown shows the cooldown container. Any other status shows the root
			// with both containers hidden.
			DailyEventContainer.SetActive(!waitingForEvent);
		}
		if (EventAvailableContainer)
		{
			EventAvailableContainer.SetActive(rewardReceived);
		}
		if (EventCooldownContainer)
		{
			EventCooldownContainer.SetActive(inCooldown);
		}

		// Update cooldown time
		if (EventCooldownTimeLeftLabel)
		{
			// The label is written for every status, even while its container is hidden.
			TimeSpan timeTillNextEvent = dailyEvent.TimeSpanTillNextEvent;

			// Construct string
			string timeFormat = "{0:D2}:{1:D2}".LocalizedString();
			// Uses only the Hours and Minutes components, so seconds are dropped: 1h 5m 59s shows
			// "01:05".
			string timeLabelText = string.Format(timeFormat, timeTillNextEvent.Hours, timeTillNextEvent.Minutes);

			EventCooldownTimeLeftLabel.text = timeLabelText;
		}

		if (!inCooldown)
		{
			// Stops the per-second refresh; only PresentDailyEvent with a cooldown event turns it
			// back on.
			_continuouslyUpdating = false;
		}
	}
}
