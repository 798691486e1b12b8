/*
 * Declares the base class that every quest kind derives from. It holds common settings serialized
 * to JSON, plus the lifecycle calls that set up, attach, detach, reset and judge the progress
 * stored on the Quest passed in.
 */
using UnityEngine;
using System;
using Game.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public abstract class QuestDefinition : ScriptableObject
{ 
    /// <summary>
    /// These are flags, so values combine: Level | Daily is 5.
    /// </summary>
    [Flags] public enum QuestType
    {
        Null    = 0,
        Level   = 1 << 0,
        Island  = 1 << 1,
        Daily   = 1 << 2,
    }
    public enum SubStatus
    {
        Unknown,
        /// <summary>
        /// Fail shares the value 0 with Unknown, so callers cannot tell the two apart.
        /// </summary>
        Fail = Unknown,
        Success,
        Complete
    }

    [JsonProperty] public QuestType Type;
    [JsonProperty] public string DescriptionKey = string.Empty;
    [JsonProperty] public int Reward;

    public abstract void Initialize (Quest quest, LevelState state);
    public abstract SubStatus Subscribe (Quest quest, LevelState state);
    public abstract SubStatus Unsubscribe (Quest quest, LevelState state);
    public abstract void Reset (Quest quest);
    public abstract void ForceComplete (Quest quest);
    public abstract bool IsComplete (Quest quest);
    public abstract bool IsFailed (Quest quest);
    public abstract string GetDescription (Quest quest, bool showProgress);
    
}
