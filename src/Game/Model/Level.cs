/*
 * Persists one level's progress: its ID, won and claimed flags, and a Quest array. Initialize runs
 * once per instance. Because its flag is NonSerialized, it runs again after loading and syncs the
 * quests with the LevelInfo definitions. LevelStart subscribes quests that are not yet done.
 * LevelQuit unsubscribes all of them and records the completed ones on the player. LevelCompleted
 * resets quests and sets flags. Each of the last two saves by storing this object in
 * Player.Progress.
 */
using System;

namespace Game.Model
{
    [Serializable]
    public class Level
    {
        /// <summary>
        /// The handler fields are NonSerialized, so they are empty after loading.
        /// </summary>
        [NonSerialized]
        public QuestCompleted OnQuestCompleted;
        [NonSerialized]
        public QuestFailed OnQuestFailed;


        [NonSerialized]
        private bool _isInitialized;


        public Level(LevelInfo levelInfo)
        {
            Initialize(levelInfo);
        }



        public int ID { get; internal set; }
        public bool Won { get; internal set; }
        public bool ClaimedReward { get; internal set; }
        public Quest[] Quests { get; internal set; }
        public bool IsInitialized
        {
            get { return _isInitialized; }
        }
        public int CompletedQuests
        {
            get
            {
                int compRet = 0; 
                for (int i = 0, length = Quests.Length; i < length; i++)
                {
                    if (Quests[i].Completed)
                    {
                        compRet++;
                    }
                }
                return compRet;
            }
        }



        public void Initialize(LevelInfo levelInfo)
        {
            if (IsInitialized)
            {
                return;
            }
            _isInitialized = true;

            ID = levelInfo.levelID;


            // After loading with no saved quests, or on first construction, the array starts out
            // empty.
            if (Quests == null)
            {
                Quests = new Quest[0];
            }
            
            // The length before resizing is kept, so the loop below can tell existing quest slots
            // from newly added ones.
            int questsSize = Quests.Length;
            int levelQuestsSize = 0;

            // Only non-null definitions are counted, and the filling loop below skips null
            // entries in levelInfo.quests.
            for (int i = 0, length = levelInfo.quests.Length; i < length; i++)
            {
                if (levelInfo.quests[i] != null)
                    levelQuestsSize++;
            }
            if (Quests.Length != levelQuestsSize)
            {
                // Truncates or grows the array while keeping existing entries by position.
                // Example: 3 saved quests against 2 definitions keeps the first two.
                var quests = new Quest[levelQuestsSize];
                Array.Copy(Quests, quests, Math.Min(Quests.Length, levelQuestsSize));
                Quests = quests;
            }

            for (int i = 0, d = 0; i < levelQuestsSize; i++, d++)
            {
                // Skips null definitions. This cannot run past the end, because levelQuestsSize
                // counted exactly the non-null entries. Example: [A, null, B] maps A to slot 0 and
                // B to slot 1.
                while (levelInfo.quests[d] == null)
                    d++;
                if (i < questsSize && Quests[i] != null)
                {
                    // An existing quest keeps its saved state and only gets its definition
                    // reassigned.
                    Quests[i].definition = levelInfo.quests[d];
                    Quests[i].Initialize();
                }
                else
                {
                    var quest = new Quest();
                    quest.definition = levelInfo.quests[d];
                    Quests[i] = quest;
                    Quests[i].Initialize();
                }
            }
        }

        public void LevelStart(LevelState state)
        {
            for (int i = 0, length = Quests.Length; i < length; i++)
            {
                if (!Quests[i].Completed)
                {
                    Quests[i].Subscribe();
                }
            }
        }

        public void LevelCompleted(bool won, bool rewardClaimed)
        {
            ResetQuests();

            // The flags are only ever raised here, so a later loss does not clear an earlier win.
            if (won)
                Won = won;
            if (rewardClaimed)
                ClaimedReward = rewardClaimed;

            Save();

            var appsFlyerManager = GameManager.AF;
            if (appsFlyerManager != null)
            {
                //Tracking Levels Achieved
                appsFlyerManager.TrackLevelAchieved(ID);
            }
        }

        public QuestDefinition.SubStatus[] LevelQuit()
        {
            var result = new QuestDefinition.SubStatus[Quests.Length];
            // The list is rebuilt on every quit, so it reflects only this play.
            GameManager.Player.LastQuestsCompleted.Clear();
            for (int i = 0, length = Quests.Length; i < length; i++)
            {
                result[i] = Quests[i].Unsubscribe();
                if (result[i] == QuestDefinition.SubStatus.Complete)
                {
                    GameManager.Player.LastQuestsCompleted.Add(Quests[i]);
                }
            }
            // Stays -1 when no quest reported Complete on unsubscribing.
            GameManager.Player.LastQuestLevelEarned = GameManager.Player.LastQuestsCompleted.Count > 0 ? ID : -1;
            Save();
            return result;
        }

        public void Save()
        {
            GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
            // The save goes through Progress[ID], so this object replaces whatever was stored for
            // that level.
            GameManager.Player.Progress[ID] = this;
            GameManager.PlayerManager.Save();
        }

        public void ResetQuests(bool force = false)
        {
            if (force)
            {
                for (int i = 0, length = Quests.Length; i < length; i++)
                {
                    Quests[i].Reset();
                }
            }
            else
            {
                for (int i = 0, length = Quests.Length; i < length; i++)
                {
                    // Without force, incomplete quests are reset, and so are completed quests that
                    // also report Failed. Quests that completed without failing keep their state.
                    if (!Quests[i].Completed)
                    {
                        Quests[i].Reset();
                    }
                    else if (Quests[i].Failed)
                    {
                        Quests[i].Reset();
                    }
                }
            }
        }
    }
}
