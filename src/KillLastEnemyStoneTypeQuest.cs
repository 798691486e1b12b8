/*
 * A quest that completes when the level is won and the last selection that stopped before the end
 * included a stone of StoneType whose tile color holds every bit of Color. A handler on the
 * selection-stopped event scans the board's selected tiles and sets the captured local included.
 * The level-completed handler copies included into state.completed together with won. Because
 * included lives only in the closure, it is not serialized and starts false on every Subscribe.
 */
using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class KillLastEnemyStoneTypeQuest : QuestDefinition
{
	[JsonProperty]
	public StoneType StoneType;

	[JsonProperty, BitMask(typeof(StoneColor))]
	public StoneColor Color;

	[Serializable]
	private class State : Quest.State
	{
		// For Serializer
		public bool completed;
		public bool gameWon;

		[NonSerialized]
		public StoppedSelectionAction stoppedSelection;
		[NonSerialized]
		public LevelCompletedAction levelCompleted;
	}

	public KillLastEnemyStoneTypeQuest() {}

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
		bool included = false;

		// Check if already completed
		if (IsComplete(quest)) {
			return SubStatus.Complete;
		}

		// Register stoppedSelection method
		levelState.board.OnStoppedSelection += state.stoppedSelection = 
			(int n, int nstatic) => 
			{ 
				// The flag resets on each stopped selection, so a match in an earlier selection
				// does not carry over to the level end.
				included = false;	
				Tile[] tiles = levelState.board.SelectedTiles;
				// Only the first n entries of SelectedTiles are read; n comes from the event.
				for (int i = 0; i < n; i++)
				{
					// Selected tiles without a stone are skipped instead of dereferenced.
					if (tiles[i].stone == null)
						continue;
					// Every bit of Color must be in the tile color. For example, Color = Red
					// accepts a Red tile of the right type, and a zero Color accepts any stone of
					// that type.
					if (tiles[i].stone.type == StoneType && (tiles[i].GetColor() & Color) == Color)
					{
						included = true;
						break;
					}
				}
			};
			
		// Register completed method
		levelState.battle.OnLevelCompleted += state.levelCompleted = 
			(bool won) => 
			{
				state.completed = included;	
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
		// Unsubscribe uses levelCompleted as its marker, which ForceComplete sets to null in debug
		// builds.
		if (state.levelCompleted != null) 
		{
			levelState.board.OnStoppedSelection -= state.stoppedSelection;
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
		// handler, so the forced result cannot be replaced by included at the next level end.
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
		return string.Format(result, StoneType.ToIconString(Color));
	}

}
