/*
 * Records the stars earned on each level of an island in one packed int and completes once every
 * level holds three. Subscribe attaches to the battle's level-completed event, writes the level's
 * CompletedQuests value into that level's two-bit slot, and saves the player. GetCurrentCount sums
 * the slots for the progress display. Initialize replaces any state of another type before the
 * casts used elsewhere.
 */
using Newtonsoft.Json;
using System;

[System.Serializable]
public class StarQuest : QuestGlobalDefinition {
    [System.Serializable]
    private class State : Game.Model.Quest.StateGlobal {
        /// <summary>
        /// Two bits per level, with level 1 in bits 0-1; sixteen bits cover 8 levels of up to 3
        /// stars each.
        /// </summary>
        public int LevelStars;

        [NonSerialized]
        public LevelCompletedAction levelCompleted;
    }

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

        // As in DefeatEnemyQuest, only levels below Config.TutorialMinLevel get a handler.
        if (levelState.levelID >= Config.TutorialMinLevel) {
            return SubStatus.Unknown;
        }

        levelState.battle.OnLevelCompleted += state.levelCompleted =
            delegate (bool won) {
                // Slot offset: for levelID 3 the index is 2 and the shift is 4, provided
                // Config.NumLevelPerIsland exceeds 2. The old two bits are cleared before the new
                // value is ORed in, so replaying a level overwrites its stars instead of adding to
                // them.
                int shift = ((levelState.levelID - 1) % Config.NumLevelPerIsland) * 2;
                state.LevelStars &= ~(3 << shift);
                state.LevelStars |= (levelState.level.CompletedQuests << shift);

                GameManager.PlayerManager.Save();
            };

        return SubStatus.Success;
    }

    public override SubStatus Unsubscribe(Game.Model.Quest quest, LevelState levelState) {
        State state = (State)quest.CurrentState;
        if (state.levelCompleted != null) {
            levelState.battle.OnLevelCompleted -= state.levelCompleted;

            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
        }

        return SubStatus.Unknown;
    }

    public override void Reset(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        state.LevelStars = 0;
    }

    public override void ForceComplete(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        state.LevelStars = 0xFFFF;
    }

    public override bool IsComplete(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;
        // 0xFFFF means every one of the 8 slots holds 3.
        return state.LevelStars >= 0xFFFF;
    }

    public override bool IsFailed(Game.Model.Quest quest) {
        return false;
    }

    public override string GetDescription(Game.Model.Quest quest, bool showProgress) {
        if (showProgress) {
            return string.Format("{0}/{1}", GetCurrentCount(quest), GetTotalCount());
        }
        else {
            return string.Format("q_collect_stars".LocalizedString(), Config.NumLevelPerIsland * 3, "stars".LocalizedString());
        }
    }

    public override int GetTotalCount() {
        // 24 stars, from 8 slots of 3 each, matching the 0xFFFF completion value.
        return 8 * 3;
    }

    public override int GetCurrentCount(Game.Model.Quest quest) {
        State state = (State)quest.CurrentState;

        int count = 0;
        // Adds up each two-bit slot. For example, LevelStars 0b1110 holds 2 in slot 0 and 3 in
        // slot 1, giving 5.
        for (int i = 0; i < 16; i += 2) {
            count += (state.LevelStars >> i) & 3;
        }
        return count;
    }
}
