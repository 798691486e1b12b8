/*
 * A quest that is decided when a level ends, whether won or lost. It completes if every ID in
 * HeroIDs matches a hero in the battle's team. The level-completed handler sets attempted and
 * recomputes completed on each level end. IsComplete and IsFailed both require attempted, so
 * before any level ends, the quest is neither completed nor failed. GetDescription formats the IDs
 * as a localized list of hero names.
 */
using System;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;
using System.Text;

[Serializable]
public class HeroInTeamQuest : QuestDefinition
{
	// -- Only winnable with certain hero in team

	[JsonProperty]
	public int[] HeroIDs = new int[0];

	[Serializable]
	private class State : Quest.State
	{
		// For Serializer
		public bool attempted;
		public bool completed;

		[NonSerialized]
		public LevelCompletedAction levelCompleted;
	}

	public HeroInTeamQuest() {}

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

		// The handler ignores its won argument; losing a level with the right team still sets
		// completed.
		levelState.battle.OnLevelCompleted += state.levelCompleted = (bool won) => {

			var battle = levelState.battle;
			state.attempted = true;
			// Clearing completed first means each level end decides the result afresh, instead of
			// keeping an earlier success.
			state.completed = false;
						
			// n counts entries of HeroIDs that have a matching hero in the team, each entry at most
			// once, e.g. IDs {3,3} with one hero 3 gives n = 2.
			int n = 0;
			for (int i = 0, k = HeroIDs.Length; i < k; i++)
			{
				for (int j = 0, l = battle.heroes.Length; j < l; j++)
				{
					if (battle.heroes[j].Model.HeroIdentifier == HeroIDs[i])
					{
						n++;
						break;
					}
				}
			}

			// Complete if all hero in team
			if (n == HeroIDs.Length) {
				// With an empty HeroIDs, n = 0 equals the length, so any team completes the quest.
				state.completed = true;
				quest.Notify(state.completed); // Will trigger subscribe fail check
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
		state.attempted = false;
		state.completed = false;
	}
		
	public override void ForceComplete (Quest quest) {
		var state = (State)quest.CurrentState;
		state.attempted = true;
		state.completed = true;
	}

	public override bool IsComplete (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.attempted && state.completed;
	}

	public override bool IsFailed (Quest quest)
	{
		var state = (State)quest.CurrentState;
		return state.attempted && !state.completed;
	}

	public override string GetDescription (Quest quest, bool showProgress)
	{
		string key, result;

		key = quest.Definition.DescriptionKey;
		result = GameManager.Localization[key + "_desc"];

		return string.Format(result, ToHeroString(HeroIDs));
	}

	/// <summary>
	/// Builds a readable hero list. An empty array yields "(null)", one ID yields a single name,
	/// and more IDs yield a comma-separated list whose last name follows "and". For example, IDs
	/// {1,2,3} give "A, B and C", and {1,2} give "A and B". Names are looked up by hero.name in
	/// Localization when it exists.
	/// </summary>
	private static string ToHeroString (int[] arr)
	{
		int i, n;
		var sb = new StringBuilder();
		var loca = GameManager.Localization;
		if (arr.Length == 0) 
		{
			return "(null)";
		}

		HeroDefinition hero;
		if (arr.Length == 1)
		{
			hero = GameManager.Get.HeroWithID(arr[0]);
			return loca != null ? loca[hero.name] : hero.name;
		}

		for (i = 0, n = arr.Length - 1; i < n; i++)
		{
			if (i > 0) 
			{
				sb.Append(", ");
			}
			hero = GameManager.Get.HeroWithID(arr[i]);

			sb.Append(loca != null ? loca[hero.name] : hero.name);
		}

		// After the loop, i equals arr.Length - 1, the index of the last ID.
		hero = GameManager.Get.HeroWithID(arr[i]);
		sb.Append(" ");
		sb.Append(loca != null ? loca["and"] : "and");
		sb.Append(" ");
		sb.Append(loca != null ? loca[hero.name] : hero.name);

		return sb.ToString();
	}
}
