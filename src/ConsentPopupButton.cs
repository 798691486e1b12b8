/*
 * Shows up to three lines of text on a button and can give it a disabled look. Present sends each
 * string through SetText, which hides a label whose text is null or empty and shows it otherwise.
 * A call with only a middle line therefore hides the top and bottom labels. Enabled restores the
 * sprite and sprite state that Awake captured.
 */
using Game;
using Game.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ConsentPopupButton : MonoBehaviour
{
	public Button button;
	
	[SerializeField] protected Text topLabel;
	[SerializeField] protected Text middleLabel;
	[SerializeField] protected Text bottomLabel;
    
    private bool _enabled = true;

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

    // Methods.
	
    void Awake()
    {
        defaultSprite = button.image.sprite;
        spriteState = button.spriteState;
    }

    public void Present(string textTop, string textMiddle, string textBottom)
    {
	    SetText(topLabel, textTop);
	    SetText(middleLabel, textMiddle);
	    SetText(bottomLabel, textBottom);
    }

    protected void SetText(Text t, string value)
    {
	    // Unity's object test is also false for a label left unassigned in the inspector, so a
	    // missing label is skipped without error.
	    if (!t)
	    {
		    return;
	    }
	    
	    if (string.IsNullOrEmpty(value))
	    {
		    t.gameObject.SetActive(false);
	    }
	    else
	    {
		    t.gameObject.SetActive(true);
		    t.text = value;
	    }
    }
}
