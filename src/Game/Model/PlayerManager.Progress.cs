using System;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;

namespace Game.Model
{
	/// <summary>
	/// Levels, islands, tutorial, win streak, achievements and notifications.
	/// </summary>
	public partial class PlayerManager
	{
		/// <summary>
		/// A win streak ends when no level is won for a day.
		/// </summary>
		private const double WinStreakSeconds = 24 * 60 * 60;

		#region Levels

		/// <summary>
		/// The highest won level below the tutorial levels, or -1 when none was won.
		/// </summary>
		public static int LastLevelID(Player player)
		{
			int id = -1;
			if (player.Progress != null)
			{
				foreach (var level in player.Progress.Values)
				{
					if (level.Won && level.ID < Config.TutorialMinLevel && level.ID > id)
						id = level.ID;
				}
			}
			return id;
		}

		public Level LastLevel()
		{
			int id = LastLevelID(Player);
			return id < 0 ? null : Player.Progress[id];
		}

		public int LevelsCompleted()
		{
			int count = 0;
			foreach (var level in Player.Progress.Values)
			{
				if (level.Won && level.ID < Config.TutorialMinLevel)
					count++;
			}
			return count;
		}

		/// <summary>
		/// Nothing comes before the first level, so ids below 1 count as completed and level 1 as
		/// unlocked.
		/// </summary>
		public bool IsLevelCompleted(int id)
		{
			if (id < 1)
			{
				return true;
			}
			Level level = GetProgressLevel(id);
			return level != null && level.Won;
		}

		public bool IsLevelUnlocked(int id)
		{
			return IsLevelCompleted(id - 1) && IsIslandUnlocked((id - 1) / Config.NumLevelPerIsland + 1);
		}

		public bool IsLevelRewardClaimed(int id)
		{
			Level level = GetProgressLevel(id);
			return level != null && level.ClaimedReward;
		}

		public Level GetProgressLevel(int id)
		{
			Level level;
			return Player.Progress.TryGetValue(id, out level) ? level : null;
		}

		/// <summary>
		/// A new level goes into the progress only when keep is set, so that every view asking
		/// for it shares the one that gets saved.
		/// </summary>
		public Level GetLevelOrNew(LevelInfo levelInfo, bool keep = false)
		{
			Level level = GetProgressLevel(levelInfo.levelID);
			if (level == null)
			{
				level = new Level(levelInfo);
				if (keep)
					Player.Progress[level.ID] = level;
			}
			return level;
		}

		/// <summary>
		/// Energy is taken when the first move is made.
		/// </summary>
		public void StartLevel(LevelInfo levelInfo)
		{
			if (!HasInfiniteEnergy())
			{
				SubtractEnergy(EnergyRequired(levelInfo));
				if (!CanStartLevel(levelInfo))
					Player.Analytics.RanOutOfEnergy++;
			}
			Save();
		}

		public void StopLevel(LevelInfo levelInfo)
		{
			Player.LastLevelPlayedInSession = levelInfo.levelID;
			Save();
		}

		/// <summary>
		/// Counts every battle left, won or not.
		/// </summary>
		public void BattlePlayed(bool won, bool finished, int livesLost)
		{
			Player.Analytics.TotalBattlesPlayed++;
			if (won)
				Player.Analytics.TotalBattlesWon++;
			Save();
		}

		/// <summary>
		/// Gold for one defeated enemy: the bonus wave rate of the island, once per wave reached.
		/// </summary>
		public int AddEnemyDefeatReward(LevelInfo levelInfo, int wave)
		{
			return Mathf.CeilToInt(levelInfo.GetIsland() * Config.BonusWaveCoinMultiplier) * (wave + 1);
		}

		/// <summary>
		/// Kills in tutorial levels are not counted.
		/// </summary>
		public void RegisterEnemyKill(int island, int level)
		{
			if (level >= Config.TutorialMinLevel)
			{
				return;
			}
			var kills = Player.Analytics.EnemiesKilledOnIsland;
			while (kills.Count < island)
			{
				kills.Add(0);
			}
			kills[island - 1]++;
		}

		public int GetEnemiesKilledOnIsland(int islandIndex)
		{
			var kills = Player.Analytics.EnemiesKilledOnIsland;
			return islandIndex >= 0 && islandIndex < kills.Count ? kills[islandIndex] : 0;
		}

		/// <summary>
		/// The dragon is the last enemy of the last wave. It moves from the next dragons to the
		/// defeated ones; a dragon defeated before is returned as it is.
		/// </summary>
		public Monster AwardDragonKill(LevelInfo levelInfo)
		{
			EnemyWave wave = levelInfo.waves[levelInfo.num_waves - 1];
			int monsterId = wave.enemies[wave.num_enemies - 1].monsterID;

			Monster monster = Player.DefeatedMonsters.Find(m => m.MonsterIdentifier == monsterId);
			if (monster != null)
			{
				return monster;
			}
			monster = Player.NextMonsters.Find(m => m.MonsterIdentifier == monsterId);
			if (monster == null)
			{
				monster = new Monster(GameManager.Get.MonsterWithID(monsterId));
			}
			Player.SetMonsterDefeated(monster, DateTime.UtcNow, levelInfo.levelID);

			if (OnMonsterListChanged != null)
				OnMonsterListChanged(Player);
			Save();
			return monster;
		}

		#endregion

		#region Islands

		/// <summary>
		/// Islands are numbered from 1; a profile not yet migrated to islands is on the first.
		/// </summary>
		public int LastUnlockedIsland()
		{
			return Mathf.Max(1, Player.Island);
		}

