/*
 * Declares serializable data types stored inside the player save: dictionaries of level progress
 * and achievements, analytics counters, achievement records, islands with their quests, and
 * timestamps. Island quest definitions are not saved. They are reloaded from Resources on demand,
 * and a non-serialized flag tracks whether that has happened since the island was created or
 * loaded.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using UnityEngine;
using Game.Model;

namespace Game.Model
{
	/// <summary>
	/// Both dictionary types pass the (SerializationInfo, StreamingContext) constructor to the
	/// base, so the binary formatter can rebuild them when a save is loaded.
	/// </summary>
	[Serializable]
	public class ProgressDict : SerializableDictionary<int, Level> { public ProgressDict() : base() {} public ProgressDict(SerializationInfo info, StreamingContext context) : base(info, context) {} }

	[Serializable]
	public class AchievementDict : SerializableDictionary<string, Acm> { public AchievementDict() : base() {} public AchievementDict(SerializationInfo info, StreamingContext context) : base(info, context) {} }

	[Serializable]
	public class Analytics
	{
		public DateTime InstallDate;
		public Int32 AppSessions;
		public Int32 TotalGoldEarned;
		public Int32 TotalDiamondsEarned;
		public Int32 TotalKeysEarned;
		public Int32 TotalBattlesPlayed;
		public Int32 TotalBattlesWon;
		public Int32 TotalDollarAmountIAP;
		public Int32 TotalGemsSpentChestUnlock;
		public Int32 KeyChestsOpened;
		public Int32 TimeChestsOpened;
		public Boolean EnabledPush;
		public List<int> EnemiesKilledOnIsland;
		public Int32 RanOutOfEnergy;
		public Int32 TotalDailyGiftClaimed;
		public Int32 TotalCountGemPurchases;
		public Int32 TotalCountGoldPurchases;
	}

	[Serializable]
	public class Acm
	{
		/// <summary>
		/// Uploaded and Completed share the same bit (value 2), so testing or setting either one
		/// affects the other.
		/// </summary>
		[Flags] public enum Flags { None = 0, Uploading = (1 << 0), Completed = (1 << 1), Uploaded = Completed }

		public string id;
		public Acm.Flags flags;
		public double progress;

		public Acm(string id)
		{
			this.id = id;
			this.flags = Acm.Flags.None;
			this.progress = 0d;
		}
	}

	[Serializable]
	public class Island
	{
		public int id;
		public Quest[] quests;

		/// <summary>
		/// Not serialized, so it is false after loading, and the next LazyInit call re-attaches the
		/// quest definitions.
		/// </summary>
		[NonSerialized]
		public bool IsInitialized = false;

		public Island(int id)
		{
			this.id = id;
			this.quests = new Quest[3];
			LazyInit();
		}

		public bool LazyInit()
		{
			if (this.IsInitialized)
				return true;
			if (this.quests[0] == null) this.quests[0] = new Quest();
			// Resource paths combine a fixed prefix with the island id; for id 2 this gives
			// "IslandQuests/StarQuest2". If any of the three is missing, the method returns false,
			// leaves the flag unset and retries on the next call; quests set up before the failure
			// stay initialized.
			if ((this.quests[0].definition = Resources.Load("IslandQuests/StarQuest" + this.id) as QuestDefinition) == null)
				return false;
			this.quests[0].Initialize();
			if (this.quests[1] == null) this.quests[1] = new Quest();
			if ((this.quests[1].definition = Resources.Load("IslandQuests/DefeatEnemies" + this.id) as QuestDefinition) == null)
				return false;
			this.quests[1].Initialize();
			if (this.quests[2] == null) this.quests[2] = new Quest();
			if ((this.quests[2].definition = Resources.Load("IslandQuests/DefeatEnemy" + this.id) as QuestDefinition) == null)
				return false;
			this.quests[2].Initialize();
			this.IsInitialized = true;
			return true;
		}

		public void SubscribeAll()
		{
			if (!this.LazyInit())
				return;
			for (int i = 0, cnt = quests.Length; i < cnt; ++i)
			{
				if (this.quests[i] == null || this.quests[i].Definition == null)
					continue;
				this.quests[i].Subscribe();
			}
		}

		/// <summary>
		/// Does not call LazyInit; a missing quest slot is reported as Unknown.
		/// </summary>
		public QuestDefinition.SubStatus[] UnsubscribeAll()
		{
			var stats = new QuestDefinition.SubStatus[this.quests.Length];
			for (int i = 0, cnt = this.quests.Length; i < cnt; ++i)
			{
				if (this.quests[i] == null)
					stats[i] = QuestDefinition.SubStatus.Unknown;
				else
					stats[i] = this.quests[i].Unsubscribe();
			}
			return stats;
		}

		public void ForceCompleteAll()
		{
			if (!this.LazyInit())
				return;
			for (int i = 0, cnt = quests.Length; i < cnt; ++i)
			{
				if (this.quests[i] == null || this.quests[i].Definition == null)
					continue;
				this.quests[i].ForceComplete();
			}
		}

		/// <summary>
		/// Counts quests that are completed but not yet claimed; returns 0 when the definitions
		/// cannot be loaded.
		/// </summary>
		public int GetClaimableCount()
		{
			if (!this.LazyInit())
				return 0;
			int cnt = 0;
			for (int i = 0, l = this.quests.Length; i < l; ++i)
			{
				var state = this.quests[i].CurrentState as Quest.StateGlobal;
				if (this.quests[i].Completed && !state.claimed)
					++cnt;
			}
			return cnt;
		}
	}

	[Serializable]
	public class TimeStamp
	{
		[Obsolete("Deprecated")]
		public Int32 uptime;
		[Obsolete("Deprecated")]
		public Int32 utctime;

		public DateTime date = DateTimeExtensions.GetInvalid();

		/// <summary>
		/// The clamped date is stored back into the field before the remaining seconds are
		/// computed, so the clamp also persists.
		/// </summary>
		public int RemainingTime()
		{
			date = date.ClampMax(Config.SecondsPerEnergy);
			return date.SecondsTill();
		}
	}

}
