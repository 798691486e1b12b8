using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Counts destroyed stones sharing any colour bit with Color until Amount is reached; this goal
/// never fails.
/// </summary>
[Serializable]
public class DestroyStoneColorQuest : QuestDefinition
{
	// -- Check destroyed stones of certain colors 

	[JsonProperty, BitMask(typeof(StoneColor))]
	public StoneColor Color;

	[JsonProperty]
	public int Amount;
		
	[Serializable]
	private class State : Quest.State
	{
		// For Serializer
		public int currentAmount;

		[NonSerialized]
		public ObjectDestroyedAction objectDestroyed;
	}

	public DestroyStoneColorQuest() {}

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

		// Check if already completed
		if (IsComplete(quest)) {
			return SubStatus.Complete;
		}

		// Register completed method
		levelState.board.OnObjectDestroyed += state.objectDestroyed = (BoardObject obj) => {

			// Object is null
			if (obj == null) {
				return;
			}

			// Do not check multiple hit/destroy objects for counters:
			// For example some objects are multiple time hitable and
			// these objects will destroyed after the gem have been hit 
			// imagine cloudbabies and multiple gem hit and giant crystal 
			if ((obj.Flags & BOFlags.Block) == BOFlags.Block) {
				return;
			}

			// Already passed
			if (state.currentAmount >= Amount) {
				return;
			}

			// Compare colors
			Stone stone = obj as Stone;
			if (stone == null) {
				return;
			}
			StoneColor color = stone.color;
			// Any shared bit counts, e.g. Color = Red|Blue counts a red stone.
			if ((color & Color) != 0) {
				state.currentAmount++;
			}

			if (IsComplete(quest)) {
				quest.Notify(); // Will trigger undo check
			}
		};

		return SubStatus.Success;
	}

	public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
	{
		var state = (State)quest.CurrentState;
		if (state.objectDestroyed != null) 
		{
			levelState.board.OnObjectDestroyed -= state.objectDestroyed;
			return IsComplete(quest) ? SubStatus.Complete : SubStatus.Fail;
		}
		return SubStatus.Unknown;
	}

	public override void Reset (Quest quest)
	{
		var state = (State)quest.CurrentState;
		state.currentAmount = 0;
	}
		
	public override void ForceComplete (Quest quest) {
		var state = (State)quest.CurrentState;
		// Setting the count to Amount makes IsComplete true without any stones being destroyed.
		state.currentAmount = Amount;
	}

	public override bool IsComplete (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.currentAmount >= Amount;
	}

	public override bool IsFailed (Quest quest)
	{
		return false;
	}

	public override string GetDescription (Quest quest, bool showProgress)
	{
		var state = (State)quest.CurrentState;
		string key, result, icon;

		key = quest.Definition.DescriptionKey;
		icon = StoneTypeExt.ToIconString(StoneType.Normal, Color);

		if (showProgress) 
		{
			if (icon == null) {
				Debug.Break();	
			}
			result = GameManager.Localization[key + "_desc_prog"];
			return string.Format(result, icon, Amount, state.currentAmount);
		}

		result = GameManager.Localization[key + "_desc"];
		return string.Format(result, icon, Amount);
	}

}
