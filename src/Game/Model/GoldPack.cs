/*
 * Store-item model for a gold pack paid with diamonds, filled by GameProductProvider.LoadGoldPacks
 * from a static table. Its name shows the earned gold, and its costs show the original and current
 * diamond prices with the gem icon. Its bonus text can carry a gold-bonus line, a price-cut line,
 * or both.
 */
using Game.Style;
using UnityEngine;

namespace Game.Model
{
    /// <summary>
    /// Gold Pack item on Store screen
    /// </summary>
    public class GoldPack : ProductContainer
    {
        public int OriginalEarnedGold { get; internal set; }
        public int EarnedGold { get; internal set; }
        public int BonusEarnedGoldPercent { get; internal set; }
        public Sprite GoldPackIcon { get; internal set; }
        public string SpecialOfferPercentText { get; internal set; }
        public int OriginalDiamondCost { get; internal set; }
        public int DiamondCost { get; internal set; }
        public int ReducedDiamondCostPercent { get; internal set; }
        public Sprite DiamondCostIcon { get; internal set; }

        public string ProductName
        {
            get
            {
                string text = "gold_amount".LocalizedString();
                return string.Format(text, EarnedGold);
            }
        }

        public string OriginalRewardText
        {
            get { return string.Format("{0}", OriginalEarnedGold); }
        }

        public bool IsRewardImproved
        {
            // True only when a bonus or offer made the earned gold differ from the base amount.
            get { return OriginalEarnedGold != EarnedGold; }
        }

        public string BonusText
        {
            get
            {
                // With neither a gold bonus nor a price cut there is nothing to show, so null is
                // returned instead of an empty string.
                if (BonusEarnedGoldPercent <= 0 && ReducedDiamondCostPercent <= 0)
                    return null;

                string result = string.Empty;
                if (BonusEarnedGoldPercent > 0)
                {
                    string text = "offer_free".LocalizedString();
                    text = string.Format(text, BonusEarnedGoldPercent);
                    result += text.Colorize(Colors.Green);
                }
                if (ReducedDiamondCostPercent > 0)
                {
                    string text = "offer_off".LocalizedString();
                    text = string.Format(text, ReducedDiamondCostPercent);
                    text = text.Colorize(Colors.Green);
                    // The newline is added only when the gold-bonus line already exists, so a lone
                    // price-cut line has no leading break. With both set, for example 10 and 15
                    // percent, the result is two green lines.
                    if (result.Length > 0)
                        result += '\n';
                    result += text;
                }
                return result;
            }
        }

        public string DetailText
        {
            get { return null; }
        }

        public string CostText
        {
            get { return DiamondCost.ToString(); }
        }

        public string OriginalCostText
        {
            get { return OriginalDiamondCost.ToString(); }
        }

        public Sprite ProductImage
        {
            get { return GoldPackIcon; }
        }

        public Sprite CostImage
        {
            get { return DiamondCostIcon; }
        }
    }
}
