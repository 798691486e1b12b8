/*
 * Fails as soon as a destroyed stone has any color bit in Color, and completes when the level is
 * won without that happening. State keeps the lost and win flags and the two attached handlers.
 * Unsubscribe takes the level-completed handler as its sign that Subscribe attached both.
 * Initialize must run first because every method casts CurrentState.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class NeverUseStoneColorQuest : QuestDefinition
{
    [JsonProperty, BitMask(typeof(StoneColor))] public StoneColor Color;
    public override void Initialize (Quest quest, LevelState levelState)
    {
        if (quest.CurrentState == null) quest.CurrentState = new State();
        else if (!(quest.CurrentState is State)) quest.CurrentState = new State();
    }
    public override SubStatus Subscribe (Quest quest, LevelState levelState)
    {
        State state = (State)quest.CurrentState;
        if (IsComplete(quest)) return SubStatus.Complete;
        
        // Subscribe
        levelState.battle.OnLevelCompleted += state.levelCompleted = delegate (bool won)
        {
            state.gameWon = won;
            if (IsComplete(quest)) quest.Notify(true);
        };

        levelState.board.OnObjectDestroyed += state.objectDestroyed = delegate (BoardObject obj)
        {
            if(obj == null) return;
            // Objects flagged Block are skipped, and so are other objects that are not stones.
            if ((obj.Flags & BOFlags.Block) == BOFlags.Block) return;
            // After the first loss, further destructions are ignored, so Notify(false) is raised
            // once.
            if(state.lost) return;
            Stone stone = obj as Stone;
            if(stone == null) return;
            StoneColor color = stone.color;
            // Any shared bit is enough: a stone of mixed color fails the quest if one of its
            // colors is in Color.
            if ((color & Color) != 0) state.lost = true;
            // This can only be true when lost was just set on the line above, since an already
            // lost quest returned earlier.
            if (IsFailed(quest)) quest.Notify(false);
        };

        return SubStatus.Success;
    }
    public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
    {
        var state = (State)quest.CurrentState;
        if (state.levelCompleted != null)
        {
            levelState.battle.OnLevelCompleted -= state.levelCompleted;
            levelState.board.OnObjectDestroyed -= state.objectDestroyed;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Unknown;
        }
        return SubStatus.Unknown;
    }
    public override void Reset (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.lost = false;
        state.gameWon = false;
    }
    public override void ForceComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        // Lost is cleared as well, because a win alone does not complete the quest.
        state.lost = false;
        state.gameWon = true;
    }
    public override bool IsComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return !state.lost && state.gameWon;
    }
    public override bool IsFailed (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.lost;
    }

    public override string GetDescription (Quest quest, bool showProgress)
    {
        string key = quest.Definition.DescriptionKey;
        string desc = StoneTypeExt.ToIconString(StoneType.Normal, Color);
        string mask = GameManager.Localization[key + "_desc"];
        // Only {0}, the stone icon for Color, is filled in; progress is never shown.
        return string.Format(mask, desc);
    }

    [Serializable]
    class State : Quest.State
    {
        public bool lost;
        public bool gameWon;

        [NonSerialized] public LevelCompletedAction levelCompleted;
        [NonSerialized] public ObjectDestroyedAction objectDestroyed;
    }
}
