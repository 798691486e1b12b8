/*
 * Runtime quest record whose serialized part is only its state and claim flag. The definition and
 * the subscription flag are not serialized, so they must be reattached after loading. Most calls
 * pass straight to the QuestDefinition with this quest and the current level state, while
 * didSubscribe keeps subscribe and unsubscribe paired.
 */
using System;
using UnityEngine;

namespace Game.Model
{
  [Serializable]
  public class Quest
  {
    [NonSerialized]
    public QuestDefinition definition;
    [NonSerialized]
    public bool didSubscribe;
    public State CurrentState;
    public bool RewardClaimed;

    public Quest() {}

    public QuestDefinition Definition { get { return definition; } }
    /// <summary>
    /// These guarded properties fall back to false, empty or zero when no definition is attached.
    /// The methods below dereference the definition directly.
    /// </summary>
    public bool Completed { get { return Definition != null ? Definition.IsComplete(this) : false; } }
    public bool Failed { get { return Definition != null ? Definition.IsFailed(this) : false; } }
    public string Description { get { return Definition != null ? Definition.GetDescription(this, true) : string.Empty; } }
    public int Reward { get { return Definition != null ? Definition.Reward : 0; } }

    public void Initialize()
    {
      Definition.Initialize(this, GameManager.LevelState);
    }

    public bool Subscribe()
    {
      // A second Subscribe without an Unsubscribe in between returns false and does not register
      // twice.
      if (didSubscribe)
        return false;

      didSubscribe = true;
      Definition.Subscribe(this, GameManager.LevelState);
      return true;
    }

    public QuestDefinition.SubStatus Unsubscribe()
    {
      if (!didSubscribe)
        return QuestDefinition.SubStatus.Unknown;

      // The flag is cleared before calling the definition. A quest that was never subscribed
      // returns Unknown without touching the definition.
      didSubscribe = false;
      return Definition.Unsubscribe(this, GameManager.LevelState);
    }

    public void Reset()
    {
      if (!didSubscribe)
        return;

      Definition.Reset(this);
    }

    public void ForceComplete()
    {
      Definition.ForceComplete(this);
    }

    public string GetDescription(bool showProgress)
    {
      return Definition.GetDescription(this, showProgress);
    }

    public void Notify(bool complete = true)
    {
      Level level = GameManager.CurrentLevel;
      // Fires the current level's completed or failed callback, whichever matches the argument, if
      // one is set.
      if (complete)
      {
        if (level.OnQuestCompleted != null)
          level.OnQuestCompleted.Invoke(this);
      }
      else
      {
        if (level.OnQuestFailed != null)
          level.OnQuestFailed.Invoke(this);
      }
    }

    [Serializable]
    public class State
    {
      public State() {}
    }

    [Serializable]
    public class StateGlobal : State
    {
      public bool dismissed;
      public bool claimed;

      public StateGlobal() {}
    }
  }
}
