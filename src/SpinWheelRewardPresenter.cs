/*
 * Fills a reward slot from a spin-wheel reward. It sets an icon chosen by reward type, the amount
 * as "x{n}", and a large image for currency, chest, energy and booster types. It also shows a
 * hero, item or booster preview from the reward's card or booster definition. Each part is touched
 * only when its reference is assigned.
 */
using Game.Settings;
using Game.Model;
using UnityEngine;
using UnityEngine.UI;

public class SpinWheelRewardPresenter : MonoBehaviour
{
    public Image rewardIcon;      
    public Text rewardAmount;      
    public Image rewardImage;      
    public HeroPresenter heroPresenter;
    public ItemPresenter itemPresenter;
    public BoosterPresenter boosterPresenter;

    public void PresentSpinWheelReward(Game.Model.Reward reward)
    {
        if (rewardIcon)
        {
            rewardIcon.sprite = GameManager.GetContent.GetSprite(GetIcon(reward.reward.type));
            if(reward.reward.type == SpinWheelReward.RewardType.Booster)
            {
                // Only boosters set this size, so other types keep whatever size the icon already
                // has.
                rewardIcon.rectTransform.sizeDelta = new Vector2(60, 60);
            }
        }

        if (rewardAmount)
        {
            // An amount of 5 shows as "x5".
            rewardAmount.text = string.Format("x{0}", reward.amount);
        }

        if(rewardImage)
        {
            // Hidden for Cards and Booster. Types not matched below keep the previous sprite.
            rewardImage.gameObject.SetActive(reward.reward.type != SpinWheelReward.RewardType.Cards && reward.reward.type != SpinWheelReward.RewardType.Booster);
            if (reward.reward.type == SpinWheelReward.RewardType.Diamonds)
            {
                rewardImage.sprite = GameManager.GetContent.GetSprite("gem-icon-large");
            }
            else if (reward.reward.type == SpinWheelReward.RewardType.Gold)
            {
                rewardImage.sprite = GameManager.GetContent.GetSprite("coin-icon-large");
            }
            else if (reward.reward.type == SpinWheelReward.RewardType.Chest)
            {
                rewardImage.sprite = GameManager.GetContent.GetSprite("store-chest-0");
            }
            else if (reward.reward.type == SpinWheelReward.RewardType.Energy)
            {
                rewardImage.sprite = GameManager.GetContent.GetSprite("energy-icon-large");
            }
            else if(reward.reward.type == SpinWheelReward.RewardType.Booster)
            {
                rewardImage.sprite = GameManager.GetContent.GetSprite(reward.boosterDefinition.iconName);
            }
        }

        // The "is" check ensures the "as" cast below is non-null.
        if (heroPresenter && reward.card is HeroDefinition)
        {
            heroPresenter.PresentHero(new Game.Model.Hero(reward.card as HeroDefinition), true);
        }

        if (itemPresenter && reward.card is ItemDefinition)
        {
            itemPresenter.PresentItem(new Item(reward.card as ItemDefinition));
        }

        // Driven by the booster definition rather than the reward type, and shown with a count of
        // 0.
        if (boosterPresenter && reward.boosterDefinition != null)
        {
            boosterPresenter.PresentBooster(new Booster(reward.boosterDefinition), 0, false, false);
        }
    }

    /// <summary>
    /// Maps each reward type to a content sprite name. Unknown types return null, which is passed
    /// straight to GetSprite.
    /// </summary>
    private string GetIcon(SpinWheelReward.RewardType type)
    {
        switch (type)
        {
            case SpinWheelReward.RewardType.Chest:
                return "store-chest-0";
            case SpinWheelReward.RewardType.Cards:
                return "menu-heroes-icon";
            case SpinWheelReward.RewardType.Diamonds:
                return "menu-top-gem-icon";
            case SpinWheelReward.RewardType.Gold:
                return "menu-top-coin-icon";
            case SpinWheelReward.RewardType.Energy:
                return "menu-top-energy-icon";
            case SpinWheelReward.RewardType.Booster:
                return "booster-mixed-pack-small";
            default:
                return null;
        }
    }
}
