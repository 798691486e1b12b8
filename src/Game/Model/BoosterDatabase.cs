using System;
using System.Collections.Generic;
using Game.Events;
using UnityEngine;

namespace Game.Model
{
	[Serializable]
	public class Booster : IDeserializable
	{
		[NonSerialized] private BoosterDefinition _definition;

		public Booster(BoosterDefinition boosterDefinition)
		{
			_definition = boosterDefinition;
			BoosterIdentifier = boosterDefinition.Identifier;
		}

		public int BoosterIdentifier { get; internal set; }

		public BoosterDefinition Definition
		{
			get { return _definition; }
		}

		public void PostDeserialize(Model model)
		{
			// Restores the definition from the identifier after deserialization.
			_definition = model.definitions.BoosterWithID(BoosterIdentifier);
		}

		public override string ToString()
		{
			// Throws if PostDeserialize has not run since loading.
			return string.Format("Booster {0}", _definition.name);
		}
	}

	[Serializable]
	public class DailyLogin {

		[Serializable]
		public class Reward {

			public RewardID reward;
			public int amount;
			public bool hasTeeth;


			/// <summary>
			/// -1 means no booster was chosen; only Booster rewards pick one.
			/// </summary>
			public int boosterID = -1;

			public Reward (RewardID reward, bool hasTeeth) {

				this.reward = reward;
				// The amount is fixed at creation from the island unlocked at that time.
				this.amount = CalculateAmount();
				this.hasTeeth = hasTeeth;

				if (reward == RewardID.Booster) {
					// Picks a random entry from the active boosters.
					this.boosterID = Config.ActiveBoosters[UnityEngine.Random.Range(0, Config.ActiveBoosters.Length)];
				}

			}

			public int Amount
			{
				get
				{

					// For chest-like rewards, CalculateAmount returns a chest ID, so the shown
					// count is 1.
					if (this.reward == RewardID.Chest || this.reward == RewardID.Pouch)
						return 1;

					if (this.reward == RewardID.Cards || this.reward == RewardID.Cards2x) {
						// For card rewards the computed value is a chest ID; the displayed count
						// is that chest's minimum number of common cards.
						var chestDef = GameManager.Get.ChestWithID(CalculateAmount());
						return chestDef.commonCards.from;
					}

					return CalculateAmount();
				}
			}
			public string GetSpriteID () {
				switch (reward) {
					case RewardID.Cards:
					case RewardID.Cards2x:
						return "menu-heroes-icon";
					case RewardID.Chest:
						return "store-chest-2";
					case RewardID.Coins:
						return "coin-icon-large";
					case RewardID.Gems:
						return "gem-icon-large";
					case RewardID.Keys:
						return "quest-star-win";
					case RewardID.Pouch:
						return "store-pouch";
					case RewardID.Booster:
						var boosterDef = boosterID == -1 ? null : GameManager.Get.BoosterWithID(boosterID);
						// Falls back to the generic booster icon when there is no booster or its
						// lookup fails.
						return boosterDef != null ? boosterDef.iconName : DEFAULT_BOOSTER_ICON;
				}
				return string.Empty;
			}

			public int CalculateAmount () {

				var islandIndex = 0;

				var playerManager = GameManager.PlayerManager;

				// Island index is zero-based; without a player manager it defaults to the first
				// island.
				if (playerManager != null)
					islandIndex = playerManager.LastUnlockedIsland()-1;

				switch (reward) {
					case RewardID.Cards2x:
						// For Cards, Cards2x, Chest and Pouch the result is a chest ID offset by
						// island, e.g. the third island gives the first ID plus 2.
						return Config.FirstSpinwheel2xChestID + islandIndex;
					case RewardID.Cards:
						return Config.FirstSpinwheelChestID + islandIndex;
					case RewardID.Chest:
						return Config.FirstSkullChestID + islandIndex;
					case RewardID.Coins:
						return Config.DailyCoinRewardFunction(islandIndex);
					case RewardID.Gems:
						return Config.DailyDiamondReward;
					case RewardID.Keys:
						return Config.DailyKeysReward;
					case RewardID.Pouch:
						return Config.FirstPouchChestID + islandIndex;
					case RewardID.Booster:
						return Config.DailyBoosterReward;
					default:
						return 0;
				}
			}

			public string GetTrackingName () {

				var spirteId = string.Empty;
				switch (reward) {

					case RewardID.Cards2x:
						spirteId = "Cards2x"; break;
					case RewardID.Cards:
						spirteId = "Cards"; break;
					case RewardID.Chest:
						spirteId = "Chest"; break;
					case RewardID.Coins:
						spirteId = "Gold"; break;
					case RewardID.Gems:
						spirteId = "Gems"; break;
					case RewardID.Keys:
						spirteId = "StarChest"; break;
					case RewardID.Pouch:
						spirteId = "Pouch"; break;
					case RewardID.Booster:
						spirteId = "Booster"; break;

				}
				return spirteId;
			}

		}

		/// <summary>
		/// Possible rewards offered in the daily login chests
		/// </summary>
		public enum RewardID {

