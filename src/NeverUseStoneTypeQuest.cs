/*
 * Fails when a destroyed board object has the configured StoneType and a color holding every bit
 * of Color. It completes when the level is won without such a loss. Unlike the color-only variant,
 * every board object is checked, not just stones. State keeps the flags and the handlers that
 * Unsubscribe detaches, and Initialize must run first.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class NeverUseStoneTypeQuest : QuestDefinition
{
    [JsonProperty] public StoneType StoneType;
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
            if(state.lost) return;
            StoneType type = obj.type;
            // Objects that are not a Stone have no color field and are tested as StoneColor.Null.
            StoneColor color = StoneColor.Null;
            Stone stone = obj as Stone;
            if(stone != null) color = stone.color;
            // All bits of Color must be present, so if two bits are set, a stone carrying only one
            // of them does not fail the quest.
            if (type == StoneType && (color & Color) == Color) state.lost = true;
            // This is only true right after lost is set above, since an already lost quest
            // returned earlier, so Notify(false) fires once.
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
        // Lost is cleared too, because IsComplete also needs it to be false.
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
        // The icon uses the configured type and color; progress is never shown.
        string desc = StoneTypeExt.ToIconString(StoneType, Color);
        string mask = GameManager.Localization[key + "_desc"];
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
