/*
 * Fails when Amount heroes whose color shares a bit with Color have died, and completes when the
 * level is won with fewer deaths. The death count and the win flag live in State. Subscribe
 * attaches hero-death and level-end handlers and keeps them in State so Unsubscribe can detach
 * them. Initialize must run first, since every method casts CurrentState.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class NeverDieQuest : QuestDefinition
{
    [JsonProperty, BitMask(typeof(StoneColor))] public StoneColor Color;
    /// <summary>
    /// The default of 1 means one matching death fails the quest; that value also selects the
    /// "_once" text keys.
    /// </summary>
    [JsonProperty] public int Amount = 1;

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
        levelState.battle.OnHeroDied += state.heroDied = delegate (Hero hero)
        {
            if ((hero.color & Color) == 0) return;
            // Deaths are capped at Amount, so Notify(false) is sent only on the death that reaches
            // it.
            if (state.died >= Amount) return;
            state.died++;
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
            levelState.battle.OnHeroDied -= state.heroDied;
            levelState.battle.OnLevelCompleted -= state.levelCompleted;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Unknown;
        }
        return SubStatus.Unknown;
    }
    public override void Reset (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.died = 0;
        state.gameWon = false;
    }
    public override void ForceComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        // Deaths are cleared too, since IsComplete needs fewer than Amount.
        state.died = 0;
        state.gameWon = true;
    }
    public override bool IsComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.gameWon && state.died < Amount;
    }
    public override bool IsFailed (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.died >= Amount;
    }

    public override string GetDescription (Quest quest, bool showProgress)
    {
        State state =(State)quest.CurrentState;
        string key = quest.Definition.DescriptionKey;
        string color = StoneColorExt.ToMixedString(Color);
        // The trailing space separates a non-empty color name from the text after it; an empty or
        // null name is left as is.
        if (color != null && color.Length > 0) color += " ";
        if (showProgress )
        {
            // With Amount 1 the key is DescriptionKey + "_desc_prog_once"; otherwise it is
            // DescriptionKey + "_desc_prog".
            key = key + "_desc_prog" + (Amount == 1 ? "_once" : string.Empty);
            string mask = GameManager.Localization[key];
            // {0} is the color text, {1} Amount and {2} the deaths so far.
            return string.Format(mask, color, Amount, state.died);
        }
        else
        {
            key = key + "_desc" + (Amount == 1 ? "_once" : string.Empty);
            string mask = GameManager.Localization[key];
            return string.Format(mask, color, Amount);
        }
    }

    [Serializable]
    class State : Quest.State
    {
        public int died;
        public bool gameWon;

        [NonSerialized] public HeroDiedAction heroDied;
        [NonSerialized] public LevelCompletedAction levelCompleted;
    }
}
