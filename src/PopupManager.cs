/*
 * Builds and shows the game's popups from pooled prefabs and tracks whether one is on screen. Each
 * Present method takes a frame PopupView from GameManager.Pool, fills it with a content view and
 * buttons, and wires tap handlers that dismiss the frame and call back to the caller. It then
 * hands the frame to PresentFrom(this); IsPopupOpen and OnTransformChildrenChanged treat open
 * popups as extra children of this object. Purchase popups share the currency bar, showing it on
 * open and hiding it in their dismiss hook. OnEnable and OnDisable keep the gold and diamond
 * labels on that bar tied to PlayerManager events.
 */
using DG.Tweening;
using Game.Events;
using Game.Model;
using Game.Style;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class PopupManager : MonoBehaviour
{
	/// <summary>
	/// Shown only while at least one active PopupView sits under this object;
	/// UpdatePopupBackgroundVisibility switches it together with the graphic raycaster.
	/// </summary>
	public Image popupManagerBackground;

	public Camera mainCamera;

	public Transform whiteBoxContainer;

	/// <summary>
	/// Popup frame prefabs. Each Present method clones one of these through GameManager.Pool and
	/// picks it by the look it needs: full screen, darkened, paper or autosized.
	/// </summary>
	[Space(20f)]
	public PopupView popupViewPrefab;

	public PopupView fullScreenPopupView;

	public PopupView fullScreenLostPopupView;

	public PopupView blurredPopupView;

	public PopupView darkenPopupView;

	public PopupView autosizedPaperPopupPrefab;

	public PopupView autosizedPopupPrefab;

	/// <summary>
	/// Content prefabs that are cloned into a frame's content area. Several purchase variants share
	/// the PurchasePopupContentView type and differ only in their prefab.
	/// </summary>
	[Space(20f)]
	public WinPopupContentView winPopupPrefab;

	public LosePopupContentView losePopupPrefab;

	public LevelUpPopupContentView levelUpPopupPrefab;

	public SpecialUnlockContentView specialUnlockPopupPrefab;

	public LevelUpTeamPopupContentView levelUpTeamPopupPrefab;

	public OpenChestPopupContentView openChestPopupPrefab;

	public SelectLevelPopupContentView selectLevelPopupPrefab;

	public CardDiscoveredPopupContentView cardDiscoveredPopupPrefab;

	public TitleDescriptionPopupContentView titleDescriptionPopupContentViewPrefab;

	public TitleDescriptionHeightPopupContentView titleDescriptionHeightPopupContentViewPrefab;

	public ChestInformationPresenter chestInformationPopupContentViewPrefab;

	public NamePopupContentView namePopupContentPrefab;

	public CharacterDialogContentView tutorialHeroContentViewPerfab;

	public ChestKeyTutorialContentView chestKeyTutorialContentView;

	public FuseItemsHelpContentView fuseItemsHelpContentView;

	public SpinWheelPopupContentView spinWheelPopupContentView;

	public EnergyShopPopupContentView energyShopPopupContentView;

	public DailyLoginPopupContentView dailyLoginPopupContentView;

	public PurchasePopupContentView reviveHeroesPopupContentView;

	public PurchasePopupContentView lossWinStreakPopupContentView;

	public PurchasePopupContentView unlockChestChancePopupContentView;

	public PurchasePopupContentView purchasePopupContentView;

	public IAPPopupContentView iapPopupContentView;

	public GameObject quitGameplayContentView;

	public GameObject quitGameplayWinStreakContentView;

	public QuestsPresenter questPresenterPopupContentview;

	public NewsPopupContentView newsPopupContentView;

	public AgeGatePopupContentView ageGatePopup;

	public GdprConsentPopupContentView gdprConsentPopupContentView;

	public RateusPopupContentView rateUSPopup;

	public HeroPresenter cardStorePopup;

	public WinStreakPopupContentView winStreakPopup;

	/// <summary>
	/// Button prefabs that are cloned and added to a frame's button row through AddButtonView.
	/// </summary>
	[Space(20f)]
	public TitlePopupButton titlePopupButtonPrefab;

	public NewTitlePopupButton _newTitlePopupButtonPrefab;

	/// <summary>
	/// Play buttons used while a win streak bonus is active. PresentSelectLevelPopup indexes this
	/// array with the streak level minus one and falls back to _newTitlePopupButtonPrefab when the
	/// index is out of range.
	/// </summary>
	public NewTitlePopupButton[] _winStreakButtonPrefabs;

	public RetryPopupButton retryPopupButtonPrefab;

	public SmallTitlePopupButton smallTitlePopupButtonPrefab;

	public SmallPricePopupButton smallPricePopupButtonPrefab;

	public AmountPopupButton amountPopupButtonPrefab;

	public ReduceableAmountPopupButton reduceableAmountPopupButtonPrefab;

	public ConsentPopupButton consentPopupButtonPrefab;

	[Header("Player Currency")]
	public GameObject currencyContainer;

	public TextMeshProUGUI goldAmountLabel;

	public TextMeshProUGUI diamondAmountLabel;

	[Space(20f)]
	public QuestNotifier questNotifier;

	public bool willOpenPopup;

	[HideInInspector]
	public int cameraCullingMask;

	public BlurOptimized blur;

	/// <summary>
	/// Found on a parent in Awake. It is enabled only while a popup is open, so the canvas takes no
	/// clicks when nothing is shown.
	/// </summary>
	private GraphicRaycaster graphicRaycaster;

	/// <summary>
	/// Raised on every change to this object's children with the number of children beyond
	/// Config.StaticChildren, which is the number of popups currently attached.
	/// </summary>
	public event Action<int> OnChildCountChange;

	private Player _player
	{
		get
		{
			return GameManager.Player;
		}
	}

	/// <summary>
	/// Returns null instead of throwing when GameManager.Model is not yet set, so the enable and
	/// disable handlers can skip event wiring early in startup.
	/// </summary>
	private PlayerManager _playerManager
	{
		get
		{
			Model model = global::GameManager.Model;
			if (!(model == null))
			{
				return model.playerManager;
			}
			return null;
		}
	}

	/// <summary>
	/// Runs before any popup exists, so the background and raycaster start disabled, and the
	/// currency bar starts hidden until a purchase popup asks for it.
	/// </summary>
	private void Awake()
	{
		graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
		UpdatePopupBackgroundVisibility();
		if (currencyContainer != null)
		{
			currencyContainer.SetActive(false);
		}
		cameraCullingMask = mainCamera.cullingMask;
	}

	/// <summary>
	/// Subscribes only if a PlayerManager exists at enable time; if Model is still null here, the
	/// labels keep their old text and no change events arrive until the next enable. The labels are
	/// filled once here because the events only fire on later changes.
	/// </summary>
	private void OnEnable()
	{
		PlayerManager playerManager = _playerManager;
		if (!(playerManager == null))
		{
			playerManager.OnGoldAmountChanged += UpdateAmountOfGold;
			playerManager.OnDiamondAmountChanged += UpdateAmountOfDiamonds;
			if (goldAmountLabel != null)
			{
				goldAmountLabel.text = _player.Gold.ToString();
			}
			if (diamondAmountLabel != null)
			{
				diamondAmountLabel.text = _player.Diamonds.ToString();
			}
		}
	}

	/// <summary>
	/// Mirrors OnEnable so each enable adds exactly one handler of each kind; without the removal,
	/// a disable and enable cycle would attach the handlers a second time.
	/// </summary>
	private void OnDisable()
	{
		PlayerManager playerManager = _playerManager;
		if (!(playerManager == null))
		{
			playerManager.OnGoldAmountChanged -= UpdateAmountOfGold;
			playerManager.OnDiamondAmountChanged -= UpdateAmountOfDiamonds;
		}
	}

	/// <summary>
	/// Called by Unity whenever a child is added or removed, which is how popups opening and
	/// closing are noticed. With Config.StaticChildren at 2 and four children, listeners receive 2.
	/// </summary>
	private void OnTransformChildrenChanged()
	{
		UpdatePopupBackgroundVisibility();
		if (this.OnChildCountChange != null)
		{
			this.OnChildCountChange(base.transform.childCount - Config.StaticChildren);
		}
	}

	/// <summary>
	/// GetComponentsInChildren skips inactive objects by default, so a popup GameObject that is
	/// already deactivated no longer keeps the background up. Nothing happens when no background is
	/// assigned, and then the raycaster is left as it was.
	/// </summary>
	private void UpdatePopupBackgroundVisibility()
	{
		if (!(popupManagerBackground == null))
		{
			bool anyPopupOpen = base.gameObject.GetComponentsInChildren<PopupView>().Length > 0;
			popupManagerBackground.enabled = anyPopupOpen;
			graphicRaycaster.enabled = anyPopupOpen;
		}
	}

	private void SetBlurEnabled(bool enabled)
	{
	}

	/// <summary>
	/// The amount argument is not used. The label is re-read from the current player, and events
	/// raised for any other Player instance are ignored.
	/// </summary>
	private void UpdateAmountOfGold(Player player, int amount)
	{
		if (_player == player && goldAmountLabel != null)
		{
			goldAmountLabel.text = _player.Gold.ToString();
		}
	}

	private void UpdateAmountOfDiamonds(Player player, int amount)
	{
		if (_player == player && diamondAmountLabel != null)
		{
			diamondAmountLabel.text = _player.Diamonds.ToString();
		}
	}

	/// <summary>
	/// Looks only at direct children of whiteBoxContainer; children without a WhiteBoxOverlay are
	/// skipped, and nested overlays are not reached.
	/// </summary>
	public void HideAllWhiteBoxes()
	{
		int i = 0;
		int childCount = whiteBoxContainer.childCount;
		while (i < childCount)
		{
			WhiteBoxOverlay whiteBox = whiteBoxContainer.GetChild(i).GetComponent<WhiteBoxOverlay>();
			if (whiteBox)
			{
				whiteBox.Hide();
			}
			i++;
		}
	}

	/// <summary>
	/// Counts any extra child, not only PopupViews. With Config.StaticChildren at 2, three children
	/// mean open and two mean closed.
	/// </summary>
	public bool IsPopupOpen()
	{
		return base.transform.childCount != Config.StaticChildren;
	}

	/// <summary>
	/// FindObjectsOfType returns active PopupViews anywhere in the scene, not only those under this
	/// manager. Each is dismissed with false for the first parameter, which other calls pass by the
	/// name animated.
	/// </summary>
	public void DismissAllPopups()
	{
		PopupView[] popupViews = FindObjectsOfType(typeof(PopupView)) as PopupView[];
		if (popupViews != null)
		{
			int i = 0;
			int count = popupViews.Length;
			while (i < count)
			{
				popupViews[i].Dismiss(false);
				i++;
			}
		}
	}

	/// <summary>
	/// Full-screen result popups share this shape: the content view gets a close callback that
	/// plays the button sound and dismisses the frame, then the content is added and moved to
	/// sibling index 1. Unity UI draws later siblings on top, so the content renders above the
	/// first child of its parent and below anything after it.
	/// </summary>
	public PopupView PresentOpenChestPopup(ChestDefinition chest, PlayerManager.ChestOpenResult result, bool onlyCards = false)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		OpenChestPopupContentView openChestPopupContentView = global::GameManager.Pool.Instantiate<OpenChestPopupContentView>(openChestPopupPrefab);
		openChestPopupContentView.PresentChest(chest, result, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			SetBlurEnabled(enabled: true);
		}, onlyCards);
		popupView.AddContentView(openChestPopupContentView.gameObject);
		openChestPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Once the level-up popup closes, a follow-up special unlock popup opens on every fifth level
	/// below Config.MaxSpecialStoneLevel times five. With that constant at 4 the limit is 20, so
	/// levels 5, 10 and 15 chain the popup, and level 20 does not.
	/// </summary>
	public PopupView PresentHeroLevelUpPopup(Game.Model.Hero hero, int experience)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		LevelUpPopupContentView levelUpPopupContentView = global::GameManager.Pool.Instantiate<LevelUpPopupContentView>(levelUpPopupPrefab);
		levelUpPopupContentView.PresentHero(hero, experience, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			SetBlurEnabled(enabled: true);
			if (hero.Level < Config.MaxSpecialStoneLevel * 5 && hero.Level % 5 == 0)
			{
				PresentSpecialUnlockedPopup(hero);
			}
		});
		popupView.AddContentView(levelUpPopupContentView.gameObject);
		levelUpPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Opened on its own or chained from PresentHeroLevelUpPopup. Dismissal only happens through
	/// the content view's callback.
	/// </summary>
	public PopupView PresentSpecialUnlockedPopup(Game.Model.Hero hero)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		SpecialUnlockContentView specialUnlockContentView = global::GameManager.Pool.Instantiate<SpecialUnlockContentView>(specialUnlockPopupPrefab);
		specialUnlockContentView.Present(hero, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(specialUnlockContentView.gameObject);
		specialUnlockContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Uses the same LevelUpPopupContentView prefab as the hero variant but calls PresentItem, and
	/// never chains a follow-up popup.
	/// </summary>
	public PopupView PresentItemLevelUpPopup(Item item, int experience)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		LevelUpPopupContentView levelUpPopupContentView = global::GameManager.Pool.Instantiate<LevelUpPopupContentView>(levelUpPopupPrefab);
		levelUpPopupContentView.PresentItem(item, experience, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(levelUpPopupContentView.gameObject);
		levelUpPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Shares its prefab with PresentTeamPopup. PresentLevelUp receives the energy and gem amounts,
	/// while PresentTeamPopup calls Present with the team alone.
	/// </summary>
	public PopupView PresentLevelUpTeamPopup(Team team, int energy, int gems)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		LevelUpTeamPopupContentView levelUpTeamPopupContentView = global::GameManager.Pool.Instantiate<LevelUpTeamPopupContentView>(levelUpTeamPopupPrefab);
		levelUpTeamPopupContentView.PresentLevelUp(team, energy, gems, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(levelUpTeamPopupContentView.gameObject);
		levelUpTeamPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Unlike the other full-screen popups here, this one passes animated: true to PresentFrom.
	/// </summary>
	public PopupView PresentTeamPopup(Team team)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		LevelUpTeamPopupContentView levelUpTeamPopupContentView = global::GameManager.Pool.Instantiate<LevelUpTeamPopupContentView>(levelUpTeamPopupPrefab);
		levelUpTeamPopupContentView.Present(team, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(levelUpTeamPopupContentView.gameObject);
		levelUpTeamPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// The content view receives a callback that does nothing. The continue button closes the popup
	/// and calls mapAction with false. The button starts inactive, and the content view is handed
	/// its transform through continueButton.
	/// </summary>
	public PopupView PresentWinPopup(Level level, ChestDefinition chest, int keys, int baseGold, float goldMultiplier, int gold, UnityAction<bool> mapAction)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		WinPopupContentView winPopupContentView = global::GameManager.Pool.Instantiate<WinPopupContentView>(winPopupPrefab);
		winPopupContentView.PresentWin(level, chest, keys, baseGold, goldMultiplier, gold, canClaimReward: true, delegate
		{
		});
		popupView.AddContentView(winPopupContentView.gameObject);
		winPopupContentView.gameObject.transform.SetSiblingIndex(1);
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		// Players still in the tutorial see the next label instead of continue; the action behind
		// the button is the same in both cases.
		titlePopupButton.titleLabel.text = (global::GameManager.PlayerManager.IsInTutorial() ? "next".LocalizedString() : "continue".LocalizedString());
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			global::GameManager.Sound.Play(Sound.Game_Quit, sfx: true);
			popupView.Dismiss();
			mapAction(false);
			SetBlurEnabled(enabled: true);
		});
		winPopupContentView.continueButton = titlePopupButton.transform;
		titlePopupButton.gameObject.SetActive(value: false);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	private void TrackForceOpenChest(Level level, int price)
	{
		GemPurchaseEvent.Track("Level Won Open Chest", price);
	}

	/// <summary>
	/// The price button shows the diamond cost and turns red when canBeBought is false, but it
	/// stays tappable and still sets Accepted. The dismiss hook reports Accepted to onPurchased
	/// whichever way the popup closed, so a close-button exit reports whatever Accepted already
	/// held.
	/// </summary>
	public PopupView PresentUnlockChestChancePopup(ChestDefinition chest, int diamonds, bool canBeBought, UnityAction<bool> onPurchased)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPaperPopupPrefab);
		PurchasePopupContentView contentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(unlockChestChancePopupContentView);
		contentView.Present(chest);
		popupView.AddContentView(contentView.gameObject);
		currencyContainer.SetActive(true);
		SmallTitlePopupButton smallTitlePopupButton = global::GameManager.Pool.Instantiate<SmallTitlePopupButton>(smallTitlePopupButtonPrefab);
		smallTitlePopupButton.smallTitleLabel.text = "open_now".LocalizedString();
		smallTitlePopupButton.titleLabel.text = string.Empty + diamonds;
		if (!canBeBought)
		{
			smallTitlePopupButton.titleLabel.color = Colors.AmountRed;
		}
		smallTitlePopupButton.currencyIcon.gameObject.SetActive(value: true);
		popupView.AddButtonView(smallTitlePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			// Accepted must be set before Dismiss, because the dismiss hook reads it to tell a
			// purchase from a cancel.
			contentView.Accepted = true;
			popupView.Dismiss();
		});
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		popupView.SetOnDismiss(delegate
		{
			if (onPurchased != null)
			{
				onPurchased(contentView.Accepted);
			}
			currencyContainer.SetActive(false);
		});
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Leave and retry buttons both start inactive, and their transforms are handed to the content
	/// view through continueButton and retryButton. The retry label shows the energy needed for the
	/// level, looked up again by ID through GameManager.Get.
	/// </summary>
	public PopupView PresentLossPopup(Level level, ChestDefinition chest, int gold, UnityAction mapAction, UnityAction retryAction)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenLostPopupView);
		LosePopupContentView losePopupContentView = global::GameManager.Pool.Instantiate<LosePopupContentView>(losePopupPrefab);
		losePopupContentView.PresentLoss(level, chest, gold);
		popupView.AddContentView(losePopupContentView.gameObject);
		losePopupContentView.gameObject.transform.SetSiblingIndex(1);
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		titlePopupButton.titleLabel.text = "leave".LocalizedString();
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			global::GameManager.Sound.Play(Sound.Game_Quit, sfx: true);
			popupView.Dismiss();
			mapAction();
			SetBlurEnabled(enabled: true);
		});
		RetryPopupButton retryPopupButton = global::GameManager.Pool.Instantiate<RetryPopupButton>(retryPopupButtonPrefab);
		retryPopupButton._retryLabel.text = "retry".LocalizedString();
		LevelInfo level2 = global::GameManager.Get.GetLevel(level.ID);
		int cost = global::GameManager.PlayerManager.EnergyRequired(level2);
		retryPopupButton._energyLabel.text = $"{cost}";
		popupView.AddButtonView(retryPopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			// Energy is checked when the button is tapped, not when the popup was built. Without
			// enough energy the player is sent to the map and the energy shop opens instead of the
			// retry.
			if (global::GameManager.PlayerManager.CanStartLevel(level2))
			{
				popupView.Dismiss();
				retryAction();
				SetBlurEnabled(enabled: true);
			}
			else
			{
				popupView.Dismiss();
				mapAction();
				global::GameManager.PopupManager.PresentEnergyShopPopup();
				SetBlurEnabled(enabled: true);
			}
		});
		losePopupContentView.continueButton = titlePopupButton.transform;
		losePopupContentView.retryButton = retryPopupButton.transform;
		titlePopupButton.gameObject.SetActive(value: false);
		retryPopupButton.gameObject.SetActive(value: false);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Takes one of three paths. A locked level shows a floating message and returns null. If
	/// energy is short and the free refill has not yet been shown, all energy is refunded, a
	/// character dialog is returned instead, and closing that dialog calls this method again with
	/// the same arguments. Otherwise the level popup itself is built and returned.
	/// </summary>
	public PopupView PresentSelectLevelPopup(LevelInfo level, LevelView levelContainer, Action<bool> dismiss)
	{
		bool unlocked = global::GameManager.PlayerManager.IsLevelUnlocked(level.levelID);
		bool enoughEnergy = global::GameManager.PlayerManager.CanStartLevel(level);
		if (!unlocked)
		{
			global::GameManager.FloatingLabelManager.ShowMessage("locked".LocalizedString(), true);
			return null;
		}
		// This branch runs only while FreeRefillShown is false, and SetFreeRefillShown is called
		// before anything else in it.
		if (!enoughEnergy && !global::GameManager.Tutorial.FreeRefillShown)
		{
			global::GameManager.Tutorial.SetFreeRefillShown();
			global::GameManager.PlayerManager.RefundAllEnergy();
			global::GameManager.MainMenu.UpdateEnergy();
			PopupView characterPopupView = global::GameManager.PopupManager.PresentCharacterPopup("tutorial-villager", "energy_free_refill", CharacterDialogContentView.Side.Right);
			CharacterDialogContentView characterPopup = characterPopupView.ContentView.GetComponent<CharacterDialogContentView>();
			characterPopup.Callback = delegate
			{
				characterPopupView.Dismiss();
				PresentSelectLevelPopup(level, levelContainer, dismiss);
			};
			// The dialog ignores touches until Config.CharacterDialogWait has passed, so the
			// refill message cannot be tapped away the moment it appears.
			DOTween.Sequence().AppendInterval(Config.CharacterDialogWait).OnComplete(delegate
			{
				characterPopup.EnableTouch();
			});
			return characterPopupView;
		}
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		// Only the second action is set. It reports false through dismiss and clears any boosters
		// picked in the popup, so leaving without playing does not keep them active.
		popupView.SetCloseButtonActions(null, delegate
		{
			dismiss(obj: false);
			global::GameManager.BoosterManager.ClearActiveBoosters();
		});
		popupView.DismissTappingOutside = true;
		SelectLevelPopupContentView selectLevelPopupContentView = global::GameManager.Pool.Instantiate<SelectLevelPopupContentView>(selectLevelPopupPrefab);
		selectLevelPopupContentView.PresentLevel(level, levelContainer);
		popupView.AddContentView(selectLevelPopupContentView.gameObject);
		NewTitlePopupButton playButtonPrefab = _newTitlePopupButtonPrefab;
		// The streak button replaces the default only when the bonus is active for this level and
		// the array has entries. A streak level of 1 picks index 0; a level of 0 gives -1, and a
		// level past the array's end is out of range, so both keep the default.
		if (global::GameManager.BoosterManager.IsWSBonusActiveForGameLevel(level.levelID) && _winStreakButtonPrefabs != null && _winStreakButtonPrefabs.Length > 0)
		{
			int streakIndex = global::GameManager.BoosterManager.WinStreakLevel() - 1;
			if (streakIndex >= 0 && streakIndex < _winStreakButtonPrefabs.Length)
			{
				playButtonPrefab = _winStreakButtonPrefabs[streakIndex];
			}
		}
		NewTitlePopupButton playButton = global::GameManager.Pool.Instantiate<NewTitlePopupButton>(playButtonPrefab);
		playButton.Enabled = unlocked;
		// Builds the label from the localized play text, a TextMeshPro sprite tag that draws the
		// energy icon inline, and the energy this level needs, as in "Play [icon]5".
		playButton._titleLabel.text = $"{"play".LocalizedString()} <sprite name=\"EnergyIcon\">{GameManager.PlayerManager.EnergyRequired(level)}";
		popupView.AddButtonView(playButton.gameObject, delegate
		{
			// unlocked and enoughEnergy were captured when the popup opened, so they are not checked
			// again at tap time. Energy gained while the popup is open still leads to the
			// too-few-resources prompt.
			if (unlocked && enoughEnergy)
			{
				popupView.Dismiss();
				dismiss(obj: true);
			}
			else if (!unlocked)
			{
				global::GameManager.FloatingLabelManager.ShowMessage("level_locked".LocalizedString(), true);
			}
			else if (!enoughEnergy)
			{
				PresentToFewResourcesPopup(delegate
				{
					popupView.Dismiss();
					PresentEnergyShopPopup();
				}, "no_energy_w".LocalizedString(), "no_energy_w_d".LocalizedString());
			}
		});
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Same as PresentSelectLevelPopup but turns off tap-outside dismissal. When the refill branch
	/// runs, that setting lands on the character dialog instead. A locked level still returns null
	/// and nothing is changed.
	/// </summary>
	public PopupView PresentSelectLevelPopupTut(LevelInfo level, LevelView levelContainer, Action<bool> dismiss)
	{
		PopupView result = PresentSelectLevelPopup(level, levelContainer, dismiss);
		if (result != null)
		{
			result.DismissTappingOutside = false;
		}
		return result;
	}

	/// <summary>
	/// Three overloads show a newly found hero, item or monster in the same content prefab. The
	/// item and monster variants also pass the island from levelInfo, and every variant calls
	/// dismiss after the frame closes.
	/// </summary>
	public PopupView PresentCardDiscoveredPopup(Game.Model.Hero hero, UnityAction dismiss)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		CardDiscoveredPopupContentView cardDiscoveredPopupContentView = global::GameManager.Pool.Instantiate<CardDiscoveredPopupContentView>(cardDiscoveredPopupPrefab);
		cardDiscoveredPopupContentView.PresentHero(hero, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(cardDiscoveredPopupContentView.gameObject);
		cardDiscoveredPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	public PopupView PresentCardDiscoveredPopup(Item item, LevelInfo levelInfo, UnityAction dismiss)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		CardDiscoveredPopupContentView cardDiscoveredPopupContentView = global::GameManager.Pool.Instantiate<CardDiscoveredPopupContentView>(cardDiscoveredPopupPrefab);
		cardDiscoveredPopupContentView.PresentItem(item, levelInfo.GetIsland(), delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(cardDiscoveredPopupContentView.gameObject);
		cardDiscoveredPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	public PopupView PresentCardDiscoveredPopup(Monster monster, LevelInfo levelInfo, UnityAction dismiss)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(fullScreenPopupView);
		CardDiscoveredPopupContentView cardDiscoveredPopupContentView = global::GameManager.Pool.Instantiate<CardDiscoveredPopupContentView>(cardDiscoveredPopupPrefab);
		cardDiscoveredPopupContentView.PresentMonster(monster, levelInfo.GetIsland(), delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			popupView.Dismiss();
			dismiss();
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(cardDiscoveredPopupContentView.gameObject);
		cardDiscoveredPopupContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// When the win streak bonus applies to the current level, the win streak content is shown so
	/// the player sees what quitting costs. Close and No both report false, and Yes reports true.
	/// </summary>
	public PopupView PresentQuitGameplayPopup(Action<bool> onClick)
	{
		bool winStreakBonus = global::GameManager.BoosterManager.IsWSBonusActiveForCurrentGameLevel();
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		GameObject content = global::GameManager.Pool.Instantiate((!winStreakBonus) ? quitGameplayContentView : quitGameplayWinStreakContentView);
		popupView.AddContentView(content);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			onClick(obj: false);
		});
		TitlePopupButton noButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		noButton.titleLabel.text = "no".LocalizedString();
		popupView.AddButtonView(noButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: false);
		});
		TitlePopupButton yesButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		yesButton.titleLabel.text = "yes".LocalizedString();
		popupView.AddButtonView(yesButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: true);
		});
		// Checked for null here only; the close handler above still uses GameManager.Sound without
		// a check.
		if (global::GameManager.Sound != null)
		{
			global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		}
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// With forceAccept, an OK button is added and tap-outside dismissal is turned off, so the
	/// popup can only be closed through its buttons. The quests are filled in after the frame is
	/// set up and before it is shown.
	/// </summary>
	public PopupView PresentQuestsPopup(Quest[] quests, bool showProgress, bool forceAccept = false)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPaperPopupPrefab);
		QuestsPresenter questsPresenter = global::GameManager.Pool.Instantiate<QuestsPresenter>(questPresenterPopupContentview);
		popupView.AddContentView(questsPresenter.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		if (forceAccept)
		{
			TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
			titlePopupButton.titleLabel.text = "ok".LocalizedString();
			popupView.AddButtonView(titlePopupButton.gameObject, delegate
			{
				popupView.Dismiss();
				global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			});
		}
		popupView.DismissTappingOutside = !forceAccept;
		questsPresenter.PresentQuests(quests, showProgress);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Plain confirmation with title and description. The close button and No both report false,
	/// and only Yes reports true.
	/// </summary>
	public PopupView PresentYesNoPopup(string title, string desc, Action<bool> onClick)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		TitleDescriptionPopupContentView titleDescriptionPopupContentView = global::GameManager.Pool.Instantiate<TitleDescriptionPopupContentView>(titleDescriptionPopupContentViewPrefab);
		titleDescriptionPopupContentView.titleLabel.text = title;
		titleDescriptionPopupContentView.descriptionLabel.text = desc;
		popupView.AddContentView(titleDescriptionPopupContentView.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			onClick(obj: false);
		});
		TitlePopupButton noButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		noButton.titleLabel.text = "no".LocalizedString();
		popupView.AddButtonView(noButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: false);
		});
		TitlePopupButton yesButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		yesButton.titleLabel.text = "yes".LocalizedString();
		popupView.AddButtonView(yesButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: true);
		});
		if (global::GameManager.Sound != null)
		{
			global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		}
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Same as the plain overload, but the description area gets a fixed preferred height, for text
	/// that would otherwise size the popup badly.
	/// </summary>
	public PopupView PresentYesNoPopup(string title, string desc, int descriptionHeight, Action<bool> onClick)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		TitleDescriptionHeightPopupContentView titleDescriptionHeightPopupContentView = global::GameManager.Pool.Instantiate<TitleDescriptionHeightPopupContentView>(titleDescriptionHeightPopupContentViewPrefab);
		titleDescriptionHeightPopupContentView.titleLabel.text = title;
		titleDescriptionHeightPopupContentView.descriptionLabel.text = desc;
		titleDescriptionHeightPopupContentView.descriptionLayout.preferredHeight = descriptionHeight;
		popupView.AddContentView(titleDescriptionHeightPopupContentView.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			onClick(obj: false);
		});
		TitlePopupButton noButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		noButton.titleLabel.text = "no".LocalizedString();
		popupView.AddButtonView(noButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: false);
		});
		TitlePopupButton yesButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		yesButton.titleLabel.text = "yes".LocalizedString();
		popupView.AddButtonView(yesButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: true);
		});
		if (global::GameManager.Sound != null)
		{
			global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		}
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Reuses the purchase content layout to get a footer line and hides its top image, since
	/// nothing is being sold.
	/// </summary>
	public PopupView PresentYesNoPopup(string title, string desc, string footer, Action<bool> onClick)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		PurchasePopupContentView purchasePopupContentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(this.purchasePopupContentView);
		purchasePopupContentView.title.text = title;
		purchasePopupContentView.description.text = desc;
		purchasePopupContentView.footerLabel.text = footer;
		purchasePopupContentView.topImage.GetComponent<Image>().enabled = false;
		popupView.AddContentView(purchasePopupContentView.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			onClick(obj: false);
		});
		TitlePopupButton noButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		noButton.titleLabel.text = "no".LocalizedString();
		popupView.AddButtonView(noButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: false);
		});
		TitlePopupButton yesButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		yesButton.titleLabel.text = "yes".LocalizedString();
		popupView.AddButtonView(yesButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: true);
		});
		if (global::GameManager.Sound != null)
		{
			global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		}
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// OK dismisses and reports true. Tap-outside dismissal is on, and the dismiss hook reports
	/// false, so closing without OK reaches the caller as false.
	/// </summary>
	public PopupView PresentMessagePopup(string title, string desc, UnityAction<bool> onClick)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		TitleDescriptionPopupContentView titleDescriptionPopupContentView = global::GameManager.Pool.Instantiate<TitleDescriptionPopupContentView>(titleDescriptionPopupContentViewPrefab);
		titleDescriptionPopupContentView.titleLabel.text = title;
		titleDescriptionPopupContentView.descriptionLabel.text = desc;
		popupView.AddContentView(titleDescriptionPopupContentView.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		titlePopupButton.titleLabel.text = "ok".LocalizedString();
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(true);
		});
		popupView.DismissTappingOutside = true;
		popupView.SetOnDismiss(delegate
		{
			onClick(false);
		});
		global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Builds the chest popup without showing it, so UpdateChestDefinitionPopup can fill in prices
	/// first. The currency bar is turned on here and turned off by the dismiss hook. Buy Now
	/// dismisses first, then runs onClick if it was given.
	/// </summary>
	public PopupView CreateChestDefinitionPopup(ChestProduct chestProduct, UnityAction onClick)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		ChestInformationPresenter chestInformationPresenter = global::GameManager.Pool.Instantiate<ChestInformationPresenter>(chestInformationPopupContentViewPrefab);
		chestInformationPresenter.PresentChestDefinition(chestProduct);
		popupView.AddContentView(chestInformationPresenter.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		currencyContainer.SetActive(true);
		popupView.DismissTappingOutside = true;
		popupView.SetOnDismiss(delegate
		{
			currencyContainer.SetActive(false);
		});
		SmallPricePopupButton smallPricePopupButton = global::GameManager.Pool.Instantiate<SmallPricePopupButton>(smallPricePopupButtonPrefab);
		smallPricePopupButton.smallTitleLabel.text = "buy_now".LocalizedString();
		popupView.AddButtonView(smallPricePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			popupView.Dismiss();
			if (onClick != null)
			{
				onClick();
			}
		});
		return popupView;
	}

	/// <summary>
	/// Can be called again on an open popup to refresh it for a new product; it finds the presenter
	/// and price button among the frame's children. Passing a ProductContainer that is not a
	/// ChestProduct throws InvalidCastException at the cast.
	/// </summary>
	public void UpdateChestDefinitionPopup(PopupView popupView, ProductContainer product)
	{
		ChestProduct chestProduct = (ChestProduct)product;
		ChestInformationPresenter chestInformationPresenter = popupView.Container.GetComponentInChildren<ChestInformationPresenter>();
		chestInformationPresenter.UpdateChestDefinitionPresentation(chestProduct);
		SmallPricePopupButton priceButton = popupView.ButtonLayoutGroup.GetComponentInChildren<SmallPricePopupButton>();
		// A discount shows the new and old prices on separate labels. A cost of 80 against an
		// original 100 fills both labels; equal costs use only the normal label.
		priceButton.IsPriceReduced = (chestProduct.DiamondCost < chestProduct.OriginalDiamondCost);
		if (priceButton.IsPriceReduced)
		{
			priceButton.newPriceLabel.text = $"{chestProduct.DiamondCost}";
			priceButton.oldPriceLabel.text = $"{chestProduct.OriginalDiamondCost}";
		}
		else
		{
			priceButton.normalPriceLabel.text = $"{chestProduct.DiamondCost}";
		}
		// Affordability is read from the player's diamonds when this runs, so a later change in
		// balance needs another call to update the color.
		if (GameManager.Player.Diamonds < chestProduct.DiamondCost)
		{
			priceButton.normalPriceLabel.color = Colors.AmountRed;
		}
	}

	/// <summary>
	/// Create and update must run before PresentFrom so the price labels are filled when the popup
	/// appears.
	/// </summary>
	public PopupView PresentChestDefinitionPopup(ChestProduct chestProduct, UnityAction onClick)
	{
		PopupView popupView = CreateChestDefinitionPopup(chestProduct, onClick);
		UpdateChestDefinitionPopup(popupView, chestProduct);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Collects free text from the player. Send dismisses the content and the frame, then passes
	/// the typed text. The dismiss hook passes an empty string, so leaving through the close button
	/// yields empty text.
	/// </summary>
	public PopupView PresentCrashPopup(Action<string> onDismiss)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPaperPopupPrefab);
		NamePopupContentView contentView = global::GameManager.Pool.Instantiate<NamePopupContentView>(namePopupContentPrefab);
		contentView.textField.text = string.Empty;
		popupView.AddContentView(contentView.gameObject);
		popupView.SetCloseButtonVisible(visible: true);
		popupView.DismissTappingOutside = false;
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		titlePopupButton.titleLabel.text = "Send".LocalizedString();
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			Log.d("OnButtonTap()");
			contentView.Dismiss();
			popupView.Dismiss();
			onDismiss(contentView.textField.text);
		});
		popupView.SetOnDismiss(delegate
		{
			Log.d("OnPopupViewDismiss()");
			onDismiss(string.Empty);
		});
		contentView.Present(titlePopupButton);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Tutorial-style dialog on the darkened frame. The sprite is fetched by name from the content
	/// store, and callback is passed straight to the content view, which decides when to run it.
	/// </summary>
	public PopupView PresentCharacterPopup(string characterSprite, string localizedKey, CharacterDialogContentView.Side side = CharacterDialogContentView.Side.Right, Action callback = null)
	{
		Sprite sprite = global::GameManager.GetContent.GetSprite(characterSprite);
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(darkenPopupView);
		CharacterDialogContentView characterDialogContentView = global::GameManager.Pool.Instantiate<CharacterDialogContentView>(tutorialHeroContentViewPerfab);
		characterDialogContentView.PresentCharacter(sprite, localizedKey, side, callback);
		popupView.AddContentView(characterDialogContentView.gameObject);
		characterDialogContentView.gameObject.transform.SetSiblingIndex(1);
		popupView.SetOnDismiss(delegate
		{
			SetBlurEnabled(enabled: true);
		});
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Has no buttons and no callback; it closes only through whatever the frame or content view
	/// provides.
	/// </summary>
	public PopupView PresentChestKeyInfoPopup()
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(darkenPopupView);
		ChestKeyTutorialContentView chestKeyTutorialContentView = global::GameManager.Pool.Instantiate<ChestKeyTutorialContentView>(this.chestKeyTutorialContentView);
		popupView.SetOnDismiss(delegate
		{
			SetBlurEnabled(enabled: true);
		});
		popupView.AddContentView(chestKeyTutorialContentView.gameObject);
		chestKeyTutorialContentView.gameObject.transform.SetSiblingIndex(1);
		SetBlurEnabled(enabled: false);
		popupView.PresentFrom(this);
		return popupView;
	}

	/// <summary>
	/// Plays the fusing animation for the two items. OK and tap-outside both dismiss it, and
	/// nothing is reported back.
	/// </summary>
	public PopupView PresentItemFusingHelp(Item itemLeft, Item itemRight)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPaperPopupPrefab);
		FuseItemsHelpContentView fuseItemsHelpContentView = global::GameManager.Pool.Instantiate<FuseItemsHelpContentView>(this.fuseItemsHelpContentView);
		fuseItemsHelpContentView.PresentAnimation(itemLeft, itemRight);
		popupView.AddContentView(fuseItemsHelpContentView.gameObject);
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		titlePopupButton.titleLabel.text = "ok".LocalizedString();
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			popupView.Dismiss();
		});
		popupView.DismissTappingOutside = true;
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Marks the player as being in the spin wheel before anything is built. The button is added
	/// with no tap action because the content view receives it, the frame and the close button and
	/// controls them itself, calling OnSpin and then its dismiss callback.
	/// </summary>
	public PopupView PresentSpinWheel(UnityAction OnSpin)
	{
		GameManager.Player.IsInSpinWheel = true;
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(popupViewPrefab);
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		popupView.AddButtonView(titlePopupButton.gameObject, null);
		SpinWheelPopupContentView spinWheelPopupContentView = global::GameManager.Pool.Instantiate<SpinWheelPopupContentView>(this.spinWheelPopupContentView);
		spinWheelPopupContentView.Present(popupView, titlePopupButton, popupView.CloseButton, OnSpin, delegate
		{
			popupView.Dismiss();
		});
		popupView.AddContentView(spinWheelPopupContentView.gameObject);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// The content view decides when the close button is visible through the first callback and
	/// closes the popup through the second.
	/// </summary>
	public PopupView PresentDailyLoginPopup()
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		DailyLoginPopupContentView dailyLoginPopupContentView = global::GameManager.Pool.Instantiate<DailyLoginPopupContentView>(this.dailyLoginPopupContentView);
		popupView.DismissTappingOutside = true;
		dailyLoginPopupContentView.Present(delegate(bool enable)
		{
			popupView.SetCloseButtonVisible(enable);
		}, delegate
		{
			popupView.Dismiss();
		});
		popupView.AddContentView(dailyLoginPopupContentView.gameObject);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Tap-outside dismissal is on, and the content view can also close the popup through its
	/// callback.
	/// </summary>
	public PopupView PresentEnergyShopPopup()
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		EnergyShopPopupContentView energyShopPopupContentView = global::GameManager.Pool.Instantiate<EnergyShopPopupContentView>(this.energyShopPopupContentView);
		popupView.DismissTappingOutside = true;
		energyShopPopupContentView.Present(delegate
		{
			popupView.Dismiss();
		});
		popupView.AddContentView(energyShopPopupContentView.gameObject);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Follows the same Accepted and dismiss-hook pattern as PresentUnlockChestChancePopup, with
	/// the revive label. onRevive receives true only after the price button was tapped.
	/// </summary>
	public PopupView PresentReviveHeroesPopup(int diamonds, bool canBeBought, UnityAction<bool> onRevive)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPaperPopupPrefab);
		PurchasePopupContentView contentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(reviveHeroesPopupContentView);
		contentView.Present();
		popupView.AddContentView(contentView.gameObject);
		currencyContainer.SetActive(true);
		SmallTitlePopupButton smallTitlePopupButton = global::GameManager.Pool.Instantiate<SmallTitlePopupButton>(smallTitlePopupButtonPrefab);
		smallTitlePopupButton.smallTitleLabel.text = "revive".LocalizedString();
		smallTitlePopupButton.titleLabel.text = string.Empty + diamonds;
		if (!canBeBought)
		{
			smallTitlePopupButton.titleLabel.color = Colors.AmountRed;
		}
		smallTitlePopupButton.currencyIcon.gameObject.SetActive(value: true);
		popupView.AddButtonView(smallTitlePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			contentView.Accepted = true;
			popupView.Dismiss(animated: true);
		});
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		popupView.SetOnDismiss(delegate
		{
			if (onRevive != null)
			{
				onRevive(contentView.Accepted);
			}
			currencyContainer.SetActive(false);
		});
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Same as PresentReviveHeroesPopup, with different content. With forceNotNested, the frame's
	/// PopupNestedBackground image is disabled and its reference cleared, so that component no
	/// longer holds it.
	/// </summary>
	public PopupView PresentLossWinStreakPopup(int diamonds, bool canBeBought, UnityAction<bool> onRevive, bool forceNotNested = true)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPaperPopupPrefab);
		PurchasePopupContentView contentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(lossWinStreakPopupContentView);
		contentView.Present();
		popupView.AddContentView(contentView.gameObject);
		currencyContainer.SetActive(true);
		SmallTitlePopupButton smallTitlePopupButton = global::GameManager.Pool.Instantiate<SmallTitlePopupButton>(smallTitlePopupButtonPrefab);
		smallTitlePopupButton.smallTitleLabel.text = "revive".LocalizedString();
		smallTitlePopupButton.titleLabel.text = string.Empty + diamonds;
		if (!canBeBought)
		{
			smallTitlePopupButton.titleLabel.color = Colors.AmountRed;
		}
		smallTitlePopupButton.currencyIcon.gameObject.SetActive(value: true);
		if (forceNotNested)
		{
			PopupNestedBackground nestedBackground = popupView.GetComponent<PopupNestedBackground>();
			if (nestedBackground && nestedBackground.background)
			{
				nestedBackground.background.enabled = false;
				nestedBackground.background = null;
			}
		}
		popupView.AddButtonView(smallTitlePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			contentView.Accepted = true;
			popupView.Dismiss(animated: true);
		});
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		popupView.SetOnDismiss(delegate
		{
			if (onRevive != null)
			{
				onRevive(contentView.Accepted);
			}
			currencyContainer.SetActive(false);
		});
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Uses the general purchase content and sets its title, description and footer in code. The
	/// button's color shows affordability only, and onRevive receives Accepted from the dismiss
	/// hook.
	/// </summary>
	public PopupView PresentStargatePurchasePopup(int diamonds, bool canBeBought, UnityAction<bool> onRevive)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		PurchasePopupContentView contentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(purchasePopupContentView);
		contentView.Present();
		popupView.AddContentView(contentView.gameObject);
		currencyContainer.SetActive(true);
		contentView.title.text = "not_enough_stars".LocalizedString();
		contentView.description.text = "not_enough_stars_d".LocalizedString();
		contentView.footerLabel.text = "open_gate_d".LocalizedString();
		SmallTitlePopupButton smallTitlePopupButton = global::GameManager.Pool.Instantiate<SmallTitlePopupButton>(smallTitlePopupButtonPrefab);
		smallTitlePopupButton.smallTitleLabel.text = "unlock".LocalizedString();
		smallTitlePopupButton.titleLabel.text = string.Empty + diamonds;
		if (!canBeBought)
		{
			smallTitlePopupButton.titleLabel.color = Colors.AmountRed;
		}
		smallTitlePopupButton.currencyIcon.gameObject.SetActive(value: true);
		popupView.AddButtonView(smallTitlePopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			contentView.Accepted = true;
			popupView.Dismiss();
		});
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		popupView.SetOnDismiss(delegate
		{
			if (onRevive != null)
			{
				onRevive(contentView.Accepted);
			}
			currencyContainer.SetActive(false);
		});
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Content comes from the booster definition, and its description is replaced with the
	/// localized one. For a booster Amount of 3 the footer ends in " (x3)"; for 1 nothing is
	/// appended.
	/// </summary>
	public PopupView PresentBoosterDirectPurchasePopup(BoosterProduct booster, int diamonds, bool canBeBought, UnityAction<bool> onValidate)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		PurchasePopupContentView contentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(purchasePopupContentView);
		contentView.Present(booster.Definition);
		popupView.AddContentView(contentView.gameObject);
		currencyContainer.SetActive(true);
		contentView.description.text = booster.Definition.Description.LocalizedString();
		contentView.footerLabel.text = "booster_confirm_purchase".LocalizedString();
		if (booster.Amount > 1)
		{
			contentView.footerLabel.text += $" (x{booster.Amount})";
		}
		AmountPopupButton amountPopupButton = global::GameManager.Pool.Instantiate<AmountPopupButton>(amountPopupButtonPrefab);
		amountPopupButton.titleLabel.text = "purchase".LocalizedString();
		amountPopupButton.amountLabel.text = booster.DiamondCost.ToString();
		amountPopupButton.Enabled = true;
		// Compared once when the popup is built; a balance change while it is open is not
		// reflected.
		amountPopupButton.CanBeBought = (GameManager.Player.Diamonds >= booster.DiamondCost);
		popupView.AddButtonView(amountPopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			contentView.Accepted = true;
			popupView.Dismiss();
		});
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		popupView.SetOnDismiss(delegate
		{
			if (onValidate != null)
			{
				onValidate(contentView.Accepted);
			}
			currencyContainer.SetActive(false);
		});
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Rewrites the description with one line per booster identifier and skips identifiers the
	/// BoosterManager does not know. When Amount is above OriginalAmount, say 5 against 3, each
	/// line shows x3 struck through in a fixed color followed by x5; otherwise it shows only x5.
	/// </summary>
	public void UpdateBoosterPackPurchasePopup(PopupView popupView, ProductContainer product)
	{
		BoosterProduct boosterProduct = (BoosterProduct)product;
		PurchasePopupContentView purchaseContentView = popupView.Container.GetComponentInChildren<PurchasePopupContentView>();
		ReduceableAmountPopupButton priceButton = popupView.ButtonLayoutGroup.GetComponentInChildren<ReduceableAmountPopupButton>();
		if (boosterProduct.Amount > boosterProduct.OriginalAmount)
		{
			string description = string.Empty;
			int[] boosterIdentifiers = boosterProduct.Definition.BoosterIdentifiers;
			foreach (int id in boosterIdentifiers)
			{
				BoosterDefinition boosterDefinition = GameManager.BoosterManager.GetBoosterDefinition(id);
				if (boosterDefinition != null)
				{
					description += $"{boosterDefinition.name.LocalizedString()} <color=#695F55><s>x{boosterProduct.OriginalAmount}</s></color> x{boosterProduct.Amount}\n";
				}
			}
			purchaseContentView.description.text = description;
		}
		else
		{
			string description = string.Empty;
			int[] boosterIdentifiers = boosterProduct.Definition.BoosterIdentifiers;
			foreach (int id in boosterIdentifiers)
			{
				BoosterDefinition boosterDefinition = GameManager.BoosterManager.GetBoosterDefinition(id);
				if (boosterDefinition != null)
				{
					description += $"{boosterDefinition.name.LocalizedString()} x{boosterProduct.Amount}\n";
				}
			}
			purchaseContentView.description.text = description;
		}
		// A cost of 120 against an original 150 fills the new and old labels. A player with 100
		// diamonds then gets CanBeBought false.
		priceButton.IsPriceReduced = (boosterProduct.DiamondCost < boosterProduct.OriginalDiamondCost);
		if (priceButton.IsPriceReduced)
		{
			priceButton.newAmountLabel.text = boosterProduct.DiamondCost.ToString();
			priceButton.oldAmountLabel.text = boosterProduct.OriginalDiamondCost.ToString();
		}
		else
		{
			priceButton.amountLabel.text = boosterProduct.DiamondCost.ToString();
		}
		priceButton.Enabled = true;
		priceButton.CanBeBought = (GameManager.Player.Diamonds >= boosterProduct.DiamondCost);
	}

	/// <summary>
	/// The order matters here. The price button and the content must already be under the frame,
	/// because UpdateBoosterPackPurchasePopup finds them through ButtonLayoutGroup and Container.
	/// The footer is cleared so the update's description carries the text.
	/// </summary>
	public PopupView PresentBoosterPackPurchasePopup(BoosterProduct boosterProduct, int diamonds, bool canBeBought, UnityAction<bool> onValidate)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
		});
		PurchasePopupContentView contentView = global::GameManager.Pool.Instantiate(purchasePopupContentView);
		popupView.SetOnDismiss(delegate
		{
			if (onValidate != null)
			{
				onValidate(contentView.Accepted);
			}
			currencyContainer.SetActive(false);
		});
		ReduceableAmountPopupButton reduceableAmountPopupButton = global::GameManager.Pool.Instantiate(reduceableAmountPopupButtonPrefab);
		reduceableAmountPopupButton.titleLabel.text = "purchase".LocalizedString();
		popupView.AddButtonView(reduceableAmountPopupButton.gameObject, delegate
		{
			global::GameManager.Sound.Play(Sound.UI_ButtonDown, sfx: true);
			contentView.Accepted = true;
			popupView.Dismiss();
		});
		contentView.Present(boosterProduct.Definition);
		popupView.AddContentView(contentView.gameObject);
		currencyContainer.SetActive(true);
		contentView.footerLabel.text = string.Empty;
		UpdateBoosterPackPurchasePopup(popupView, boosterProduct);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// The buy button shows the store's cost text. On tap, the buy and close buttons are disabled
	/// while the store request runs, so neither can be pressed again. When the result arrives the
	/// popup is dismissed, onPurchase receives the success flag and the currency bar is hidden. The
	/// gems sound plays only on success.
	/// </summary>
	public PopupView PresentIAPPopup(DiamondPack diamondPack, UnityAction<bool> onPurchase, UnityAction onCloseWindow)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		IAPPopupContentView iAPPopupContentView = global::GameManager.Pool.Instantiate<IAPPopupContentView>(iapPopupContentView);
		iAPPopupContentView.Present(diamondPack);
		currencyContainer.SetActive(true);
		popupView.AddContentView(iAPPopupContentView.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			onCloseWindow();
		});
		SmallTitlePopupButton buyButton = global::GameManager.Pool.Instantiate<SmallTitlePopupButton>(smallTitlePopupButtonPrefab);
		buyButton.smallTitleLabel.text = "purchase".LocalizedString();
		buyButton.titleLabel.text = diamondPack.CostText + string.Empty;
		popupView.AddButtonView(buyButton.gameObject, delegate
		{
			buyButton.button.enabled = false;
			popupView.CloseButton.enabled = false;
			global::GameManager.Model.store.BuyDiamondPack(diamondPack, delegate(bool success)
			{
				if (success)
				{
					global::GameManager.Sound.Play(Sound.UI_GemsPurchased, sfx: true);
				}
				popupView.Dismiss();
				onPurchase(success);
				currencyContainer.SetActive(false);
			}, true);
		});
		global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Returns nothing, so callers cannot close it themselves. The shop button dismisses it and
	/// runs onConfirmation. onCancel, which may be null, is used both for the close button and as
	/// the dismiss hook.
	/// </summary>
	public void PresentToFewResourcesPopup(UnityAction onConfirmation, string title, string description, UnityAction onCancel = null)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		TitleDescriptionPopupContentView titleDescriptionPopupContentView = global::GameManager.Pool.Instantiate<TitleDescriptionPopupContentView>(titleDescriptionPopupContentViewPrefab);
		titleDescriptionPopupContentView.titleLabel.text = title;
		titleDescriptionPopupContentView.descriptionLabel.text = description;
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		titlePopupButton.titleLabel.text = "shop_go".LocalizedString();
		popupView.AddContentView(titleDescriptionPopupContentView.gameObject);
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			popupView.Dismiss();
			onConfirmation();
		});
		popupView.DismissTappingOutside = true;
		popupView.SetCloseButtonActions(onCancel);
		popupView.SetOnDismiss(onCancel);
		popupView.PresentFrom(this, animated: true);
	}

	/// <summary>
	/// Can only be left through the reward button: tap-outside is off and the close button is
	/// hidden. The button shows a fixed amount with the currency icon, hides the currency bar, and
	/// passes dismiss to be run when the animated dismissal ends.
	/// </summary>
	public void PresentNewsPopup(string newsLocalKey, UnityAction dismiss)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(popupViewPrefab);
		NewsPopupContentView newsPopupContentView = global::GameManager.Pool.Instantiate(this.newsPopupContentView);
		popupView.AddContentView(newsPopupContentView.gameObject);
		currencyContainer.SetActive(true);
		SmallTitlePopupButton smallTitlePopupButton = global::GameManager.Pool.Instantiate(smallTitlePopupButtonPrefab);
		smallTitlePopupButton.smallTitleLabel.text = "reward".LocalizedString();
		smallTitlePopupButton.titleLabel.text = 250 + string.Empty;
		smallTitlePopupButton.currencyIcon.gameObject.SetActive(value: true);
		popupView.AddButtonView(smallTitlePopupButton.gameObject, delegate
		{
			currencyContainer.SetActive(false);
			popupView.Dismiss(animated: true, dismiss);
		});
		newsPopupContentView.Present(popupView, "message_item_removal");
		popupView.DismissTappingOutside = false;
		popupView.CloseButton.gameObject.SetActive(value: false);
		popupView.PresentFrom(this, animated: true);
	}

	/// <summary>
	/// OK starts non-interactable, and the content view enables it through its callback once the
	/// entry allows it. The birth date is read only after the dismiss animation finishes. With no
	/// close button and no tap-outside, OK is the only way out.
	/// </summary>
	public void PresentAgeGatePopup(UnityAction<DateTime> callback)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		AgeGatePopupContentView contentView = global::GameManager.Pool.Instantiate(ageGatePopup);
		popupView.AddContentView(contentView.gameObject);
		TitlePopupButton okButton = global::GameManager.Pool.Instantiate(titlePopupButtonPrefab);
		okButton.titleLabel.text = "ok".LocalizedString();
		okButton.button.interactable = false;
		contentView.Present(delegate (bool enable)
		{
			okButton.button.interactable = enable;
		});
		popupView.AddButtonView(okButton.gameObject, delegate
		{
			popupView.Dismiss(animated: true, delegate
			{
				callback(contentView.GetBirthDate());
			});
		});
		popupView.DismissTappingOutside = false;
		popupView.CloseButton.gameObject.SetActive(value: false);
		popupView.PresentFrom(this, animated: true);
	}

	/// <summary>
	/// At app start the OK slot uses the consent button, whose labels are switched by action: false
	/// shows the select-all and play text, true leaves only play. Later visits use a plain OK
	/// button. The content view receives action so it can switch the label as choices change, and
	/// it toggles interactability through the bool callback.
	/// </summary>
	public void PresentGdprConsentPopup(bool startApp, GdprConsentPopupParam consents, UnityAction<GdprConsentPopupParam> callback)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate(autosizedPopupPrefab);
		GdprConsentPopupContentView contentView = global::GameManager.Pool.Instantiate(gdprConsentPopupContentView);
		popupView.AddContentView(contentView.gameObject);
		Button okButton;
		UnityAction<bool> action = null;
		if (startApp)
		{
			ConsentPopupButton popupButton = global::GameManager.Pool.Instantiate(consentPopupButtonPrefab);
			string textSelect = "select_all".LocalizedString() + " " + "verb_and".LocalizedString().ToUpper();
			string textAnd = string.Empty;
			string textPlay = "play".LocalizedString();
			action = delegate(bool setButtonPlay)
			{
				popupButton.Present(setButtonPlay ? string.Empty : textSelect, setButtonPlay ? string.Empty : textAnd, textPlay);
			};
			action(false);
			okButton = popupButton.button;
		}
		else
		{
			TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate(titlePopupButtonPrefab);
			titlePopupButton.titleLabel.text = "ok".LocalizedString();
			okButton = titlePopupButton.button;
		}
		okButton.interactable = true;
		contentView.Present(startApp, consents, delegate(bool enable)
		{
			okButton.interactable = enable;
		}, action);
		popupView.AddButtonView(okButton.gameObject, delegate
		{
			// At app start with nothing chosen, tapping selects every consent, locks the button
			// against repeat taps, waits half a second before dismissing, and then reports all
			// three consents as true. In every other case the content's current consents are
			// reported after the dismiss animation.
			if (startApp && contentView.ShouldSelectAll)
			{
				contentView.PrepareCloseAndSelectAll();
				okButton.interactable = false;
				Utils.DispatchAfter0(this, delegate
				{
					popupView.Dismiss(animated: true, delegate
					{
						callback(new GdprConsentPopupParam(true, true, true));
					});
				}, 0.5f);
			}
			else
			{
				popupView.Dismiss(animated: true, delegate
				{
					callback(contentView.Consents);
				});
			}
		});
		popupView.DismissTappingOutside = false;
		// The close button is hidden only at app start, so a choice must be made there; opened
		// later, the popup can still be closed.
		if (startApp)
		{
			popupView.CloseButton.gameObject.SetActive(value: false);
		}
		popupView.PresentFrom(this, animated: true);
	}

	/// <summary>
	/// No simply dismisses. Yes marks the rate prompt as introduced and saves the player before
	/// running acceptTermsCallback, so the flag is stored even if the callback leaves the scene.
	/// </summary>
	public void PresentRateUsPopup(UnityAction acceptTermsCallback)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		RateusPopupContentView rateusPopupContentView = global::GameManager.Pool.Instantiate(rateUSPopup);
		rateusPopupContentView.Present();
		popupView.AddContentView(rateusPopupContentView.gameObject);
		TitlePopupButton noButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		noButton.titleLabel.text = "no".LocalizedString();
		popupView.AddButtonView(noButton.gameObject, delegate
		{
			popupView.Dismiss();
		});
		TitlePopupButton yesButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		yesButton.titleLabel.text = "yes".LocalizedString();
		popupView.AddButtonView(yesButton.gameObject, delegate
		{
			popupView.Dismiss();
			global::GameManager.Tutorial.SetRateUsIntroduced();
			global::GameManager.PlayerManager.Save();
			acceptTermsCallback();
		});
		global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		popupView.PresentFrom(this, animated: true);
	}

	/// <summary>
	/// Waits for a quiet moment: if a popup is open, the player is in the tutorial, or the island
	/// tab is not selected, it returns null and tries again 0.75 seconds later, repeating until all
	/// three conditions clear. The content is added after the continue button here; the order makes
	/// no difference because nothing reads either back.
	/// </summary>
	public PopupView PresentWinStreakPopup()
	{
		bool islandTabSelected = global::GameManager.MainMenu.TabBarController.SelectedIndex == TabBarController.Menu.Island;
		if (GameManager.PopupManager.IsPopupOpen() || GameManager.Player.IsInTutorial || !islandTabSelected)
		{
			Utils.DispatchAfter0(this, delegate
			{
				GameManager.PopupManager.PresentWinStreakPopup();
			}, 0.75f);
			return null;
		}
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		WinStreakPopupContentView winStreakPopupContentView = global::GameManager.Pool.Instantiate(winStreakPopup);
		TitlePopupButton titlePopupButton = global::GameManager.Pool.Instantiate(titlePopupButtonPrefab);
		titlePopupButton.titleLabel.text = "continue".LocalizedString();
		popupView.AddButtonView(titlePopupButton.gameObject, delegate
		{
			popupView.Dismiss();
		});
		winStreakPopupContentView.Present();
		popupView.AddContentView(winStreakPopupContentView.gameObject);
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}

	/// <summary>
	/// Asks before using a booster the player already owns. The title is the definition's name as
	/// is, while description and footer are localized. Close and No report false, and Yes reports
	/// true.
	/// </summary>
	public PopupView PresentBoosterConfirmUsePopup(BoosterDefinition booster, Action<bool> onClick)
	{
		PopupView popupView = global::GameManager.Pool.Instantiate<PopupView>(autosizedPopupPrefab);
		PurchasePopupContentView purchasePopupContentView = global::GameManager.Pool.Instantiate<PurchasePopupContentView>(this.purchasePopupContentView);
		purchasePopupContentView.title.text = booster.name;
		purchasePopupContentView.description.text = booster.description.LocalizedString();
		purchasePopupContentView.footerLabel.text = "booster_confirm_use".LocalizedString();
		purchasePopupContentView.Present(booster);
		popupView.AddContentView(purchasePopupContentView.gameObject);
		popupView.SetCloseButtonActions(delegate
		{
			global::GameManager.Sound.Play(Sound.Popup_Close, sfx: true);
			onClick(obj: false);
		});
		TitlePopupButton noButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		noButton.titleLabel.text = "no".LocalizedString();
		popupView.AddButtonView(noButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: false);
		});
		TitlePopupButton yesButton = global::GameManager.Pool.Instantiate<TitlePopupButton>(titlePopupButtonPrefab);
		yesButton.titleLabel.text = "yes".LocalizedString();
		popupView.AddButtonView(yesButton.gameObject, delegate
		{
			popupView.Dismiss();
			onClick(obj: true);
		});
		if (global::GameManager.Sound != null)
		{
			global::GameManager.Sound.Play(Sound.Alert_Open, sfx: true);
		}
		popupView.PresentFrom(this, animated: true);
		return popupView;
	}
}
