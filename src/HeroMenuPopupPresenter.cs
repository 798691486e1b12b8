/*
 * Builds pooled popups for hero, hero-equip and item details, upgrade confirmation, fusing,
 * equipping, unequipping and swapping. The detail popups and the upgrade confirmation end in
 * FinishPresentingUpgradePopup. It adds an upgrade button when the card has a next level, shows
 * the currency bar while the popup is open and presents the popup. BuyCard routes the purchase to
 * the store by the card's runtime type. Fusing is a chain: the item details popup opens the
 * selection popup, which opens the confirmation popup, and each step dismisses the previous one.
 * Start must have run before any upgrade or fuse button is built, because it sets the sprite
 * provider used for the coin icon.
 */
using System;
using Game;
using Game.Model;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class HeroMenuPopupPresenter : MonoBehaviour
{
	public PopupView popupPrefab;
	public PopupView paperPopupPrefab;
	public TitleDescriptionPopupContentView titleDescriptionPopupContentViewPrefab;
	public HeroDetailsPopupContentView heroDetailPopupContentViewPrefab;
	public ItemDetailsPopupContentView itemDetailsPopupContentViewPrefab;
	public EquipItemPopoverContentView equipItemPopoverContentViewPrefab;
	public SwapItemPopupContentView swapItemPopupContentViewPrefab;
	public AmountPopupButton upgradeButtonPrefab;
	public TitlePopupButton GreenTitlePopupButton;
	public AmountPopupButton GreenAmountPopupButton;
	public SelectFuseItemPopupContentView selectFuseItemPopupContentViewPrefab;
	public ConfirmFusePopupContentView confirmFusePopupContentViewPrefab;
	
	/// <summary>
	/// Set from GameManager.Model in Start; used only to fetch the coin icon sprite for price
	/// buttons.
	/// </summary>
	SpriteProvider _spriteProvider;
	
	void Start()
	{
		_spriteProvider = GameManager.Model;
	}
	
	
	public PopupView PresentHeroDetailsPopup(Game.Model.Hero hero)
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
		
		
		var contentView = (HeroDetailsPopupContentView)GameManager.Pool.Instantiate(heroDetailPopupContentViewPrefab);
		contentView.heroPresenter.PresentHero(hero, true);
		contentView.heroAttributePresenter.PresentAttributeContainer(hero);
		// Below the unlock level, the special stone icon shows the lock sprite and the label shows
		// the unlock level formatted into the localized template.
		if (hero.Level < Config.HeroSpecialStoneUnlockLevel)
		{
			contentView.heroPresenter.specialStoneIcon.sprite = contentView.lockSprite;
			contentView.heroPresenter.specialDescriptionLabel2.TextComponent.text = string.Format("unlocks_at".LocalizedString(), Config.HeroSpecialStoneUnlockLevel);
		}
		popupView.AddContentView(contentView.gameObject);
		
		FinishPresentingUpgradePopup(popupView, hero);
		return popupView;
	}
	
	
	public PopupView PresentHeroEquipDetailsPopup(HeroEquip heroEquip)
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);

		
		var contentView = (HeroDetailsPopupContentView)GameManager.Pool.Instantiate(heroDetailPopupContentViewPrefab);
		contentView.heroPresenter.PresentHero(heroEquip.Hero, true);
		contentView.heroAttributePresenter.PresentAttributeContainer(heroEquip);
		contentView.equippedItemPresenter.PresentItem(heroEquip.EquippedItem);
		contentView.equippedItemAttributePresenter.PresentAttributeContainer(heroEquip.EquippedItem);
		// Reads heroEquip.EquippedItem at click time, so after an unequip done from this popup the
		// click returns early.
		UnityAction ItemInfoClicked = () => 
		{
			if (heroEquip.EquippedItem == null)
				return;
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			popupView.Dismiss(true);
			PresentItemDetailsPopup(heroEquip.EquippedItem);
		};
		// With no item equipped, neither button gets a listener and their active states are left
		// as they are.
		if (heroEquip.EquippedItem != null)
		{		
			// Upgradable items show the upgrade button and others the info button; both dismiss
			// this popup and open the item details.
			if (heroEquip.EquippedItem.CanBeLeveledUp)
			{
				contentView.infoButton.gameObject.SetActive(false);
				contentView.upgradeButton.gameObject.SetActive(true);
				contentView.upgradeButton.onClick.AddListener(ItemInfoClicked);
			}
			else
			{
				contentView.upgradeButton.gameObject.SetActive(false);
				contentView.infoButton.gameObject.SetActive(true);
				contentView.infoButton.onClick.AddListener(ItemInfoClicked);
			}	
		}

		if (heroEquip.Hero.Level < Config.HeroSpecialStoneUnlockLevel)
		{
			contentView.heroPresenter.specialStoneIcon.sprite = contentView.lockSprite;
			contentView.heroPresenter.specialDescriptionLabel2.TextComponent.text = string.Format("unlocks_at".LocalizedString(), Config.HeroSpecialStoneUnlockLevel);
		}		

		// On a yes answer, the item is unequipped and this popup stays open. The item slot is
		// cleared, and the attributes are redrawn for the hero without the item.
		contentView.unequipButton.onClick.AddListener(() =>
		{
			if (heroEquip.EquippedItem == null)
				return;
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			
			PresentUnequipItemPopup(heroEquip, (bool yes) => 
			{
				if (yes)
				{
					// EquippedItem is read here before the unequip, and the attributes are
					// refreshed only after it, so they reflect the new state.
					GameManager.Model.playerManager.UnequipItem(heroEquip.EquippedItem);
					contentView.equippedItemPresenter.PresentItem(null);
					contentView.heroAttributePresenter.PresentAttributeContainer(heroEquip);
				}
			});
			

		});

		if (GameManager.PlayerManager.IsInTutorial())
		{
			popupView.SetCloseButtonVisible(false);
		}


		popupView.AddContentView(contentView.gameObject);

		// The upgrade button added here concerns the hero, not the equipped item.
		FinishPresentingUpgradePopup(popupView, heroEquip.Hero);		
		return popupView;
	}
	
	public void PresentHeroUpgradeConfirmation(Game.Model.Hero hero) 
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(GameManager.PopupManager.autosizedPopupPrefab);
		var contentView = (TitleDescriptionPopupContentView)GameManager.Pool.Instantiate(titleDescriptionPopupContentViewPrefab);
		
		contentView.titleLabel.text = "upgrade_hero".LocalizedString();
		string noticeString = "upgrade_hero_q".LocalizedString();
		// Format arguments are the localized hero name and the next level; a level-4 hero shows
		// "5".
		string finalNoticeString = string.Format(noticeString, hero.Definition.name.LocalizedString(), (hero.Level + 1).ToString());
		contentView.descriptionLabel.text = finalNoticeString;
		popupView.AddContentView(contentView.gameObject);
		popupView.DismissTappingOutside = true;
		
		FinishPresentingUpgradePopup(popupView, hero);
	}
	
	void FinishPresentingUpgradePopup(PopupView popupView, IUpgradableCard card)
	{
		// Without a next level, no button is added, but the popup is still presented with the
		// currency bar.
		if (card.HasNextLevel)
		{
			var upgradeButton = (AmountPopupButton)GameManager.Pool.Instantiate(GreenAmountPopupButton);
			upgradeButton.titleLabel.text = "upgrade".LocalizedString();
			upgradeButton.amountLabel.text = card.RequiredGoldForNextLevel.ToString();
			upgradeButton.amountIconImage.sprite = _spriteProvider.SpriteForName("menu-top-coin-icon");
			// Enabled reflects having enough cards, and CanBeBought reflects having enough gold.
			// The click handler runs either way and explains whichever condition fails.
			upgradeButton.Enabled = card.CanBeLeveledUp;
			upgradeButton.CanBeBought = GameManager.Player.Gold >= card.RequiredGoldForNextLevel;
			
			popupView.AddButtonView(upgradeButton.gameObject, () =>
			{
				GameManager.Sound.Play(Sound.UI_ButtonDown);
				// If both checks pass but BuyCard returns false, no branch below applies and the
				// popup simply stays open.
				if (card.CanBeLeveledUp && upgradeButton.CanBeBought && BuyCard(card))
				{
					popupView.Dismiss(true);
				}
				else if (!card.CanBeLeveledUp)
				{
					// Example: with 10 cards required and 9 collected the singular template is
					// used; with 7 collected the plural one gets 3.
					var template = (card.RequiredCardsForNextLevel - card.CollectedCards) == 1
						? "upgrade_card_e"
						: "upgrade_cards_e";
					var message = string.Format(template.LocalizedString(), (card.RequiredCardsForNextLevel - card.CollectedCards));
					GameManager.FloatingLabelManager.ShowMessage(message);
				}
				else if (!upgradeButton.CanBeBought)
				{
					var storeViewGO = GameManager.MainMenu.ContentAtIndex(0);
					var storeView = storeViewGO.GetComponent<StoreView>();
					// The shortfall is passed on; needing 500 gold with 320 gives 180. The first
					// callback marks the button affordable and replays the click, which runs this
					// handler again; the second dismisses the popup.
					storeView.PresentToFewGoldPopup(card.RequiredGoldForNextLevel - GameManager.Player.Gold, () =>
					{
						upgradeButton.CanBeBought = true;
						upgradeButton.button.onClick.Invoke();
					}, 
					() => popupView.Dismiss(true), null);
				}
			});
		}
		// The currency bar is shown while the popup is open and hidden through the dismiss
		// callback.
		GameManager.PopupManager.currencyContainer.SetActive(true);
		popupView.SetOnDismiss(() => {GameManager.PopupManager.currencyContainer.SetActive(false);});
		popupView.PresentFrom(GameManager.PopupManager);
	}
	
	/// <summary>
	/// Dispatches on the runtime type; any other IUpgradableCard returns false, leaving the popup
	/// open.
	/// </summary>
	bool BuyCard(IUpgradableCard card)
	{
		var hero = card as Game.Model.Hero;
		if (hero != null)
		{
			return GameManager.Model.store.BuyHeroLevelUp(hero);
		}
		
		var item = card as Item;
		if (item != null)
		{
			return GameManager.Model.store.BuyItemLevelUp(item);
		}

		return false;
	}
	
	public PopupView PresentItemDetailsPopup(Item item)
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
		
		var contentView = (ItemDetailsPopupContentView)GameManager.Pool.Instantiate(itemDetailsPopupContentViewPrefab);
		contentView.Present(item);

		popupView.AddContentView(contentView.gameObject);

		// Both reasons are computed once, when the popup is built, and are used only to pick the
		// message for a disabled fuse button.
		var notEnoughItems = (GameManager.Player.Items.Count <= 1);
		var notEnoughCards = (item.Level <= 1 && item.CollectedCards <= 1);		
		
		contentView.fuseButton.Enabled = item.IsFusable();
		
		if (contentView.fuseButton) 
		{				
			contentView.fuseButton.button.onClick.AddListener( () => 
			{				
				// The enabled path opens the selection popup without the button sound.
				if (contentView.fuseButton.Enabled) 
				{
					popupView.Dismiss(true);				
					PresentSelectFuseItemPopup(item);
				} 
				else 
				{
					GameManager.Sound.Play(Sound.UI_ButtonDown);
					// Messages are checked in order: the player owns at most one item, then the
					// item is at level 1 or lower with at most one card, otherwise the equipped
					// message.
					if (notEnoughItems) 
					{
						GameManager.FloatingLabelManager.ShowMessage("fuse_item_required_e".LocalizedString());
					} 
					else if (notEnoughCards) 
					{
						GameManager.FloatingLabelManager.ShowMessage("fuse_item_lacking_e".LocalizedString());
					} 
					else 
					{
						GameManager.FloatingLabelManager.ShowMessage("fuse_item_equiped_e".LocalizedString());
					}
				}
			});
		} 


		FinishPresentingUpgradePopup(popupView, item);		
		return popupView;
	}
	
	public PopupView PresentSelectFuseItemPopup(Item item1) 
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
		
		var contentView = (SelectFuseItemPopupContentView)GameManager.Pool.Instantiate(selectFuseItemPopupContentViewPrefab);
		contentView.PrepareItems(GameManager.PlayerManager.Player, item1);
		popupView.AddContentView(contentView.gameObject);
		
		var nextButton = (TitlePopupButton)GameManager.Pool.Instantiate(GreenTitlePopupButton);
		nextButton.titleLabel.text = "next".LocalizedString();
		// Next stays disabled until the content view reports a selection through
		// itemSelectedAction.
		nextButton.Enabled = false;
		popupView.AddButtonView(nextButton.gameObject, () => 
		{	
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			if (nextButton.Enabled) 
			{
				popupView.Dismiss(true);
				// selectedItem is read at click time, so the latest selection is used.
				PresentConfirmFusePopup(item1, contentView.selectedItem);					
			} else {
				GameManager.FloatingLabelManager.ShowMessage("fuse_select".LocalizedString());
			}
		});
		
		contentView.itemSelectedAction = () => 
		{
			nextButton.Enabled = contentView.selectedItem != null;
		};
		
		popupView.PresentFrom(GameManager.PopupManager);
		return popupView;	
	}

	public PopupView PresentConfirmFusePopup(Item item1, Item item2)	
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
		
		var contentView = (ConfirmFusePopupContentView)GameManager.Pool.Instantiate(confirmFusePopupContentViewPrefab);
		contentView.Present(item1, item2);		
		popupView.AddContentView(contentView.gameObject);

		var upgradeButton = (AmountPopupButton)GameManager.Pool.Instantiate(GreenAmountPopupButton);
		upgradeButton.titleLabel.text = "fuse".LocalizedString();
		// The price and affordability are both computed from item2, while BuyFuse receives item2
		// first and item1 second.
		upgradeButton.amountLabel.text = GameManager.Model.store.FuseCost(item2).ToString();
		upgradeButton.amountIconImage.sprite = _spriteProvider.SpriteForName("menu-top-coin-icon");
		upgradeButton.CanBeBought = GameManager.Model.store.CanBuyFuse(item2);
		popupView.AddButtonView(upgradeButton.gameObject, () => 
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			if (GameManager.Model.store.BuyFuse(item2, item1)) 
			{					
				popupView.Dismiss(true);
				GameManager.FloatingLabelManager.ShowMessage("fuse_item_done".LocalizedString());
				GameManager.Sound.Play(Sound.Game_StoneSpecialLand);				
			}
			else
			{
				// Any false result from BuyFuse leads to the too-few-gold popup, with the cost
				// minus current gold as the shortfall.
				var storeViewGO = GameManager.MainMenu.ContentAtIndex(0);
				var storeView = storeViewGO.GetComponent<StoreView>();
				storeView.PresentToFewGoldPopup(GameManager.Model.store.FuseCost(item2) - GameManager.Player.Gold, () =>
					{
						upgradeButton.CanBeBought = true;
						// Replaying the click calls BuyFuse again after the player has added gold.
						upgradeButton.button.onClick.Invoke();
					}, 
					() => popupView.Dismiss(true), null);
			}
		});
		
		popupView.PresentFrom(GameManager.PopupManager);
		return popupView;
	}

	public PopupView PresentEquipItemPopup(HeroEquip heroEquip, Item item)
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
		
		var titleString = "equip_item".LocalizedString();
		var noticeString = "equip_item_q".LocalizedString();
		// Format arguments are the localized hero name and then the item name.
		noticeString = string.Format(noticeString, heroEquip.Hero.Definition.name.LocalizedString(), item.Definition.name.LocalizedString());
		
		var contentView = (EquipItemPopoverContentView)GameManager.Pool.Instantiate(equipItemPopoverContentViewPrefab);
		contentView.titleLabel.text = titleString;
		contentView.descriptionLabel.text = noticeString;
		contentView.itemToEquipPresenter.PresentItem(item);
		contentView.itemToEquipAttributesPresenter.PresentAttributeContainer(item);
		contentView.heroPresenter.PresentHero(heroEquip.Hero);
		popupView.AddContentView(contentView.gameObject);
		
		var equipButton = (TitlePopupButton)GameManager.Pool.Instantiate(GreenTitlePopupButton);
		equipButton.titleLabel.text = "equip".LocalizedString();
		popupView.AddButtonView(equipButton.gameObject, () => 
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			// The popup is dismissed before the item is equipped; the equip sound plays after.
			popupView.Dismiss(true);
			GameManager.Model.playerManager.EquipItemOnHeroEquip(item, heroEquip);
			GameManager.Sound.Play(Sound.Action_EquipItem);
		});
		
		popupView.PresentFrom(GameManager.PopupManager);
		return popupView;
	}
	
	
	/// <summary>
	/// Delegates directly to PopupManager's yes/no popup; onClick receives the answer.
	/// </summary>
	public void PresentPositivePopup(string title, string desc, Action<bool> onClick) 
	{				
		GameManager.PopupManager.PresentYesNoPopup(title, desc, onClick);
	}
	
	public void PresentUnequipItemPopup(HeroEquip heroEquip, Action<bool> onClick)
	{	
		string title = "unequip".LocalizedString();		
		string desc = "unequip_q".LocalizedString();
		// Requires an equipped item; the hero-equip unequip listener returns early when there is
		// none.
		desc = string.Format(desc, heroEquip.EquippedItem.Definition.name.LocalizedString());		
		
		PresentPositivePopup(title, desc, onClick);
	}
	
	public PopupView PresentSwapItemPopup(HeroEquip heroEquip, Item item)
	{
		var popupView = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
		
		var titleString = "swap_item".LocalizedString();
		var noticeString = "equip_error_02".LocalizedString();
		// Format arguments are the hero name, the currently equipped item's name and the new
		// item's name.
		noticeString = string.Format(
			noticeString,
			heroEquip.Hero.Definition.name.LocalizedString(),
			heroEquip.EquippedItem.Definition.name.LocalizedString(),
			item.Definition.name.LocalizedString());
		
		var contentView = (SwapItemPopupContentView)GameManager.Pool.Instantiate(swapItemPopupContentViewPrefab);
		contentView.titleLabel.text = titleString;
		contentView.descriptionLabel.text = noticeString;
		contentView.heroPresenter.PresentHero(heroEquip.Hero);
		contentView.currentItemPresenter.PresentItem(heroEquip.EquippedItem);
		contentView.previousItemPresenter.PresentItem(heroEquip.EquippedItem);
		contentView.previousItemAttributePresenter.PresentAttributeContainer(heroEquip.EquippedItem);
		contentView.newItemPresenter.PresentItem(item);
		contentView.newItemAttributePresenter.PresentAttributeContainer(item);
		popupView.AddContentView(contentView.gameObject);
		
		var equipButton = (TitlePopupButton)GameManager.Pool.Instantiate(GreenTitlePopupButton);
		// The yellow normal color sets the swap button apart from the green equip button built
		// from the same prefab.
		equipButton.button.SetNormalColor(Game.Style.Colors.Yellow);
		equipButton.titleLabel.text = "swap".LocalizedString();
		popupView.AddButtonView(equipButton.gameObject, () => 
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			popupView.Dismiss(true);
			GameManager.Model.playerManager.EquipItemOnHeroEquip(item, heroEquip);
			GameManager.Sound.Play(Sound.Action_SwapItem);
		});
		
		popupView.PresentFrom(GameManager.PopupManager);
		return popupView;
	}
}
