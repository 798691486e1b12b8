/*
 * Shows a chest's details in two modes. PresentTimeChest shows an owned chest and its unlock
 * status. PresentChestDefinition followed by UpdateChestDefinitionPresentation shows a store chest
 * with its gold and card ranges, including any bonus from an offer. Both modes set
 * chestDefinition, which the info button reads to fill an overlay with the common card count, so
 * one of the Present methods must run before the button is used.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//---------------------------------------------------------------------
//---------------------------------------------------------------------
public class ChestInformationPresenter : MonoBehaviour
{
	//---------------------------------------------------------------------
	// UI Elements
	//---------------------------------------------------------------------

	public TextMeshProUGUI headlineLabel;
	public Image chestImage;

	public TextMeshProUGUI goldHeadlineLabel;
	public TextMeshProUGUI cardHeadlineLabel;
	public TextMeshProUGUI goldAmountLabel;
	public TextMeshProUGUI cardAmountLabel;
	public TextMeshProUGUI goldOriginalAmountLabel;
	public TextMeshProUGUI cardOriginalAmountLabel;

	public TextMeshProUGUI readyToUnlockLabel;
	public TextMeshProUGUI unlockingLabel;
	public TextMeshProUGUI cantUnlockLabel;

	public TextMeshProUGUI storeChestDescription;

	public Button infoButton;
	public GameObject crossedOldRewards;

	/// <summary>
	/// Set only in time-chest mode; UpdateTime reads its status.
	/// </summary>
	private Game.Model.TimeChest currentChest;
	/// <summary>
	/// Read by OnInfoButtonClick and UpdateChestDefinitionPresentation.
	/// </summary>
	Game.Model.ChestDefinition chestDefinition;

	//---------------------------------------------------------------------
	private void Awake()
	{
		goldHeadlineLabel.text = "gold_l".LocalizedString();
		cardHeadlineLabel.text = "cards".LocalizedString();
		infoButton.onClick.AddListener(OnInfoButtonClick);
	}

	//---------------------------------------------------------------------
	private void UpdateTime()
	{
		Game.Model.PlayerManager playerManager = GameManager.PlayerManager;

		// All three status labels are hidden first. Only Locked shows one; Unlocking and
		// ReadyToOpen leave all three hidden.
		readyToUnlockLabel.gameObject.SetActive(false);
		unlockingLabel.gameObject.SetActive(false);
		cantUnlockLabel.gameObject.SetActive(false);
		switch (currentChest.CurrentStatus)
		{
			case Game.Model.TimeChest.Status.Locked:
				cantUnlockLabel.gameObject.SetActive(true);
				break;
			case Game.Model.TimeChest.Status.Unlocking:
				break;
			case Game.Model.TimeChest.Status.ReadyToOpen:
				break;
		}
	}

	void OnInfoButtonClick()
	{
		GameManager.Sound.Play(Sound.UI_ButtonDown);

		Vector3 texPos = infoButton.transform.position;
		// The downward offset scales with the screen aspect ratio.
		texPos.y += -1.5f * ScreenFit.AspectRatio;

		// The overlay is parented under this presenter without keeping its world position, then
		// moved to the point computed below the button.
		WhiteBoxOverlay whiteBox = GameManager.GetContent.GetItem<WhiteBoxOverlay>("WhiteBoxOverlay");
		whiteBox.transform.SetParent(this.transform, false);
		// The format gets the chest definition's common card count as its only argument.
		whiteBox.textLabel.TextComponent.text = string.Format("change_info".LocalizedString(), chestDefinition.numCommonCards);
		whiteBox.transform.position = texPos;
		whiteBox.AnimateIn();
	}

	//---------------------------------------------------------------------
	// Presentation
	//---------------------------------------------------------------------
	public void PresentTimeChest(Game.Model.TimeChest timeChest)
	{
		currentChest = timeChest;

		// The store description is hidden in time-chest mode.
		storeChestDescription.gameObject.SetActive(false);
		chestDefinition = currentChest.Definition;

		UpdateTime();
	}

	private void SetRangeTextInLabel(TextMeshProUGUI label, Game.Container.IntRange range)
	{
		// Example: (5,5) shows "x5" and (3,7) shows "3 - 7".
		if (range.from == range.to)
		{
			label.text = string.Format("x{0}", range.to);
		}
		else
		{
			label.text = string.Format("{0} - {1}", range.from, range.to);
		}
	}

	public void UpdateChestDefinitionPresentation(Game.Model.ChestProduct product)
	{
		var gold = chestDefinition.gold;
		var cardRange = chestDefinition.commonCards;

		// A bonus applies only when both ends of the gold bonus, or both ends of the card bonus,
		// are nonzero; both ranges then get their bonus added. Example: gold 10-20 with a bonus of
		// 5-5 becomes 15-25, while a card bonus of 0-0 leaves cards unchanged but still
		// highlighted.
		if ((product.BonusGold.from != 0 && product.BonusGold.to != 0) || 
			(product.BonusCommonCards.from != 0 && product.BonusCommonCards.to != 0))
		{
			gold = new Game.Container.IntRange(gold.from+product.BonusGold.from, gold.to+product.BonusGold.to);
			cardRange = new Game.Container.IntRange(cardRange.from+product.BonusCommonCards.from, cardRange.to+product.BonusCommonCards.to);

			goldAmountLabel.color = Game.Style.Colors.AmountSpecialOffer;
			cardAmountLabel.color = Game.Style.Colors.AmountSpecialOffer;

			goldOriginalAmountLabel.gameObject.SetActive(true);
			cardOriginalAmountLabel.gameObject.SetActive(true);
			crossedOldRewards.SetActive(true);
			// The originals come from the unmodified definition, so the crossed-out figures show
			// the amounts without the bonus.
			SetRangeTextInLabel(goldOriginalAmountLabel, chestDefinition.gold);
			SetRangeTextInLabel(cardOriginalAmountLabel, chestDefinition.commonCards);
		}
		else
		{
			goldAmountLabel.color = Color.white;
			cardAmountLabel.color = Color.white;

			goldOriginalAmountLabel.gameObject.SetActive(false);
			cardOriginalAmountLabel.gameObject.SetActive(false);
			crossedOldRewards.SetActive(false);
		}

		SetRangeTextInLabel(goldAmountLabel, gold);
		SetRangeTextInLabel(cardAmountLabel, cardRange);

		// The status labels are hidden in store mode.
		readyToUnlockLabel.gameObject.SetActive(false);
		unlockingLabel.gameObject.SetActive(false);
		cantUnlockLabel.gameObject.SetActive(false);
	}

	//---------------------------------------------------------------------
	public void PresentChestDefinition(Game.Model.ChestProduct product)
	{
		// The field keeps product.Definition itself, while the headline and icon come from the
		// definition built by MakeChestDefinition. Amounts and the info text therefore use the
		// product's definition. This must run before UpdateChestDefinitionPresentation.
		chestDefinition = product.Definition;
		Game.Model.ChestDefinition sChestDef = GameManager.PlayerManager.MakeChestDefinition(product.Definition);
		headlineLabel.text = (sChestDef.name).LocalizedString();
		chestImage.sprite = sChestDef.Icon;

		// The jump-in animation plays only if that component is attached to the chest image.
		var jumpIn = chestImage.GetComponent<TweenUIJumpIn>();
		if (jumpIn)
		{
			jumpIn.Animate();
		}
	}
}
