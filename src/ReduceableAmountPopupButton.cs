/*
 * Drives a purchase button that shows either one amount with its icon, or an old and a new amount
 * with a separate icon. IsPriceReduced chooses which set of labels and icons is active,
 * CanBeBought colours the amount labels, and Enabled swaps sprites using the state Awake saved.
 * The three properties work independently, so callers set each one. None of them writes label
 * text.
 */
using Game;
using Game.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ReduceableAmountPopupButton : MonoBehaviour
{
	public Button button;

    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI amountLabel;
    public TextMeshProUGUI oldAmountLabel;
    public TextMeshProUGUI newAmountLabel;
    public Image amountIconImage;
    public Image reducedAmountIconImage;
    
    private bool _enabled = true;
    private bool _canBeBought;
    
    private bool _isPriceReduced;

    private Sprite defaultSprite;
    private SpriteState spriteState;

    // Properties.

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            _enabled = value;

            if (_enabled)
            {
                button.image.sprite = defaultSprite;
                button.spriteState = spriteState;
            }
            else
            {
                button.image.sprite = button.spriteState.disabledSprite;
                SpriteState newSpriteState = button.spriteState;
                newSpriteState.pressedSprite = newSpriteState.disabledSprite;
                button.spriteState = newSpriteState;
            }
        }
    }
    
    
    public bool CanBeBought
    {
        get { return _canBeBought;}
        set
        {
            _canBeBought = value;
            
            if (_canBeBought)
            {
                amountLabel.color = Color.white;
                // When the price can be paid, the reduced price uses the special-offer colour and
                // the plain amount stays white. When it can't, both turn red. oldAmountLabel keeps
                // its current colour in either case.
                newAmountLabel.color = Colors.AmountSpecialOffer;
            }
            else
            {
                amountLabel.color = Colors.AmountRed;
                newAmountLabel.color = Colors.AmountRed;
            }
        }
    }

    public bool IsPriceReduced
    {
         get { return _isPriceReduced; }
         set
         {
             _isPriceReduced = value;

             // Exactly one presentation is active afterwards. A reduced price shows the old and
             // new labels with reducedAmountIconImage, otherwise amountLabel with amountIconImage.
             // Example: setting true and then false leaves only amountLabel and amountIconImage
             // visible.
             if (value)
             {
                 amountLabel.gameObject.SetActive(false);
                 oldAmountLabel.gameObject.SetActive(true);
                 newAmountLabel.gameObject.SetActive(true);
                 
                 amountIconImage.gameObject.SetActive(false);
                 reducedAmountIconImage.gameObject.SetActive(true);
             }
             else
             {
                 oldAmountLabel.gameObject.SetActive(false);
                 newAmountLabel.gameObject.SetActive(false);
                 amountLabel.gameObject.SetActive(true);
                 
                 reducedAmountIconImage.gameObject.SetActive(false);
                 amountIconImage.gameObject.SetActive(true);
             }
         }
    }

    // Methods.
	
    void Awake()
    {
        defaultSprite = button.image.sprite;
        spriteState = button.spriteState;
    }
}
