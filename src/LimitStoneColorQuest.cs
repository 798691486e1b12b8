/*
 * Tracks the highest number of board stones that share any color bit with Color, and fails the
 * quest once that peak reaches Limit. It completes the quest when the level is won without
 * failing. Initialize must put a State in quest.CurrentState first, since every other method casts
 * it. Subscribe attaches a turn-end counter and a level-completed handler and keeps both delegates
 * in State, so Unsubscribe can detach the same instances. Progress fields are serialized, but the
 * handler fields are not.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class LimitStoneColorQuest : QuestDefinition
{
    [JsonProperty] public int Limit;
    [JsonProperty] public StoneColor Color;
    public override void Initialize (Quest quest, LevelState levelState)
    {
        // An existing State is kept so saved progress survives; only a missing or foreign-typed
        // state is replaced.
        if (quest.CurrentState == null) quest.CurrentState = new State();
        else if (!(quest.CurrentState is State)) quest.CurrentState = new State();
    }
    public override SubStatus Subscribe (Quest quest, LevelState levelState)
    {
        State state = (State)quest.CurrentState;
        // An already completed quest attaches nothing, so Unsubscribe has nothing to detach.
        if (IsComplete(quest)) return SubStatus.Complete;
        
        // Subscribe
        levelState.board.OnCurrentTurnEnded += state.turnEnded = delegate ()
        {
            // Once failed, counting stops, so Notify(false) is raised only on the turn that
            // crosses Limit.
            if (IsFailed(quest)) return;
            int count = 0;
            for(int i = 0, n =levelState.board.Tiles.Length; i < n; i ++ )
            {
                Tile tile = levelState.board.Tiles[i];
                if(tile.HasStone())
                {
                    Stone stone = (Stone)tile.stone;
                    // Any shared bit counts, so a stone of mixed color matches if one of its
                    // colors is in Color.
                    if((stone.color & Color) == 0) continue;
                    count ++;
                }
            }
            // This keeps the highest count seen, not the current one: with Limit 5 and turn counts
            // 3, 6, 2, the value goes 3, then 6, and stays 6, failing on the second turn.
            state.currentAmount = Mathf.Max(count, state.currentAmount);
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
        // The handler is non-null only after Subscribe has attached both handlers on this State
        // object.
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
        return state.gameWon && !IsFailed(quest);
    }
    public override bool IsFailed (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.currentAmount >= Limit;
    }

    public override string GetDescription (Quest quest, bool showProgress)
    {
        try
        {
            State state =(State)quest.CurrentState;
            string key = quest.Definition.DescriptionKey;
            string desc = StoneTypeExt.ToIconString(StoneType.Normal, Color);
            if (showProgress )
            {
                string mask = GameManager.Localization[key + "_desc_prog"];
                // The placeholders are {0} Limit, {1} the stone icon and {2} the peak count.
                return string.Format(mask, Limit, desc, state.currentAmount);
            }
            else
            {
                string mask = GameManager.Localization[key + "_desc"];
                return string.Format(mask, Limit, desc);
            }
        }
        catch(Exception e)
        {
            // Any failure in the lookup or formatting is logged and gives an empty description.
            Log.LogException("GetDescription", e);
            return string.Empty;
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
