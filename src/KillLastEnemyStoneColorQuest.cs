/*
 * A quest that completes when the level is won and the tile that began the most recent selection
 * has a color sharing at least one bit with StoneColor. The local color captured by both lambdas
 * carries data from the selection-started event to the level-completed event. Because it lives
 * only in the closure, it is not saved in State and starts as Null on every Subscribe.
 */
using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class KillLastEnemyStoneColorQuest : QuestDefinition
{
	[JsonProperty]
	public StoneColor StoneColor;

	[Serializable]
	private class State : Quest.State
	{
		// For Serializer
		public bool completed;
		public bool gameWon;

		[NonSerialized]
		public StartedSelectionAction startedSelection;
		[NonSerialized]
		public LevelCompletedAction levelCompleted;
	}

	public KillLastEnemyStoneColorQuest() {}

	public override void Initialize (Quest quest, LevelState levelState)
	{
		if (quest.CurrentState == null)
		{
			quest.CurrentState = new State();
		}
		else
		{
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
		var color = StoneColor.Null;

		// Check if already completed
		if (IsComplete(quest)) {
			return SubStatus.Complete;
		}

		// Register startedSelection method
		levelState.board.OnStartedSelection += state.startedSelection = 
			(Tile tile) => 
			{ 
				// This is overwritten on each selection start, so only the last selection before
				// the level ends decides the result.
				color = tile.GetColor(); 
			};
			
		// Register completed method
		levelState.battle.OnLevelCompleted += state.levelCompleted = 
			(bool won) => 
			{
				// Any shared bit suffices. For example, StoneColor = Red|Blue and a Blue tile give
				// completed = true. With no selection, color stays Null and completed is false.
				state.completed = !((color & StoneColor) == 0);	
				state.gameWon = won;
				if (IsComplete(quest)) 
				{
					quest.Notify(); // Will trigger undo check
				}
			};

		return SubStatus.Success;
	}

	public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
	{
		var state = (State)quest.CurrentState;
		// Unsubscribe uses levelCompleted as its marker. After ForceComplete clears it in debug
		// builds, Unsubscribe returns Unknown and leaves the selection handler attached.
		if (state.levelCompleted != null) 
		{
			levelState.board.OnStartedSelection -= state.startedSelection;
			levelState.battle.OnLevelCompleted -= state.levelCompleted;
			return IsComplete(quest) ? SubStatus.Complete : SubStatus.Fail;
		}
		return SubStatus.Unknown;
	}

	public override void Reset (Quest quest)
	{
		var state = (State)quest.CurrentState;
		state.completed = false;
		state.gameWon = false;
	}
		
	public override void ForceComplete (Quest quest) {

		// Temp fix for prevent querying battle stats after win
		var state = (State)quest.CurrentState;
		// In debug builds with a live level and battle, ForceComplete detaches the level-completed
		// handler, so a later level end cannot overwrite the forced completed and gameWon values.
		if (Debug.isDebugBuild 
			&& GameManager.Get.GetLevelState() != null
			&& GameManager.Battle != null) {
			GameManager.Battle.OnLevelCompleted -= state.levelCompleted;
			state.levelCompleted = null;
		}

		state.completed = true;
		state.gameWon = true;
	}

	public override bool IsComplete (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.gameWon && state.completed;
	}

	public override bool IsFailed (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.gameWon && !state.completed;
	}

	public override string GetDescription (Quest quest, bool showProgress)
	{
		string key, result;
		key = quest.Definition.DescriptionKey;
		result = GameManager.Localization[key + "_desc"];
		// Formats the description with the icon of a normal stone in StoneColor.
		return string.Format(result, StoneTypeExt.ToIconString(StoneType.Normal, StoneColor));
	}

}
