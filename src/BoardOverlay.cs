/*
 * Fades one of two overlay sprites over the board in and out with DOTween. Dim picks the plain or
 * gradient sprite, hides the other and fades the chosen one up over 0.3 s. Brighten fades that
 * same sprite to zero and then disables it, so Dim must run before Brighten. Any running fade is
 * completed before a new one starts.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(SpriteRenderer))]
public class BoardOverlay : MonoBehaviour
{
    public SpriteRenderer _OverlaySR;
    public SpriteRenderer _GradientOverlaySR;

    private SpriteRenderer m_CurrentSR;

    private Tween m_FadingTween;
    private float m_FadeMax;

    private void Awake()
    {
        // Both sprites share one layer and order, and start hidden until Dim.
        _OverlaySR.sortingOrder = 112;
        _OverlaySR.sortingLayerName = "Stones";
        _GradientOverlaySR.sortingOrder = 112;
        _GradientOverlaySR.sortingLayerName = "Stones";
        _OverlaySR.enabled = false;
        _GradientOverlaySR.enabled = false;
    }

    public void Dim(bool gradient = false)
    {
        if (m_FadingTween != null && m_FadingTween.IsPlaying())
        {
            // Kill(true) completes the tween, so an interrupted Brighten still runs its OnComplete
            // and disables the sprite; that is why the sprite is enabled again after SetGradient.
            m_FadingTween.Kill(true);
        }

        SetGradient(gradient);
        m_CurrentSR.enabled = true;
        m_FadingTween = m_CurrentSR.DOFade(m_FadeMax, 0.3f);
    }

    public void Brighten()
    {
        if (m_FadingTween != null && m_FadingTween.IsPlaying())
        {
            m_FadingTween.Kill(true);
        }

        // The sprite is disabled only once the fade ends; if the fade is interrupted, Kill(true)
        // still leaves it at alpha 0 and disabled.
        m_FadingTween = m_CurrentSR.DOFade(0f, 0.3f).OnComplete(() => { m_CurrentSR.enabled = false; });
    }

    private void SetGradient(bool gradient)
    {
        if (m_FadingTween != null && m_FadingTween.IsPlaying())
        {
            m_FadingTween.Kill(true);
        }

        if (gradient)
        {
            m_CurrentSR = _GradientOverlaySR;
            // The unused sprite is cleared and disabled so that switching modes does not leave
            // both visible.
            _OverlaySR.color = Color.clear;
            _OverlaySR.enabled = false;
            // The gradient overlay fades up to alpha 0.75, the plain one to 0.45.
            m_FadeMax = 0.75f;
        }
        else
        {
            m_CurrentSR = _OverlaySR;
            _GradientOverlaySR.enabled = false;
            _GradientOverlaySR.color = Color.clear;
            m_FadeMax = 0.45f;
        }
    }
}
