/*
 * A quest that counts destroyed board objects matching StoneType and Color until currentAmount
 * reaches Amount. Subscribe attaches a handler to the board's object-destroyed event that
 * increments the serialized counter and notifies the quest once the target is met. IsComplete is
 * simply currentAmount >= Amount. IsFailed never reports failure, so Unsubscribe's Fail result is
 * the only failure signal.
 */
using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class DestroyStoneTypeQuest : QuestDefinition
{
	// -- Check destroyed stones of certain type / colors 

	[JsonProperty]
	public StoneType StoneType;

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

	public DestroyStoneTypeQuest() {}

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

			// Already passed
			if (state.currentAmount >= Amount) {
				// Once the target is met, later destroys return here. As a result, the counter
				// stops at Amount and Notify fires only on the destroy that reaches it.
				return;
			}

			// Compare types
			StoneType type = obj.type;
			// Objects that are not a Stone keep a Null color, so they can match only when Color is
			// Null.
			StoneColor color = StoneColor.Null;
			Stone stone = obj as Stone;
			if (stone != null) {
				color = stone.color;
			}

			// A Null Color means only colorless objects count, so it requires exact equality.
			// Otherwise, every bit of Color must be present. For example, Color = Red counts a
			// Red|Green stone, since (Red|Green) & Red == Red.
			if (Color == StoneColor.Null) 
			{
				if (type == StoneType && color == Color)
					state.currentAmount += 1;
			}
			else 
			{
				if (type == StoneType && (color & Color) == Color)
					state.currentAmount += 1;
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
			// Unsubscribing before currentAmount reaches Amount reports Fail.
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
		icon = StoneType.ToIconString(Color);

		if (showProgress) 
		{
			if (icon == null) {
				Debug.Break();	
			}
			result = GameManager.Localization[key + "_desc_prog"];
			// The progress format receives the icon as {0}, Amount as {1} and currentAmount as
			// {2}.
			return string.Format(result, icon, Amount, state.currentAmount);
		}

		result = GameManager.Localization[key + "_desc"];
		return string.Format(result, icon, Amount);
	}

}
