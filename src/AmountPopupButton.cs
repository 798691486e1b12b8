/*
 * Swaps a purchase button between its normal and disabled look, and tints its amount label by
 * whether the price can be paid. Awake snapshots the button's starting sprite and sprite state,
 * and the Enabled setter restores them later, so Awake must run before Enabled is set to true.
 */
using Game;
using Game.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AmountPopupButton : MonoBehaviour
{
	public Button button;

    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI amountLabel;
    public Image amountIconImage;
    
    private bool _enabled = true;
    private bool _canBeBought;
     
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
                // SpriteState is a struct, so a copy is edited and then assigned back. Pointing
                // the pressed sprite at the disabled one means a press shows no highlight. Only
                // visuals change here, not the Button's interactable flag.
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
            }
            else
            {
                amountLabel.color = Colors.AmountRed;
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
