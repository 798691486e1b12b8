/*
 * Store-item model for the infinite-energy powerup bought with gems. Its name is a fixed localized
 * key and its price comes from Config.EnergyInfiniteGemCost. Only the cost icon is set from
 * outside, by GameProductProvider.LoadEnergyProducts.
 */
using Game.Container;
using Game.Style;
using UnityEngine;

namespace Game.Model
{
    /// <summary>
    /// Product container for infinite energy powerup
    /// </summary>
    public class InfiniteEnergy : ProductContainer
    {
        public Sprite DiamondCostIcon { get; internal set; }

        public string ProductName
        {
            get { return "energy_infinite".LocalizedString(); }
        }

        public string OriginalRewardText
        {
            get { return "energy_infinite".LocalizedString(); }
        }

        public string BonusText
        {
            // Returns empty strings here, not null as some other store items do, so callers
            // checking for null still get a value.
            get { return string.Empty; }
        }

        public string DetailText
        {
            get { return string.Empty; }
        }

        public string CostText
        {
            get { return Config.EnergyInfiniteGemCost.ToString(); }
        }

        public string OriginalCostText
        {
            get { return Config.EnergyInfiniteGemCost.ToString(); }
        }

        public bool IsRewardImproved
        {
            get { return false; }
        }

        public Sprite ProductImage
        {
            get { return null; }
        }

        public Sprite CostImage
        {
            get { return DiamondCostIcon; }
        }
    }
}