			Coins = 0,
			Pouch,
			Cards,
			Keys,
			Gems,
			Chest,
			Cards2x,
			Booster

		}

		public enum MainRewardID {

			None = 0,

			Hero,
			Chest,

		}

		public const string DEFAULT_BOOSTER_ICON = "booster-mixed-pack-small";

		/// <summary>
		/// How many teeth were obtained so far
		/// </summary>
		public int TeethCollected;

		/// <summary>
		/// When the next gift is unlocked
		/// </summary>
		public System.DateTime NextGiftDate = DateTimeExtensions.GetInvalid();

		/// <summary>
		/// Deprecated: was used with Uptime
		/// </summary>
		[Obsolete("Deprecated", true)]
		public int NextGiftUptime;

		/// <summary>
		/// Slot for tracking each gift opened. (-1) is unopened, otherwise, it represents the gift awarded in that index
		/// </summary>
		public sbyte[] Slots;

		/// <summary>
		/// List of rewards to open on each available gift
		/// </summary>
		public Reward[] Rewards;

		/// <summary>
		/// The day when the user has to claim all the gifts or the reward resets
		/// </summary>
		public System.DateTime DeadlineDate = DateTimeExtensions.GetInvalid();

		/// <summary>
		/// Deprecated: was used with Uptime
		/// </summary>
		[Obsolete("Deprecated", true)]
		public int DeadlineUptime = 0;


		/// <summary>
		/// Gives the daily login hero, or a chest if the hero is already owned
		/// </summary>
		/// <returns></returns>
		private MainRewardID GiveMainReward(UnityEngine.Events.UnityAction dismiss) {


		   var actualHero = GameManager.Player.Heroes.Find(h => h.HeroIdentifier == Config.DailyLoginHeroID);

			if (actualHero == null) {

				// We dont have it, give it
				Hero created = GameManager.PlayerManager.AddHeroCard(GameManager.Get.HeroWithID(Config.DailyLoginHeroID), 1);
				GameManager.PopupManager.PresentCardDiscoveredPopup(created, dismiss);

				return MainRewardID.Hero;
			} else {


				// We have it, give a chest
				var chestID = Config.FirstEpicChestID + (GameManager.PlayerManager.LastUnlockedIsland() - 1);
				GameManager.PlayerManager.OpenChest(GameManager.Model.definitions.ChestWithID(chestID), null, false);
				return MainRewardID.Chest;
			}



		}

		/// <summary>
		/// True if the user can open its next gift (time already elapsed)
		/// </summary>
		public bool CanBeOpened
		{
			get {

				return NextGiftDate.IsExpired();
			}
		}

		/// <summary>
		/// Returns the amount of seconds for the next gift to be available
		/// </summary>
		public int SecondsTillOpening
		{
			get {

				// Clamps the stored date so the wait is at most the unlock interval; note that
				// this getter writes to NextGiftDate.
				NextGiftDate = NextGiftDate.ClampMax(Config.DailyUnlockTimeInSeconds);
				return NextGiftDate.SecondsTill();
			}
		}

		/// <summary>
		/// Returns the amount of seconds left till the reward deadline
		/// </summary>
		public int SecondsTillDeadline
		{
			get {

				// Also writes to DeadlineDate, capping it at the deadline length.
				DeadlineDate = DeadlineDate.ClampMax(Config.DailyDeadlineInSeconds);
				return DeadlineDate.SecondsTill();
			}
		}

		/// <summary>
		/// Called to initialize the model
		/// </summary>
		public void Init()
		{
			// The fifth reward may be a booster only if the map button is enabled, and then with a
			// 50% chance; otherwise it is Cards2x.
			bool useMapReward = GameManager.BoosterManager && GameManager.BoosterManager.IsWSMapButtonEnabledForLastGameLevel() && Utils.MersenneTwister.generate_real() > 0.5;
			var mapReward = useMapReward ? RewardID.Booster : RewardID.Cards2x;
			// Create the rewards

			var rewards = new RewardID[]
			{
				RewardID.Coins,
				RewardID.Pouch,
				RewardID.Cards,
				RewardID.Chest,
				mapReward
			};
			// Shuffles the five daily rewards; teeth are tied to positions 1, 3 and 5, not to
			// reward types, and the master reward always stays last.
			global::Utils.Shuffle(rewards);

			// Create the rewards
			this.Rewards[0] = new Reward(rewards[0], true);    // 1
			this.Rewards[1] = new Reward(rewards[1], false);   // 2
			this.Rewards[2] = new Reward(rewards[2], true);    // 3
			this.Rewards[3] = new Reward(rewards[3], false);   // 4
			this.Rewards[4] = new Reward(rewards[4], false);   // 5
			// Needs Rewards and Slots to hold at least six entries, which Reset allocates.
			this.Rewards[5] = new Reward(RewardID.Gems, true); // MASTER


			// Reset all the gifts
			for (int i = 0, cnt = this.Slots.Length; i < cnt; i++)
				this.Slots[i] = -1;
		}

