/*
 * Builds three reusable mini menus (hero, hero-equip and item) once in Start, each holding a card
 * view and an attribute panel, and parents them into the scroll content. Each Present method
 * clears the model's new flag and saves, refills the matching shared menu's card and attributes,
 * and rebuilds its option buttons. PresentMiniMenu then hides any menu still showing, places the
 * new one above the tapped card and scrolls the content so the menu stays inside the viewport. The
 * shared field visibleMiniMenu records the last presented menu, and HideCurrentMiniMenu acts on
 * it. Start must run before any Present call, because the menus and cards are created there.
 */
using Game.Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class HeroMenuMiniMenuPresenter : MonoBehaviour
{	
	/// <summary>
	/// Cloned once for each of the three menus; it also supplies the attribute prefabs StatsPrefab
	/// and StatsItemPrefab.
	/// </summary>
	public MiniMenu miniMenuPrefab;
		
	/// <summary>
	/// Set to the last menu passed to PresentMiniMenu and never cleared on hide, so PresentMiniMenu
	/// also checks IsShowing.
	/// </summary>
	[HideInInspector] public MiniMenu visibleMiniMenu;
	[HideInInspector] public HeroMenu heroMenu;

	[HideInInspector] public HeroMenuPopupPresenter popupPresenter;
	[HideInInspector] public HeroMenuCardSelector cardSelector;
	[HideInInspector] public MobileScrollRect scrollRect;
	
	/// <summary>
	/// Obtained once in Start and then handed back as the second argument to the HeroMenu card
	/// getters, which refill the same object for each new model.
	/// </summary>
	GameObject heroCard;
	GameObject heroEquipCard;
	GameObject itemCard;
	
	private MiniMenu heroMiniMenu;
	private MiniMenu heroEquipMiniMenu;
	private MiniMenu itemMiniMenu;
	
	void Start()
	{		
		heroMenu = GetComponent<HeroMenu>();
		scrollRect = heroMenu.GetComponent<MobileScrollRect>();
		
		popupPresenter = GetComponent<HeroMenuPopupPresenter>();
		cardSelector = GetComponent<HeroMenuCardSelector>();

		// Called with no model and no existing view; the returned card object is kept for reuse in
		// every later presentation.
		heroCard = heroMenu.GetHeroCard(null, null);
		heroMiniMenu = InstantiateMiniMenu(heroCard, miniMenuPrefab.StatsPrefab);
		heroMiniMenu.Hide();

		heroEquipCard = heroMenu.GetHeroEquipCard(null, null);
		heroEquipMiniMenu = InstantiateMiniMenu(heroEquipCard, miniMenuPrefab.StatsPrefab);
		heroEquipMiniMenu.Hide();

		itemCard = heroMenu.GetItemCard(null, null, true);
		itemMiniMenu = InstantiateMiniMenu(itemCard, miniMenuPrefab.StatsItemPrefab);
		itemMiniMenu.Hide();
	}


	/// <summary>
	/// Tapping the card inside the menu hides the menu with a sound. The card view is added before
	/// the attribute view, and LoadButtons runs only after the attributes presenter is assigned.
	/// </summary>
	MiniMenu InstantiateMiniMenu(GameObject mainView, GameObject attributePrefab)
	{
		var miniMenu = (MiniMenu)GameManager.Pool.Instantiate(miniMenuPrefab);
		var button = mainView.GetComponent<Button>();
		button.onClick.AddListener(() =>
		{
			miniMenu.Hide();
			GameManager.Sound.Play(Sound.UI_CardHide);
		});
		miniMenu.AddCustomView(mainView);
		var attributes = (GameObject)GameManager.Pool.Instantiate(attributePrefab);
		var attributePresenter = attributes.GetComponent<AttributePresenter>();
		miniMenu.AddCustomView(attributes);
		miniMenu.attributes = attributePresenter;
		miniMenu.LoadButtons();
		// Parenting to the scroll content puts the menu in the same space as the bounds computed
		// in PresentMiniMenu, so it scrolls with the cards.
		miniMenu.transform.SetParent(scrollRect.content);
		return miniMenu;
	}
	
	
	public void HideCurrentMiniMenu()
	{
		if (visibleMiniMenu != null)
		{
			visibleMiniMenu.Hide();
			GameManager.Sound.Play(Sound.UI_CardHide);
		}
	}
		
	public void PresentMiniMenuForHero(Game.Model.Hero hero, RectTransform presenter)
	{
		// The flag is cleared and saved as soon as the menu opens, whether or not an option is
		// then chosen.
		if (hero.IsNew)
		{
			hero.New = 0;
			GameManager.PlayerManager.Save();
		}
		
		var store = GameManager.Model.store;
		
		heroMenu.GetHeroCard(hero, heroCard);
		heroMiniMenu.attributes.PresentAttributeContainer(hero);
		// The menu instance is shared across heroes, so this hides the previous presentation's
		// buttons before this hero's options are added.
		heroMiniMenu.HideButtons();
		
		// Both the upgrade and info options lead to the details popup; the purchase itself happens
		// there.
		UnityAction showDetails = () =>
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			heroMiniMenu.Hide();
			popupPresenter.PresentHeroDetailsPopup(hero);
		};
		
		if (hero.CanBeLeveledUp)
		{
			// Here affordability comes from store.CanBuy, while the hero-equip and item menus pass
			// true.
			heroMiniMenu.AddGreenAmountMenuOption("upgrade".LocalizedString(), hero.RequiredGoldForNextLevel, store.CanBuy(hero), showDetails);
		}
		else
		{
			heroMiniMenu.AddYellowMenuOption("info".LocalizedString(), showDetails);
		}
		
		heroMiniMenu.AddGreenMenuOption("use".LocalizedString(), () =>
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			heroMiniMenu.Hide();
			cardSelector.SelectHero(hero, presenter);
		});
		// A topOffset of 10 places the menu 10 units above the card's top edge.
		PresentMiniMenu(heroMiniMenu, presenter, 10.0f);
	}

	public void PresentMiniMenuForHeroEquip(HeroEquip heroEquip, RectTransform presenter)
	{
		if (heroEquip.Hero.IsNew)
		{
			heroEquip.Hero.New = 0;
			GameManager.PlayerManager.Save();
		}
		
		var store = GameManager.Model.store;
		
		heroMenu.GetHeroEquipCard(heroEquip, heroEquipCard);
		heroEquipMiniMenu.attributes.PresentAttributeContainer(heroEquip);
		heroEquipMiniMenu.HideButtons();
		
		UnityAction showDetails = () =>
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			heroEquipMiniMenu.Hide();
			popupPresenter.PresentHeroEquipDetailsPopup(heroEquip);
		};
		
		// Unlike the hero menu, this menu adds no use option, only upgrade or info.
		if (heroEquip.Hero.CanBeLeveledUp)
		{
			heroEquipMiniMenu.AddGreenAmountMenuOption("upgrade".LocalizedString(), heroEquip.Hero.RequiredGoldForNextLevel, true, showDetails);
		}
		else
		{
			heroEquipMiniMenu.AddYellowMenuOption("info".LocalizedString(), showDetails);
		}
		
		PresentMiniMenu(heroEquipMiniMenu, presenter, 10.0f);
	}

	public void PresentMiniMenuForItem(Item item, RectTransform presenter)
	{
		if (item.IsNew)
		{
			item.New = 0;
			GameManager.PlayerManager.Save();
		}
		
		heroMenu.GetItemCard(item, itemCard, true);
		itemMiniMenu.attributes.PresentAttributeContainer(item);
		
		UnityAction showItemDetails = () =>
		{
			GameManager.Sound.Play(Sound.UI_ButtonDown);
			itemMiniMenu.Hide();
			popupPresenter.PresentItemDetailsPopup(item);
		};
		
		itemMiniMenu.HideButtons();
		
		if (item.CanBeLeveledUp)
		{
			itemMiniMenu.AddGreenAmountMenuOption("upgrade".LocalizedString(), item.RequiredGoldForNextLevel, true, showItemDetails);
		}
		else
		{
			itemMiniMenu.AddYellowMenuOption("info".LocalizedString(), showItemDetails);
		}
		
		// Unequip acts immediately without a confirmation popup; equip goes through the card
		// selector with the tapped card's rect.
		if (item.IsEquipped())
		{
			itemMiniMenu.AddYellowMenuOption2("unequip".LocalizedString(), () =>
			{
				GameManager.Sound.Play(Sound.UI_ButtonDown);
				itemMiniMenu.Hide();
				GameManager.Model.playerManager.UnequipItem(item);
			});
		}
		else
		{
			itemMiniMenu.AddGreenMenuOption("equip".LocalizedString(), () =>
			{
				GameManager.Sound.Play(Sound.UI_ButtonDown);
				itemMiniMenu.Hide();
				cardSelector.SelectItem(item, presenter);
			});
		}
		PresentMiniMenu(itemMiniMenu, presenter, 10.0f);
	}
	
	
	void PresentMiniMenu(MiniMenu miniMenu, RectTransform presenter, float topOffset = 0.0f)
	{	
		// A menu is hidden only while showing, so no hide sound plays for a menu that is already
		// hidden.
		if (visibleMiniMenu != null && visibleMiniMenu.IsShowing())
		{
			GameManager.Sound.Play(Sound.UI_CardHide);
			visibleMiniMenu.Hide();
		}
		
		var viewport = scrollRect.viewport;
		var content = scrollRect.content;
		
		visibleMiniMenu = miniMenu;
		// The bounds are in content space, so their y values can be compared with
		// content.anchoredPosition below.
		var presenterBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(content, presenter);

		// the call to presentFrom sets the position of the miniMenu and thus
		// changes some of its properties, which makes calculating its height
		// difficult. So we resort to this ugly hack for now by calculating its
		// presumed size.
		float viewportTop = presenterBounds.max.y + topOffset;
		
		var positionForPresentation = new Vector2(presenterBounds.center.x, viewportTop);
		miniMenu.PresentFrom(content, positionForPresentation);
		GameManager.Sound.Play(Sound.UI_CardShow);

		// viewportTop minus the approximate height gives the y of the menu's lower edge.
		float miniMenuHeight = miniMenu.GetApproximateHeight();
		float miniMenuTop = viewportTop - miniMenuHeight;
		
		// Inset margins for the visible band. Example with content y 300 and viewport height 800:
		// the band runs from -385 down to -1085.
		float topBorder = 85.0f;
		float bottomBorder = 15.0f;
		
		float viewportContentTop = - content.anchoredPosition.y - topBorder;
		float viewportContentBottom = - content.anchoredPosition.y - viewport.rect.height + bottomBorder;
		
		float shift = 0;
		// The top edge takes priority. With the band above, a viewportTop of -350 gives shift -35,
		// so content y becomes 265. A menu spanning -900 to -1150 gives shift 65, so content y
		// becomes 365. If both edges overflow, only the top is aligned.
		if (viewportTop > viewportContentTop)
		{
			shift = viewportContentTop - viewportTop;
		}
		else if (miniMenuTop < viewportContentBottom)
		{
			shift = viewportContentBottom - miniMenuTop;
		}
		float adjustedContentPosY = content.anchoredPosition.y + shift;
		scrollRect.SetContentAnchoredYPosition(adjustedContentPosY, true);
	}

    
}
