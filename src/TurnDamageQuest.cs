/*
 * A quest definition met when, after some turn, the heroes' combined LastDamageAmount reaches
 * Limit. The State's completed flag is the only completion test, and currentAmount keeps the best
 * turn total. Subscribe attaches a turn-ended handler to the board, and Unsubscribe removes it.
 * The quest never fails.
 */
using Game.Model;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class TurnDamageQuest : QuestDefinition 
{
	[System.Serializable]
	class State : global::Game.Model.Quest.State
	{
        /// <summary>
        /// This flag alone drives IsComplete; currentAmount is kept for progress only.
        /// </summary>
        public bool completed;
        public int currentAmount;
        [System.NonSerialized]
        public CurrentTurnEndedAction turnEnded;
        [System.NonSerialized]
        public LevelCompletedAction levelCompleted;
	}

	[JsonProperty]
	public int Limit;


	#region Implementation of QuestDefinition

	public override void Initialize(Game.Model.Quest quest, LevelState levelState)
	{
		if (quest.CurrentState == null)
		{
			quest.CurrentState = new State();
		}
		else if (quest.CurrentState as State == null)
		{
			quest.CurrentState = new State();
		}
	}

	public override SubStatus Subscribe(Game.Model.Quest quest, LevelState levelState)
	{
		var state = (State)quest.CurrentState;

        if (IsComplete(quest))
        {
            return SubStatus.Complete;
        }

        levelState.board.OnCurrentTurnEnded += state.turnEnded = delegate
        {
            // Stops work after completion, so Notify(true) fires only once.
            if (state.completed)
            {
                return;
            }

            int m = 0;
            int i = 0, length = levelState.battle.heroes.Length;
            while (i < length)
            {
                global::Hero hero = levelState.battle.heroes[i];
                // Example: heroes dealing 40, 0 and 25 make m = 65. With Limit 60 the quest
                // completes on that turn.
                m += hero.LastDamageAmount;
                i++;
            }
            // Only the best single-turn total is kept; turns are not summed across the level.
            state.currentAmount = Mathf.Max(m, state.currentAmount);
            if (state.currentAmount >= Limit)
            {
                state.completed = true;
                quest.Notify(true);
            }
		};

		return SubStatus.Success;
	}

	public override SubStatus Unsubscribe(Game.Model.Quest quest, LevelState levelState)
	{
		var state = (State)quest.CurrentState;
		if (state.turnEnded != null)
		{
			levelState.board.OnCurrentTurnEnded -= state.turnEnded;
			return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
		}

		// Returned when no handler was attached, for example when Subscribe found the quest
		// already complete or after loading.
		return SubStatus.Unknown;
	}

	public override void Reset(Game.Model.Quest quest)
	{
		var state = (State)quest.CurrentState;
        // completed is left unchanged, so IsComplete keeps its value after Reset.
        state.currentAmount = 0;
	}

	public override void ForceComplete(Game.Model.Quest quest)
	{
        var state = (State)quest.CurrentState;
        state.currentAmount = Limit;
		state.completed = true;
	}

	public override bool IsComplete(Game.Model.Quest quest)
	{
		var state = (State)quest.CurrentState;
        return state.completed;
	}

	public override bool IsFailed(Game.Model.Quest quest)
	{
		return false;
	}

	public override string GetDescription(Game.Model.Quest quest, bool showProgress)
	{
        // showProgress is ignored, so the plain "_desc" text is always returned, formatted with
        // Limit only.
        string format = GameManager.Localization[quest.Definition.DescriptionKey + "_desc"];
        return string.Format(format, Limit);
	}

	#endregion
}
