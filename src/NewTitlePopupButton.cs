/*
 * Shows a button as disabled through sprite swaps alone: Awake stores the original sprite and
 * sprite state, and Enabled either restores them or puts the disabled sprite on the image and the
 * pressed state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NewTitlePopupButton : MonoBehaviour
{
    public Button _button;
    public TextMeshProUGUI _titleLabel;

    Sprite m_DefaultSprite;
    SpriteState m_SpriteState;
    bool m_Enabled = true;

    void Awake()
    {
        // Setting Enabled to true before this runs would restore a null sprite.
        m_DefaultSprite = _button.image.sprite;
        m_SpriteState = _button.spriteState;
    }

    public bool Enabled
    {
        get { return m_Enabled; }
        set
        {
            m_Enabled = value;
            if (value)
            {
                _button.image.sprite = m_DefaultSprite;
                _button.spriteState = m_SpriteState;
            }
            else
            {
                _button.image.sprite = _button.spriteState.disabledSprite;
                var state = _button.spriteState;
                state.pressedSprite = state.disabledSprite;
                _button.spriteState = state;
            }
        }
    }
}
