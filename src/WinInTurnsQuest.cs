/*
 * A quest definition met by winning the level within Turns turns. The State counts ended turns and
 * records whether the level was won. The turn handler increments the count and reports failure
 * once the count passes Turns. The level-completed handler records the result and reports success
 * if the quest is then complete.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class WinInTurnsQuest : QuestDefinition
{

    [System.Serializable]
    class State : Game.Model.Quest.State
    {
        public int turns;
        public bool gameWon;
        [System.NonSerialized]
        public CurrentTurnEndedAction turnEnded;
        [System.NonSerialized]
        public LevelCompletedAction levelCompleted;
    }

    [JsonProperty]
    public int Turns;

    public WinInTurnsQuest() : base() { }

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
        State state = (State)quest.CurrentState;

        if (IsComplete(quest))
        {
            return SubStatus.Complete;
        }

        levelState.board.OnCurrentTurnEnded += state.turnEnded = delegate
        {
            // Counting stops one past the limit, so turns caps at Turns + 1 and failure is
            // notified once. Example: with Turns 10, the 11th turn end sets turns to 11 and calls
            // Notify(false), and later turn ends return early.
            if (state.turns > Turns)
            {
                return;
            }

            state.turns++;

            if (IsFailed(quest))
            {
                quest.Notify(false);
            }
        };

        levelState.battle.OnLevelCompleted += state.levelCompleted = delegate(bool won)
        {
            // A loss stores false, and nothing is notified.
            state.gameWon = won;
            if (IsComplete(quest))
            {
                quest.Notify(true);
            }
        };

        return SubStatus.Success;
    }

    public override SubStatus Unsubscribe(Game.Model.Quest quest, LevelState levelState)
    {
        State state = (State)quest.CurrentState;
        // Both handlers are attached together in Subscribe, so this one check covers the removal
        // of both.
        if (state.levelCompleted != null)
        {
            levelState.board.OnCurrentTurnEnded -= state.turnEnded;
            levelState.battle.OnLevelCompleted -= state.levelCompleted;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
        }

        return SubStatus.Unknown;
    }

    public override void Reset(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        state.turns = 0;
        state.gameWon = false;
    }

    public override void ForceComplete(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        // A win with zero turns passes IsComplete regardless of Turns.
        state.turns = 0;
        state.gameWon = true;
    }

    public override bool IsComplete(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        // Example: with Turns 10, a win after exactly 10 turns completes the quest; after 11 it
        // does not.
        return state.gameWon && state.turns <= Turns;
    }

    public override bool IsFailed(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        return state.turns > Turns;
    }

    public override string GetDescription(Game.Model.Quest quest, bool showProgress)
    {
        State state = (State)quest.CurrentState;

        string key = quest.Definition.DescriptionKey;
        if (showProgress)
        {
            string format = GameManager.Localization[key + "_desc_prog"];
            // The progress format receives {0} the turn limit and {1} the turns counted so far.
            return string.Format(format, Turns, state.turns);
        }
        else
        {
            string format = GameManager.Localization[key + "_desc"];
            return string.Format(format, Turns);
        }
    }

    #endregion
}
