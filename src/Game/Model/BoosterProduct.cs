/*
 * Wraps a booster pack definition as a store product, so shop screens can read its name, icon,
 * description and diamond prices through the ProductContainer properties. Amounts, costs, discount
 * and cost icon are set after construction, and the getters only read them and the definition.
 */
using Game.Style;
using UnityEngine;

namespace Game.Model {
	public class BoosterProduct : ProductContainer {
		public BoosterProduct(BoosterProductPackDefinition boosterDefinition) {
			Definition = boosterDefinition;
		}

		public BoosterProductPackDefinition Definition { get; internal set; }

		public int Amount { get; internal set; }

		public int OriginalAmount { get; internal set; }

		public int OriginalDiamondCost { get; internal set; }

		public int DiamondCost { get; internal set; }

		public int ReducedDiamondCostPercent { get; internal set; }

		public Sprite DiamondCostIcon { get; internal set; }

		public string SpecialOfferPercentText { get; internal set; }



		#region ProductContainer

		public string ProductName {
			get {
				return Definition.Name;
			}
		}

		public string OriginalRewardText {
			get {
				return Definition.Name;
			}
		}

		/// <summary>
		/// Any difference between the current and the original amount counts as improved, whether
		/// it went up or down.
		/// </summary>
		public bool IsRewardImproved {
			get {
				return OriginalAmount != Amount;
			}
		}

		public string BonusText {
			get {
				// A discount of zero or less gives null, so no bonus text is shown; with 20 the
				// localized "offer_off" format receives 20 and the result is colored green.
				if (ReducedDiamondCostPercent <= 0) {
					return null;
				}
				var format = "offer_off".LocalizedString();
				var value = string.Format(format, ReducedDiamondCostPercent);
				return value.Colorize(Colors.Green);
			}
		}

		public string DetailText {
			get {
				return Definition.Description.LocalizedString();
			}
		}

		public string CostText {
			get {
				return DiamondCost.ToString();
			}
		}

		public string OriginalCostText {
			get {
				return OriginalDiamondCost.ToString();
			}
		}

		public Sprite ProductImage {
			get {
				return Definition.Icon;
			}
		}

		public Sprite CostImage {
			get {
				return DiamondCostIcon;
			}
		}

		#endregion
	}
}
