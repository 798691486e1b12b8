/*
 * Gives a single-label button a disabled look by swapping in the disabled sprite. When re-enabled,
 * it restores the sprite and sprite state that Awake captured.
 */
using Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitlePopupButton : MonoBehaviour
{
	public Button button;

    public Text titleLabel;
    
    private bool _enabled = true;

    // Awake.

    void Awake()
    {
        defaultSprite = button.image.sprite;
        spriteState = button.spriteState;
    }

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
                // The pressed sprite is also pointed at the disabled one, on a copy of the struct
                // that is then assigned back, so pressing a disabled button shows no change.
                button.image.sprite = button.spriteState.disabledSprite;
                SpriteState newSpriteState = button.spriteState;
                newSpriteState.pressedSprite = newSpriteState.disabledSprite;
                button.spriteState = newSpriteState;
            }
        }
    }

    private Sprite defaultSprite;
    private SpriteState spriteState;
}
