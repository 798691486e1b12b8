/*
 * A quest definition that is met when, at some check, the board holds at least Limit stones of
 * StoneType whose colour includes every bit in Color. The per-quest State keeps the highest count
 * seen so far, plus the handlers. Subscribe attaches recount handlers to the board's
 * special-stone-created and turn-ended events, and Unsubscribe removes them. The quest completes
 * once maxCount reaches Limit and never fails.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class RequireStoneTypeQuest : QuestDefinition
{

    [System.Serializable]
    class State : Game.Model.Quest.State
    {
        /// <summary>
        /// The highest count over all checks; it only drops through Reset.
        /// </summary>
        public int maxCount;
        [System.NonSerialized]
        public SpecialStoneCreatedAction stoneCreated;
        [System.NonSerialized]
        public CurrentTurnEndedAction turnEnded;
    }

    [JsonProperty]
    public int Limit;

    [JsonProperty]
    public StoneType StoneType;

    [JsonProperty]
    [BitMask(typeof(StoneColor))]
    public StoneColor Color;





    public RequireStoneTypeQuest() : base() { }

    public void CheckStoneCount(Game.Model.Quest quest, LevelState levelState)
    {
        // Once complete, further events return here, so Notify(true) is sent only on the call that
        // first reaches Limit.
        if (IsComplete(quest))
        {
            return;
        }

        int maxCount = 0;
        var state = (State)quest.CurrentState;

        for (int i = 0; i < levelState.board.Tiles.Length; i++)
        {
            var tile = levelState.board.Tiles[i];
            // The tile's colour must contain all the bits of Color. A tile with only one of two
            // requested bits does not count, and a Color of 0 matches any coloured stone.
            if (tile.stone != null && tile.stone.type == StoneType && (tile.GetColor() & Color) == Color)
            {
                maxCount++;
            }
        }

        // The maximum is kept, so later boards with fewer matching stones do not undo progress.
        state.maxCount = Mathf.Max(maxCount, state.maxCount);

        if (IsComplete(quest))
        {
            quest.Notify(true);
        }
    }

    #region Implementation of QuestDefinition

    public override void Initialize(Game.Model.Quest quest, LevelState levelState)
    {
        // A state of another quest's type fails the as-cast and is replaced, which starts the
        // progress from zero.
        if (quest.CurrentState == null)
        {
            quest.CurrentState = new State();
        }
        else if (quest.CurrentState as State == null)
        {
            quest.CurrentState = new State();
        }
    }

    public override SubStatus Subscribe(Game.Model.Quest quest, LevelState levelState)
    {
        State state = (State)quest.CurrentState;

        if (IsComplete(quest))
        {
            // An already complete quest attaches no handlers, and a later Unsubscribe then returns
            // Unknown.
            return SubStatus.Complete;
        }

        // The delegate is stored and attached in one expression, so the same instance can be
        // removed later.
        levelState.board.OnSpecialStoneCreated += state.stoneCreated = delegate 
        {
            CheckStoneCount(quest, levelState);
        };

        levelState.board.OnCurrentTurnEnded += state.turnEnded = delegate 
        {
            CheckStoneCount(quest, levelState);
        };

        return SubStatus.Success;
    }

    public override SubStatus Unsubscribe(Game.Model.Quest quest, LevelState levelState)
    {
        State state = (State)quest.CurrentState;

        // When both handlers are set, both are detached in this call.
        if (state.stoneCreated != null)
        {
            levelState.board.OnSpecialStoneCreated -= state.stoneCreated;
            if (state.turnEnded != null)
            {
                levelState.board.OnCurrentTurnEnded -= state.turnEnded;
            }
            // The handler fields are not cleared here.
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
        }

        if (state.turnEnded != null)
        {
            levelState.board.OnCurrentTurnEnded -= state.turnEnded;
            return IsComplete(quest) ? SubStatus.Complete : SubStatus.Success;
        }

        // Reached when neither handler is set, for example after an early Complete from Subscribe
        // or after loading.
        return SubStatus.Unknown;
    }

    public override void Reset(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        state.maxCount = 0;
    }

    public override void ForceComplete(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        // Meets IsComplete without sending any notification.
        state.maxCount = Limit;        
    }

    public override bool IsComplete(Game.Model.Quest quest)
    {
        State state = (State)quest.CurrentState;
        return state.maxCount >= Limit;
    }

    public override bool IsFailed(Game.Model.Quest quest)
    {
        return false;
    }

    public override string GetDescription(Game.Model.Quest quest, bool showProgress)
    {
        State state = (State)quest.CurrentState;
        string key = quest.Definition.DescriptionKey;
        string stoneTypeIcon = StoneType.ToIconString(Color);
        if (showProgress)
        {
            string format = GameManager.Localization[key + "_desc_prog"];
            // The progress format receives {0} the limit, {1} the stone icon and {2} the best
            // count.
            return string.Format(format, Limit, stoneTypeIcon, state.maxCount);
        }
        else
        {
            string format = GameManager.Localization[key + "_desc"];
            return string.Format(format, Limit, stoneTypeIcon);
        }
    }

    #endregion
}
