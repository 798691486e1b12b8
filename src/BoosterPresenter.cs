/*
 * Drives one booster slot in the level UI. PresentBooster stores the booster, its stock and a free
 * flag, and UpdatePresenter redraws the slot from them. A tap calls OnSelect. If the booster is
 * available it is spent at once; otherwise the player is offered a diamond purchase, and a diamond
 * pack first if they are short. Each branch of that flow ends by calling a bool callback, and
 * OnSelect's callbacks all end in Unselect, which redraws the slot, raises eventUnselected and
 * unpauses the board. Select and Unselect therefore bracket each attempt, so the board stays
 * paused while the popups are open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.Model;
using UnityEngine.Events;

//---------------------------------------------------------------------
//---------------------------------------------------------------------
public class BoosterPresenter : MonoBehaviour
{
	//---------------------------------------------------------------------
	// Paramters
	//---------------------------------------------------------------------
	const float stockLabelGrowSizeFactor = 1.3f;

	//---------------------------------------------------------------------
	// UI Elements
	//---------------------------------------------------------------------
	[Header("UI Elements")]
	public GameObject containerGameObject;
	public Image boosterIcon;
	public Text boosterNameLabel;
	public TextMeshProUGUI stockLabel;
	public Button button;

	//---------------------------------------------------------------------
	// Events
	//---------------------------------------------------------------------
	public EventBoosterPresenter eventSelected = new EventBoosterPresenter();
	public EventBoosterPresenter eventUnselected = new EventBoosterPresenter();

	//---------------------------------------------------------------------
	// Private stuff
	//---------------------------------------------------------------------
	private static readonly Color textColor = new Color(0.98f, 0.95f, 0.98f);
	/// <summary>
	/// Holds the same value as textColor, so an empty slot is drawn in the same color as a stocked
	/// one.
	/// </summary>
	private static readonly Color emptyTextColor = new Color(0.98f, 0.95f, 0.98f);
	/// <summary>
	/// Takes precedence in GetTextColor over both availability colors.
	/// </summary>
	private static readonly Color disabledTextColor = new Color(0.58f, 0.55f, 0.58f);

	/// <summary>
	/// Stays null until PresentBooster runs. UpdatePresenter (when a name label is assigned),
	/// UseBooster and the purchase flow all dereference it, so PresentBooster must be called first.
	/// </summary>
	private Game.Model.Booster booster = null;
	private bool selected = false;
	private bool disabled = false;
	/// <summary>
	/// Local count only, changed by AddBooster and SpawnBoosterOnBoard. It is taken from the caller
	/// again only when PresentBooster is called.
	/// </summary>
	private int stock = 0;
	/// <summary>
	/// A free use outranks stock, both in the label and when spending: SpawnBoosterOnBoard clears
	/// this flag before it touches stock.
	/// </summary>
	private bool free = false;

	private bool initDone = false;
	/// <summary>
	/// Captured once by Init, so the grow factor for "+" is always applied to the original scale
	/// and never compounds across redraws.
	/// </summary>
	private Vector3 stockLabelDefaultScale = Vector3.one;

	//---------------------------------------------------------------------
	public Game.Model.Booster Booster
	{
		get { return booster; }
	}

	private void Awake()
	{
		// Init is also called from PresentBooster and UpdatePresenter, so they work even if they
		// run before Awake. The initDone guard makes every later call a no-op.
		Init();
	}

	//---------------------------------------------------------------------
	private void Init()
	{
		if (initDone)
		{
			return;
		}
		if(stockLabel)
		{
			// Read before any UpdatePresenter call has rescaled the label, so this is the authored
			// scale.
			stockLabelDefaultScale = stockLabel.transform.localScale;
		}
		initDone = true;
	}

	//---------------------------------------------------------------------
	// Presentation
	//---------------------------------------------------------------------
	public void PresentBooster(Game.Model.Booster pBooster, int pStock, bool pFree = false, bool animated = false)
	{
		Init();

		booster = pBooster;
		stock = pStock;
		free = pFree;

		// Only the icon is set here; the name and the stock label come from UpdatePresenter.
		boosterIcon.sprite = booster.Definition.Icon;

		// Clearing disabled here makes the redraw below use the normal text color instead of the
		// disabled one.
		this.selected = false;
		this.disabled = false;

		UpdatePresenter();
	}

	//---------------------------------------------------------------------
	public void UpdatePresenter()
	{
		Init();

		if(this.containerGameObject)
		{
			this.containerGameObject.SetActive(true);
		}
		if (boosterNameLabel)
		{
			boosterNameLabel.text = booster.Definition.name.LocalizedString();
		}

		if (stockLabel)
		{
			bool isPlus = false;

			// Label precedence is free, then positive stock, then "+". For example, free with
			// stock 3 shows the free text, and not free with stock 0 shows "+".
			if (free)
			{
				stockLabel.text = "booster_free".LocalizedString();
			}
			else if (stock > 0)
			{
				stockLabel.text = stock.ToString();
			}
			else
			{
				isPlus = true;
				stockLabel.text = "+";
			}

			// Example: with a default scale of (1,1,1), "+" gives (1.3,1.3,1) and a number gives
			// (1,1,1). The z axis is never scaled.
			var scale = isPlus ? stockLabelGrowSizeFactor : 1f;
			stockLabel.transform.localScale = new Vector3(stockLabelDefaultScale.x * scale, stockLabelDefaultScale.y * scale, stockLabelDefaultScale.z);
		
			// Passes the disabled field, so a disabled slot gets the grey color whatever its
			// stock.
			stockLabel.color = GetTextColor(disabled);
		}
	}

	//---------------------------------------------------------------------
	// Methods
	//---------------------------------------------------------------------
	public void OnSelect()
	{
		// Available means stock above zero or a free use. bypassConfirm is false here, so the
		// first use of a booster may show the confirmation popup. Unselect runs whatever the
		// result.
		if (IsAvailable()) 
		{
			Select();
			UseBooster(false, (success) =>
				{
					Unselect();
				});
		} 
		else 
		{
			// The slot is selected even with nothing available, which pauses the board and
			// disables the other slots while the purchase popups are shown.
			Select();

			var popupManager = GameManager.PopupManager;
			// When the store has no product for this booster id, the flow ends at once through
			// onFinalize.
			Game.Model.BoosterProduct boosterProduct = GameManager.Store.Provider.GetBoosterUniqueProduct(booster.BoosterIdentifier);

			// Called in any any terminal case
			UnityAction<bool> onFinalize = delegate(bool success)
			{
				Unselect();
			};

			if ( null != boosterProduct )
			{
                // Continuation used after a diamond pack purchase. It re-checks affordability and
                // shows the purchase popup a second time. Any failure here goes straight to
                // onFinalize, so gems are offered at most once per tap.
                UnityAction<bool> onRetryOnce = null;

                onRetryOnce = delegate(bool success)
                {
                    if (success)
                    {
                        // Re-checked because AskBuyGems reports success when the diamond balance
                        // covers the cost, and the store may still refuse.
                        bool canBuyNow = GameManager.Store.CanBuyBoosterProduct(boosterProduct);

                        if (canBuyNow)
                        {
                            popupManager.PresentBoosterDirectPurchasePopup(boosterProduct, boosterProduct.DiamondCost, true, (validated) =>
                                                                           {
                                                                               if (validated)
                                                                               {
                                                                                   bool purchased = GameManager.Store.BuyBoosterProduct(boosterProduct);
                                                                                   if (purchased)
                                                                                   {
                                                                                       // The local stock rises by one and UseBooster(true)
                                                                                       // then spends it without confirmation, so a slot at
                                                                                       // 0 goes 0 → 1 → 0.
                                                                                       AddBooster(true);

                                                                                       UseBooster(true, (s)=>
                                                                                                  {
                                                                                                      InvokeComplete(onFinalize, s);
                                                                                                  });
                                                                                   }
                                                                                   else
                                                                                   {
                                                                                       InvokeComplete(onFinalize, false);
                                                                                   }
                                                                               }
                                                                               else
                                                                               {
                                                                                   InvokeComplete(onFinalize, false);
                                                                               }
                                                                           });
                        }
                        else
                        {
                            InvokeComplete(onFinalize, false);
                        }
                    }
                    else
                    {
                        InvokeComplete(onFinalize, false);
                    }
                };

				// Prompt first time
				bool canBeBought = GameManager.Store.CanBuyBoosterProduct(boosterProduct);

                // canBeBought is passed to the popup and later decides what a validation does: buy
                // when affordable, otherwise offer gems and retry once. Declining the popup ends
                // with false.
                popupManager.PresentBoosterDirectPurchasePopup(boosterProduct, boosterProduct.DiamondCost, canBeBought, (validated) =>
                                                            {
                                                                if (validated)
                                                                {
                                                                    if (canBeBought)
                                                                    {
                                                                        bool purchased = GameManager.Store.BuyBoosterProduct(boosterProduct);
                                                                        if (purchased)
                                                                        {
                                                                            AddBooster(true);

                                                                            UseBooster(true, (s)=>
                                                                                       {
                                                                                           InvokeComplete(onFinalize, s);
                                                                                       });
                                                                    }
                                                                    else
                                                                    {
                                                                        // A failed purchase while affordable still offers
                                                                        // gems, but ends in onFinalize with no second
                                                                        // purchase attempt.
                                                                        Debug.LogError("Booster Purchase: Purchase FAILED!!!" + booster.ToString());
                                                                        AskBuyGems(boosterProduct, onFinalize);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Not affordable: after the gem offer, onRetryOnce
                                                                    // tries the purchase one more time.
                                                                    AskBuyGems(boosterProduct, onRetryOnce);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                InvokeComplete(onFinalize, false);
                                                            }
                                                        });
            }
			else
			{
				// No product: the slot is unselected immediately and nothing is shown.
				InvokeComplete(onFinalize, false);
			}
		}
	}


	public void Disable()
	{
		// Redraws the label in the disabled color and makes the button non-interactable.
		// BoostersPresenter calls this on the other slots while one is selected.
		ApplyDisabled(true);
	}

	public void Enable()
	{
		ApplyDisabled(false);
	}

	//---------------------------------------------------------------------
	// Helpers
	//---------------------------------------------------------------------
	public bool IsAvailable()
	{
		// A free use counts even with zero stock.
		return stock > 0 || free;
	}

	//---------------------------------------------------------------------
	protected Color GetTextColor(bool disabled = false)
	{
		// The parameter shadows the field of the same name; UpdatePresenter passes the field in.
		if (disabled)
		{
			return disabledTextColor;
		}
		return IsAvailable() ? textColor : emptyTextColor;
	}

	//---------------------------------------------------------------------
	protected void Select()
	{
		ApplySelected(true);
	}

	protected void Unselect()
	{
		ApplySelected(false);
	}

	//---------------------------------------------------------------------
	protected void ApplySelected(bool _selected)
	{
		// Order: store the flag, redraw, raise the event, then pause or unpause the board.
		// Listeners therefore see the new state.
		this.selected = _selected;

		UpdatePresenter();

		if (selected)
		{
			// BoostersPresenter listens to this event to disable every other slot.
			eventSelected.Invoke(this);
		}
		else
		{
			eventUnselected.Invoke(this);
		}

		Board board = GameManager.Board;
		// The board is paused exactly while a slot is selected, and only when a board exists.
		if (board)
		{
			board.SetPaused(this.selected);
		}
	}

	//---------------------------------------------------------------------
	protected void ApplyDisabled(bool _disabled)
	{
		// The button's interactable state always follows this flag after the redraw.
		this.disabled = _disabled;

		UpdatePresenter();

		if (this.button)
		{
			this.button.interactable = !disabled;
		}
	}

	//---------------------------------------------------------------------
	protected void AddBooster(bool updatePresenter)
	{
		// The sound plays on every addition, including the one right before a purchased booster is
		// spent.
		GameManager.Sound.Play(Sound.UI_ChestPurchased);

		// Only the local count changes here; this method does not notify the player manager.
		stock++;

		if (updatePresenter)
		{
			UpdatePresenter();
		}
	}

	//---------------------------------------------------------------------
	protected void UseBooster(bool bypassConfirm, UnityAction<bool> onComplete)
	{
		var popupManager = GameManager.PopupManager;

		// Room on the board is checked first. If there is none, a message popup is shown, the
		// completion gets false and nothing is spent.
		if (GameManager.BoosterManager.CanSpawnBoosterOnBoard(booster.BoosterIdentifier))
		{
			// Skip the confirmation when it is bypassed or the booster was already introduced
			if (bypassConfirm || IsBoosterIntroduced())
			{
				bool success = SpawnBoosterOnBoard();
				InvokeComplete(onComplete, success);
			}
			else
			{
				// SetBoosterIntroduced runs on either answer, so a "no" also counts as the
				// introduction. The booster is spawned only on "yes".
				popupManager.PresentBoosterConfirmUsePopup(booster.Definition, delegate(bool yes)
				                                           {
					SetBoosterIntroduced();
					bool success = (yes) ? SpawnBoosterOnBoard() : false;
					InvokeComplete(onComplete, success);
				});
			}
		}
		else
		{
			string title = "booster_cant_use".LocalizedString();
			string info = "booster_cant_use_no_space".LocalizedString();
			popupManager.PresentMessagePopup(title, info, delegate(bool ok)
			                                 {
				InvokeComplete(onComplete, false);
			});
		}
	}

	//---------------------------------------------------------------------
	protected bool SpawnBoosterOnBoard()
	{
		var boosterManager = GameManager.BoosterManager;
		bool success = false;

		// Spawns at this slot's world position and passes the free flag along. Stock and the free
		// flag change only if the spawn succeeds.
		if (boosterManager.SpawnBoosterOnBoard(this.gameObject.transform.position, booster.BoosterIdentifier, free))
		{
			// Example: free with stock 2 ends with free cleared and stock still 2; not free with
			// stock 2 ends with stock 1.
			if (free)
			{
				free = false;
			}
			else
			{
				// The player manager consumes one booster of this id and the local stock drops to
				// match. The label is not redrawn here; the Unselect at the end of OnSelect does
				// it.
				GameManager.PlayerManager.ConsumeBoosters(new int[] { booster.BoosterIdentifier });
				stock--;
			}
			success = true;
		}
		return success;
	}

	//---------------------------------------------------------------------
	protected void AskBuyGems(BoosterProduct boosterProduct, UnityAction<bool> onComplete)
	{
		if (boosterProduct == null)
		{
			InvokeComplete(onComplete, false);
			return;
		}

		// The diamond pack is looked up by the booster product's diamond cost.
		DiamondPack diamondPack = GameManager.Store.GetDiamondPack(boosterProduct.DiamondCost);

		bool canBuyDiamonds = GameManager.Store.CanBuyDiamondPack(diamondPack);
		// Without a purchasable pack, a store error message is shown and the completion gets
		// false.
		if (diamondPack == null || !canBuyDiamonds)
		{
			StoreNotAvailable(onComplete);
		}
		else
		{
			GameManager.PopupManager.PresentIAPPopup(diamondPack, delegate (bool success)
			                                         {
                if (success)
                {
                    // A successful pack purchase counts only if the balance now covers the cost.
                    // Example: a cost of 50 with a balance of 40 gives false.
                    bool validated = (GameManager.Player.Diamonds >= boosterProduct.DiamondCost);
                    InvokeComplete(onComplete, validated);
                }
                else
                {
                    // A failed pack purchase shows a message first, then completes with false.
                    PurchaseFailed(onComplete);
                }
            }, delegate 
            {
                // The second delegate completes with false without any message.
                InvokeComplete(onComplete, false);
            });
		}
	}

	//---------------------------------------------------------------------
	protected void PurchaseFailed(UnityAction<bool> onOk)
	{
		string title = "purchase_no_success".LocalizedString();
		string info = "purchase_no_success_description".LocalizedString();

		GameManager.PopupManager.PresentMessagePopup(title, info, (success)=>
		                                             {
			InvokeComplete(onOk, false);
		});
	}

	//---------------------------------------------------------------------
	protected void StoreNotAvailable(UnityAction<bool> onOk)
	{
		string title = "purchase_no_success".LocalizedString();
		string info = "store_error".LocalizedString();

		GameManager.PopupManager.PresentMessagePopup(title, info, (success)=>
		                                             {
			InvokeComplete(onOk, false);
		});
	}

	//---------------------------------------------------------------------
	protected void InvokeComplete(UnityAction<bool> onComplete, bool success)
	{
		// A null callback is skipped, so callers may pass none.
		if (onComplete != null)
		{
			onComplete(success);
		}
	}

	//---------------------------------------------------------------------
	protected bool IsBoosterIntroduced()
	{
		// Tracked per booster id by the tutorial, not per slot.
		return GameManager.Tutorial.IsBoosterIntroduced(booster.BoosterIdentifier);
	}

	//---------------------------------------------------------------------
	protected void SetBoosterIntroduced()
	{
		GameManager.Tutorial.SetBoosterIntroduced(booster.BoosterIdentifier);
	}
}
