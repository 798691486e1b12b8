/*
 * Base for quests that track a count across levels and grant experience, gold and gems; subclasses
 * report the target and current counts for progress displays.
 */
using Newtonsoft.Json;
using System;

[System.Serializable]
public abstract class QuestGlobalDefinition : QuestDefinition {
    [JsonProperty]
    public int RewardExperience;
    [JsonProperty]
    public int RewardGold;
    [JsonProperty]
    public int RewardGems;

    public abstract int GetTotalCount();

    public abstract int GetCurrentCount(Game.Model.Quest quest);
}
