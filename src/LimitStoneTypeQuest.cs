/*
 * After each turn, counts the board stones of one StoneType whose color holds every bit of Color.
 * It fails the quest when a turn's count reaches Limit and completes it when the level is won
 * before that. State holds the progress and the two attached delegates, which Unsubscribe needs to
 * detach the same instances. Initialize must run first because every other method casts
 * CurrentState to State.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class LimitStoneTypeQuest : QuestDefinition
{
    [JsonProperty] public int Limit;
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
        levelState.board.OnCurrentTurnEnded += state.turnEnded = delegate ()
        {
            if (IsFailed(quest)) return;
            int count = 0;
            for(int i = 0, n =levelState.board.Tiles.Length; i < n; i ++ )
            {
                Tile tile = levelState.board.Tiles[i];
                // All bits of Color must be present: if Color holds two bits, a tile carrying only
                // one of them is not counted.
                if(tile.stone != null
                    && tile.stone.type == StoneType
                    && (tile.GetColor() & Color) == Color) count ++;
            }
            // The stored value is this turn's count, not a maximum, so it can fall between turns;
            // with Limit 4 and counts 2, 1, 4 it goes 2, 1, 4 and fails on the third turn.
            if (state.currentAmount >= Limit) state.currentAmount = Limit;
            else state.currentAmount = count;
            // The early return above limits Notify(false) to the one turn that reaches Limit.
            if(IsFailed(quest)) quest.Notify(false);
        };
        levelState.battle.OnLevelCompleted += state.levelCompleted = delegate (bool won)
        {
            state.gameWon = won;
            if (IsComplete(quest)) quest.Notify(true);
        };

        return SubStatus.Success;
    }
    public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
    {
        var state = (State)quest.CurrentState;
        if (state.levelCompleted != null)
        {
            levelState.board.OnCurrentTurnEnded -= state.turnEnded;
            levelState.battle.OnLevelCompleted -= state.levelCompleted;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Unknown;
        }
        return SubStatus.Unknown;
    }
    public override void Reset (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.gameWon = false;
        state.currentAmount = 0;
    }
    public override void ForceComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.gameWon = true;
    }
    public override bool IsComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        // A won level still counts as incomplete if some earlier turn's count reached Limit.
        return state.gameWon && !IsFailed(quest);
    }
    public override bool IsFailed (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.currentAmount >= Limit;
    }

    public override string GetDescription (Quest quest, bool showProgress)
    {
        State state =(State)quest.CurrentState;
        string key = quest.Definition.DescriptionKey;
        // The icon uses the configured StoneType, unlike the color-only limit quest.
        string desc = StoneTypeExt.ToIconString(StoneType, Color);
        if (showProgress )
        {
            string mask = GameManager.Localization[key + "_desc_prog"];
            // {0} is Limit, {1} the icon and {2} the last stored count.
            return string.Format(mask, Limit, desc, state.currentAmount);
        }
        else
        {
            string mask = GameManager.Localization[key + "_desc"];
            return string.Format(mask, Limit, desc);
        }
    }

    [Serializable]
    class State : Quest.State
    {
        public bool gameWon;
        public int currentAmount;

        [NonSerialized] public CurrentTurnEndedAction turnEnded;
        [NonSerialized] public LevelCompletedAction levelCompleted;
    }
}
