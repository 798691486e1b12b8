/*
 * A quest that counts as completed only when the level is won and, at that moment, no tile on the
 * board still holds a stone of StoneType whose tile color contains every bit of Color. The State
 * object stores gameWon and a cached goalCompleted. Subscribe hooks the battle's level-completed
 * event, which records the outcome and re-runs IsComplete. IsComplete scans GameManager.Board only
 * after a win and stores the scan result in goalCompleted, which IsFailed then reads. Initialize
 * has to run first, because every other method casts CurrentState to State.
 */
using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class DestroyAllTypeQuest : QuestDefinition
{
	[JsonProperty]
	public StoneType StoneType;

	[JsonProperty, BitMask(typeof(StoneColor))]
	public StoneColor Color;

	[Serializable]
	private class State : Quest.State
	{
		// For Serializer
		public bool goalCompleted;
		public bool gameWon;

		[NonSerialized]
		public LevelCompletedAction levelCompleted;
	}

	public DestroyAllTypeQuest() {}

	public override void Initialize (Quest quest, LevelState levelState)
	{
		if (quest.CurrentState == null)
		{
			quest.CurrentState = new State();
		}
		else
		{
			// A state left by a different quest type fails this cast and is replaced with a fresh
			// State.
			var state = quest.CurrentState as State;
			if (state == null) 
			{
				quest.CurrentState = new State();
			}
		}
	}

	public override SubStatus Subscribe (Quest quest, LevelState levelState)
	{
		var state = (State)quest.CurrentState;

		// Check if already completed
		if (IsComplete(quest)) {
			return SubStatus.Complete;
		}

		// Register completed method
		levelState.battle.OnLevelCompleted += state.levelCompleted = (bool won) => {
			state.gameWon = won;
			if (IsComplete(quest)) {
				quest.Notify(); // Will trigger undo check
			}
		};

		return SubStatus.Success;
	}

	public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
	{
		var state = (State)quest.CurrentState;
		if (state.levelCompleted != null) 
		{
			levelState.battle.OnLevelCompleted -= state.levelCompleted;
			return IsComplete(quest) ? SubStatus.Complete : SubStatus.Fail;
		}
		return SubStatus.Unknown;
	}

	public override void Reset (Quest quest)
	{
		var state = (State)quest.CurrentState;
		state.goalCompleted = false;
		state.gameWon = false;
	}
		
	public override void ForceComplete (Quest quest) {
		var state = (State)quest.CurrentState;
		state.goalCompleted = true;
		state.gameWon = true;	
	}

	public override bool IsComplete (Quest quest)
	{
		var state = (State)quest.CurrentState;

		// Already checked
		if (state.gameWon && state.goalCompleted) {
			return true;
		}

		// Check destroyed stones
		Func<bool> check = () => {
			Board board = GameManager.Board;
			var tiles = board.Tiles;
			for (int i = 0, n = tiles.Length; i < n; i++)
			{
				var stone = tiles[i].stone;
				// The tile matches only if its color holds every bit of Color. For example, with
				// Color = Red|Blue, a Red-only tile does not block completion. A zero Color blocks
				// on every stone of the type.
				if (stone != null && stone.type == StoneType
					    && (tiles[i].GetColor() & Color) == Color)
						return false;
			}
			return true;
		};

		// Before a win, this returns false without scanning. After a win, it writes the scan
		// result into goalCompleted, so IsFailed reflects the last scan.
		return state.gameWon ? state.goalCompleted = check() : false;
	}

	public override bool IsFailed (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.gameWon && !state.goalCompleted;
	}

	public override string GetDescription (Quest quest, bool showProgress)
	{
		string key, result, icon;

		key = quest.Definition.DescriptionKey;
		result = GameManager.Localization[key + "_desc"];
		icon = StoneType.ToIconString(Color);

		return string.Format(result, icon);
	}

}
