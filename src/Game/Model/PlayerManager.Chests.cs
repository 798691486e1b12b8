using System;
using System.Collections.Generic;
using System.Globalization;
using Game.Container;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Model
{
	/// <summary>
	/// Chests, rewards, boosters, daily card packs, offers and deals.
	/// </summary>
	public partial class PlayerManager
	{
		#region Chests

		public ChestOpenResult OpenChest(ChestDefinition chest, UnityAction onDismissed = null, bool onlyCards = false, float goldMultiplier = 1f)
		{
			return Open(chest, goldMultiplier, onlyCards, null, null, onDismissed);
		}

		/// <summary>
		/// Opens at once; a time chest given with it leaves its slot.
		/// </summary>
		public void OpenChestNow(ChestDefinition chest, out ChestDefinition opened, float goldMultiplier, UnityAction onDismissed, TimeChest timeChest)
		{
			if (timeChest != null)
			{
				Player.TimeChests.Remove(timeChest);
				Player.Analytics.TimeChestsOpened++;
			}
			opened = MakeChestDefinition(chest);
			Open(chest, goldMultiplier, false, null, null, onDismissed);
		}

		/// <summary>
		/// The store product's bonus ranges add to the chest's gold and cards.
		/// </summary>
		public ChestOpenResult OpenStoreChest(ChestProduct product)
		{
			return Open(product.Definition, 1f, false, product.BonusGold, product.BonusCommonCards, null);
		}

		public ChestDefinition MakeChestDefinition(ChestDefinition definition)
		{
			return definition.scaled ? definition.GetScaled() : definition;
		}

		public void AddKeyChest()
		{
			Player.KeyChest = new KeyChest();
			if (OnKeyChestChanged != null)
				OnKeyChestChanged(Player);
			Save();
		}

		public void OpenKeyChest()
		{
			ChestDefinition chest = Player.KeyChest.Open();
			if (chest == null)
			{
				return;
			}
			Player.Analytics.KeyChestsOpened++;
			if (OnKeyChestChanged != null)
				OnKeyChestChanged(Player);
			OpenChest(chest);
		}

		/// <summary>
		/// Rolls the chest, gives what came out, saves and shows the chest popup.
		/// </summary>
		private ChestOpenResult Open(ChestDefinition chest, float goldMultiplier, bool onlyCards, IntRange bonusGold, IntRange bonusCards, UnityAction onDismissed)
		{
			ChestDefinition definition = MakeChestDefinition(chest);
			ChestOpenResult result = Roll(definition, goldMultiplier, onlyCards, bonusGold, bonusCards);

			if (result.gold > 0)
				ChangeGold(result.gold);
			if (result.gems > 0)
				ChangeDiamonds(result.gems);
			foreach (var pick in result.picks)
			{
				if (pick.type == CardPick.CardType.Hero)
					GiveHeroCards((HeroDefinition)pick.obj, pick.amount);
				else
					GiveItemCards((ItemDefinition)pick.obj, pick.amount);
			}

			if (OnChestOpening != null)
				OnChestOpening(Player, definition);
			Save();

			GameManager.PopupManager.PresentOpenChestPopup(definition, result, onlyCards).SetOnDismiss(onDismissed);
			return result;
		}

		/// <summary>
		/// Gold comes from its range; gems come with a chance of diamondsPerc (0 to 1). The common
		/// cards always come, the rare, epic and legendary ones each with their chance; each
		/// rarity spreads its cards over up to num...Cards of the player's cards of that quality
		/// (heroes count as common).
		/// </summary>
		private ChestOpenResult Roll(ChestDefinition chest, float goldMultiplier, bool onlyCards, IntRange bonusGold, IntRange bonusCards)
		{
			var result = new ChestOpenResult();
			result.goldMultiplier = goldMultiplier;
			if (!onlyCards)
			{
				result.baseGold = RollRange(chest.gold) + RollRange(bonusGold);
				result.gold = Mathf.CeilToInt(result.baseGold * goldMultiplier);
				if (Chance(chest.diamondsPerc))
					result.gems = RollRange(chest.diamonds);
			}

			AddPicks(result.picks, Quality.Common, RollRange(chest.commonCards) + RollRange(bonusCards), chest.numCommonCards);
			if (Chance(chest.rarePerc))
				AddPicks(result.picks, Quality.Rare, RollRange(chest.rareCards), chest.numRareCards);
			if (Chance(chest.epicPerc))
				AddPicks(result.picks, Quality.Epic, RollRange(chest.epicCards), chest.numEpicCards);
			if (Chance(chest.legendaryPerc))
				AddPicks(result.picks, Quality.Legendary, RollRange(chest.legendaryCards), chest.numLegendaryCards);
			return result;
		}

		/// <summary>
		/// Each chosen card gets one card, the rest go to chosen cards at random.
		/// </summary>
		private void AddPicks(List<CardPick> picks, Quality quality, int cards, int kinds)
		{
			List<object> candidates = CardCandidates(quality);
			if (cards <= 0 || candidates.Count == 0)
			{
				return;
			}
			kinds = Mathf.Clamp(kinds, 1, Mathf.Min(cards, candidates.Count));
			var chosen = new CardPick[kinds];
			for (int i = 0; i < kinds; i++)
			{
				int k = RandomInt(i, candidates.Count - 1);
				object obj = candidates[k];
				candidates[k] = candidates[i];
				chosen[i] = new CardPick { type = obj is HeroDefinition ? CardPick.CardType.Hero : CardPick.CardType.Item, obj = obj, amount = 1 };
			}
			for (int i = kinds; i < cards; i++)
			{
				chosen[RandomInt(0, kinds - 1)].amount++;
			}
			picks.AddRange(chosen);
		}

		/// <summary>
		/// The player's cards of a quality that can still level up, or all of them when none can.
		/// </summary>
		private List<object> CardCandidates(Quality quality)
		{
			var upgradable = new List<object>();
			var all = new List<object>();
			if (quality == Quality.Common)
			{
				foreach (var hero in Player.Heroes)
				{
					all.Add(hero.Definition);
					if (hero.HasNextLevel)
						upgradable.Add(hero.Definition);
				}
			}
			foreach (var item in Player.Items)
			{
				if (item.Definition.quality != quality)
					continue;
				all.Add(item.Definition);
				if (item.HasNextLevel)
					upgradable.Add(item.Definition);
			}
			return upgradable.Count > 0 ? upgradable : all;
		}

		private static int RollRange(IntRange range)
		{
			return range == null ? 0 : RandomInt(range.from, range.to);
		}

		private static int RandomInt(int from, int to)
		{
			return Utils.MersenneTwister.generate_uniformi(from, to);
		}

		private static bool Chance(float probability)
		{
			return Utils.MersenneTwister.generate_realr() < probability;
		}

		#endregion

		#region Rewards

		/// <summary>
		/// A card reward is one card of the player's common cards, as many as the reward shows; the
		/// card given is kept on the reward for its presenter and for doubling.
		/// </summary>
		public void GiveReward(Reward reward)
		{
			switch (reward.reward.type)
			{
				case Settings.SpinWheelReward.RewardType.Gold:
					ChangeGold(reward.amount);
					break;
				case Settings.SpinWheelReward.RewardType.Diamonds:
					ChangeDiamonds(reward.amount);
					break;
				case Settings.SpinWheelReward.RewardType.Cards:
					if (reward.card == null)
					{
						List<object> candidates = CardCandidates(Quality.Common);
						reward.card = (DefinitionDatabaseIndexable)candidates[RandomInt(0, candidates.Count - 1)];
					}
					if (reward.card is HeroDefinition)
						GiveHeroCards((HeroDefinition)reward.card, reward.amount);
					else
						GiveItemCards((ItemDefinition)reward.card, reward.amount);
					break;
				case Settings.SpinWheelReward.RewardType.Chest:
					OpenChest(reward.chestDefinition);
					break;
				case Settings.SpinWheelReward.RewardType.Energy:
					RefundEnergy(reward.amount);
					break;
				case Settings.SpinWheelReward.RewardType.Booster:
					AddBoosterCount(reward.boosterDefinition.Identifier, reward.amount);
					break;
			}
			Save();
		}

		/// <summary>
		/// Gives the same reward again, the same card for a card reward.
		/// </summary>
		public void DoubleReward(Reward reward)
		{
			GiveReward(reward);
		}

		/// <summary>
		/// Chest-like gifts hold the chest id fixed when the gift was made; card gifts open their
		/// chest for the cards only.
		/// </summary>
		public void GiveReward(DailyLogin.Reward reward, UnityAction onDismissed)
		{
			switch (reward.reward)
			{
				case DailyLogin.RewardID.Coins:
					ChangeGold(reward.amount);
					break;
				case DailyLogin.RewardID.Gems:
					ChangeDiamonds(reward.amount);
					break;
				case DailyLogin.RewardID.Keys:
					AddKeys(reward.amount);
					break;
				case DailyLogin.RewardID.Booster:
					AddBoosterCount(reward.boosterID, reward.amount);
					break;
				case DailyLogin.RewardID.Cards:
				case DailyLogin.RewardID.Cards2x:
					OpenChest(GameManager.Get.ChestWithID(reward.amount), onDismissed, true);
					break;
				case DailyLogin.RewardID.Pouch:
				case DailyLogin.RewardID.Chest:
					OpenChest(GameManager.Get.ChestWithID(reward.amount), onDismissed);
					break;
			}
			if (OnDailyLoginRewarded != null)
				OnDailyLoginRewarded(Player, reward);
			Save();
		}

		/// <summary>
		/// Stands in for the game's server, which hands out the day's event: when none is in
		/// progress and no cooldown runs, the monsters of the current island's levels and the
		/// island's skull chest make the next event, saved and announced.
		/// </summary>
		public void GiveDailyEvent()
		{
			DailyEvent dailyEvent = Player.DailyEvent;
			if (dailyEvent.CurrentStatus != DailyEvent.Status.WaitingForEvent)
			{
				return;
			}
			int island = LastUnlockedIsland();
			var monsters = new List<MonsterDefinition>();
			for (int id = (island - 1) * Config.NumLevelPerIsland + 1; id <= island * Config.NumLevelPerIsland; id++)
			{
				LevelInfo level = GameManager.Get.GetLevel(id);
				for (int w = 0; level != null && w < level.num_waves; w++)
				{
					for (int e = 0; e < level.waves[w].num_enemies; e++)
					{
						MonsterDefinition monster = GameManager.Get.MonsterWithID(level.waves[w].enemies[e].monsterID);
						if (!monsters.Contains(monster))
							monsters.Add(monster);
					}
				}
			}
			ChestDefinition chest = GameManager.Get.ChestWithID(Config.FirstSkullChestID + island - 1);
			dailyEvent.EventInProgress = new GameEvent(dailyEvent.LastCompletedEventId + 1, chest, monsters.ToArray());
			Save();
			if (OnGameEventReceived != null)
				OnGameEventReceived(Player, dailyEvent.EventInProgress);
		}

		/// <summary>
		/// The event's chest is the reward; the next event waits a day.
		/// </summary>
		public void CompletedDailyGameEvent()
		{
			DailyEvent dailyEvent = Player.DailyEvent;
			GameEvent gameEvent = dailyEvent.EventInProgress;
			if (gameEvent == null)
			{
				return;
			}
			dailyEvent.LastCompletedEventId = gameEvent.EventId;
			dailyEvent.LastCompletedDate = DateTime.UtcNow.AddDays(1);
			dailyEvent.EventInProgress = null;

			if (OnGameEventCompleted != null)
				OnGameEventCompleted(Player, gameEvent);
			OpenChest(gameEvent.RewardChestDefinition);
		}

		#endregion

		#region Boosters

		public void AddBooster(BoosterDefinition definition, int amount)
		{
			AddBoosterCount(definition.Identifier, amount);
			Save();
		}

		/// <summary>
		/// One of each booster of the win streak level.
		/// </summary>
		public void OfferBooster(int[] boosterIds)
		{
			foreach (int id in boosterIds)
			{
				AddBoosterCount(id, 1);
			}
			Save();
		}

		public void ConsumeBoosters(int[] ids)
		{
			foreach (int id in ids)
			{
				int count = PlayerBoosterCount(id);
				if (count > 0)
					Player.Boosters[id] = count - 1;
			}
			Save();
		}

		public int PlayerBoosterCount(int boosterId)
		{
			int count;
			return Player.Boosters.TryGetValue(boosterId, out count) ? count : 0;
		}

		public void ResetBoosters()
		{
			Player.Boosters.Clear();
			Save();
		}

		private void AddBoosterCount(int boosterId, int amount)
		{
			Player.Boosters[boosterId] = PlayerBoosterCount(boosterId) + amount;
		}

		#endregion

		#region Daily card packs

		/// <summary>
		/// A card pack bought whole counts as all its cards bought.
		/// </summary>
		public void DidBuyCardPack(CardPack cardPack)
		{
			Player.BoughtCardPacks[cardPack.ID] = cardPack.Amount;
			Save();
		}

		/// <summary>
		/// Single cards are counted; each one bought makes the next dearer.
		/// </summary>
		public void DidBuyCard(CardPack cardPack)
		{
			Player.BoughtCardPacks[cardPack.ID]++;
			Save();
		}

		public bool CardPacksExpired(DateTime now)
		{
			return !Player.DailyCardsExpireTime.IsValid() || now >= Player.DailyCardsExpireTime;
		}

		/// <summary>
		/// New packs until the next UTC midnight: one free currency pack (-1) at a random slot
		/// and the others for different heroes the player can still level, 0 (no pack) when there
		/// are too few.
		/// </summary>
		public void ResetCardPacks()
		{
			var heroes = new List<int>();
			foreach (var hero in Player.Heroes)
			{
				if (hero.HasNextLevel)
					heroes.Add(hero.HeroIdentifier);
			}

			int[] ids = new int[3];
			int currencySlot = RandomInt(0, ids.Length - 1);
			for (int i = 0; i < ids.Length; i++)
			{
				if (i == currencySlot)
				{
					ids[i] = -1;
				}
				else if (heroes.Count > 0)
				{
					int k = RandomInt(0, heroes.Count - 1);
					ids[i] = heroes[k];
					heroes.RemoveAt(k);
				}
			}

			Player.DailyCardIDs = ids;
			Player.BoughtCardPacks = new int[ids.Length];
			Player.DailyCardsExpireTime = DateTime.UtcNow.GetNextDayMidnight();
			Player.DailyCardsViewed = false;
		}

		#endregion

		#region Offers and deals

		/// <summary>
		/// A running offer takes the new reason and the longer time; its gems follow the count
		/// factor.
		/// </summary>
		public void GiveSpecialOffer(long seconds, StoreOfferReason reason, float countFactor)
		{
			StoreOffer offer = Player.Offer;
			if (offer != null && offer.IsActive)
			{
				offer.Reason |= reason;
				if (seconds > offer.SecondsActive)
				{
					offer.UntilDate = DateTime.UtcNow.AddSeconds(seconds);
					offer.DurationInSec = (int)seconds;
				}
			}
			else
			{
				offer = new StoreOffer(seconds);
				offer.Reason = reason;
				Player.Offer = offer;
			}
			offer.RewardGems = Mathf.RoundToInt(Config.SpecialOfferGems * countFactor);
		}

		public void GiveGoldDeal(long seconds, StoreOfferReason reason, float countFactor, float priceFactor)
		{
			GameManager.Store.Provider.goldDeal = MakeDeal(seconds, reason, countFactor, priceFactor, GoWResource.Gold);
		}

		public void GiveChestDeal(long seconds, StoreOfferReason reason, float countFactor, float priceFactor)
		{
			GameManager.Store.Provider.chestDeal = MakeDeal(seconds, reason, countFactor, priceFactor, GoWResource.Chest);
		}

		public void GiveBoosterDeal(long seconds, StoreOfferReason reason, float countFactor, float priceFactor)
		{
			GameManager.Store.Provider.boosterDeal = MakeDeal(seconds, reason, countFactor, priceFactor, GoWResource.Booster);
		}

		/// <summary>
		/// packIndex 0 to 2 are the gem packs InAppItem2 to InAppItem4; gem deals change the
		/// amount only.
		/// </summary>
		public void GiveGemDeal(int packIndex, long seconds, StoreOfferReason reason, float countFactor)
		{
			var packs = new[] { GoWResource.InAppItem2, GoWResource.InAppItem3, GoWResource.InAppItem4 };
			GameManager.Store.Provider.diamondDeal[packIndex] = MakeDeal(seconds, reason, countFactor, 1f, packs[packIndex]);
		}

		private static StoreDeal MakeDeal(long seconds, StoreOfferReason reason, float countFactor, float priceFactor, GoWResource resource)
		{
			var deal = new StoreDeal(seconds);
			deal.Reason = reason;
			deal.Resource = (int)resource;
			deal.rewardFactor = countFactor.ToString(CultureInfo.InvariantCulture);
			deal.priceFactor = priceFactor.ToString(CultureInfo.InvariantCulture);
			return deal;
		}

		#endregion
	}
}
