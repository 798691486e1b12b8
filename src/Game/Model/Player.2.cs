/*
 * Holds a player's saved state: currencies, owned heroes and items, team, islands, tutorial flags
 * and energy. A new player and a loaded one both pass through RunAllMigrations, which raises
 * Version step by step to 14 and then saves through the model. PostDeserialize also repairs null
 * collections, resets the session-only fields and rebuilds the energy queue. Derived arrays and
 * max energy are cached lazily and rebuilt only after SetDirty clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Model {
	[Serializable]
	public class Player : IDeserializable {
		/// <summary>
		/// Bit flags let several booleans share one serialized value, so each new flag needs its
		/// own power of two.
		/// </summary>
		public enum BoolFlags {
			None = 0,

			AskedForNotifications = 1 << 0,
		}

		// Common
		public int Version { get; internal set; }

		public int Identifier { get; internal set; }

		public int Starts { get; internal set; }

		public int TutsPlayed { get; internal set; }

		public int Tuts2Played { get; internal set; }

		public int Tuts3Played { get; internal set; }

		public int TutsQuest { get; internal set; }

		public int Gold { get; internal set; }

		public int Diamonds { get; internal set; }

		public int Dragons { get; internal set; }

		public List<Item> Items { get; internal set; }

		public List<Hero> Heroes { get; internal set; }

		public List<Monster> Monsters { get; internal set; }

		public List<TimeChest> TimeChests { get; internal set; }

		public KeyChest KeyChest { get; internal set; }

		public Team Team { get; internal set; }

		public DailyEvent DailyEvent { get; internal set; }

		public SpinWheel SpinWheel { get; internal set; }

		public ProgressDict Progress { get; internal set; }

		public Analytics Analytics { get; internal set; }

		public string Name { get; internal set; }

		public float Scale { get; internal set; }

		public string UUID { get; internal set; }

		/// <summary>
		/// Session markers start at -1, meaning nothing has been recorded yet in this session. They
		/// are not saved, and both the constructor and PostDeserialize reset them.
		/// </summary>
		[NonSerialized]
		public int LastNewLevelWonInSession;

		[NonSerialized]
		public int LastRewardedLevelInSession;

		[NonSerialized]
		public int LastKeyEarnedInSession;

		[NonSerialized]
		public int LastLevelPlayedInSession;

		// Offers
		public StoreOffer Offer { get; internal set; }

		// Achievements
		public AchievementDict Achievements { get; internal set; }

		// Sync
		public DateTime LastUpdated { get; internal set; }

		public bool WasSignedIn { get; internal set; }

		// Notifications (since ver2)
		public int NotificationId { get; internal set; }

		public List<int> Notifications { get; internal set; }

		public bool NotificationsEnabled { get; set; }

		public bool PushEnabled { get; internal set; }

		// Migration v4
		public int Island { get; internal set; }

		public List<Island> Islands { get; internal set; }

		public BoolFlags Booleans { get; internal set; }

		[NonSerialized]
		public bool IsInTutorial;

		public DailyLogin DailyLogin { get; internal set; }

		public TutorialProgress TutorialProgress { get; internal set; }

		/// <summary>
		/// Energy is the maximum minus one per missing stamp; for example, a maximum of 20 with 3
		/// queued stamps gives 17.
		/// </summary>
		public int CurrentEnergy {
			get {
				return MaxEnergyNew - MissingEnergyStamp.Count;
			}
		}

		[Obsolete("Use MaxEnergyNew instead", true)]
		public int MaxEnergy {
			get;
			internal set;
		}

		public int MaxEnergyNew {
			get {
				return CalculateMaxEnergy();
			}
		}

		public Queue<TimeStamp> MissingEnergyStamp { get; internal set; }

		[Obsolete("Use InfiniteEnergyDone", true)]
		public int InfiniteEnergyStart { get; internal set; }

		[NonSerialized]
		public bool MaySync;

		[NonSerialized]
		public bool IsInSpinWheel;

		/// <summary>
		/// These are lazy caches. A null value, or 0 for the max energy cache, means rebuild on
		/// next access, and SetDirty puts them all back into that state.
		/// </summary>
		[NonSerialized]
		private Hero[] _unusedHeroes;

		[NonSerialized]
		private Item[] _unusedItems;

		[NonSerialized]
		private Item[] _notOwnedItems;

		[NonSerialized]
		private Hero[] _notOwnedHeroes;

		[NonSerialized]
		private List<Monster> _nextMonsters;

		public int[] BoughtCardPacks { get; internal set; }

		public int[] DailyCardIDs { get; internal set; }

		public DateTime DailyCardsExpireTime { get; internal set; }

		public bool DailyCardsViewed { get; internal set; }

		public FreePouch FreePouch { get; internal set; }

		[NonSerialized]
		public int LastQuestLevelEarned;

		[NonSerialized]
		public List<Quest> LastQuestsCompleted;

		public DateTime Birthdate { get; internal set; }

		public int LegalAge { get; internal set; }

		/// <summary>
		/// This returns true unconditionally, so GdprConsentOffersGiven below evaluates to false.
		/// </summary>
		public bool IsUnderage {
			get {
				return true;
			}
		}

		public enum GdprConsentStatus
		{
			NotAsked,
			Unknown = NotAsked,
			Accepted,
			Refused
		}

		[NonSerialized]
		public bool EnteredAge;

		private GdprConsentStatus _gdprConsentAds;

		public GdprConsentStatus GdprConsentAds
		{
			get {
				return GdprConsentStatus.Refused;
			}

			internal set {
				_gdprConsentAds = value;
			}
		}

		public bool GdprConsentAdsGiven {
			get {
				return false;
			}
		}

		private GdprConsentStatus _gdprConsentOffers;

		public GdprConsentStatus GdprConsentOffers
		{
			get {
				return GdprConsentStatus.Refused;
			}

			internal set {
				_gdprConsentOffers = value;
			}
		}

		public bool GdprConsentOffersGiven {
			get {
				return IsUnderage ? false : GdprConsentOffers == GdprConsentStatus.Accepted;
			}
		}

		private GdprConsentStatus _gdprConsentOutsideAds;

		public GdprConsentStatus GdprConsentOutsideAds
		{
			get {
				return GdprConsentStatus.Refused;
			}

			internal set {
				_gdprConsentOutsideAds = value;
			}
		}

		public bool GdprConsentOutsideAdsGiven {
			get {
				return false;
			}
		}

		public float DamageModifier { get; internal set; }

		public int RandomFreeGold { get; internal set; }

		public DateTime InfiniteEnergyDone { get; internal set; }

		public Dictionary<int, int> Boosters { get; internal set; }

		public DateTime WinStreakStartTime { get; internal set; }

		public DateTime WinStreakExpireTime { get; internal set; }

		public int WinStreakLevel;

		#region constructor

		/// <summary>
		/// Starts a version 0 player with empty collections, then runs every migration up to 14.
		/// That also saves the player through the model before the session fields below are set.
		/// </summary>
		public Player(Model model, int identifier) {
			Log.d("Create Player");

			Version = 0;
			Identifier = identifier;
			Starts = 0;
			TutsPlayed = 0;
			Tuts2Played = 0;
			Tuts3Played = 0;
			TutsQuest = 0;
			Gold = 0;
			Diamonds = 0;
			Dragons = 0;
			Items = new List<Item>();
			Heroes = new List<Hero>();
			Monsters = new List<Monster>();
			TimeChests = new List<TimeChest>();
			Team = new Team("my_team".LocalizedString());
			DailyEvent = new DailyEvent();
			SpinWheel = new SpinWheel();
			Progress = new ProgressDict();
			Analytics = new Analytics();
			Name = String.Empty;
			Scale = 0.7f;

			RunAllMigrations(model);

			LastNewLevelWonInSession = -1;
			LastRewardedLevelInSession = -1;
			LastKeyEarnedInSession = -1;
			LastLevelPlayedInSession = -1;
			LastQuestLevelEarned = -1;
			IsInTutorial = false;
			MaySync = false;
			IsInSpinWheel = false;
			LastQuestsCompleted = new List<Quest>();
			EnteredAge = false;
		}

		#endregion

		#region Collections

		/// <summary>
		/// Copies the owned heroes and removes each team member's hero. List.Remove drops only the
		/// first match and ignores heroes that are absent. Because the result is cached, callers
		/// must call SetDirty after changing Heroes or the team to see the change.
		/// </summary>
		public Hero[] UnusedHeroes {
			get {
				if (_unusedHeroes == null) {
					var list = new List<Hero>(this.Heroes);
					for (var i = 0; i < Team.MemberHeroes.Length; ++i) {
						list.Remove(this.Team.MemberHeroes[i].Hero);
					}
					_unusedHeroes = list.ToArray();
				}
				return _unusedHeroes;
			}
		}

		public Item[] UnusedItems {
			get {
				if (_unusedItems == null) {
					// This is a snapshot of Items from the first access, and later changes stay
					// hidden until SetDirty.
					_unusedItems = Items.ToArray();
				}
				return _unusedItems;
			}
		}

		public Item[] NotOwnedItems {
			get {
				if (_notOwnedItems == null) {
					_notOwnedItems = GetNotOwnedItems();
				}
				return _notOwnedItems;
			}
		}

		public Hero[] NotOwnedHeroes {
			get {
				if (_notOwnedHeroes == null) {
					_notOwnedHeroes = GetNotOwnedHeroes();
				}
				return _notOwnedHeroes;
			}
		}

		public List<Monster> DefeatedMonsters {
			get {
				return Monsters;
			}
		}

		public List<Monster> NextMonsters {
			get {
				// The list is rebuilt whenever it is missing or does not hold exactly three
				// monsters, so a defeat that removes one triggers a fresh set on the next read. A
				// set shorter than three, such as near the last island, is rebuilt on every
				// access.
				if (_nextMonsters == null || _nextMonsters.Count != 3) {
					CreateNextMonsters();
				}
				return _nextMonsters;
			}
		}

		private void CreateNextMonsters() {
			int i, max;
			MonsterDefinition def;
			var definitions = GameManager.Model.definitions;
			var lastLevel = GameManager.PlayerManager.LastLevel();

			// The island is the last level's ID divided by levels per island, plus one. With 10
			// levels per island, level ID 25 gives island 3; with no level, the island is 1.
			var lastUnlocked = lastLevel != null ? lastLevel.ID / Config.NumLevelPerIsland + 1 : 1;

			// If next monsters are empty or not 3 elements in it, then create a new set
			if (_nextMonsters == null) {
				_nextMonsters = new List<Monster>();
			} else {
				_nextMonsters.Clear();
			}

			Log.d("CreateNextMonsters | lastUnlocked: %@ | lastIsland: %@", lastUnlocked, GameManager.Get.GetLastIsland());

			// If last unlocked is the last available island return
			if (lastUnlocked >= GameManager.Get.GetLastIsland()) {
				return;
			}

			// Takes up to three dragon definitions starting at FirstDragonID + lastUnlocked - 1,
			// so for island 3 that is FirstDragonID+2 through FirstDragonID+4. Missing or
			// untracked definitions are skipped, so the list can hold fewer than three.
			for (i = lastUnlocked - 1, max = i + 3; i < max; ++i) {
				def = definitions.MonsterWithID(Config.FirstDragonID + i);
				if (def != null && def.tracked) {
					_nextMonsters.Add(new Monster(def));
				}
			}
		}

		private Hero[] GetNotOwnedHeroes() {
			int i, max;
			var definitions = GameManager.Model.definitions;
			var list = new List<Hero>();
			// Checks identifiers 1 through NumberOfHeroes inclusive. Each unowned definition is
			// wrapped in a new Hero, which is not added to Heroes.
			for (i = 1, max = Config.NumberOfHeroes + 1; i < max; ++i) {
				if (OwnedHeroWithIdentifier(i) == null) {
					list.Add(new Hero(definitions.HeroWithID(i)));
				}
			}
			return list.ToArray();
		}

		private Item[] GetNotOwnedItems() {
			int i, max;
			var definitions = GameManager.Model.definitions;
			var list = new List<Item>();
			for (i = 1, max = Config.NumberOfItems + 1; i < max; ++i) {
				if (OwnedItemWithIdentifier(i) == null) {
					list.Add(new Item(definitions.ItemWithID(i)));
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Uses the same island formula as CreateNextMonsters, but through a PlayerManager built on
		/// this player, so it reads this player's own progress.
		/// </summary>
		int GetLastIsland() {
			var island = 1;
			var playerManager = new PlayerManager(this);
			Level level = playerManager.LastLevel();
			if (level != null) {
				island = level.ID / Config.NumLevelPerIsland + 1;
			}
			return island;
		}

		[NonSerialized]
		private int _maxEnergyCache;

		int CalculateMaxEnergy() {
			// A cached value of 0 or less triggers a recompute: StartEnergy plus LevelUpEnergy for
			// each team level above 1. For example, team level 3 gives StartEnergy + 2 ×
			// LevelUpEnergy.
			if (_maxEnergyCache <= 0) {
				// default max energy
				_maxEnergyCache = Config.StartEnergy;
				for (var i = 1; i < Team.Level; i++) {
					_maxEnergyCache += Config.LevelUpEnergy;
				}
			}
			return _maxEnergyCache;
		}

		public Hero OwnedHeroWithIdentifier(int heroIdentifier) {
			// Identifier 0 never matches; otherwise this returns the first owned hero with that
			// identifier, or null.
			if (heroIdentifier == 0) {
				return null;
			}

			Hero hero = null;
			for (var i = 0; i < Heroes.Count; ++i) {
				if (Heroes[i].HeroIdentifier == heroIdentifier) {
					hero = Heroes[i];
					break;
				}
			}
			return hero;
		}

		public Item OwnedItemWithIdentifier(int itemIdentifier) {
			if (itemIdentifier == 0) {
				return null;
			}

			Item item = null;
			for (var i = 0; i < Items.Count; ++i) {
				if (Items[i].ItemIdentifier == itemIdentifier) {
					item = Items[i];
					break;
				}
			}
			return item;
		}

		/// <summary>
		/// Precondition: _nextMonsters must already exist, so NextMonsters must have been read
		/// first. Removing the monster leaves fewer than three, which makes NextMonsters build a
		/// new set on its next read.
		/// </summary>
		public void SetMonsterDefeated(Monster monster, DateTime date, int level) {
			monster.DefeatedInLevel = level;
			monster.DefeatedDate = date;
			monster.Update();
			_nextMonsters.Remove(monster);

			DefeatedMonsters.Add(monster);
		}

		/// <summary>
		/// Call this after changing heroes, items, team or team level. The next-monsters list is
		/// not cleared here; it refreshes through its own count check.
		/// </summary>
		public void SetDirty() {
			_unusedHeroes = null;
			_unusedItems = null;
			_notOwnedHeroes = null;
			_notOwnedItems = null;
			_maxEnergyCache = 0;
		}

		#endregion Collections

		/// <summary>
		/// Repairs a loaded player: caches are cleared, null lists get empty ones, children receive
		/// the model and session fields are reset. Migrations run only after this repair because
		/// several of them read Items, Team, Progress and Analytics.
		/// </summary>
		public void PostDeserialize(Model model) {
			Log.d("Player::PostDeserialize()");
			Log.d("Version: %d" , Version);

			SetDirty();

			if (Items != null) {
				for (var i = 0; i < Items.Count; ++i) {
					Items[i].PostDeserialize(model);
				}
			} else {
				Items = new List<Item>();
			}
			if (Heroes != null) {
				for (var i = 0; i < Heroes.Count; ++i) {
					Heroes[i].PostDeserialize(model);
				}
			} else {
				Heroes = new List<Hero>();
			}
			if (Monsters != null) {
				for (var i = 0; i < Monsters.Count; ++i) {
					Monsters[i].PostDeserialize(model);
				}
			} else {
				Monsters = new List<Monster>();
			}
			if (TimeChests != null) {
				for (var i = 0; i < TimeChests.Count; ++i) {
					TimeChests[i].PostDeserialize(model);
				}
			} else {
				TimeChests = new List<TimeChest>();
			}
			// KeyChest and SpinWheel stay null when missing instead of being recreated.
			if (KeyChest != null) {
				KeyChest.PostDeserialize(model);
			}
			if (SpinWheel != null) {
				SpinWheel.PostDeserialize(model);
			}
			if (Team != null) {
				Team.PostDeserialize(model);
			} else {
				Team = new Team("my_team".LocalizedString());
			}
			if (DailyEvent != null) {
				DailyEvent.PostDeserialize(model);
			} else {
				DailyEvent = new DailyEvent();
			}
			if (Progress == null) {
				Progress = new ProgressDict();
			}

			var gameState = GameManager.GameState;

			foreach (var level in Progress.Values) {
				// Binds each saved level to its GameState level by ID, so every saved ID must
				// exist in gameState.levels.
				level.Initialize(gameState.levels[level.ID]);
			}

			if (Analytics == null) {
				Analytics = new Analytics();
			}

			LastNewLevelWonInSession = -1;
			LastRewardedLevelInSession = -1;
			LastKeyEarnedInSession = -1;
			LastLevelPlayedInSession = -1;
			LastQuestLevelEarned = -1;
			IsInTutorial = false;
			MaySync = false;
			IsInSpinWheel = false;
			LastQuestsCompleted = new List<Quest>();
			EnteredAge = false;

			RunAllMigrations(model);
			PostDeserializeNew(model);
		}

		/// <summary>
		/// Runs after migrations so that MissingEnergyStamp and FreePouch, created by later
		/// migration steps, exist before they are used. A queue that is still missing is created
		/// empty.
		/// </summary>
		private void PostDeserializeNew(Model model) {
			if (Offer != null) {
				Offer.PostDeserialize(model);
			}

			if (FreePouch != null) {
				FreePouch.PostDeserialize(model);
			}

			if (MissingEnergyStamp == null) {
				MissingEnergyStamp = new Queue<TimeStamp>(20); // There are 20 energy as max, if maximum energy is changed then this need to change
			}

			var playerManager = new PlayerManager(this);
			playerManager.GetTimeStampOfLast();
			// The wait until the next refill is read from the saved stamps before they are
			// cleared. The same number of missing points is then subtracted again, and the front
			// stamp is re-dated to that wait from now, so the remaining time carries over. Peek
			// relies on SubtractEnergy having queued stamps.
			var timeTillNextEnergy = playerManager.GetTimeTillNextEnergy();
			var countMissEnergy = MissingEnergyStamp.Count;
			MissingEnergyStamp.Clear();
			playerManager.SubtractEnergy(countMissEnergy);
			if (countMissEnergy > 0) {
				MissingEnergyStamp.Peek().date = DateTime.UtcNow.AddSeconds(timeTillNextEnergy);
			}
		}

		/// <summary>
		/// Each step raises Version by one and the checks run in order, so one call walks a save
		/// from any older version up to 14. For example, a version 11 save runs V12, V13 and V14.
		/// The player is saved at the end even when no step ran.
		/// </summary>
		private void RunAllMigrations(Model model) {
			if (Version == 0) {
				MigrateToV1();
			}
			if (Version == 1) {
				MigrateToV2();
			}
			if (Version == 2) {
				MigrateToV3();
			}
			if (Version == 3) {
				MigrateToV4();
			}
			if (Version == 4) {
				MigrateToV5();
			}
			if (Version == 5) {
				MigrateToV6();
			}
			if (Version == 6) {
				MigrateToV7();
			}
			if (Version == 7) {
				MigrateToV8();
			}
			if (Version == 8) {
				MigrateToV9();
			}
			if (Version == 9) {
				MigrateToV10();
			}
			if (Version == 10) {
				MigrateToV11();
			}
			if (Version == 11) {
				MigrateToV12();
			}
			if (Version == 12) {
				MigrateToV13();
			}
			if (Version == 13) {
				MigrateToV14();
			}

			model.SavePlayer(this);
		}

		#region Migration

		void MigrateToV1() {
			Log.i("Migrate from v%@ to v1", Version);

			Version = 1;
			UUID = Native.DeviceUUID;
			Log.d("UUID: %@", UUID);
			Offer = null;
		}

		void MigrateToV2() {
			Log.i("Migrate from v%@ to v2", Version);

			Version = 2;
			Achievements = new AchievementDict();
			LastUpdated = DateTime.UtcNow;
			WasSignedIn = false;
		}

		void MigrateToV3() {
			Log.i("Migrate from v%@ to v3", Version);

			Version = 3;

			var gameState = GameManager.GameState;

			// Force-completes every quest of each saved level, so existing progress counts as
			// fully rewarded.
			foreach (var level in Progress.Values) {
				level.Initialize(gameState.levels[level.ID]);

				// Complete all quests and rewards
				for (int i = 0, max = level.Quests.Length; i < max; ++i) {
					level.Quests[i].ForceComplete();
				}
			}

			// A missing key chest is created fresh. An existing one gets Sum set to its key count
			// times the last unlocked island, so 4 keys on island 3 give 12.
			if (KeyChest == null) {
				KeyChest = new KeyChest();
			} else {
				var playerManager = new PlayerManager(this);
				// Migrate key chest to bigger numbers so we can have larger key chest
				KeyChest.Sum = KeyChest.Keys * playerManager.LastUnlockedIsland();
			}

			NotificationId = 0;
			Notifications = new List<int>();
			NotificationsEnabled = false;
			PushEnabled = false;

			Analytics.KeyChestsOpened = 0;
			Analytics.TimeChestsOpened = 0;
			Analytics.EnabledPush = false;
		}

		void MigrateToV4() {
			Log.i("Migrate from v%@ to v4", Version);

			Version = 4;

			// Islands are added from 1 up to the game's last island. With a player last island of
			// 3, islands 1 and 2 are force-completed and Dragons becomes 3.
			var lastIsland = GetLastIsland();

			Island = lastIsland;
			Islands = new List<Island>();
			/* HACK for updating the logic 
			 * We need to add all the islands 1.. last
			 * Apply this to new and old users, because both needs the last element
			*/

			for (int i = 0, max = GameManager.Get.GetLastIsland(); i < max; ++i) {
				Islands.Add(new Island(i + 1));
			}
			/* HACK for updating the logic
			 * We ALWAYS need to complete all the islands that we had
			 * because now we ALWAYS have the last element
			 */

			Dragons = lastIsland;
			for (int i = 0, max = lastIsland - 1; i < max; ++i) {
				Islands[i].ForceCompleteAll();
			}

			Booleans = BoolFlags.None;
		}

		void MigrateToV5() {
			Log.i("Migrate from v%@ to v5", Version);

			Version = 5;

			Analytics.EnemiesKilledOnIsland = new List<int>();
			var lastIsland = GetLastIsland();
			// Adds one zero counter per island up to the player's last island, so island 3 gives
			// three entries.
			for (int i = 0, max = lastIsland; i < max; ++i) {
				Analytics.EnemiesKilledOnIsland.Add(0);
			}
		}

		void MigrateToV6() {
			Log.i("Migrate from v%@ to v6", Version);

			Version = 6;

			DailyLogin = new DailyLogin();
			DailyLogin.Reset(false);

			Log.d("Tuts2Played: %d", Tuts2Played);
			Log.d("Tuts3Played: %d", Tuts3Played);

			TutorialProgress = new TutorialProgress();
			// Each threshold of the old Tuts2Played and Tuts3Played counters marks the matching
			// tutorial stage as seen. When Tuts2Played is 2 and one item is owned, the first-item
			// check reads Team.MemberHeroes[0], which needs at least one team member.
			if (Tuts2Played >= 1) {
				TutorialProgress.SetKeyChestIntroduced();
			}
			if (Tuts2Played >= 2) {
				TutorialProgress.SetSpinWheelIntroduced();
			}
			if (Tuts2Played == 2 && Items.Count == 1 && Team.MemberHeroes[0].EquippedItem == null) {
				TutorialProgress.SetFirstItemAwarded();
			}
			if (Tuts2Played >= 3) {
				TutorialProgress.SetItemsIntroduced();
			}
			if (Tuts3Played >= 1) {
				TutorialProgress.SetIsland2Introduced();
			}
			if (Tuts3Played >= 2) {
				TutorialProgress.SetFusingIntroduced();
			}
		}

		void MigrateToV7() {
			Log.i("Migrate from v%@ to v7", Version);

			Version = 7;

			// Time chests are dropped and the energy queue starts empty, so migrated players begin
			// at full energy. InitializeSpecials relies on the TutorialProgress created in the V6
			// step.
			TimeChests.Clear();

			MissingEnergyStamp = new Queue<TimeStamp>(20); // There are 20 energy as max, if maximum energy is changed then this need to change

			Analytics.RanOutOfEnergy = 0;

			TutorialProgress.InitializeSpecials();
		}

		void MigrateToV8() {
			Log.i("Migrate from v%@ to v8", Version);

			Version = 8;

			// Equip empty items
			for (var i = 0; i < Team.MemberHeroes.Length; ++i) {
				Team.MemberHeroes[i].EquippedItem = null;
			}
			// The removal flag is set only when the player owned no items. The items are then
			// cleared, and SetDirty drops the cached item arrays.
			if (Items.Count == 0) {
				TutorialProgress.SetItemsRemoved();
			}

			Items.Clear();
			SetDirty();

			BoughtCardPacks = new int[] { -1, -1, -1 };
			DailyCardIDs = new int[3];
			DailyCardsExpireTime = DateTimeExtensions.GetInvalid();
			DailyCardsViewed = false;
			FreePouch = new FreePouch();
		}

		void MigrateToV9() {
			Log.i("Migrate from v%@ to v9", Version);

			Version = 9;

			RandomFreeGold = 0;
			// The card pack slots are replaced with zeros before ResetCardPacks runs on them.
			BoughtCardPacks = new int[3];
			var pm = new PlayerManager(this);
			pm.ResetCardPacks();

			Birthdate = DateTimeExtensions.GetInvalid();
			LegalAge = Int32.MaxValue;
			DamageModifier = 1f;
			InfiniteEnergyDone = DateTimeExtensions.GetInvalid();
		}

		void MigrateToV10() {
			Log.i("Migrate from v%@ to v10", Version);

			Version = 10;

			Boosters = new Dictionary<int, int>();
		}

		void MigrateToV11() {
			Log.i("Migrate from v%@ to v11", Version);

			Version = 11;

			WinStreakStartTime = WinStreakExpireTime = DateTimeExtensions.GetInvalid();
		}

		void MigrateToV12() {
			Log.i("Migrate from v%@ to v12", Version);

			Version = 12;

			Analytics.TotalDailyGiftClaimed = 0;
			Analytics.TotalCountGemPurchases = 0;
			Analytics.TotalCountGoldPurchases = 0;
		}

		void MigrateToV13() {
			Log.i("Migrate from v%@ to v13", Version);

			Version = 13;

			if (Offer != null) {
				// Just replace killed by dragon offers with team experience offers
				Offer.Reason = StoreOfferReason.TeamExperience;
			}
		}

		void MigrateToV14() {
			Log.i("Migrate from v%@ to v14", Version);

			Version = 14;

			// The consent fields are stored as NotAsked, though their getters return Refused
			// whatever is stored.
			GdprConsentAds = GdprConsentStatus.NotAsked;
			GdprConsentOffers = GdprConsentStatus.NotAsked;
			GdprConsentOutsideAds = GdprConsentStatus.NotAsked;

			// Fix birthday
			if (Birthdate.IsValid()) {
				// A valid birthdate moves forward one year and to the first day of its month; an
				// invalid one is left as it is.
				Birthdate = new DateTime(Birthdate.Year + 1, Birthdate.Month, 1);
			}
		}

		#endregion Migration
	}
}
