/*
 * Reports the player's economy to the GameOfWhales SDK and turns the special offers the SDK pushes
 * into in-game store deals. Init or SetGdprConsent turns reporting on. Each purchase or reward
 * method builds a consumed list and an acquired list of ResourceQuantity and passes them to
 * ConvertResources, which does nothing while consent is off. Offer events from the SDK are filed
 * under an id-plus-product key into pending, active and outdated maps. They only take effect when
 * UpdateInAppSpecialOffer runs, which resets outdated deals through the StoreView and grants the
 * latest pending deal per resource through PlayerManager. SendFullProfile pushes a snapshot of
 * player counters as the SDK profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Messaging;
using Game.Model;
using UnityEngine;
using UnityEngine.Purchasing;

public class GoWManager
{
	/// <summary>
	/// An immutable pair of a resource and an amount. It is one entry on either side of a
	/// conversion; the side decides its sign in AddConvert.
	/// </summary>
	public class ResourceQuantity
	{
		public GoWResource Resource
		{
			get;
			private set;
		}

		public int Quantity
		{
			get;
			private set;
		}

		public ResourceQuantity(GoWResource resource, int quantity)
		{
			Resource = resource;
			Quantity = quantity;
		}
	}

	/// <summary>
	/// Pairs an SDK offer with the resource its product string mapped to through RESOURCE_IDS. The
	/// offer maps dispatch on that resource, and the offer's id plus product forms their key.
	/// </summary>
	public class ResourceSpecialOffer
	{
		public GoWResource Resource
		{
			get;
			private set;
		}

		public SpecialOffer SpecialOffer
		{
			get;
			private set;
		}

		public ResourceSpecialOffer(GoWResource resource, SpecialOffer offer)
		{
			Resource = resource;
			SpecialOffer = offer;
		}
	}

	protected const string PROFILE_MAX_LEVEL = "Max tower level completed";

	protected const string PROFILE_ENERGY = "Enough energy to progress";

	protected const string PROFILE_GEMS = "Owned gems";

	protected const string PROFILE_COINS = "Owned gold coins";

	protected const string PROFILE_DAILY_GIFTS = "Total number of daily gifts claimed";

	protected const string PROFILE_STAR_CHESTS = "Total number of star chests claimed";

	protected const string PROFILE_UPGRADABLE_HEROES = "Total number of upgradable heroes";

	protected const string PROFILE_OWNED_HEROES = "Total number of owned heroes";

	protected const string PROFILE_LEVEL_QUESTS = "Total number of quests completed";

	protected const string PROFILE_HARD_PURCHASES = "Total number of hard currency purchases";

	protected const string PROFILE_SOFT_PURCHASES = "Total number of soft currency purchases";

	protected const string PROFILE_WIN_STREAK = "Current win streak";

	protected const string PROFILE_BOOSTERS = "Total number of available boosters";

	protected const string PROFILE_AREA_QUESTS = "Total Number of logs completed";

	protected const string RESOURCE_DAILY_CARD = "Daily Cards";

	protected const string RESOURCE_FREE_POUCH = "Free Pouch";

	protected const string RESOURCE_CHEST = "Chests";

	protected const string RESOURCE_GEM = "Gems";

	protected const string RESOURCE_GOLD = "Gold";

	protected const string RESOURCE_CARD = "Cards";

	protected const string RESOURCE_DAILY_GIFT = "Daily Gifts";

	protected const string RESOURCE_SPIN_WHEEL = "Spin Wheel";

	protected const string RESOURCE_SPIN_WHEEL_2 = "Spin Wheel Double";

	protected const string RESOURCE_STAR_CHEST = "Star Chest";

	protected const string RESOURCE_ENERGY = "Energy Purchase";

	protected const string RESOURCE_BOOSTER = "Boosters";

	protected const string RESOURCE_HERO = "Heroes";

	protected const string PLACE_SHOP = "shop";

	protected const string PLACE_MAP = "map";

	protected const string PLACE_MATCH = "match";

	protected const string INAPP_PREFIX = "com.example.dragonsanddiamonds.";

	/// <summary>
	/// Compared against the special offer's active time in seconds by DeactivateInAppSpecial. A
	/// special shown for longer than this is kept and converted rather than removed.
	/// </summary>
	protected const float OFFER_TEAM_EXPERIENCE_DURATION_THRESHOLD = 30f;

	/// <summary>
	/// Maps each resource to the name sent to the SDK. RESOURCE_IDS is its inverse and turns SDK
	/// product strings back into resources, so the two must stay in step.
	/// </summary>
	protected static readonly Dictionary<GoWResource, string> RESOURCE_NAMES;

	protected static readonly Dictionary<string, GoWResource> RESOURCE_IDS;

	protected static readonly Dictionary<GoWPlace, string> PLACE_NAMES;

	/// <summary>
	/// The single shared instance, created at the end of the static constructor after all lookup
	/// maps are filled.
	/// </summary>
	protected static GoWManager m_instance;

	/// <summary>
	/// Set only after a successful Init with consent. An Init with consent refused leaves it false,
	/// so a later consent can still run the full setup.
	/// </summary>
	protected bool m_initialized;

	/// <summary>
	/// Mirrors the current consent. Reporting, conversions and new offers are all gated on it.
	/// </summary>
	protected bool m_enabled;

	/// <summary>
	/// Makes the first UpdateInAppSpecialOffer call clear any GameOfWhales special still stored on
	/// the player before new offers are applied.
	/// </summary>
	protected bool m_firstUpdateInAppSpecialDone;

	/// <summary>
	/// Offers reported by the SDK but not yet applied. It is filled by OnOfferAppeared and emptied
	/// at the end of every UpdateInAppSpecialOffer.
	/// </summary>
	protected Dictionary<string, ResourceSpecialOffer> m_newOffers = new Dictionary<string, ResourceSpecialOffer>();

	/// <summary>
	/// Offers currently granted to the player, with at most one expected per resource, because
	/// UpdateInAppSpecialOffer replaces an older one of the same resource.
	/// </summary>
	protected Dictionary<string, ResourceSpecialOffer> m_activeOffers = new Dictionary<string, ResourceSpecialOffer>();

	/// <summary>
	/// Offers the SDK withdrew that were pending or active. UpdateInAppSpecialOffer removes them
	/// and resets the matching store deal.
	/// </summary>
	protected Dictionary<string, ResourceSpecialOffer> m_outdatedOffers = new Dictionary<string, ResourceSpecialOffer>();

	public static GoWManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	protected GoWManager()
	{
	}

	/// <summary>
	/// Runs once. It initializes the SDK with the current store, registers for notifications and
	/// hooks the offer and push events. It then hands Firebase the FCM token, either now if it is
	/// already available or later through the TokenReceived event.
	/// </summary>
	public void Init(bool gdprConsent)
	{
		if (!m_initialized)
		{
			Log.d("[GoWManager] Init(GdprConsent:%@)", gdprConsent);
			m_enabled = gdprConsent;
			if (m_enabled)
			{
				GameOfWhales.Init(GameOfWhales.GetCurrentStore());
				GameOfWhales.RegisterForNotifications();
				Register();
				// Without a Firebase object no token is sent and no handler is attached.
				if (GameManager.Firebase != null)
				{
					Log.d("[GoWManager] Firebase.IsReady=%@ Firebase.App=%@ Firebase.Token=%@", GameManager.Firebase.IsReady, GameManager.Firebase.App, GameManager.Firebase.Token);
					if (GameManager.Firebase.IsReady && !string.IsNullOrEmpty(GameManager.Firebase.Token))
					{
						UpdateFCMToken(GameManager.Firebase.Token);
					}
					else
					{
						GameManager.Firebase.TokenReceived += OnTokenReceived;
					}
				}
				m_initialized = true;
			}
			else
			{
				Log.d("[GoWManager] GoW is disabled");
			}
		}
	}

	/// <summary>
	/// Only a change of consent does anything, which keeps Register and Unregister calls paired.
	/// Re-enabling after a disable re-hooks the events but does not initialize the SDK again,
	/// because m_initialized stays true.
	/// </summary>
	public void SetGdprConsent(bool gdprConsent)
	{
		Log.d("[GoWManager] setGdprConsent(%@)", gdprConsent);
		if (m_enabled != gdprConsent)
		{
			if (gdprConsent)
			{
				// Consent was never granted before, so the SDK has not been initialized yet and
				// needs the full Init path.
				if (!m_initialized)
				{
					Init(true);
				}
				else
				{
					Log.d("[GoWManager] GoW is re-enabled");
					m_enabled = true;
					Register();
				}
			}
			else
			{
				Log.d("[GoWManager] GoW is disabled");
				m_enabled = false;
				Unregister();
			}
		}
	}

	public void CreateProfile()
	{
		SendFullProfile();
	}

	/// <summary>
	/// Forwards a completed store purchase to the SDK with its product id, localized price
	/// (narrowed from decimal to float), currency code, transaction id and receipt, so the SDK can
	/// match it to its own records.
	/// </summary>
	public void ProcessInAppPurchase(PurchaseEventArgs e)
	{
		if (m_enabled)
		{
			Log.d("[GoWManager] InAppPurchased:\"%@\"", e.purchasedProduct.definition.id);
			GameOfWhales.InAppPurchased(e.purchasedProduct.definition.id, (float)e.purchasedProduct.metadata.localizedPrice, e.purchasedProduct.metadata.isoCurrencyCode, e.purchasedProduct.transactionID, e.purchasedProduct.receipt);
		}
	}

	/// <summary>
	/// Records spending one unit of the purchased in-app product, looked up by its store id in
	/// RESOURCE_IDS, in exchange for gems. An unknown product id maps to Unknown, whose name is
	/// empty, so only the gem side is sent.
	/// </summary>
	public void PurchaseInAppGemPack(string inAppProductId, int gems, GoWPlace place = GoWPlace.Shop)
	{
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GetResourceId(inAppProductId), 1)
		}, new ResourceQuantity[1]
		{
			new ResourceQuantity(GoWResource.Gem, gems)
		}, place);
	}

	/// <summary>
	/// Treats a bundle purchase as one product unit converted into gems, gold, heroes and the chest
	/// contents. Zero amounts are dropped later by AddConvert.
	/// </summary>
	public void PurchaseInAppSpecial(string inAppProductId, int gems, int gold, int heroes, PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
		IEnumerable<ResourceQuantity> chestResources = GetChestResources(chest);
		List<ResourceQuantity> list = new List<ResourceQuantity>(chestResources.Count() + 3);
		list.Add(new ResourceQuantity(GoWResource.Gem, gems));
		list.Add(new ResourceQuantity(GoWResource.Gold, gold));
		list.Add(new ResourceQuantity(GoWResource.Hero, heroes));
		list.AddRange(chestResources);
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GetResourceId(inAppProductId), 1)
		}, list, place);
	}

	/// <summary>
	/// Single-resource shortcut. For example, PurchaseWithGold(200, Booster, 3) sends {"Boosters":
	/// 3, "Gold": -200}.
	/// </summary>
	public void PurchaseWithGold(int gold, GoWResource resource, int quantity, GoWPlace place = GoWPlace.Shop)
	{
		PurchaseWithGold(gold, new ResourceQuantity[1]
		{
			new ResourceQuantity(resource, quantity)
		}, place);
	}

	public void PurchaseWithGold(int gold, IEnumerable<ResourceQuantity> resources, GoWPlace place = GoWPlace.Shop)
	{
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GoWResource.Gold, gold)
		}, resources, place);
	}

	public void PurchaseWithGem(int gems, GoWResource resource, int quantity, GoWPlace place = GoWPlace.Shop)
	{
		PurchaseWithGem(gems, new ResourceQuantity[1]
		{
			new ResourceQuantity(resource, quantity)
		}, place);
	}

	/// <summary>
	/// Counts the non-empty entries first so the array is sized exactly. For example, a chest with
	/// 50 gold and picks of 2 and 3 cards gives two entries: Gold 50 and Cards 5, against Chests
	/// -1. chest.picks is read without a null check here.
	/// </summary>
	public void OpenChest(PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
		int entryCount = 0;
		if (chest.gold > 0)
		{
			entryCount++;
		}
		// The card total is the sum of every pick's amount, not the number of picks.
		IEnumerable<int> source = chest.picks.Select((PlayerManager.CardPick c) => c.amount);
		int cardCount = source.Sum();
		if (cardCount > 0)
		{
			entryCount++;
		}
		ResourceQuantity[] acquires = new ResourceQuantity[entryCount];
		int index = 0;
		if (chest.gold > 0)
		{
			acquires[index] = new ResourceQuantity(GoWResource.Gold, chest.gold);
			index++;
		}
		if (cardCount > 0)
		{
			acquires[index] = new ResourceQuantity(GoWResource.Card, cardCount);
			index++;
		}
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GoWResource.Chest, 1)
		}, acquires, place);
	}

	public void PurchaseWithGem(int gems, IEnumerable<ResourceQuantity> resources, GoWPlace place = GoWPlace.Shop)
	{
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GoWResource.Gem, gems)
		}, resources, place);
	}

	public void PurchaseWithCurrency(StoreCurrency currency, int cost, GoWResource resource, int quantity, GoWPlace place = GoWPlace.Shop)
	{
		PurchaseWithCurrency(currency, cost, new ResourceQuantity[1]
		{
			new ResourceQuantity(resource, quantity)
		}, place);
	}

	/// <summary>
	/// Only gold and diamonds map to a resource. Any other currency makes GetResourceFromCurrency
	/// return Unknown and nothing is reported.
	/// </summary>
	public void PurchaseWithCurrency(StoreCurrency currency, int cost, IEnumerable<ResourceQuantity> resources, GoWPlace place = GoWPlace.Shop)
	{
		GoWResource resourceFromCurrency = GetResourceFromCurrency(currency);
		if (resourceFromCurrency != GoWResource.Unknown)
		{
			ConvertResources(new ResourceQuantity[1]
			{
				new ResourceQuantity(resourceFromCurrency, cost)
			}, resources, place);
		}
	}

	public void PurchaseDailyCard(StoreCurrency currency, int cost, int cardQuantity, GoWPlace place = GoWPlace.Shop)
	{
		GoWResource resourceFromCurrency = GetResourceFromCurrency(currency);
		if (resourceFromCurrency != GoWResource.Unknown)
		{
			ConvertResources(new ResourceQuantity[1]
			{
				new ResourceQuantity(resourceFromCurrency, cost)
			}, new ResourceQuantity[1]
			{
				new ResourceQuantity(GoWResource.Card, cardQuantity)
			}, place);
		}
	}

	public void ClaimDailyCurrency(StoreCurrency currency, int acquiredQuantity, GoWPlace place = GoWPlace.Shop)
	{
		GoWResource resourceFromCurrency = GetResourceFromCurrency(currency);
		if (resourceFromCurrency != GoWResource.Unknown)
		{
		}
	}

	public void ClaimFreePouch(PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
	}

	/// <summary>
	/// Gems are consumed, and both the chest contents and the chest itself (addRawChestResource)
	/// are recorded as acquired.
	/// </summary>
	public void PurchaseChest(int gems, PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GoWResource.Gem, gems)
		}, GetChestResources(chest, true), place);
	}

	public void ClaimDailyGift(int gems, int gold, int boosters, PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
		IEnumerable<ResourceQuantity> chestResources = GetChestResources(chest);
		List<ResourceQuantity> list = new List<ResourceQuantity>(chestResources.Count() + 3);
		list.Add(new ResourceQuantity(GoWResource.Gem, gems));
		list.Add(new ResourceQuantity(GoWResource.Gold, gold));
		list.Add(new ResourceQuantity(GoWResource.Booster, boosters));
		list.AddRange(chestResources);
	}

	public void ClaimSpinWheel(bool secondSpin, int gems, int gold, int energy, int cards, int boosters, PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
		IEnumerable<ResourceQuantity> chestResources = GetChestResources(chest);
		List<ResourceQuantity> list = new List<ResourceQuantity>(chestResources.Count() + 5);
		list.Add(new ResourceQuantity(GoWResource.Gem, gems));
		list.Add(new ResourceQuantity(GoWResource.Gold, gold));
		list.Add(new ResourceQuantity(GoWResource.Card, cards));
		list.Add(new ResourceQuantity(GoWResource.Booster, boosters));
		list.AddRange(chestResources);
	}

	/// <summary>
	/// Stars are consumed under the Star Chest resource, so the stars count as the price of the
	/// chest's contents.
	/// </summary>
	public void ClaimStarChest(int stars, PlayerManager.ChestOpenResult chest, GoWPlace place = GoWPlace.Shop)
	{
		ConvertResources(new ResourceQuantity[1]
		{
			new ResourceQuantity(GoWResource.StarChest, stars)
		}, GetChestResources(chest), place);
	}

	/// <summary>
	/// Applies the offer events gathered since the last call. It first resets every deal whose
	/// offer went outdated, then activates pending offers. Outdated entries are removed by key, and
	/// the pending map is cleared at the end whether each offer was used or skipped.
	/// </summary>
	public void UpdateInAppSpecialOffer()
	{
		if (!m_firstUpdateInAppSpecialDone)
		{
			m_firstUpdateInAppSpecialDone = true;
			DeactivateInAppSpecial();
		}
		// The outdated offers are filtered lazily over the dictionary's values, so ToList copies
		// them before RemoveOffers changes that dictionary. Removing entries while that query is
		// being enumerated would break the enumeration.
		IEnumerable<ResourceSpecialOffer> outdatedOffers = GetOutdatedOffers(GoWResource.InAppSpecial1);
		if (outdatedOffers.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers.ToList());
			DeactivateInAppSpecial();
		}
		IEnumerable<ResourceSpecialOffer> outdatedOffers2 = GetOutdatedOffers(GoWResource.InAppItem2);
		if (outdatedOffers2.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers2.ToList());
			// InAppItem2, 3 and 4 map to gem deal slots 0, 1 and 2, the same indices that
			// ActivateGemDeal uses.
			DeactivateGemDeal(0);
		}
		IEnumerable<ResourceSpecialOffer> outdatedOffers3 = GetOutdatedOffers(GoWResource.InAppItem3);
		if (outdatedOffers3.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers3.ToList());
			DeactivateGemDeal(1);
		}
		IEnumerable<ResourceSpecialOffer> outdatedOffers4 = GetOutdatedOffers(GoWResource.InAppItem4);
		if (outdatedOffers4.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers4.ToList());
			DeactivateGemDeal(2);
		}
		IEnumerable<ResourceSpecialOffer> outdatedOffers5 = GetOutdatedOffers(GoWResource.Gold);
		if (outdatedOffers5.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers5.ToList());
			DeactivateGoldDeal();
		}
		IEnumerable<ResourceSpecialOffer> outdatedOffers6 = GetOutdatedOffers(GoWResource.Chest);
		if (outdatedOffers6.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers6.ToList());
			DeactivateChestDeal();
		}
		IEnumerable<ResourceSpecialOffer> outdatedOffers7 = GetOutdatedOffers(GoWResource.Booster);
		if (outdatedOffers7.Count() > 0)
		{
			RemoveOffers(m_outdatedOffers, outdatedOffers7.ToList());
			DeactivateBoosterDeal();
		}
		foreach (KeyValuePair<string, ResourceSpecialOffer> newOffer in m_newOffers)
		{
			// Drops in-app offers that change only the price (priceFactor not 1 while countFactor
			// is 1). Only offers that change the amount are applied to these products.
			switch (newOffer.Value.Resource)
			{
			case GoWResource.InAppItem2:
			case GoWResource.InAppItem3:
			case GoWResource.InAppItem4:
			case GoWResource.InAppSpecial1:
				if (newOffer.Value.SpecialOffer.priceFactor != 1f && newOffer.Value.SpecialOffer.countFactor == 1f)
				{
					continue;
				}
				break;
			}
			switch (newOffer.Value.Resource)
			{
			case GoWResource.InAppItem2:
			case GoWResource.InAppItem3:
			case GoWResource.InAppItem4:
			case GoWResource.InAppSpecial1:
			case GoWResource.Booster:
			case GoWResource.Chest:
			case GoWResource.Gold:
			{
				string replacedKey = null;
				bool isLatest = true;
				// Only the first active offer for the same resource is compared. A new offer
				// ending later replaces it; one ending at the same time or earlier is discarded.
				// For example, with an active offer ending at 18:00, a new offer ending at 20:00
				// wins, while one ending at 17:00 is ignored.
				foreach (KeyValuePair<string, ResourceSpecialOffer> activeOffer in m_activeOffers)
				{
					if (activeOffer.Value.Resource == newOffer.Value.Resource)
					{
						if (activeOffer.Value.SpecialOffer.finishedAt < newOffer.Value.SpecialOffer.finishedAt)
						{
							replacedKey = activeOffer.Key;
						}
						else
						{
							isLatest = false;
						}
						break;
					}
				}
				// The old entry is removed before the Add. When the same key comes back with a
				// later end time, this keeps Add from throwing on a duplicate key.
				if (replacedKey != null)
				{
					m_activeOffers.Remove(replacedKey);
				}
				if (isLatest)
				{
					m_activeOffers.Add(newOffer.Key, newOffer.Value);
					switch (newOffer.Value.Resource)
					{
					case GoWResource.InAppItem2:
					case GoWResource.InAppItem3:
					case GoWResource.InAppItem4:
						ActivateGemDeal(newOffer.Value);
						break;
					case GoWResource.InAppSpecial1:
						ActivateInAppSpecial(newOffer.Value);
						break;
					case GoWResource.Booster:
						ActivateBoosterDeal(newOffer.Value);
						break;
					case GoWResource.Chest:
						ActivateChestDeal(newOffer.Value);
						break;
					case GoWResource.Gold:
						ActivateGoldDeal(newOffer.Value);
						break;
					}
				}
				break;
			}
			}
		}
		m_newOffers.Clear();
	}

	/// <summary>
	/// Turns on push notifications and subscribes the three SDK handlers. Calling it twice without
	/// Unregister would attach each handler twice.
	/// </summary>
	protected void Register()
	{
		GameOfWhales.SetPushNotificationsEnable(true);
		GameOfWhales.OnPushDelivered += OnPushDelivered;
		GameOfWhales.OnSpecialOfferAppeared += OnOfferAppeared;
		GameOfWhales.OnSpecialOfferedDisappeared += OnOfferDisappeared;
	}

	protected void Unregister()
	{
		GameOfWhales.SetPushNotificationsEnable(false);
		GameOfWhales.OnPushDelivered -= OnPushDelivered;
		GameOfWhales.OnSpecialOfferAppeared -= OnOfferAppeared;
		GameOfWhales.OnSpecialOfferedDisappeared -= OnOfferDisappeared;
	}

	/// <summary>
	/// Sends a snapshot of player counters as the SDK profile, only with consent and only once the
	/// game, player and player manager all exist.
	/// </summary>
	protected void SendFullProfile()
	{
		if (m_enabled)
		{
			GameManager get = GameManager.Get;
			Player player = GameManager.Player;
			PlayerManager playerManager = GameManager.PlayerManager;
			if (!(get == null) && player != null && playerManager != null)
			{
				// The last completed level is clamped to at least 0 before use.
				int lastLevelID = Mathf.Max(0, PlayerManager.LastLevelID(player));
				int nextLevelID = lastLevelID + 1;
				LevelInfo level = get.GetLevel(nextLevelID);
				// Checks whether the player could start the next level, for example level 13 after
				// finishing 12. When no next level exists, the player counts as having enough
				// energy.
				bool hasEnoughEnergy = (!(level != null)) ? true : playerManager.CanStartLevel(level);
				int diamonds = player.Diamonds;
				int gold = player.Gold;
				int totalDailyGiftClaimed = player.Analytics.TotalDailyGiftClaimed;
				int keyChestsOpened = player.Analytics.KeyChestsOpened;
				int upgradableHeroes = CountUpgradableHeroes(player);
				int count = player.Heroes.Count;
				int completedLevelQuests = CountCompletedLevelQuests(player);
				int claimedAreaQuests = CountRewardClaimedAreaQuests(player);
				int winStreakLevel = player.WinStreakLevel;
				int boosterCount = player.Boosters.Values.Sum();
				int totalCountGemPurchases = player.Analytics.TotalCountGemPurchases;
				int totalCountGoldPurchases = player.Analytics.TotalCountGoldPurchases;
				Dictionary<string, object> dictionary = new Dictionary<string, object>
				{
					{
						"Max tower level completed",
						lastLevelID
					},
					{
						"Enough energy to progress",
						hasEnoughEnergy
					},
					{
						"Owned gems",
						diamonds
					},
					{
						"Owned gold coins",
						gold
					},
					{
						"Total number of daily gifts claimed",
						totalDailyGiftClaimed
					},
					{
						"Total number of star chests claimed",
						keyChestsOpened
					},
					{
						"Total number of upgradable heroes",
						upgradableHeroes
					},
					{
						"Total number of owned heroes",
						count
					},
					{
						"Total number of quests completed",
						completedLevelQuests
					},
					{
						"Total Number of logs completed",
						claimedAreaQuests
					},
					{
						"Current win streak",
						winStreakLevel
					},
					{
						"Total number of available boosters",
						boosterCount
					},
					{
						"Total number of hard currency purchases",
						totalCountGemPurchases
					},
					{
						"Total number of soft currency purchases",
						totalCountGoldPurchases
					}
				};
				Log.d("[GoWManager] Profile:%@", dictionary.ToLongString());
				GameOfWhales.Profile(dictionary);
			}
		}
	}

	/// <summary>
	/// A hero counts only if it can level up and its next level costs strictly less than the
	/// current gold. With 500 gold, a hero needing exactly 500 is not counted.
	/// </summary>
	protected int CountUpgradableHeroes(Player player)
	{
		return player.Heroes.Where((Game.Model.Hero h) => h.CanBeLeveledUp && h.RequiredGoldForNextLevel < player.Gold).Count();
	}

	/// <summary>
	/// Sums CompletedQuests only over won levels whose key is below Config.TutorialMinLevel.
	/// </summary>
	protected int CountCompletedLevelQuests(Player player)
	{
		ProgressDict progress = player.Progress;
		IEnumerable<KeyValuePair<int, Level>> source = progress.Where(IsWonEarlyLevel);
		return source.Select(GetCompletedQuests).Sum();
	}

	/// <summary>
	/// Counts quests on every non-null island whose current state is a StateGlobal marked claimed.
	/// Null quests and quests in any other state count zero.
	/// </summary>
	protected int CountRewardClaimedAreaQuests(Player player)
	{
		IEnumerable<Island> source = player.Islands.Where((Island i) => i != null);
		return source.Select((Island i) => i.quests.Where(delegate(Quest q)
		{
			Quest.StateGlobal state = (q != null) ? (q.CurrentState as Quest.StateGlobal) : null;
			return state != null && state.claimed;
		}).Count()).Sum();
	}

	protected GoWResource GetResourceFromCurrency(StoreCurrency currency)
	{
		GoWResource result = GoWResource.Unknown;
		switch (currency)
		{
		case StoreCurrency.Gold:
			result = GoWResource.Gold;
			break;
		case StoreCurrency.Diamonds:
			result = GoWResource.Gem;
			break;
		}
		return result;
	}

	/// <summary>
	/// Unknown maps to an empty string with no warning. Other unmapped resources log a warning and
	/// also return empty, which makes AddConvert skip them.
	/// </summary>
	protected string GetResourceName(GoWResource res)
	{
		if (RESOURCE_NAMES.TryGetValue(res, out string value))
		{
			return value;
		}
		if (res != GoWResource.Unknown)
		{
			Log.w("[GoWManager] Unknown resource name for: " + res, new object[0]);
		}
		return string.Empty;
	}

	protected GoWResource GetResourceId(string resName)
	{
		if (RESOURCE_IDS.TryGetValue(resName, out GoWResource value))
		{
			return value;
		}
		Log.w("[GoWManager] Unknown resource id for: " + resName, new object[0]);
		return GoWResource.Unknown;
	}

	/// <summary>
	/// An unmapped place returns empty, and ConvertResources then falls back to "shop".
	/// </summary>
	protected string GetPlaceName(GoWPlace place)
	{
		if (PLACE_NAMES.TryGetValue(place, out string value))
		{
			return value;
		}
		Log.w("[GoWManager] Unknown place name for: " + place, new object[0]);
		return string.Empty;
	}

	/// <summary>
	/// Returns up to four entries. A Cards entry is added whenever picks is non-null, even with a
	/// zero total, because AddConvert discards zeros later. Gold and gems are added only when
	/// positive. A null chest yields only the optional Chest entry.
	/// </summary>
	protected IEnumerable<ResourceQuantity> GetChestResources(PlayerManager.ChestOpenResult chest, bool addRawChestResource = false)
	{
		List<ResourceQuantity> list = new List<ResourceQuantity>(4);
		if (chest != null)
		{
			if (chest.picks != null)
			{
				int quantity = chest.picks.Select((PlayerManager.CardPick c) => c.amount).Sum();
				list.Add(new ResourceQuantity(GoWResource.Card, quantity));
			}
			if (chest.gold > 0)
			{
				list.Add(new ResourceQuantity(GoWResource.Gold, chest.gold));
			}
			if (chest.gems > 0)
			{
				list.Add(new ResourceQuantity(GoWResource.Gem, chest.gems));
			}
		}
		if (addRawChestResource)
		{
			list.Add(new ResourceQuantity(GoWResource.Chest, 1));
		}
		return list;
	}

	/// <summary>
	/// Builds the signed map the SDK expects: acquired amounts are positive, consumed amounts
	/// negative. An empty map, for example when every amount is zero or unnamed, is never sent.
	/// </summary>
	protected void ConvertResources(IEnumerable<ResourceQuantity> consumes, IEnumerable<ResourceQuantity> acquires, GoWPlace place)
	{
		if (!m_enabled)
		{
			return;
		}
		Dictionary<string, long> dictionary = new Dictionary<string, long>(consumes.Count() + acquires.Count());
		string placeName = GetPlaceName(place);
		if (string.IsNullOrEmpty(placeName))
		{
			placeName = "shop";
		}
		// Acquires are added before consumes. If the same resource name shows up twice,
		// AddConvert sums its quantities into one entry.
		foreach (ResourceQuantity acquire in acquires)
		{
			AddConvert(acquire, dictionary, true);
		}
		foreach (ResourceQuantity consume in consumes)
		{
			AddConvert(consume, dictionary, false);
		}
		Log.d("[GoWManager] Converting:%@ Place:\"%@\"", dictionary.ToLongString(), placeName);
		if (dictionary.Count > 0)
		{
			GameOfWhales.Converting(dictionary, placeName);
		}
	}

	/// <summary>
	/// Skips zero amounts and resources without a name, then adds the signed amount to any value
	/// already stored under that name. For example, acquiring 100 gold and consuming 30 gold in one
	/// conversion leaves Gold at 70.
	/// </summary>
	protected void AddConvert(ResourceQuantity rq, Dictionary<string, long> convert, bool acquire)
	{
		if (rq.Quantity != 0)
		{
			string resourceName = GetResourceName(rq.Resource);
			if (!string.IsNullOrEmpty(resourceName))
			{
				convert.TryGetValue(resourceName, out long existing);
				// The values are long, so the signed int amount is widened before it is summed.
				convert[resourceName] = existing + (acquire ? rq.Quantity : (-rq.Quantity));
			}
		}
	}

	protected void OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
		Log.d("[GoWManager] Received registration token: " + token.Token, new object[0]);
		UpdateFCMToken(token.Token);
	}

	/// <summary>
	/// Registers the Firebase token with the SDK as an FCM token so it can deliver pushes.
	/// </summary>
	protected void UpdateFCMToken(string token)
	{
		GameOfWhales.UpdateToken(token, "fcm");
	}

	/// <summary>
	/// Reports the push as reacted to only while consent is on; otherwise it just logs.
	/// </summary>
	protected void OnPushDelivered(SpecialOffer offer, string campID, string title, string message)
	{
		if (m_enabled)
		{
			Log.d("[GoWManager] Push delivered: \"%@\"", title);
			GameOfWhales.PushReacted(campID);
		}
		else
		{
			Log.d("[GoWManager] Push ignored: \"%@\"", title);
		}
	}

	/// <summary>
	/// Queues an offer for the next UpdateInAppSpecialOffer. Products that do not map to a known
	/// resource are ignored, and a repeated id-plus-product key overwrites the pending entry.
	/// </summary>
	protected void OnOfferAppeared(SpecialOffer offer)
	{
		if (m_enabled)
		{
			Log.d("[GoWManager] Offer appeared: %@", offer.ToLongString());
			GoWResource resourceId = GetResourceId(offer.product);
			if (resourceId != GoWResource.Unknown)
			{
				ResourceSpecialOffer value = new ResourceSpecialOffer(resourceId, offer);
				m_newOffers[offer.id + offer.product] = value;
			}
		}
		else
		{
			Log.d("[GoWManager] Offer ignored: %@", offer.ToLongString());
		}
	}

	/// <summary>
	/// Moves a withdrawn offer from the pending or active map into outdated under the same key, so
	/// the next update resets its deal. Offers found in neither map are ignored. This handler does
	/// not check consent.
	/// </summary>
	protected void OnOfferDisappeared(SpecialOffer offer)
	{
		Log.d("[GoWManager] Offer disappeared: %@", offer.ToLongString());
		GoWResource resourceId = GetResourceId(offer.product);
		if (resourceId != GoWResource.Unknown)
		{
			// The pending map is checked first. If the key is found there, the pending value is
			// the one moved; otherwise the active value is used.
			if (m_newOffers.TryGetValue(offer.id + offer.product, out ResourceSpecialOffer value) || m_activeOffers.TryGetValue(offer.id + offer.product, out value))
			{
				m_newOffers.Remove(offer.id + offer.product);
				m_activeOffers.Remove(offer.id + offer.product);
				m_outdatedOffers[offer.id + offer.product] = value;
			}
		}
	}

	protected bool IsInAppSpecial(GoWResource res)
	{
		switch (res)
		{
		default:
			return res == GoWResource.InAppSpecial3;
		case GoWResource.InAppSpecial1:
		case GoWResource.InAppSpecial2:
			return true;
		}
	}

	protected IEnumerable<ResourceSpecialOffer> GetNewOffers(GoWResource res)
	{
		return m_newOffers.Values.Where((ResourceSpecialOffer o) => o.Resource == res);
	}

	protected IEnumerable<ResourceSpecialOffer> GetActiveOffers(GoWResource res)
	{
		return m_activeOffers.Values.Where((ResourceSpecialOffer o) => o.Resource == res);
	}

	protected IEnumerable<ResourceSpecialOffer> GetOutdatedOffers(GoWResource res)
	{
		return m_outdatedOffers.Values.Where((ResourceSpecialOffer o) => o.Resource == res);
	}

	/// <summary>
	/// Removes each offer by rebuilding its id-plus-product key. Null offers, or offers without an
	/// SDK offer, are skipped.
	/// </summary>
	protected void RemoveOffers(Dictionary<string, ResourceSpecialOffer> offers, IEnumerable<ResourceSpecialOffer> removableOffers)
	{
		foreach (ResourceSpecialOffer removableOffer in removableOffers)
		{
			if (removableOffer != null && removableOffer.SpecialOffer != null)
			{
				offers.Remove(removableOffer.SpecialOffer.id + removableOffer.SpecialOffer.product);
			}
		}
	}

	protected void TransferOffers(Dictionary<string, ResourceSpecialOffer> srceOffers, Dictionary<string, ResourceSpecialOffer> destOffers, IEnumerable<ResourceSpecialOffer> transferableOffers)
	{
		foreach (ResourceSpecialOffer transferableOffer in transferableOffers)
		{
			if (transferableOffer != null && transferableOffer.SpecialOffer != null)
			{
				string key = transferableOffer.SpecialOffer.id + transferableOffer.SpecialOffer.product;
				srceOffers.Remove(key);
				destOffers[key] = transferableOffer;
			}
		}
	}

	/// <summary>
	/// Grants the special offer for the seconds left until the SDK end time and does nothing once
	/// that time has passed. The count factor is floored at 1, so an offer can only raise amounts.
	/// The player is saved only for InAppSpecial1.
	/// </summary>
	protected void ActivateInAppSpecial(ResourceSpecialOffer offer)
	{
		if (offer != null)
		{
			PlayerManager playerManager = GameManager.PlayerManager;
			Player player = GameManager.Player;
			if (playerManager != null && player != null)
			{
				long num = offer.SpecialOffer.finishedAt.SecondsTill();
				if (num > 0)
				{
					playerManager.GiveSpecialOffer(num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor));
					if (offer.Resource == GoWResource.InAppSpecial1)
					{
						playerManager.Save();
					}
				}
			}
		}
	}

	/// <summary>
	/// The count factor is floored at 1 and the price factor capped at 1, so a deal can only add
	/// amount or lower the price. For example, a priceFactor of 1.5 becomes 1 and a countFactor of
	/// 0.5 becomes 1.
	/// </summary>
	protected void ActivateGoldDeal(ResourceSpecialOffer offer)
	{
		if (offer != null)
		{
			PlayerManager playerManager = GameManager.PlayerManager;
			Player player = GameManager.Player;
			if (playerManager != null && player != null)
			{
				long num = offer.SpecialOffer.finishedAt.SecondsTill();
				if (num > 0)
				{
					playerManager.GiveGoldDeal(num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor), Mathf.Min(1f, offer.SpecialOffer.priceFactor));
				}
			}
		}
	}

	protected void ActivateChestDeal(ResourceSpecialOffer offer)
	{
		if (offer != null)
		{
			PlayerManager playerManager = GameManager.PlayerManager;
			Player player = GameManager.Player;
			if (playerManager != null && player != null)
			{
				long num = offer.SpecialOffer.finishedAt.SecondsTill();
				if (num > 0)
				{
					playerManager.GiveChestDeal(num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor), Mathf.Min(1f, offer.SpecialOffer.priceFactor));
				}
			}
		}
	}

	protected void ActivateBoosterDeal(ResourceSpecialOffer offer)
	{
		if (offer != null)
		{
			PlayerManager playerManager = GameManager.PlayerManager;
			Player player = GameManager.Player;
			if (playerManager != null && player != null)
			{
				long num = offer.SpecialOffer.finishedAt.SecondsTill();
				if (num > 0)
				{
					playerManager.GiveBoosterDeal(num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor), Mathf.Min(1f, offer.SpecialOffer.priceFactor));
				}
			}
		}
	}

	/// <summary>
	/// The offer's resource picks the gem deal slot: InAppItem2, 3 and 4 go to slots 0, 1 and 2.
	/// These match the indices DeactivateGemDeal resets.
	/// </summary>
	protected void ActivateGemDeal(ResourceSpecialOffer offer)
	{
		if (offer != null)
		{
			PlayerManager playerManager = GameManager.PlayerManager;
			Player player = GameManager.Player;
			if (playerManager != null && player != null)
			{
				long num = offer.SpecialOffer.finishedAt.SecondsTill();
				if (num > 0)
				{
					if (offer.Resource == GoWResource.InAppItem2)
					{
						playerManager.GiveGemDeal(0, num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor));
					}
					else if (offer.Resource == GoWResource.InAppItem3)
					{
						playerManager.GiveGemDeal(1, num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor));
					}
					else if (offer.Resource == GoWResource.InAppItem4)
					{
						playerManager.GiveGemDeal(2, num, StoreOfferReason.GameOfWhales, Mathf.Max(1f, offer.SpecialOffer.countFactor));
					}
				}
			}
		}
	}

	/// <summary>
	/// Acts only when the stored offer carries the GameOfWhales reason bit. If that is its only
	/// reason, the offer is dropped. Otherwise its active time, capped at
	/// Config.SpecialOfferDuration, decides whether it is kept or dropped. The player is then saved
	/// and the store view, if shown, redraws all offers.
	/// </summary>
	protected void DeactivateInAppSpecial()
	{
		PlayerManager playerManager = GameManager.PlayerManager;
		Player player = GameManager.Player;
		if (playerManager != null && player != null && player.Offer != null)
		{
			if ((player.Offer.Reason & StoreOfferReason.GameOfWhales) == 0)
			{
				return;
			}
			if (player.Offer.Reason == StoreOfferReason.GameOfWhales)
			{
				Log.d("[GoWManager] deactivate special - GameOfWhales only");
				player.Offer = null;
			}
			else
			{
				long secondsActive = player.Offer.SecondsActive;
				if (secondsActive > Config.SpecialOfferDuration)
				{
					secondsActive = Config.SpecialOfferDuration;
				}
				// For example, an offer active 45 seconds stays: the mask -3 clears the bit of
				// value 2, keeps every other reason bit, and resets the gem reward to the config
				// value. An offer active 10 seconds is removed.
				if (secondsActive > OFFER_TEAM_EXPERIENCE_DURATION_THRESHOLD)
				{
					player.Offer.Reason &= (StoreOfferReason)(-3);
					player.Offer.RewardGems = Config.SpecialOfferGems;
					Log.d("[GoWManager] update special with Reason:%@ RewardGems:%@", player.Offer.Reason, player.Offer.RewardGems);
				}
				else
				{
					Log.d("[GoWManager] deactivate special - PreviousReason:%@", player.Offer.Reason);
					player.Offer = null;
				}
			}
			playerManager.Save();
			// The store is looked up as the first content of the main menu. If it is not present,
			// no redraw happens; the saved player data still holds the change.
			GameObject gameObject = (GameManager.MainMenu != null) ? GameManager.MainMenu.ContentAtIndex(0) : null;
			StoreView storeView = (gameObject != null) ? gameObject.GetComponent<StoreView>() : null;
			if (storeView)
			{
				storeView.PresentAllOffers(true);
			}
		}
	}

	/// <summary>
	/// Resets the store's gold deal only when the store view is found and currently has one.
	/// Otherwise nothing happens.
	/// </summary>
	protected void DeactivateGoldDeal()
	{
		GameObject gameObject = (GameManager.MainMenu != null) ? GameManager.MainMenu.ContentAtIndex(0) : null;
		StoreView storeView = (gameObject != null) ? gameObject.GetComponent<StoreView>() : null;
		if ((bool)storeView && storeView.goldDeal != null)
		{
			storeView.resetGoldDeal();
		}
	}

	protected void DeactivateChestDeal()
	{
		GameObject gameObject = (GameManager.MainMenu != null) ? GameManager.MainMenu.ContentAtIndex(0) : null;
		StoreView storeView = (gameObject != null) ? gameObject.GetComponent<StoreView>() : null;
		if ((bool)storeView && storeView.chestDeal != null)
		{
			storeView.resetChestDeal();
		}
	}

	protected void DeactivateBoosterDeal()
	{
		GameObject gameObject = (GameManager.MainMenu != null) ? GameManager.MainMenu.ContentAtIndex(0) : null;
		StoreView storeView = (gameObject != null) ? gameObject.GetComponent<StoreView>() : null;
		if ((bool)storeView && storeView.boosterDeal != null)
		{
			storeView.resetBoosterDeal();
		}
	}

	/// <summary>
	/// Resets one of the three gem deal slots. Indices outside 0 to 2, or an empty slot, do
	/// nothing.
	/// </summary>
	protected void DeactivateGemDeal(int itemIndex)
	{
		GameObject gameObject = (GameManager.MainMenu != null) ? GameManager.MainMenu.ContentAtIndex(0) : null;
		StoreView storeView = (gameObject != null) ? gameObject.GetComponent<StoreView>() : null;
		if ((bool)storeView && storeView.diamondDeal != null && itemIndex >= 0 && itemIndex < 3 && storeView.diamondDeal[itemIndex] != null)
		{
			switch (itemIndex)
			{
			case 0:
				storeView.resetDiamond1Deal();
				break;
			case 1:
				storeView.resetDiamond2Deal();
				break;
			case 2:
				storeView.resetDiamond3Deal();
				break;
			}
		}
	}

	/// <summary>
	/// Fills the lookup maps, then creates the instance. The Config in-app product ids must differ
	/// from each other and from the fixed names, because the collection initializer uses Add and a
	/// duplicate key throws during type initialization.
	/// </summary>
	static GoWManager()
	{
		RESOURCE_NAMES = new Dictionary<GoWResource, string>
		{
			{
				GoWResource.DailyCard,
				"Daily Cards"
			},
			{
				GoWResource.FreePouch,
				"Free Pouch"
			},
			{
				GoWResource.Chest,
				"Chests"
			},
			{
				GoWResource.Gem,
				"Gems"
			},
			{
				GoWResource.Gold,
				"Gold"
			},
			{
				GoWResource.Card,
				"Cards"
			},
			{
				GoWResource.DailyGift,
				"Daily Gifts"
			},
			{
				GoWResource.SpinWheel,
				"Spin Wheel"
			},
			{
				GoWResource.SpinWheel2,
				"Spin Wheel Double"
			},
			{
				GoWResource.StarChest,
				"Star Chest"
			},
			{
				GoWResource.Energy,
				"Energy Purchase"
			},
			{
				GoWResource.Booster,
				"Boosters"
			},
			{
				GoWResource.Hero,
				"Heroes"
			},
			{
				GoWResource.InAppItem2,
				Config.InAppItem2
			},
			{
				GoWResource.InAppItem3,
				Config.InAppItem3
			},
			{
				GoWResource.InAppItem4,
				Config.InAppItem4
			},
			{
				GoWResource.InAppSpecial1,
				Config.InAppSpecial1
			},
			{
				GoWResource.InAppSpecial2,
				Config.InAppSpecial2
			},
			{
				GoWResource.InAppSpecial3,
				Config.InAppSpecial3
			}
		};
		RESOURCE_IDS = new Dictionary<string, GoWResource>
		{
			{
				"Daily Cards",
				GoWResource.DailyCard
			},
			{
				"Free Pouch",
				GoWResource.FreePouch
			},
			{
				"Chests",
				GoWResource.Chest
			},
			{
				"Gems",
				GoWResource.Gem
			},
			{
				"Gold",
				GoWResource.Gold
			},
			{
				"Cards",
				GoWResource.Card
			},
			{
				"Daily Gifts",
				GoWResource.DailyGift
			},
			{
				"Spin Wheel",
				GoWResource.SpinWheel
			},
			{
				"Spin Wheel Double",
				GoWResource.SpinWheel2
			},
			{
				"Star Chest",
				GoWResource.StarChest
			},
			{
				"Energy Purchase",
				GoWResource.Energy
			},
			{
				"Boosters",
				GoWResource.Booster
			},
			{
				"Heroes",
				GoWResource.Hero
			},
			{
				Config.InAppItem2,
				GoWResource.InAppItem2
			},
			{
				Config.InAppItem3,
				GoWResource.InAppItem3
			},
			{
				Config.InAppItem4,
				GoWResource.InAppItem4
			},
			{
				Config.InAppSpecial1,
				GoWResource.InAppSpecial1
			},
			{
				Config.InAppSpecial2,
				GoWResource.InAppSpecial2
			},
			{
				Config.InAppSpecial3,
				GoWResource.InAppSpecial3
			}
		};
		PLACE_NAMES = new Dictionary<GoWPlace, string>
		{
			{
				GoWPlace.Shop,
				"shop"
			},
			{
				GoWPlace.Map,
				"map"
			},
			{
				GoWPlace.Match,
				"match"
			}
		};
		m_instance = new GoWManager();
	}

	/// <summary>
	/// Selects won levels whose key is below the tutorial threshold, for the completed quest count.
	/// </summary>
	private static bool IsWonEarlyLevel(KeyValuePair<int, Level> kv)
	{
		return kv.Key < Config.TutorialMinLevel && kv.Value.Won;
	}

	private static int GetCompletedQuests(KeyValuePair<int, Level> kv)
	{
		return kv.Value.CompletedQuests;
	}
}
