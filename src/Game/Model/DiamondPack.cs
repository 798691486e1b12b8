/*
 * Store-item model for a diamond pack sold as a real-money in-app purchase.
 * GameProductProvider.CreatePack fills it from a static pack definition plus the store's product
 * metadata. The price comes from the store as a localized string, so no cost icon is shown. The
 * diamond amounts and the bonus percent drive the name and the green bonus line.
 */
using Game.Style;
using UnityEngine;

namespace Game.Model
{
    /// <summary>
    /// Diamond Pack item on Store screen
    /// </summary>
    public class DiamondPack : ProductContainer
    {
        public int OriginalEarnedDiamondsWithoutSpecialOffer { get; internal set; }
        public int OriginalEarnedDiamonds { get; internal set; }
        public int EarnedDiamonds { get; internal set; }
        public int SpecialOfferAdditionalDiamonds { get; internal set; }
        public int BonusEarnedDiamondsPercent { get; internal set; }
        public Sprite DiamondPackIcon { get; internal set; }
        public string SpecialOfferPercentText { get; internal set; }
		
		/// <summary>
		/// Matches the definition id that also picked the icon, and is used to sort packs into
		/// table order.
		/// </summary>
		public int InAppID {get; internal set;}
		public string InAppProductIdentifier {get; internal set;}
		public decimal InAppPrice {get; internal set;}
        public decimal InAppPriceUSD { get; internal set; }
		public string InAppPriceString {get; internal set;}
		public string InAppTitle {get; internal set;}
		public string InAppDescription {get; internal set;}
        public string InAppCurrencyCode { get; internal set; }

        public string ProductName
        {
            get
            {
                string text = "gems_amount".LocalizedString();
                // Shows the total including the bonus: 1000 diamonds plus a 200 bonus gives 1200
                // in the localized "gems_amount" template.
                return string.Format(text, EarnedDiamonds);
            }
        }

        public string OriginalRewardText
        {
            get { return string.Format("{0}", OriginalEarnedDiamonds); }
        }

        public bool IsRewardImproved
        {
            // Only the special-offer extra counts here; the regular definition bonus does not make
            // this true.
            get { return SpecialOfferAdditionalDiamonds > 0; }
        }

        public string BonusText
        {
            get
            {
                if (BonusEarnedDiamondsPercent <= 0)
                    return null;

                string text = "offer_free".LocalizedString();
                text = string.Format(text, BonusEarnedDiamondsPercent);
                return text.Colorize(Colors.Green);
            }
        }

        public string DetailText
        {
            get { return null; }
        }

        public string CostText
        {
            // Both cost texts return the store's localized price, so the original and current
            // price always match.
            get { return InAppPriceString; }
        }

        public string OriginalCostText
        {
            get { return InAppPriceString; }
        }

        public Sprite ProductImage
        {
            get { return DiamondPackIcon; }
        }

        public Sprite CostImage
        {
            get { return null; }
        }

        public int InAppPriceUSDInt
        {
            // Price in US cents, truncated: 9.99 becomes 999.
            get { return (int)(InAppPriceUSD * 100m); }
        }
        

    }
}
