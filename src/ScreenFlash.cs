/*
 * Wraps a full-screen sprite so that setting the tint or the on/off flag also updates the quad at
 * once.
 */
using UnityEngine;

public class ScreenFlash:MonoBehaviour
{
    public Material screenFlash;

    public SpriteRenderer fullQuad;
    Color _blitColor;
    bool _effectEnabled;


    public Color blitColor
    {
        get { return _blitColor; }
        set
        {
            _blitColor = value;
            fullQuad.color             =  value;
        }
    }

    public bool effectEnabled
    {
        get { return _effectEnabled; }
        set
        {
            _effectEnabled = value;
            fullQuad.enabled   = value;
        }
    }


    /// <summary>
    /// Goes through the setters, so the quad starts hidden and white.
    /// </summary>
    void Awake()
    {
        effectEnabled = false;
        blitColor = Color.white;
    }
}