		public bool IsIslandUnlocked(int island)
		{
			return island <= LastUnlockedIsland();
		}

		public Island GetIslandOrNew(LevelInfo levelInfo)
		{
			return GetIslandOrNew(levelInfo.GetIsland() - 1, true);
		}

		/// <summary>
		/// Takes a 0-based index; missing islands up to it are added. Loaded islands have no quest
		/// definitions until initialised.
		/// </summary>
		public Island GetIslandOrNew(int islandIndex, bool initialize)
		{
			var islands = Player.Islands;
			while (islands.Count <= islandIndex)
			{
				islands.Add(new Island(islands.Count + 1));
			}
			Island island = islands[islandIndex];
			if (initialize)
				island.LazyInit();
			return island;
		}

		/// <summary>
		/// Stars of the island's levels, by 0-based island index.
		/// </summary>
		public int GetIslandStars(int islandIndex)
		{
			int stars = 0;
			foreach (var level in Player.Progress.Values)
			{
				if (level.ID < Config.TutorialMinLevel && (level.ID - 1) / Config.NumLevelPerIsland == islandIndex)
					stars += level.CompletedQuests;
			}
			return stars;
		}

		public int GetCollectedStars()
		{
			int stars = 0;
			foreach (var level in Player.Progress.Values)
			{
				if (level.ID < Config.TutorialMinLevel)
					stars += level.CompletedQuests;
			}
			return stars;
		}

		/// <summary>
		/// The gate after an island needs IslandStarRequirement stars per island; diamondsNeeded
		/// gets the stars missing, which the map charges in gems.
		/// </summary>
		public bool CanUnlockIsland(int island, out int diamondsNeeded)
		{
			diamondsNeeded = Mathf.Max(0, island * Config.IslandStarRequirement - GetCollectedStars());
			return diamondsNeeded == 0;
		}

		public void UnlockNextIsland(int diamonds)
		{
			if (diamonds > 0)
			{
				ChangeDiamonds(-diamonds);
			}
			Player.Island++;
			Island island = GetIslandOrNew(Player.Island - 1, true);
			var kills = Player.Analytics.EnemiesKilledOnIsland;
			while (kills.Count < Player.Island)
			{
				kills.Add(0);
			}

			if (OnIslandUnlocked != null)
				OnIslandUnlocked(island);
			Save();
		}

		#endregion

		#region Tutorial, win streak, achievements

		public bool IsInTutorial()
		{
			return Player.TutsPlayed < Config.MaxTutorialStep;
		}

		public bool IsInTutorialCharacter(int levelId)
		{
			return IsInTutorial() && levelId >= Config.TutorialMinLevel;
		}

		public int WinStreakLevel()
		{
			return Player.WinStreakLevel;
		}

		/// <summary>
		/// Each win raises the streak up to its top level and gives another day to win again.
		/// </summary>
		public void LevelUpWinStreak()
		{
			if (Player.WinStreakLevel == 0)
			{
				Player.WinStreakStartTime = DateTime.UtcNow;
			}
			Player.WinStreakLevel = Mathf.Min(Player.WinStreakLevel + 1, Config.WinStreakMaxLevel);
			Player.WinStreakExpireTime = DateTime.UtcNow.AddSeconds(WinStreakSeconds);
			Save();
		}

		public void ResetWinStreak()
		{
			Player.WinStreakLevel = 0;
			Player.WinStreakStartTime = Player.WinStreakExpireTime = DateTimeExtensions.GetInvalid();
			if (OnWinStreakStopped != null)
				OnWinStreakStopped();
			Save();
		}

		public void DebugSetWinStreakLevel(int level)
		{
			level = Mathf.Clamp(level, 0, Config.WinStreakMaxLevel);
			if (level == 0)
			{
				ResetWinStreak();
				return;
			}
			if (!Player.WinStreakStartTime.IsValid())
			{
				Player.WinStreakStartTime = DateTime.UtcNow;
			}
			Player.WinStreakLevel = level - 1;
			LevelUpWinStreak();
		}

		/// <summary>
		/// Lets the streak run out now; the map ends it on its next check.
		/// </summary>
		public void DebugWinStreakExpiration()
		{
			Player.WinStreakExpireTime = DateTime.UtcNow;
			Save();
		}

		public Acm GetAchievement(string id)
		{
			Acm acm;
			return Player.Achievements.TryGetValue(id, out acm) ? acm : null;
		}

		public double GetAchievementProgress(string id)
		{
			Acm acm = GetAchievement(id);
			return acm != null ? acm.progress : 0d;
		}

		#endregion

		#region Notifications

		/// <summary>
		/// extra names the notification type that a tap on it reports back; null reports the app.
		/// </summary>
		public void ScheduleNotification(string title, string text, int seconds, Profile profile, string extra)
		{
			int id = ++Player.NotificationId;
			Player.Notifications.Add(id);
			var userData = extra == null ? null : new Dictionary<string, string> { { "type", extra } };
			Manager.Instance.ScheduleNotification(seconds, title, text, id, userData, profile.ToString());
		}

		public void CancelAllNotifications()
		{
			Manager.Instance.CancelAllNotifications();
			Player.Notifications.Clear();
		}

		public void SetBadgeNumber(int number)
		{
			Manager.Instance.SetBadge(number);
		}

		public bool NotificationsInitialized()
		{
			return Manager.Instance.Initialized;
		}

		#endregion
	}
}
