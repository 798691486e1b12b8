/*
 * A quest that completes when the level is won and no hero whose color shares a bit with Color
 * took positive damage. One handler on the hero-attacked event sets gotHit, and notifies with
 * false only on the first hit. A second handler on level completion records the win and notifies
 * once IsComplete holds. IsFailed turns true as soon as gotHit is set, even before the level ends.
 */
using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class GetNeverHitQuest : QuestDefinition
{
	// -- Hero no longer hit

	[JsonProperty]
	public StoneColor Color;

	[Serializable]
	private class State : Quest.State
	{
		// For Serializer
		public bool gotHit;
		public bool gameWon;

		[NonSerialized]
		public HeroAttackedAction heroAttacked;
		[NonSerialized]
		public LevelCompletedAction levelCompleted;
	}

	public GetNeverHitQuest() {}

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

		// Register attacked method
		levelState.battle.OnHeroAttacked += state.heroAttacked = (Hero hero, int damage) => {

			// Heroes sharing no bit with Color are ignored. If Color is Null, every hero is
			// ignored and gotHit never gets set.
			if ((hero.color & Color) == StoneColor.Null)
				return;

			if (damage > 0 && state.gotHit == false) {
				state.gotHit = true;
				quest.Notify(false); // Not complete to notify
			}
		};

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
		// Both handlers are assigned together in Subscribe, so checking heroAttacked alone decides
		// whether either handler is attached.
		if (state.heroAttacked != null) 
		{
			levelState.battle.OnHeroAttacked -= state.heroAttacked;
			levelState.battle.OnLevelCompleted -= state.levelCompleted;
			return IsComplete(quest) ? SubStatus.Complete : SubStatus.Fail;
		}
		return SubStatus.Unknown;
	}

	public override void Reset (Quest quest)
	{
		var state = (State)quest.CurrentState;
		state.gotHit = false;
		state.gameWon = false;
	}
		
	public override void ForceComplete (Quest quest) {
		var state = (State)quest.CurrentState;
		// ForceComplete also clears gotHit, so a forced quest reports neither failed nor hit.
		state.gotHit = false;
		state.gameWon = true;
	}

	public override bool IsComplete (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return !state.gotHit && state.gameWon;
	}

	public override bool IsFailed (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.gotHit;
	}

	public override string GetDescription (Quest quest, bool showProgress)
	{
		string key, result, color;

		key = quest.Definition.DescriptionKey;
		color = Color.ToMixedString();

		result = GameManager.Localization[key + "_desc"];
		return string.Format(result, color);
	}

}
