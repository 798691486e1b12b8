/*
 * Store-item model for the energy-refill powerup paid in gems. Its name and price come from the
 * "energy_refill" key and Config.EnergyRefillGemCost. GameProductProvider.LoadEnergyProducts sets
 * the gem cost icon.
 */
using Game.Container;
using Game.Style;
using UnityEngine;

namespace Game.Model
{
    /// <summary>
    /// Product for energy refilling powerup
    /// </summary>
    public class RefillEnergy : ProductContainer
    {
        public Sprite DiamondCostIcon { get; internal set; }

        public string ProductName
        {
            get { return "energy_refill".LocalizedString(); }
        }

        public string OriginalRewardText
        {
            get { return "energy_refill".LocalizedString(); }
        }

        public string BonusText
        {
            get { return string.Empty; }
        }

        public string DetailText
        {
            get { return string.Empty; }
        }

        public string CostText
        {
            get { return Config.EnergyRefillGemCost.ToString(); }
        }

        public string OriginalCostText
        {
            // Original and current cost are the same config value, so the price is never shown as
            // discounted, and IsRewardImproved is always false.
            get { return Config.EnergyRefillGemCost.ToString(); }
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
