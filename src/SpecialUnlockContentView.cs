/*
 * Plays an unlock reveal for a hero, then waits for a tap to close. Present stores the dismiss
 * callback, hides the parts by scaling them to zero and starts DOTween sequences that grow them in
 * turn with sounds. The last step enables touch, and Update polls for a touch-up to call the
 * callback.
 */
using DG.Tweening;
using UnityEngine;
using Game.Model;

public class SpecialUnlockContentView : MonoBehaviour
{
    public HeroPresenter _HeroPresenter;
    public RectTransform _UnlockedLabel;
    public RectTransform _SpecialLabelsGroup;
    public RectTransform _StoneGroup;
    public RectTransform _HeroBadge;
    public RectTransform _HeroStone;
    public RectTransform _StoneDescriptionLabel;
    public RectTransform _TapToContinueLabel;
    public ParticleSystem _StoneParticles;

    /// <summary>
    /// Callback given to Present, called once when the player taps after the reveal.
    /// </summary>
    private System.Action m_Dismiss;
    /// <summary>
    /// Becomes true only when the reveal sequence completes, so taps during the animation are
    /// ignored.
    /// </summary>
    private bool m_TouchEnabled;


    // -------------------------------------------------------------------------
    // MARK: - Presentation
    // -------------------------------------------------------------------------

    public void Present(Game.Model.Hero hero, System.Action dismiss)
    {
        m_Dismiss = dismiss;

        _HeroPresenter.PresentHero(hero);

        // Zero scale is the start state, so each later DOScale grows its part from nothing.
        _SpecialLabelsGroup.transform.localScale = Vector3.zero;
        _StoneGroup.transform.localScale = Vector3.zero;
        _StoneDescriptionLabel.localScale = Vector3.zero;
        _HeroStone.localScale = Vector3.zero;
        _TapToContinueLabel.localScale = Vector3.zero;
        // The label rises from y 150 to 193 over 0.5s, and its scale finishes in the first 0.25s.
        _UnlockedLabel.anchoredPosition = new Vector2(0f, 150f);
        _UnlockedLabel.localScale = Vector3.zero;

        DOTween.Sequence().Append(_UnlockedLabel.DOAnchorPosY(193f, 0.5f)).Join(_UnlockedLabel.DOScale(1f, 0.25f));

        GameManager.Sound.Play(Sound.UI_SpinWheel_Win_Double);

        // Steps run in order: 0.2s wait, stone group 0.2s, hero stone 0.4s, labels 0.2s + 0.2s, 1s
        // pause, tap label 0.2s. Touch is enabled after about 2.4s.
        DOTween.Sequence()
            .AppendInterval(0.2f).AppendCallback(() => GameManager.Sound.Play(Sound.UI_ButtonDown))
            .AppendCallback(() => GameManager.Sound.Play(Sound.Counter_Tick))
            .Append(_StoneGroup.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack))
            .AppendCallback(() => { _StoneParticles.Play(); GameManager.Sound.Play(Sound.Game_Combo_Legendary); })
            .Append(_HeroStone.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack))
            .AppendCallback(() => GameManager.Sound.Play(Sound.Counter_Tick))
            .Append(_SpecialLabelsGroup.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack))
            .Append(_StoneDescriptionLabel.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack))
            .AppendInterval(1f)
            .Append(_TapToContinueLabel.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack))
            .AppendCallback(() => m_TouchEnabled = true);
    }


    void Update()
    {
        if (!m_TouchEnabled)
        {
            return;
        }

        if (Utils.GetTouchUp())
        {
            m_Dismiss();
            // Cleared after the call so later taps do not dismiss again.
            m_TouchEnabled = false;
        }
    }
}
