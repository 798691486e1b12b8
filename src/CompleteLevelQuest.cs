/*
 * Tracks a quest that finishes when the player wins a level. Initialize gives the quest its State,
 * Subscribe attaches a handler to the battle's level-completed event that records the outcome, and
 * Unsubscribe removes that same handler. IsComplete and IsFailed both read the two flags the
 * handler sets, so a won level counts as complete and a lost one as failed. Initialize must run
 * before the other methods, because each of them casts quest.CurrentState to State.
 */
using Newtonsoft.Json;
using System;

[System.Serializable]
public class CompleteLevelQuest : QuestDefinition {
    /// <summary>
    /// Per-quest data: progress records whether the level was won and completed records whether it
    /// ended at all. The handler is NonSerialized, so it is kept out of saved state.
    /// </summary>
    [System.Serializable]
    private class State : Game.Model.Quest.State {
        public bool progress;
        public bool completed;

        [NonSerialized]
        public LevelCompletedAction levelCompleted;
    }

    public override void Initialize(Game.Model.Quest quest, LevelState levelState) {
        if (quest.CurrentState == null) {
            quest.CurrentState = new State();
        }
    }

    public override SubStatus Subscribe(Game.Model.Quest quest, LevelState levelState) {
        State state = (State)quest.CurrentState;

        if (IsComplete(quest)) {
            return SubStatus.Complete;
        }

        // The handler is kept in state so Unsubscribe can remove the same delegate. On a win, the
        // quest is notified straight away.
        levelState.battle.OnLevelCompleted += state.levelCompleted =
            delegate (bool won) {
                state.progress = won;
                state.completed = true;

                if (IsComplete(quest)) {
                    quest.Notify(true);
                }
            };

        return SubStatus.Success;
    }

    public override SubStatus Unsubscribe(Game.Model.Quest quest, LevelState levelState) {
        State state = (State)quest.CurrentState;
        if (state.levelCompleted != null) {
            levelState.battle.OnLevelCompleted -= state.levelCompleted;

            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
        }

        return SubStatus.Unknown;
    }

    public override void Reset(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        state.progress = false;
        state.completed = false;
    }

    public override void ForceComplete(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        state.progress = true;
        state.completed = true;
    }

    public override bool IsComplete(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        return state.completed && state.progress;
    }

    public override bool IsFailed(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        // Before any result both flags are false, so neither IsComplete nor IsFailed holds. The
        // quest counts as failed only after the level ended without a win.
        if (!state.completed) {
            return false;
        }
        else {
            return !state.progress;
        }
    }

    public override string GetDescription(Game.Model.Quest quest, bool showProgress) {
        return GameManager.Localization[quest.Definition.DescriptionKey + "_desc"];
    }
}
