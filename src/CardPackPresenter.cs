///
/// CardPackPresenter.cs
/// 
/// Presents a single cardpack with buy button to action the purchase.
///

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Game.Model;

/// <summary>
/// Shows one card pack, either as a hero's card progress or as a currency amount, with its cost or
/// its purchased state. UpdateCardPack reads the pack stored by Present, so Present must run first.
/// </summary>
public class CardPackPresenter : MonoBehaviour {

    [Header("Asset References")]
    public Sprite           _GemSprite;
    public Sprite           _GoldSprite;

    [Header("UI References")]
    public Button           _Button;
    public Image            _BackgroundImage;
    public Image            _BarImage;

    [Header("Hero References")]
    public CanvasGroup      _HeroContainerCG;
    public Image            _HeroIcon;
    public Image            _UpgradeArrowIcon;
    public ProgressBar      _ProgressBar;

    [Space(20)]
    public CanvasGroup      _CurrencyContainerCG;
    public TextMeshProUGUI  _CardAmountLabel;
    public LocalTextMeshUGUI _NameLabel;

    public CanvasGroup      _PurchaseCG;
    public TextMeshProUGUI  _CardCountLabel;
    public Image            _CostIcon;
    public LocalTextMeshUGUI _CostLabel;
    
    public CanvasGroup      _AlreadyPurchasedCG;
    public LocalTextMeshUGUI _PurchasedLabel;

    //-------------------------------------------------------------------------

    private CardPack        m_CardPack;
    /// <summary>
    /// Pale green tint for the background and bar of free packs.
    /// </summary>
    private static Color    NewCardColor = new Color(155f/255f, 1.0f, 173f/255f);

    //-------------------------------------------------------------------------

    public Game.Model.Hero      Hero { get; set; }
    public CardPack  CardPack { get { return m_CardPack; } }
	
	//-------------------------------------------------------------------------

    public void Present(CardPack cardPack)
    {
        m_CardPack = cardPack;

        // A CardID above zero names a hero. The pack hides itself if the player doesn't own that
        // hero, or if the hero has no next level. In the second case the containers below are
        // still set up.
        if (cardPack.CardID > 0)
        {
            Hero = GameManager.Player.OwnedHeroWithIdentifier(cardPack.CardID);
            if (Hero == null)
            {
                gameObject.SetActive(false);
                return;
            }

            _HeroIcon.sprite = Hero.GetAvatar();

            if (Hero.HasNextLevel)
            {
                UpdateProgressBar();
            }
            else
            {
                gameObject.SetActive(false);
            }

            _HeroContainerCG.SetVisible(true);
            _CurrencyContainerCG.SetVisible(false);
            _ProgressBar.gameObject.SetActive(true);
        }
        else if (cardPack.CardID == -1) // Currency pack
        {
            // A CardID of -1 marks a currency pack. Clearing Hero makes UpdateProgressBar return
            // early.
            Hero = null;
            _HeroContainerCG.SetVisible(false);
            _CurrencyContainerCG.SetVisible(true);
            _ProgressBar.gameObject.SetActive(false);
        }
        else
        {
            // Any other id hides the pack, but the rest of the method still fills in its labels.
            gameObject.SetActive(false);
        }

		// The store's record for this pack decides which of the two groups is shown. The purchased
		// group and the purchase group are never visible together.
		var didBuy = GameManager.Store.DidBuyCardPack(cardPack);
        _AlreadyPurchasedCG.SetVisible(didBuy);
        _PurchaseCG.SetVisible(!didBuy);

        // A cost of zero makes the pack free: green tint, no cost icon, and the keys "free" and
        // "claimed_l". Otherwise the cost key is cleared and the raw cost text is written straight
        // to the text component.
        if (cardPack.Cost == 0)
        {
            _BackgroundImage.color = NewCardColor;
            _BarImage.color = NewCardColor;
            _CostIcon.gameObject.SetActive(false);
            _CostLabel.Key = "free";
            _PurchasedLabel.Key = "claimed_l";
        }
        else
        {
            _BackgroundImage.color = Color.white;
            _BarImage.color = Color.white;
            _CostIcon.gameObject.SetActive(true);
            _CostIcon.sprite = cardPack.CostImage;
            _CostLabel.Key = string.Empty;
            _CostLabel.TextComponent.text = cardPack.CostText;
            _PurchasedLabel.Key = "purchased";
        }

        _NameLabel.Key = cardPack.ProductName;
        // Gold packs show a range, so Amount 50 gives "x1-50". Other currencies show the exact
        // count, "x50".
        _CardAmountLabel.text = cardPack.Currency == StoreCurrency.Gold ? string.Format("x1-{0}", cardPack.Amount) : string.Format("x{0}",cardPack.Amount);
    }

    /// <summary>
    /// Refreshes the purchase state and the cost text for the pack from the last Present call.
    /// </summary>
    public void UpdateCardPack()
    {
		var didBuy = GameManager.Store.DidBuyCardPack(m_CardPack);
        _AlreadyPurchasedCG.SetVisible(didBuy);
        _PurchaseCG.SetVisible(!didBuy);
        _CostLabel.TextComponent.text = m_CardPack.CostText;
    }
    
    /// <summary>
    /// The display switches to the purchased state at once while a 0.3-second scale punch plays.
    /// </summary>
    public void PlayPurchaseAnimation()
    {
        GameManager.Sound.Play(Sound.UI_ChestPurchased, true);
        
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 10, 1f));
        _AlreadyPurchasedCG.SetVisible(true);
        _PurchaseCG.SetVisible(false);
    }

    /// <summary>
    /// Example: 7 collected of 10 required shows "7/10" with fill 0.7 and no arrow. The float cast
    /// stops integer division from giving 0. With 10 of 10 the arrow shows.
    /// </summary>
    public void UpdateProgressBar()
    {
        if (Hero == null)
            return;

        _HeroIcon.sprite = Hero.GetAvatar();

        if (Hero.HasNextLevel)
        {
            _CardCountLabel.text = string.Format("{0}/{1}", Hero.CollectedCards.ToString(), Hero.RequiredCardsForNextLevel.ToString());
            _ProgressBar.Progress = (float)Hero.CollectedCards / Hero.RequiredCardsForNextLevel;
            _UpgradeArrowIcon.enabled = Hero.CollectedCards >= Hero.RequiredCardsForNextLevel;
        }
        else
        {
            // A hero at its last level hides the pack.
            gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Pops the pack in from zero scale after the given delay.
	/// </summary>
	public void AnimateCardIntroduction(float delay)
	{
        gameObject.SetActive(true);

        // Scale is zeroed before the tween so the pack stays invisible during the delay.
        transform.localScale = Vector3.zero;

        // X grows with overshoot over 0.25 s while Y grows plainly over 0.2 s, which gives a
        // slight stretch as the pack pops in.
        var sequence = DOTween.Sequence()
            .AppendInterval(delay)
            .Append(transform.DOScaleX(1f, 0.25f).SetEase(Ease.OutBack))
            .Join(transform.DOScaleY(1f, 0.2f))
            ;
    }


}