		/// <summary>
		/// Resets the login information
		/// </summary>
		public void Reset(bool allRewardsCollected = false)
		{
			this.TeethCollected = 0;

			if (allRewardsCollected)
			{
				// After a completed cycle the next gift must still wait a full interval; otherwise
				// it is available at once.
				this.NextGiftDate = System.DateTime.UtcNow.AddSeconds(Config.DailyUnlockTimeInSeconds);
			}
			else
			{
				this.NextGiftDate = DateTimeExtensions.GetInvalid();
			}

			this.DeadlineDate = DateTimeExtensions.GetInvalid();
			this.Slots = new sbyte[6];
			this.Rewards = new Reward[6];


			// Initialize
			Init();
		}

		/// <summary>
		/// Returns the next index to open a gift
		/// </summary>
		/// <returns></returns>
		public sbyte GetNextIndex()
		{
			// Counts opened slots, which also gives the position of the next reward, 0 to 6.
			sbyte s = 0;
			for (int i = 0, cnt = this.Slots.Length; i < cnt; i++)
			{
				if (Slots[i] != -1)
					s++;
			}
			return s;
		}

		/// <summary>
		/// Returns true if the gift is opened
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public bool IsGiftOpen(int slot)
		{
			return Slots[slot] > -1;
		}

		/// <summary>
		/// Opens the next gift if can
		/// </summary>
		public void OpenNextGift(int slot, UnityEngine.Events.UnityAction dismiss, out Reward resultRewardClaimed, out bool resultDeadlineExpired) {
			resultRewardClaimed = null;
			resultDeadlineExpired = false;

			// Does nothing and claims nothing until the unlock time has passed.
			if (!CanBeOpened) return;


			var nextIndex = GetNextIndex();

			// All six gifts have already been claimed.
			if (nextIndex >= 6)
				return;

			// The first opened gift starts the deadline countdown.
			if (nextIndex == 0) {
				this.DeadlineDate = System.DateTime.UtcNow.AddSeconds(Config.DailyDeadlineInSeconds);
				Log.d("Daily Login count started: %@", this.DeadlineDate);
			}

			// Remember the gift
			this.Slots[slot] = (sbyte)nextIndex;

			// Calculate when the new one will be available
			this.NextGiftDate = System.DateTime.UtcNow.AddSeconds(Config.DailyUnlockTimeInSeconds);

			var giftReward = this.Rewards[nextIndex];

			if (giftReward.hasTeeth)
				this.TeethCollected++;

			// Give 
			GameManager.PlayerManager.GiveReward(giftReward, null);

			var mainReward = MainRewardID.None;
			// An invalid deadline also grants the main reward and resets the cycle.
			if (nextIndex == 5 || DateTimeExtensions.IsValid(DeadlineDate) == false) {

				mainReward = GiveMainReward(dismiss);
				TrackReset();
				// Reset wipes Slots and Rewards, but giftReward was captured before, so it is
				// still returned.
				Reset(true);

			} else if (DeadlineDate.IsExpired()) {
				resultDeadlineExpired = true;
				TrackReset();
				Reset(true);
			}


			// Track
			GameManager.Get.TrackFabric("DailyGiftReward");
			GameManager.Get.TrackGA("DailyGiftReward");

			if (nextIndex == 5) {
				GameManager.Get.TrackFabric("DailyGiftMasterReward");
				GameManager.Get.TrackGA("DailyGiftMasterReward");

				GameManager.Get.TrackFlurry("SpecialPriceObtained", new Dictionary<string, object> {
					{"Product", mainReward.GetTrackingName() }
				});
			}
			// The last value is the gifts remaining, e.g. opening position 2 reports 3.
			OpenDailyChestEvent.Track(giftReward.reward.ToString(), giftReward.amount, 5 - nextIndex);

			// Count it
			GameManager.Player.Analytics.TotalDailyGiftClaimed++;

			// Save
			GameManager.PlayerManager.Save();

			resultRewardClaimed = giftReward;
		}

		public Reward GetRewardForSlot(int slot) {
			// Valid only for opened slots; an unopened slot's -1 would index out of range.
			return Rewards[Slots[slot]];
		}

		public void TrackReset () {

			int giftsClaimed = GetNextIndex();
			// Nothing is tracked when a cycle resets with no gifts claimed.
			if (giftsClaimed == 0) return;

			GameManager.Get.TrackFlurry("DailyGiftReset", new Dictionary<string, object> {
				{ "GiftsClaimed" , giftsClaimed },
				{ "TeethObtained" , TeethCollected },
			});

		}
	}

	/// <summary>
	/// Gives tracking labels for main rewards; None yields an empty string.
	/// </summary>
	public static class MainRewardIDExtensions {

		public static string GetTrackingName(this DailyLogin.MainRewardID reward) {

			var spirteId = string.Empty;
			switch (reward) {
				case DailyLogin.MainRewardID.Hero:
					spirteId = "Hero"; break;
				case DailyLogin.MainRewardID.Chest:
					spirteId = "Chest"; break;
			}
			return spirteId;
		}
	}
}
