/*
 * Coordinates the booster slots of a level. It fills each BoosterPresenter from the booster
 * manager and listens to their selection events so only one slot is usable at a time. Selecting a
 * slot disables every other slot, and unselecting it re-enables them.
 */
using System.Collections.Generic;
using UnityEngine;
using Game.Model;

//---------------------------------------------------------------------
//---------------------------------------------------------------------
public class BoostersPresenter : MonoBehaviour
{
	//---------------------------------------------------------------------
	// Prefabs
	//---------------------------------------------------------------------
	[Header("Prefabs")]
	public List<BoosterPresenter> BoosterForLevel;

	private void Awake()
	{
		foreach (var presenter in BoosterForLevel) {
			// Subscriptions are made once in Awake, for the slots that are in the list at that
			// time. Each handler receives the slot that raised the event.
			presenter.eventSelected.AddListener(OnBoosterSelected);
			presenter.eventUnselected.AddListener(OnBoosterUnselected);
		}		
	}

	//---------------------------------------------------------------------
	private void OnHoldChange(bool hold)
	{
	}

	//---------------------------------------------------------------------
	private void OnDestroy()
	{

	}

	//---------------------------------------------------------------------
	public void PresentBoosters()
	{
		List<Booster> availableBoosters = GameManager.BoosterManager.AvailableBoosters;
		// Slots and boosters are paired by index: slot i gets the i-th available booster.
		// AvailableBoosters must have at least as many entries as BoosterForLevel, and any extra
		// boosters get no slot.
		for (int i = 0; i < BoosterForLevel.Count; i++)
		{
			int boosterId = availableBoosters[i].BoosterIdentifier;
			int stock = GameManager.BoosterManager.PlayerBoosterCount(boosterId);
			// The free flag is per booster id for the current game level.
			bool free = GameManager.BoosterManager.PlayerFreeBoosterForCurrentGameLevel(boosterId);
			BoosterForLevel[i].PresentBooster(availableBoosters[i], stock, free);
		}
	}

	//---------------------------------------------------------------------
	public bool HasAvailableBooster()
	{
		// True if any slot has stock or a free use; an empty list gives false.
		foreach (var boosterPresenter in BoosterForLevel)
		{
			if (boosterPresenter.IsAvailable())
			{
				return true;
			}
		}
		return false;
	}

	//---------------------------------------------------------------------
	// Event handlers
	//---------------------------------------------------------------------
	protected void OnBoosterSelected(BoosterPresenter boosterPresenter)
	{
		// disable other boosters
		foreach (var presenter in BoosterForLevel)
		{
			// A reference comparison skips only the slot that raised the event.
			if (presenter != boosterPresenter)
			{
				presenter.Disable();
			}
		}
	}

	protected void OnBoosterUnselected(BoosterPresenter boosterPresenter)
	{
		// enable other boosters
		foreach (var presenter in BoosterForLevel)
		{
			if (presenter != boosterPresenter)
			{
				presenter.Enable();
			}
		}
	}
}
