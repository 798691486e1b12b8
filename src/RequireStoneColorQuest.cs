/*
 * Completes once the board has held at least Limit stones whose color exactly equals StoneColor at
 * any point. It never fails and needs no win. Subscribe counts the board right away and again
 * after every turn through stateUpdate. The peak is kept in State, along with the turn handler
 * that Unsubscribe detaches.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class RequireStoneColorQuest : QuestDefinition
{
    [JsonProperty] public int Limit;
    [JsonProperty] public StoneColor StoneColor;
    
    public override void Initialize (Quest quest, LevelState levelState)
    {
        if (quest.CurrentState == null) quest.CurrentState = new State();
        else if (!(quest.CurrentState is State)) quest.CurrentState = new State();
    }
    public override SubStatus Subscribe (Quest quest, LevelState levelState)
    {
        State state = (State)quest.CurrentState;
        // A completed quest returns before anything is counted or attached. Otherwise the board is
        // counted once right away, so stones present before the first turn ends also count.
        if (IsComplete(quest)) return SubStatus.Complete;
        // Init values
        
        stateUpdate(quest, levelState);
        // Subscribe
        levelState.board.OnCurrentTurnEnded += state.turnEnded = delegate ()
        {
            stateUpdate(quest, levelState);
        };
       

        return SubStatus.Success;
    }

    private void stateUpdate(Quest quest, LevelState levelState)
    {
        // Returning when already complete limits Notify(true) to the single update that reaches
        // Limit.
        if(IsComplete(quest)) return;
        
        State state = (State)quest.CurrentState;
        int count = 0;
        for(int i = 0, n =levelState.board.Tiles.Length; i < n; i ++ )
        {
            Tile tile = levelState.board.Tiles[i];
            // This is exact equality, unlike the bit tests in the other quests, so a stone with
            // extra color bits is not counted.
            if(tile.stone != null && tile.GetColor() == StoneColor) count ++;
        }
        // Keeps the peak: with Limit 8 and counts 5, 7, 6, 9, the peak goes 5, 7, 7, 9 and the
        // quest completes on the fourth count.
        state.maxCount = Mathf.Max(count, state.maxCount);
        if (IsComplete(quest)) quest.Notify(true);
    }

    public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
    {
        var state = (State)quest.CurrentState;
        // Only the turn handler is attached, so it alone shows that Subscribe ran.
        if (state.turnEnded != null)
        {
            levelState.board.OnCurrentTurnEnded -= state.turnEnded;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Unknown;
        }
        return SubStatus.Unknown;
    }
    public override void Reset (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.maxCount = 0;
    }
    public override void ForceComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.maxCount = Limit;
    }
    public override bool IsComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.maxCount >= Limit;
    }
    public override bool IsFailed (Quest quest)
    {
        return false;
    }

    public override string GetDescription (Quest quest, bool showProgress)
    {
        State state =(State)quest.CurrentState;
        string key = quest.Definition.DescriptionKey;
        string stone = StoneTypeExt.ToIconString(StoneType.Normal, StoneColor);
        if (showProgress )
        {
            string mask = GameManager.Localization[key + "_desc_prog"];
            // {0} is Limit, {1} the icon and {2} the peak count.
            return string.Format(mask, Limit, stone, state.maxCount);
        }
        else
        {
            string mask = GameManager.Localization[key + "_desc"];
            return string.Format(mask, Limit, stone);
        }
    }

    [Serializable]
    class State : Quest.State
    {
        public int maxCount;

        [NonSerialized] public CurrentTurnEndedAction turnEnded;
    }
}
