/*
 * Counts kills of one enemy type across levels and completes once the tally reaches KillCount.
 * Initialize makes sure the quest carries this class's State and replaces any state of another
 * type. Subscribe attaches a defeat handler that increments the tally, and Unsubscribe removes it
 * and reports whether the goal is met. GetTotalCount and GetCurrentCount expose the target and the
 * tally for progress displays.
 */
using Newtonsoft.Json;
using System;

[System.Serializable]
public class DefeatEnemyQuest : QuestGlobalDefinition {
    [JsonProperty]
    public int IslandID;
    [JsonProperty]
    public int EnemyID;
    [JsonProperty]
    public int KillCount;

    [System.Serializable]
    private class State : Game.Model.Quest.StateGlobal {
        public int killCount;

        [NonSerialized]
        public EnemyDefeatedAction enemyDefeated;
    }

    /// <summary>
    /// Replacing a state of another type here is what lets the later direct casts to State succeed.
    /// </summary>
    public override void Initialize(Game.Model.Quest quest, LevelState levelState) {
        if (quest.CurrentState == null) {
            quest.CurrentState = new State();
        }
        else {
            State state = quest.CurrentState as State;
            if (state == null) {
                quest.CurrentState = new State();
            }
        }
    }

    public override SubStatus Subscribe(Game.Model.Quest quest, LevelState levelState) {
        State state = (State)quest.CurrentState;

        if (IsComplete(quest)) {
            return SubStatus.Complete;
        }

        // Handlers are attached only for levels whose levelID is below Config.TutorialMinLevel.
        // Other levels report Unknown and count no kills.
        if (levelState.levelID >= Config.TutorialMinLevel) {
            return SubStatus.Unknown;
        }

        // The handler is stored so Unsubscribe can remove this exact delegate.
        levelState.battle.OnEnemyDefeated += state.enemyDefeated =
            delegate (Enemy enemy) {
                if (enemy.Identifier() != EnemyID) {
                    // only enemies of the tracked type count.
                    return;
                }
                ++state.killCount;
            };

        return SubStatus.Success;
    }

    public override SubStatus Unsubscribe(Game.Model.Quest quest, LevelState levelState) {
        State state = (State)quest.CurrentState;
        if (state.enemyDefeated != null) {
            levelState.battle.OnEnemyDefeated -= state.enemyDefeated;

            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
        }

        return SubStatus.Unknown;
    }

    public override void Reset(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        state.killCount = 0;
    }

    public override void ForceComplete(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        state.killCount = KillCount;
    }

    public override bool IsComplete(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        // With KillCount 0 the quest is already complete, so Subscribe returns Complete before
        // attaching anything.
        return state.killCount >= KillCount;
    }

    public override bool IsFailed(Game.Model.Quest quest) {
        return false;
    }

    public override string GetDescription(Game.Model.Quest quest, bool showProgress) {
        State state = (State)quest.CurrentState;
        // With showProgress the result is a tally such as 3/5. Otherwise it is a localized
        // sentence, using the plural format only when more than one kill is required.
        if (showProgress) {
            return string.Format("{0}/{1}", state.killCount, KillCount);
        }
        else {
            var monsterName = GameManager.Get.MonsterWithID(EnemyID).name.LocalizedString();

            if (KillCount > 1) {
                return string.Format("q_defeat_x_times".LocalizedString(), KillCount, monsterName);
            }
            else {
                return string.Format("q_defeat_x".LocalizedString(), monsterName);
            }
        }
    }

    public override int GetTotalCount() {
        return KillCount;
    }

    public override int GetCurrentCount(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        return state.killCount;
    }
}
