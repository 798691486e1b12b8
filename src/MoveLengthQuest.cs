/*
 * Completes once any combo reported by the battle is at least Length long. It never fails and does
 * not need the level to be won. The longest combo seen is kept in State, and Subscribe stores its
 * handler there so Unsubscribe can detach it.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Game.Model;

[Serializable]
public class MoveLengthQuest : QuestDefinition
{
    [JsonProperty] public int Length;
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
        levelState.battle.OnComboEnded += state.comboEnded = delegate (int count)
        {
            // Shorter combos never lower the record; with Length 5 and combos 3, 2, 6 the record
            // goes 3, 3, 6 and the quest completes on the third.
            if(count < state.maxLength) return;
            // Once the target is met the record stops changing, so Notify(true) fires only once.
            if(state.maxLength >= Length) return;
            state.maxLength = count;
            if (IsComplete(quest)) quest.Notify(true);
        };

        return SubStatus.Success;
    }
    public override SubStatus Unsubscribe (Quest quest, LevelState levelState)
    {
        var state = (State)quest.CurrentState;
        if (state.comboEnded != null)
        {
            levelState.battle.OnComboEnded -= state.comboEnded;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Unknown;
        }
        return SubStatus.Unknown;
    }
    public override void Reset (Quest quest)
    {
        var state = (State)quest.CurrentState;
        state.maxLength = 0;
    }
    public override void ForceComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        // Setting the record to Length is enough for IsComplete to hold.
        state.maxLength = Length;
    }
    public override bool IsComplete (Quest quest)
    {
        var state = (State)quest.CurrentState;
        return state.maxLength >= Length;
    }
    public override bool IsFailed (Quest quest)
    {
        return false;
    }

    public override string GetDescription (Quest quest, bool showProgress)
    {
        string key = quest.Definition.DescriptionKey;
        // The progress flag is ignored; only {0}, the required Length, is filled in.
        string mask = GameManager.Localization[key + "_desc"];
        return string.Format(mask, Length);
    }

    [Serializable]
    class State : Quest.State
    {
        public int maxLength;

        [NonSerialized] public ComboEndedAction comboEnded;
    }
}
