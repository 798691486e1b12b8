/*
 * Store-item model for a chest bought with diamonds. It wraps a ChestDefinition and exposes
 * display strings, prices and icons. GameProductProvider creates these objects, fills in the cost
 * fields, and resets them in place when the island changes.
 */
using Game.Container;
using Game.Style;
using UnityEngine;

namespace Game.Model
{
    public class ChestProduct : ProductContainer
    {
        /// <summary>
        /// Both bonus ranges start at zero, so IsRewardImproved reads false until a nonzero bonus
        /// is assigned.
        /// </summary>
        public ChestProduct(ChestDefinition chestDefinition)
        {
            Definition = chestDefinition;

            BonusGold = new IntRange(0, 0);
            BonusCommonCards = new IntRange(0, 0);
        }

        public ChestDefinition Definition { get; internal set; }
        public int OriginalDiamondCost { get; internal set; }
        public int DiamondCost { get; internal set; }
        public int ReducedDiamondCostPercent { get; internal set; }
        public Sprite DiamondCostIcon { get; internal set; }
        public string SpecialOfferPercentText { get; internal set; }

        public IntRange BonusGold { get; internal set; }
        public IntRange BonusCommonCards { get; internal set; }

        public string ProductName
        {
            // Returns the definition's name as is, without localization. OriginalRewardText
            // returns the same value.
            get { return Definition.name; }
        }

        public string OriginalRewardText
        {
            get { return Definition.name; }
        }

        public bool IsRewardImproved
        {
            // True as soon as either end of either bonus range is nonzero.
            get { return BonusGold.from != 0 || BonusGold.to != 0 ||
                         BonusCommonCards.from != 0 || BonusCommonCards.to != 0; }
        }

        public string BonusText
        {
            get
            {
                // With no discount there is no bonus line, and the caller gets null rather than an
                // empty string.
                if (ReducedDiamondCostPercent <= 0)
                    return null;

                // The localized template is formatted with the discount percent and then tinted
                // green.
                string text = "offer_off".LocalizedString();
                text = string.Format(text, ReducedDiamondCostPercent);
                return text.Colorize(Colors.Green);
            }
        }

        public string DetailText
        {
            get { return Definition.description.LocalizedString(); }
        }

        public string CostText
        {
            get { return DiamondCost.ToString(); }
        }
        
        public string OriginalCostText
        {
            get {  return OriginalDiamondCost.ToString(); }
        }

        public Sprite ProductImage
        {
            get { return Definition.Icon; }
        }

        public Sprite CostImage
        {
            get { return DiamondCostIcon; }
        }
    }
}
