/*
 * Describes a store card pack as a ProductContainer. A CardID of -1 makes it a currency bundle,
 * and a positive CardID makes it Amount copies of a hero card. Names come from hero definitions in
 * GameManager.Model, and displayed costs are requested from GameManager.Store for this pack.
 */
using UnityEngine;

namespace Game.Model {
	public class CardPack : ProductContainer {

		public int ID { get; internal set; }

		public int CardID { get; internal set; }

		public int Amount { get; internal set; }

		public StoreCurrency Currency { get; internal set; }

		public int Cost { get; internal set; }

		public Sprite GoldCostIcon { get; internal set; }

		public Sprite DiamondCostIcon { get; internal set; }


		#region ProductContainer
		public string ProductName {
			get {
				// A CardID of -1 gives the plain key "gems" or "gold". A CardID of 0, any other
				// negative value or an unknown hero falls through to an empty string.
				if (CardID == -1) {
					if (Currency == StoreCurrency.Diamonds) {
						return "gems";
					}

					if (Currency == StoreCurrency.Gold) {
						return "gold";
					}
				}

				if (CardID > 0) {
					var hero = GameManager.Model.definitions.HeroWithID(CardID);
					if (hero != null) {
						return hero.name.LocalizedString();
					}
				}

				return string.Empty;
			}
		}

		public string OriginalRewardText {
			get {
				if (CardID == -1) {
					if (Currency == StoreCurrency.Diamonds) {
						return "gems";
					}

					if (Currency == StoreCurrency.Gold) {
						return "gold";
					}
				}

				if (CardID > 0) {
					var hero = GameManager.Model.definitions.HeroWithID(CardID);
					if (hero != null) {
						return hero.name.LocalizedString();
					}
				}

				return string.Empty;
			}
		}

		public bool IsRewardImproved {
			get {
				return false;
			}
		}

		public string ProductNameAmount {
			get {
				if (CardID == -1) {
					if (Currency == StoreCurrency.Diamonds) {
						return "gems";
					}

					if (Currency == StoreCurrency.Gold) {
						return "gold";
					}
				}

				if (CardID > 0) {
					var hero = GameManager.Model.definitions.HeroWithID(CardID);
					if (hero != null) {
						// For a hero pack with Amount 3 this gives the localized hero name
						// followed by " x3".
						return string.Format("{0} x{1}", hero.name.LocalizedString(), Amount);
					}
				}

				return string.Empty;
			}
		}

		public string BonusText {
			get {
				return null;
			}
		}

		public string DetailText {
			get {
				return null;
			}
		}

		public string CostText {
			get {
				// The shown cost comes from the store for this pack rather than from the Cost
				// property, so both cost texts are identical.
				var cost = GameManager.Store.GetCardCost(this);
				return cost.ToString();
			}
		}

		public string OriginalCostText {
			get {
				var cost = GameManager.Store.GetCardCost(this);
				return cost.ToString();
			}
		}

		public Sprite ProductImage {
			get {
				return null;
			}
		}

		public Sprite CostImage {
			get {
				// A currency other than Gold or Diamonds gets no cost icon.
				switch (Currency) {
				case StoreCurrency.Gold:
					return GoldCostIcon;
				case StoreCurrency.Diamonds:
					return DiamondCostIcon;
				}

				return null;
			}
		}
		#endregion
	}
}
