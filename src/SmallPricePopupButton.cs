/*
 * Drives a purchase button's price display. IsPriceReduced switches between a single normal price
 * with the standard currency icon and an old and new price pair with the special icon. CanBeBought
 * colors the price labels red when buying is not allowed. The two setters write separate things,
 * so they can be called in either order.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class SmallPricePopupButton : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI normalPriceLabel;
    public TextMeshProUGUI oldPriceLabel;
    public TextMeshProUGUI newPriceLabel;
    public TextMeshProUGUI smallTitleLabel;
    public Image currencyIcon;
    public Image currencyIconSpecial;

    bool _canBeBought;
    bool _isPriceReduced;

    public bool CanBeBought
    {
        get { return _canBeBought; }
        set
        {
            _canBeBought = value;
            if (value)
            {
                normalPriceLabel.color = Color.white;
                // The new price keeps the special-offer color so it stays distinct from the white
                // normal price.
                newPriceLabel.color = Game.Style.Colors.AmountSpecialOffer;
            }
            else
            {
                // Both labels turn red whatever IsPriceReduced is, while oldPriceLabel keeps its
                // color in every case.
                normalPriceLabel.color = Game.Style.Colors.AmountRed;
                newPriceLabel.color = Game.Style.Colors.AmountRed;
            }
        }
    }

    public bool IsPriceReduced
    {
        get { return _isPriceReduced;}
        set
        {        
            _isPriceReduced = value;
            if (value)
            {
                normalPriceLabel.gameObject.SetActive(false);

                oldPriceLabel.gameObject.SetActive(true);
                newPriceLabel.gameObject.SetActive(true);

                currencyIcon.gameObject.SetActive(false);
                currencyIconSpecial.gameObject.SetActive(true);
            }
            else
            {
                oldPriceLabel.gameObject.SetActive(false);
                newPriceLabel.gameObject.SetActive(false);

                normalPriceLabel.gameObject.SetActive(true);

                currencyIconSpecial.gameObject.SetActive(false);
                currencyIcon.gameObject.SetActive(true);

            }
        }    
    }
}
