using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Model
{
	/// <summary>
	/// Changes the player model and tells the menus about it. Every change goes through here so
	/// that the On...Changed events fire; the amount passed with an event is the change, negative
	/// when something was taken.
	/// </summary>
	public partial class PlayerManager
	{
		public class CardPick
		{
			public enum CardType
			{
				None,
				Hero,
				Item
			}

			public CardType type;
			/// <summary>
			/// The HeroDefinition or ItemDefinition the cards are for.
			/// </summary>
			public object obj;
			public int amount;
		}

		public class ChestOpenResult
		{
			public int gold;
			/// <summary>
			/// Gold before goldMultiplier, shown first by the chest popup.
			/// </summary>
			public int baseGold;
			public int gems;
			public float goldMultiplier = 1f;
			public List<CardPick> picks = new List<CardPick>();
		}

		/// <summary>
		/// Notification profiles; the name is handed to the notification service.
		/// </summary>
		public enum Profile
		{
			BackToBattle,
			ChestUnlocked
		}

		public event UnityAction<Player, int> OnGoldAmountChanged;
		public event UnityAction<Player, int> OnDiamondAmountChanged;
		public event UnityAction<Player, int> OnCardsAmountChanged;
		public event UnityAction<Player, int> OnTeamExperienceChanged;
		public event UnityAction<Player> OnEnergyChanged;
		public event UnityAction<Player> OnHeroListChanged;
		public event UnityAction<Player> OnKeyChestChanged;
		public event UnityAction<Player> OnMonsterListChanged;
		public event UnityAction<Player> OnTeamMembersChanged;
		public event UnityAction<Player, Hero> OnHeroLevelChanged;
		public event UnityAction<Hero> OnHeroCollectedCardsChanged;
		public event UnityAction<Player, Item> OnItemLevelChanged;
		public event UnityAction<Player, ChestDefinition> OnChestOpening;
		public event UnityAction<Player, GameEvent> OnGameEventReceived;
		public event UnityAction<Player, GameEvent> OnGameEventCompleted;
		public event UnityAction<Player, DailyLogin.Reward> OnDailyLoginRewarded;
		public event UnityAction<Island> OnIslandUnlocked;
		public event UnityAction OnWinStreakStopped;

		public PlayerManager(Player player)
		{
			Player = player;
		}

		public Player Player { get; private set; }

		public void SetPlayer(Player player)
		{
			Player = player;
		}

		/// <summary>
		/// Players being built or migrated get a manager before the model holds them, and there is
		/// no model outside the game scene; neither is saved from here.
		/// </summary>
		public void Save()
		{
			GameManager.Model?.SavePlayer(Player);
		}

		#region Currencies

		public void AddGold(int amount)
		{
			ChangeGold(amount);
			Save();
		}

		public void SubtractGold(int amount)
		{
			ChangeGold(-Mathf.Min(amount, Player.Gold));
			Save();
		}

		public void AddDiamonds(int amount)
		{
			ChangeDiamonds(amount);
			Save();
		}

		public void SubtractDiamonds(int amount)
		{
			ChangeDiamonds(-Mathf.Min(amount, Player.Diamonds));
			Save();
		}

		/// <summary>
		/// Each key is worth the last unlocked island, so the key chest opened from them (at the
		/// average worth) grows with progress.
		/// </summary>
		public void AddKeys(int keys)
		{
			if (keys <= 0)
			{
				return;
			}
			Player.KeyChest.Keys += keys;
			Player.KeyChest.Sum += keys * LastUnlockedIsland();
			Player.Analytics.TotalKeysEarned += keys;
			// -1 marks that no keys wait to be shown on the map.
			Player.LastKeyEarnedInSession = Mathf.Max(0, Player.LastKeyEarnedInSession) + keys;
			if (OnKeyChestChanged != null)
				OnKeyChestChanged(Player);
			Save();
		}

		private void ChangeGold(int amount)
		{
			Player.Gold += amount;
			if (amount > 0)
				Player.Analytics.TotalGoldEarned += amount;
			if (OnGoldAmountChanged != null)
				OnGoldAmountChanged(Player, amount);
		}

		private void ChangeDiamonds(int amount)
		{
			Player.Diamonds += amount;
			if (amount > 0)
				Player.Analytics.TotalDiamondsEarned += amount;
			if (OnDiamondAmountChanged != null)
				OnDiamondAmountChanged(Player, amount);
		}

		#endregion

		#region Energy

		/// <summary>
		/// Tutorial levels are free; other levels take one energy point per wave.
		/// </summary>
		public int EnergyRequired(LevelInfo levelInfo)
		{
			return levelInfo.IsTutorial() ? 0 : levelInfo.num_waves;
		}

		public bool CanStartLevel(LevelInfo levelInfo)
		{
			GetTimeStampOfLast();
			return HasInfiniteEnergy() || Player.CurrentEnergy >= EnergyRequired(levelInfo);
		}

		/// <summary>
		/// Gives back the points whose time has come. Only the head of the queue counts down; when
		/// it is due the next point starts from that moment, so time passed while the game was
		/// closed fills several points at once.
		/// </summary>
		public void GetTimeStampOfLast()
		{
			var stamps = Player.MissingEnergyStamp;
			bool changed = false;
			while (stamps.Count > 0 && stamps.Peek().RemainingTime() <= 0)
			{
				DateTime due = stamps.Dequeue().date;
				if (stamps.Count > 0)
					stamps.Peek().date = due.AddSeconds(Config.SecondsPerEnergy);
				changed = true;
			}
			if (changed && OnEnergyChanged != null)
				OnEnergyChanged(Player);
		}

		/// <summary>
		/// Seconds until the next energy point; 0 means energy is full.
		/// </summary>
		public int GetTimeTillNextEnergy()
		{
			GetTimeStampOfLast();
			var stamps = Player.MissingEnergyStamp;
			return stamps.Count > 0 ? stamps.Peek().RemainingTime() : 0;
		}

		/// <summary>
		/// Adds one missing point per energy taken, never more than the maximum. A point added to
		/// an empty queue starts counting down now.
		/// </summary>
		public void SubtractEnergy(int amount)
		{
			GetTimeStampOfLast();
			var stamps = Player.MissingEnergyStamp;
			for (int i = 0; i < amount && stamps.Count < Player.MaxEnergyNew; i++)
			{
				stamps.Enqueue(new TimeStamp { date = DateTime.UtcNow.AddSeconds(Config.SecondsPerEnergy) });
			}
			if (OnEnergyChanged != null)
				OnEnergyChanged(Player);
		}

		public void RefundAllEnergy()
		{
			Player.MissingEnergyStamp.Clear();
			if (OnEnergyChanged != null)
				OnEnergyChanged(Player);
			Save();
		}

		/// <summary>
		/// Gives back some points; the point counting down keeps its time.
		/// </summary>
		private void RefundEnergy(int amount)
		{
			GetTimeStampOfLast();
			var stamps = Player.MissingEnergyStamp;
			if (stamps.Count > 0)
			{
				DateTime due = stamps.Peek().date;
				for (int i = 0; i < amount && stamps.Count > 0; i++)
				{
					stamps.Dequeue();
				}
				if (stamps.Count > 0)
					stamps.Peek().date = due;
			}
			if (OnEnergyChanged != null)
				OnEnergyChanged(Player);
		}

		public bool HasInfiniteEnergy()
		{
			return InfiniteEnergySecondsLeft() > 0;
		}

		public void StartInfiniteEnergy()
		{
			Player.InfiniteEnergyDone = DateTime.UtcNow.AddSeconds(Config.SecondsEnergyInfinite);
			RefundAllEnergy();
		}

		public int InfiniteEnergySecondsLeft()
		{
			if (!Player.InfiniteEnergyDone.IsValid())
			{
				return 0;
			}
			// A clock moved backwards cannot lengthen the time left.
			Player.InfiniteEnergyDone = Player.InfiniteEnergyDone.ClampMax(Config.SecondsEnergyInfinite);
			return Mathf.Max(0, Player.InfiniteEnergyDone.SecondsTill());
		}

		#endregion

		#region Heroes and items

		public bool HasHero(int heroId)
		{
			return Player.OwnedHeroWithIdentifier(heroId) != null;
		}

		public Hero AddHeroCard(HeroDefinition definition, int amount)
		{
			Hero hero = GiveHeroCards(definition, amount);
			Save();
			return hero;
		}

		public Item AddItemCard(ItemDefinition definition, int amount)
		{
			Item item = GiveItemCards(definition, amount);
			Save();
			return item;
		}

		/// <summary>
		/// A new hero gets the cards as its collection and, as the team holds one hero of each
		/// colour, a team slot when its colour has none yet.
		/// </summary>
		private Hero GiveHeroCards(HeroDefinition definition, int amount)
		{
			Hero hero = Player.OwnedHeroWithIdentifier(definition.Identifier);
			bool isNew = hero == null;
			bool joinsTeam = false;
			if (isNew)
			{
				hero = new Hero(definition);
				hero.CollectedCards = amount;
				hero.New = 1;
				Player.Heroes.Add(hero);
				if (IndexInTeamOfMemberHeroWithColor(definition.color) == -1)
				{
					var members = new List<HeroEquip>(Player.Team.MemberHeroes);
					members.Add(new HeroEquip(hero, null));
					Player.Team.MemberHeroes = members.ToArray();
					joinsTeam = true;
				}
				Player.SetDirty();
			}
			else
			{
				hero.CollectedCards += amount;
			}

			if (OnHeroCollectedCardsChanged != null)
				OnHeroCollectedCardsChanged(hero);
			if (isNew && OnHeroListChanged != null)
				OnHeroListChanged(Player);
			if (joinsTeam && OnTeamMembersChanged != null)
				OnTeamMembersChanged(Player);
			if (OnCardsAmountChanged != null)
				OnCardsAmountChanged(Player, amount);
			return hero;
		}

		private Item GiveItemCards(ItemDefinition definition, int amount)
		{
			Item item = Player.OwnedItemWithIdentifier(definition.Identifier);
			if (item == null)
			{
				item = new Item(definition);
				item.CollectedCards = amount;
				item.New = 1;
				Player.Items.Add(item);
				Player.SetDirty();
			}
			else
			{
				item.CollectedCards += amount;
			}

			if (OnCardsAmountChanged != null)
				OnCardsAmountChanged(Player, amount);
			return item;
		}

		/// <summary>
		/// The cards for the next level are used up; the team gains the new level as experience.
		/// </summary>
		public void LevelUpHero(Hero hero, UnityAction onCompleted)
		{
			hero.CollectedCards -= hero.RequiredCardsForNextLevel;
			hero.Level++;
			int experience = hero.Level;

			if (OnHeroCollectedCardsChanged != null)
				OnHeroCollectedCardsChanged(hero);
			if (OnHeroLevelChanged != null)
				OnHeroLevelChanged(Player, hero);

			// The popup opens before the experience is given, so the menu keeps the flying
			// experience for when it closes.
			GameManager.PopupManager.PresentHeroLevelUpPopup(hero, experience).SetOnDismiss(onCompleted);
			GiveTeamExperience(experience);
		}

		public void LevelUpItem(Item item)
		{
			item.CollectedCards -= item.RequiredCardsForNextLevel;
			item.Level++;
			int experience = item.Level;

			if (OnItemLevelChanged != null)
				OnItemLevelChanged(Player, item);

			GameManager.PopupManager.PresentItemLevelUpPopup(item, experience);
			GiveTeamExperience(experience);
		}

		/// <summary>
		/// Every card that went into the item, its spent levels included.
		/// </summary>
		public int TotalCardsOfItem(Item item)
		{
			int cards = item.CollectedCards;
			for (int level = 1; level < item.Level; level++)
			{
				cards += item.GetRequiredCardsForLevel(level);
			}
			return cards;
		}

		/// <summary>
		/// Fusing passes on half of the sacrificed cards, rounded up.
		/// </summary>
		public int CardsTransferingFuse(int cards)
		{
			return (cards + 1) / 2;
		}

		public void FuseItem(Item item, Item sacrifice)
		{
			int cards = CardsTransferingFuse(TotalCardsOfItem(sacrifice));
			Player.Items.Remove(sacrifice);
			Player.SetDirty();
			item.CollectedCards += cards;
			Save();
		}

		/// <summary>
		/// An item is worn by one hero at a time, so it leaves any other member first.
		/// </summary>
		public void EquipItemOnHeroEquip(Item item, HeroEquip heroEquip)
		{
			HeroEquip wearer = item.GetHeroEquip();
			if (wearer != null)
				wearer.EquippedItem = null;
			heroEquip.EquippedItem = item;
			TeamChanged();
		}

		public void UnequipItem(Item item)
		{
			HeroEquip wearer = item.GetHeroEquip();
			if (wearer != null)
				wearer.EquippedItem = null;
			TeamChanged();
		}

		/// <summary>
		/// An owned hero can take a slot of its colour when it is not in the team yet.
		/// </summary>
		public bool CanUseHeroOnHeroEquip(Hero hero, HeroEquip heroEquip)
		{
			if (hero == null || heroEquip == null || !HasHero(hero.HeroIdentifier))
			{
				return false;
			}
			if (heroEquip.Hero != null && heroEquip.Hero.Definition.color != hero.Definition.color)
			{
				return false;
			}
			return Array.FindIndex(Player.Team.MemberHeroes, m => m.HeroIdentifier == hero.HeroIdentifier) == -1;
		}

		/// <summary>
		/// Switching in battle keeps the slot's item; in the menu the item comes off with the
		/// hero.
		/// </summary>
		public void UseHeroOnHeroEquip(Hero hero, HeroEquip heroEquip, bool keepItem)
		{
			if (!keepItem)
			{
				heroEquip.EquippedItem = null;
			}
			heroEquip.Hero = hero;
			TeamChanged();
		}

		public int IndexInTeamOfMemberHeroWithColor(StoneColor color)
		{
			return Array.FindIndex(Player.Team.MemberHeroes, m => m.Hero != null && m.Hero.Definition.color == color);
		}

		private void TeamChanged()
		{
			Player.SetDirty();
			if (OnTeamMembersChanged != null)
				OnTeamMembersChanged(Player);
			Save();
		}

		/// <summary>
		/// New cards plus, when asked, the ones ready to upgrade; it is important when any can be
		/// upgraded with the gold at hand.
		/// </summary>
		public int GetNewHeroCount(out bool isImportant, bool countUpgradable)
		{
			isImportant = false;
			int count = 0;
			foreach (var hero in Player.Heroes)
			{
				bool upgradable = hero.CanBeLeveledUp && Player.Gold >= hero.RequiredGoldForNextLevel;
				isImportant |= upgradable;
				if (hero.IsNew || (countUpgradable && upgradable))
					count++;
			}
			return count;
		}

		public int GetNewItemCount(out bool isImportant)
		{
			isImportant = false;
			int count = 0;
			foreach (var item in Player.Items)
			{
				isImportant |= item.CanBeLeveledUp && Player.Gold >= item.RequiredGoldForNextLevel;
				if (item.IsNew)
					count++;
			}
			return count;
		}

		/// <summary>
		/// A team level up raises the maximum energy (through the team level) and gives gems and a
		/// special offer.
		/// </summary>
		public void GiveTeamExperience(int experience)
		{
			if (Player.Team.GrantExperience(experience))
			{
				Player.SetDirty();
				ChangeDiamonds(Config.LevelUpDiamonds);
				GiveSpecialOffer(Config.SpecialOfferDuration, StoreOfferReason.TeamExperience, 1f);
				if (OnEnergyChanged != null)
					OnEnergyChanged(Player);
			}
			if (OnTeamExperienceChanged != null)
				OnTeamExperienceChanged(Player, experience);
			Save();
		}

		#endregion
	}
}
