/*
 * Drives the hero tab of the main menu, filling five grids (team slots, owned-but-unused heroes
 * and items, and locked undiscovered heroes and items) from the current player and turning taps
 * and pressure touches on their cards into mini menus, detail popups and card selection. Grids
 * that have this component as their data source ask it for counts and cards. Tap handling then
 * decides whether to open a mini menu, show a message or finish a pending selection held by the
 * sibling HeroMenuCardSelector. Player-manager, tab-bar and segmented-control events are
 * subscribed only while the object is enabled, and each one reloads the affected grids and the
 * "new" badges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Game.Model;

[RequireComponent(typeof(HeroMenuCardSelector))]
[RequireComponent(typeof(HeroMenuPopupPresenter))]
[RequireComponent(typeof(HeroMenuMiniMenuPresenter))]
[RequireComponent(typeof(MobileScrollRect))]
public class HeroMenu : MonoBehaviour, GridViewDataSource, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	public TeamView teamView;
	public SegmentedControl segmentedControl;
	public GridView teamCardGridView;
	public GridView heroCardGridView;
	public GridView itemCardGridView;
	public GridView heroCardGridViewUndiscovered;
	public GridView itemCardGridViewUndiscovered;

	public GameObject heroDivider;
	public GameObject itemDivider;

	public Image itemNewBadgeImage;
	public Image heroNewBadgeImage;
	public TextMeshProUGUI itemNewBadgeCountLabel;
	public TextMeshProUGUI heroNewBadgeCountLabel;

	public GameObject heroEmpty;
	public GameObject itemEmpty;

	[Space(20.0f)]
	public GameObject heroCardPrefab;
	public GameObject itemCardPrefab;
	public GameObject heroEquipCardPrefab;

	public Player player { get; private set; }
	public PlayerManager playerManager { get; private set; }

	/// <summary>
	/// Required sibling components, fetched once in Awake and shared with HeroMenuCardSelector,
	/// which reads cardSelector state and calls back into this menu.
	/// </summary>
	private HeroMenuPopupPresenter popupPresenter;
	[HideInInspector]
	public HeroMenuMiniMenuPresenter miniMenuPresenter;
	[HideInInspector]
	public HeroMenuCardSelector cardSelector;
	private MobileScrollRect scrollRect;

	private void Awake()
	{
		player = GameManager.Model.player;
		playerManager = GameManager.Model.playerManager;
		popupPresenter = GetComponent<HeroMenuPopupPresenter>();
		miniMenuPresenter = GetComponent<HeroMenuMiniMenuPresenter>();
		cardSelector = GetComponent<HeroMenuCardSelector>();
		scrollRect = GetComponent<MobileScrollRect>();
	}

	/// <summary>
	/// Guards ReloadData: Unity runs OnEnable before Start on first activation, so the first
	/// OnEnable reload is skipped until the grids have their data source.
	/// </summary>
	private bool hasStarted = false;
	private void Start()
	{
		// Only the team, hero and undiscovered-hero grids are bound here; the item grids get no
		// data source from this component.
		teamCardGridView.dataSource = this;
		heroCardGridView.dataSource = this;
		heroCardGridViewUndiscovered.dataSource = this;

		hasStarted = true;

		ReloadData();
	}

	private void OnEnable()
	{
		TabBarMenu tabBarMenu = GameManager.MainMenu.TabBarController.tabBarMenu;
		// playerManager is re-read so that OnDisable later unsubscribes from the same instance it
		// subscribed to here.
		playerManager = GameManager.Model.playerManager;
		tabBarMenu.OnSelectedButtonIndexChange += TabsChanged;
		playerManager.OnHeroListChanged += HeroListDidChange;
		playerManager.OnHeroCollectedCardsChanged += HeroCardsDidChange;
		playerManager.OnTeamMembersChanged += TeamMembersDidChange;
		playerManager.OnHeroLevelChanged += HeroDidUpgrade;
		segmentedControl.OnSegmentIndexSelected += SegmentedControlDidChange;
		ReloadData();
	}

	private void OnDisable()
	{
		TabBarMenu tabBarMenu = GameManager.MainMenu.TabBarController.tabBarMenu;
		tabBarMenu.OnSelectedButtonIndexChange -= TabsChanged;
		playerManager.OnHeroListChanged -= HeroListDidChange;
		playerManager.OnHeroCollectedCardsChanged -= HeroCardsDidChange;
		playerManager.OnTeamMembersChanged -= TeamMembersDidChange;
		playerManager.OnHeroLevelChanged -= HeroDidUpgrade;
		segmentedControl.OnSegmentIndexSelected -= SegmentedControlDidChange;
	}

	/// <summary>
	/// Full refresh of the bound grids. The divider above the undiscovered heroes is shown only
	/// when at least one hero is not owned.
	/// </summary>
	private void ReloadData()
	{
		if (!hasStarted)
			return;
		teamCardGridView.ReloadData();
		heroCardGridView.ReloadData();

		heroDivider.SetActive(player.NotOwnedHeroes.Length > 0);
		heroCardGridViewUndiscovered.ReloadData();

		RefreshNewHeroBadge();
	}

	/// <summary>
	/// Updates the hero tab's badge. The sprite depends on whether any new hero is flagged
	/// important, and the count bubble (the label's parent) is hidden when the count is zero.
	/// Nothing happens if no label is assigned.
	/// </summary>
	public void RefreshNewHeroBadge()
	{
		if (heroNewBadgeCountLabel)
		{
			bool isImportant;
			int newHeroCount = GameManager.PlayerManager.GetNewHeroCount(out isImportant, true);

			if (isImportant)
			{
				heroNewBadgeImage.sprite = GameManager.GetContent.GetSprite("menu-update-bubble");
			}
			else
			{
				heroNewBadgeImage.sprite = GameManager.GetContent.GetSprite("menu-update-bubble-green");
			}

			if (newHeroCount > 0)
			{
				heroNewBadgeCountLabel.text = newHeroCount.ToString();
				heroNewBadgeCountLabel.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				heroNewBadgeCountLabel.transform.parent.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Same badge logic as RefreshNewHeroBadge, driven by the player manager's new-item count.
	/// </summary>
	public void RefreshNewItemBadge()
	{
		if (itemNewBadgeCountLabel)
		{
			bool isImportant;
			int newItemCount = GameManager.PlayerManager.GetNewItemCount(out isImportant);

			if (isImportant)
			{
				itemNewBadgeImage.sprite = GameManager.GetContent.GetSprite("menu-update-bubble");
			}
			else
			{
				itemNewBadgeImage.sprite = GameManager.GetContent.GetSprite("menu-update-bubble-green");
			}

			if (newItemCount > 0)
			{
				itemNewBadgeCountLabel.text = newItemCount.ToString();
				itemNewBadgeCountLabel.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				itemNewBadgeCountLabel.transform.parent.gameObject.SetActive(false);
			}
		}
	}

	// MARK: Getting Grid Object Cards

	public GameObject GetHeroEquipCard(HeroEquip heroEquip, GameObject reusableCard)
	{
		// A card handed back by the grid is reused; otherwise a new one comes from the pool. This
		// pattern repeats in the two card getters below.
		GameObject card = reusableCard;
		if (!card)
		{
			card = (GameObject)GameManager.Pool.Instantiate(heroEquipCardPrefab);
		}

		// With a null heroEquip the card is returned unchanged and keeps whatever it last showed.
		if (heroEquip != null)
		{
			card.GetComponent<HeroPresenter>().PresentHero(heroEquip.Hero, true);
			card.GetComponent<ItemPresenter>().PresentItem(heroEquip.EquippedItem);
		}

		return card;
	}

	public GameObject GetHeroCard(Game.Model.Hero hero, GameObject reusableCard, bool unlocked = true)
	{
		GameObject card = reusableCard;
		if (!card)
		{
			card = (GameObject)GameManager.Pool.Instantiate(heroCardPrefab);
		}

		card.GetComponent<HeroPresenter>().PresentHero(hero, unlocked);

		return card;
	}

	public GameObject GetItemCard(Item item, GameObject reusableCard, bool unlocked = true)
	{
		GameObject card = reusableCard;
		if (!card)
		{
			card = (GameObject)GameManager.Pool.Instantiate(itemCardPrefab);
		}

		// Locked items, as used for the undiscovered grid, go through PresentLockedItem instead of
		// the normal presenter.
		if (unlocked)
		{
			card.GetComponent<ItemPresenter>().PresentItem(item);
		}
		else
		{
			card.GetComponent<ItemPresenter>().PresentLockedItem(item);
		}

		return card;
	}

	// MARK: Selecting Card Submenu Options

	public Vector2 CalculatePositionInContentViewForTransform(RectTransform rectTransform)
	{
		// Takes the pivot's world position and expresses it in the scroll content's local space,
		// dropping z. HeroMenuCardSelector uses this as the start or end point of card flights.
		Vector3 pos = rectTransform.TransformPoint(Vector3.zero);
		Vector3 localPos = scrollRect.content.InverseTransformPoint(pos);
		return new Vector2(localPos.x, localPos.y);
	}

	// MARK: MiniMenu

	public void HeroEquipGridObjectWasSelected(HeroEquip heroEquip, RectTransform presenter)
	{
		// A pending selection takes priority: a selected hero is checked first, then a selected
		// item. The mini menu opens only when nothing is selected.
		if (cardSelector.selectedHero != null)
		{
			HeroEquipWasSelectedWithSelectedHero(heroEquip, cardSelector.selectedHero, presenter);
		}
		else if (cardSelector.selectedItem != null)
		{
			HeroEquipWasSelectedWithSelectedItem(heroEquip, cardSelector.selectedItem, presenter);
		}
		else
		{
			miniMenuPresenter.PresentMiniMenuForHeroEquip(heroEquip, presenter);
		}
	}

	private void HeroEquipWasSelectedWithSelectedHero(HeroEquip heroEquip, Game.Model.Hero selectedHero, RectTransform presenter)
	{
		// If the hero cannot go into this slot, the selection is cancelled with its fade instead
		// of animating.
		if (playerManager.CanUseHeroOnHeroEquip(cardSelector.selectedHero, heroEquip))
		{
			cardSelector.FadeFadeableCanvasGroups(0.0f, 1.0f);
			// The team card swaps places with the flying card (moveReceiver true). The swap is
			// committed only in the completion callback, after the 0.5 s move.
			cardSelector.MoveSelectedCardToReceiver(presenter, true, delegate
			{
				if (heroEquip.EquippedItem != null)
				{
					string unequippedFormat = "item_auto_unequipped".LocalizedString();
					string unequippedMessage = string.Format(unequippedFormat, heroEquip.Hero.Definition.name.LocalizedString(), heroEquip.EquippedItem.Definition.name.LocalizedString());
					GameManager.FloatingLabelManager.ShowMessage(unequippedMessage, true);
				}

				// selectedHero is read here before CancelSelection clears it; reversing these two
				// calls would pass null.
				playerManager.UseHeroOnHeroEquip(cardSelector.selectedHero, heroEquip, false);
				cardSelector.CancelSelection(false);
			});
		}
		else
		{
			cardSelector.CancelSelection(true);
		}
	}

	private void HeroEquipWasSelectedWithSelectedItem(HeroEquip heroEquip, Item selectedItem, RectTransform presenter)
	{
		cardSelector.MoveSelectedCardToReceiver(presenter, false, delegate
		{
			if (heroEquip.EquippedItem == null)
			{
				// The popup receives selectedItem before CancelSelection on the next lines nulls
				// it. An empty slot offers equipping and an occupied one offers a swap.
				popupPresenter.PresentEquipItemPopup(heroEquip, cardSelector.selectedItem);
			}
			else
			{
				popupPresenter.PresentSwapItemPopup(heroEquip, cardSelector.selectedItem);
			}
			cardSelector.CancelSelection(true);
		});
	}

	/// <summary>
	/// Switching tabs or segments abandons any open mini menu and pending selection so neither
	/// carries over.
	/// </summary>
	private void TabsChanged(TabBarMenu tabBarMenu)
	{
		miniMenuPresenter.HideCurrentMiniMenu();
		cardSelector.CancelSelection(true);
	}

	private void SegmentedControlDidChange(SegmentedControl segmentedControl)
	{
		GameManager.Sound.Play(Sound.UI_SegmentedControlChanged);
		miniMenuPresenter.HideCurrentMiniMenu();
		cardSelector.CancelSelection(true);
	}

	/// <summary>
	/// Also refreshes the undiscovered grid and its divider, because gaining a hero moves it out of
	/// NotOwnedHeroes.
	/// </summary>
	private void HeroListDidChange(Player player)
	{
		heroCardGridView.ReloadData();

		heroDivider.SetActive(player.NotOwnedHeroes.Length > 0);
		heroCardGridViewUndiscovered.ReloadData();

		RefreshNewHeroBadge();
	}

	private void ItemListDidChange(Player player)
	{
		itemCardGridView.ReloadData();
		itemDivider.SetActive(player.NotOwnedItems.Length > 0);
		itemCardGridViewUndiscovered.ReloadData();

		RefreshNewItemBadge();
	}

	/// <summary>
	/// Collected cards can change what both team and hero cards display, so both grids reload.
	/// </summary>
	private void HeroCardsDidChange(Game.Model.Hero hero)
	{
		teamCardGridView.ReloadData();
		heroCardGridView.ReloadData();

		RefreshNewHeroBadge();
	}

	private void ItemCardsDidChange(Item item)
	{
		itemCardGridView.ReloadData();

		RefreshNewItemBadge();
	}

	private void TeamMembersDidChange(Player player)
	{
		teamCardGridView.ReloadData();
		RefreshNewHeroBadge();
		RefreshNewItemBadge();
	}

	private void HeroDidUpgrade(Player player, Game.Model.Hero hero)
	{
		heroCardGridView.ReloadData();
		teamCardGridView.ReloadData();
		RefreshNewHeroBadge();
	}

	private void ItemDidUpgrade(Player player, Item item)
	{
		itemCardGridView.ReloadData();
		RefreshNewItemBadge();
	}

	// MARK: GridViewDataSource

	public int NumberOfElementsInGridView(GridView gridView)
	{
		// Besides counting, this toggles the "empty" placeholders for the hero and item grids. For
		// example, zero unused heroes shows heroEmpty and returns 0. Grids not handled here get 0.
		int unlocked;
		if (gridView == heroCardGridView)
		{
			unlocked = player.UnusedHeroes.Length;
			heroEmpty.SetActive(unlocked == 0);
			return unlocked;
		}

		if (gridView == itemCardGridView)
		{
			unlocked = player.UnusedItems.Length;
			itemEmpty.SetActive(unlocked == 0);
			return unlocked;
		}

		if (gridView == teamCardGridView)
		{
			return player.Team.MemberHeroes.Length;
		}

		if (gridView == heroCardGridViewUndiscovered)
		{
			return player.NotOwnedHeroes.Length;
		}

		if (gridView == itemCardGridViewUndiscovered)
		{
			return player.NotOwnedItems.Length;
		}

		return 0;
	}

	public GameObject GridObjectForIndex(int index, GridView gridView)
	{
		// Index ranges match NumberOfElementsInGridView because both methods read the same player
		// arrays. Undiscovered entries are drawn as locked cards.
		GameObject gridObject = gridView.DequeueGridObjectAtIndex(index);

		if (gridView == heroCardGridView)
		{
			Game.Model.Hero hero = player.UnusedHeroes[index];
			return GetHeroCard(hero, gridObject);
		}
		else if (gridView == itemCardGridView)
		{
			Item item = player.UnusedItems[index];
			return GetItemCard(item, gridObject);
		}
		else if (gridView == teamCardGridView)
		{
			HeroEquip heroEquip = player.Team.MemberHeroes[index];
			return GetHeroEquipCard(heroEquip, gridObject);
		}
		else if (gridView == heroCardGridViewUndiscovered)
		{
			Game.Model.Hero hero = player.NotOwnedHeroes[index];
			return GetHeroCard(hero, gridObject, false);
		}
		else if (gridView == itemCardGridViewUndiscovered)
		{
			Item item = player.NotOwnedItems[index];
			return GetItemCard(item, gridObject, false);
		}

		return null;
	}

	public void GridObjectWasSelectedAtIndex(int index, GridView gridView)
	{
		// The tapped card's transform is the anchor for any mini menu or card flight started
		// below.
		RectTransform presenter = gridView.ChildGridObjectForIndex(index).transform as RectTransform;

		if (gridView == heroCardGridView)
		{
			Game.Model.Hero hero = player.UnusedHeroes[index];
			GameObject gridObject = gridView.ChildGridObjectForIndex(index);
			HeroPresenter presenterHero = gridObject.GetComponent<HeroPresenter>();
			// The card's own badge is hidden before RefreshNewHeroBadge runs, so the tab count
			// reflects this hero as seen.
			presenterHero.HideNewBadge();

			miniMenuPresenter.PresentMiniMenuForHero(hero, presenter);

			RefreshNewHeroBadge();

			// Sends an analytics event carrying the tapped hero's identifier; the team branch
			// below sends the same event.
			Dictionary<string, object> parametersFlurry2 = new Dictionary<string, object>();
			parametersFlurry2.Add("CharacterID", hero.HeroIdentifier.ToString());
			GameManager.Get.TrackFlurry("UI_Click_CharacterInfo", parametersFlurry2, true);
		}
		else if (gridView == itemCardGridView)
		{
			Item item = player.UnusedItems[index];
			GameObject gridObject = gridView.ChildGridObjectForIndex(index);
			gridObject.GetComponent<ItemPresenter>().HideNewBadge();

			miniMenuPresenter.PresentMiniMenuForItem(item, presenter);

			RefreshNewItemBadge();
		}
		else if (gridView == teamCardGridView)
		{
			HeroEquip heroEquip = player.Team.MemberHeroes[index];
			GameObject gridObject = gridView.ChildGridObjectForIndex(index);
			HeroPresenter presenterHero = gridObject.GetComponent<HeroPresenter>();
			presenterHero.HideNewBadge();
			HeroEquipGridObjectWasSelected(heroEquip, presenter);

			Dictionary<string, object> parametersFlurry2 = new Dictionary<string, object>();
			parametersFlurry2.Add("CharacterID", heroEquip.HeroIdentifier.ToString());
			GameManager.Get.TrackFlurry("UI_Click_CharacterInfo", parametersFlurry2, true);
		}
		else if (gridView == heroCardGridViewUndiscovered)
		{
			// Locked cards only show a message and play a sound; they open no menu.
			GameManager.FloatingLabelManager.ShowMessage("no_heroes_label".LocalizedString());
			GameManager.Sound.Play(Sound.UI_ButtonDown);
		}
		else if (gridView == itemCardGridViewUndiscovered)
		{
			GameManager.FloatingLabelManager.ShowMessage("no_items_label".LocalizedString());
			GameManager.Sound.Play(Sound.UI_ButtonDown);
		}

		// Runs for every grid, including the undiscovered ones.
		GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
	}

	public void GridObjectForceTouch(int index, GridView gridView, float pressure)
	{
		Log.d("== TOUCH ==");
		GameObject gridObject = gridView.ChildGridObjectForIndex(index);

		if (gridView == heroCardGridView)
		{
			HeroPresenter heroPresenter = gridObject.GetComponent<HeroPresenter>();
			RectTransform rectTransform = heroPresenter.shadowObject.GetComponent<RectTransform>();
			// Scales the card's shadow with touch pressure. InverseLerp clamps the pressure into
			// 1.5–4.0, so 2.75 gives 0.5 and a scale of 1.15, at most 1.5 gives 1, and at least 4
			// gives 1.3.
			rectTransform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(1.3f, 1.3f, 1.0f), Mathf.InverseLerp(1.5f, 4.0f, pressure));
		}
		else if (gridView == teamCardGridView)
		{
			HeroPresenter heroPresenter = gridObject.GetComponent<HeroPresenter>();
			RectTransform rectTransform = heroPresenter.shadowObject.GetComponent<RectTransform>();
			rectTransform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(1.3f, 1.3f, 1.0f), Mathf.InverseLerp(1.5f, 4.0f, pressure));
		}
		else if (gridView == itemCardGridView)
		{
			ItemPresenter itemPresenter = gridObject.GetComponent<ItemPresenter>();
			RectTransform rectTransform = itemPresenter.shadowObject.GetComponent<RectTransform>();
			rectTransform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(1.3f, 1.3f, 1.0f), Mathf.InverseLerp(1.5f, 4.0f, pressure));
		}
	}

	/// <summary>
	/// Shows the shadow that GridObjectForceTouch then scales. Undiscovered grids get no pressure
	/// feedback.
	/// </summary>
	public void GridObjectForceTouchBegin(int index, GridView gridView)
	{
		Log.d("== TOUCH BEGIN ==");
		GameObject gridObject = gridView.ChildGridObjectForIndex(index);

		if (gridView == heroCardGridView)
		{
			HeroPresenter heroPresenter = gridObject.GetComponent<HeroPresenter>();
			heroPresenter.SetShadowObjectHidden(false);
		}
		else if (gridView == teamCardGridView)
		{
			HeroPresenter heroPresenter = gridObject.GetComponent<HeroPresenter>();
			heroPresenter.SetShadowObjectHidden(false);
		}
		else if (gridView == itemCardGridView)
		{
			ItemPresenter itemPresenter = gridObject.GetComponent<ItemPresenter>();
			itemPresenter.SetShadowObjectHidden(false);
		}
	}

	public void GridObjectForceTouchEnd(int index, GridView gridView, bool cancelled)
	{
		Log.d("== TOUCH END ==");
		// The sound plays even when the touch was cancelled. The shadow is always hidden again,
		// but the details popup opens only for a completed press.
		GameManager.Sound.Play(Sound.UI_ButtonDown);
		GameObject gridObject = gridView.ChildGridObjectForIndex(index);

		if (gridView == heroCardGridView)
		{
			Game.Model.Hero hero = player.UnusedHeroes[index];
			HeroPresenter presenterHero = gridObject.GetComponent<HeroPresenter>();
			presenterHero.SetShadowObjectHidden(true);
			if (!cancelled)
			{
				popupPresenter.PresentHeroDetailsPopup(hero);
			}
		}
		else if (gridView == itemCardGridView)
		{
			Item item = player.UnusedItems[index];
			ItemPresenter itemPresenter = gridObject.GetComponent<ItemPresenter>();
			itemPresenter.SetShadowObjectHidden(true);
			if (!cancelled)
			{
				popupPresenter.PresentItemDetailsPopup(item);
			}
		}
		else if (gridView == teamCardGridView)
		{
			HeroEquip heroEquip = player.Team.MemberHeroes[index];
			HeroPresenter heroPresenter = gridObject.GetComponent<HeroPresenter>();
			heroPresenter.SetShadowObjectHidden(true);
			if (!cancelled)
			{
				popupPresenter.PresentHeroEquipDetailsPopup(heroEquip);
			}
		}
	}

	// MARK: IPointerClickHandler

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
	}

	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
	}

	/// <summary>
	/// A tap on the menu background that is not the end of a drag closes any mini menu and drops
	/// the current selection.
	/// </summary>
	public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (!eventData.dragging)
		{
			miniMenuPresenter.HideCurrentMiniMenu();
			cardSelector.CancelSelection(true);
		}
	}
}
