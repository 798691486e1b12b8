/*
 * Runs a sliding booster panel. When boosters are enabled for the last game level, Awake records
 * the panel's resting position, computes its open position, wires the button to ToggleMenu and may
 * show a one-time tutorial tip; otherwise the whole object is deactivated. ShowBoosters and
 * HideBoosters each kill running tweens, slide the panel between the two stored positions while
 * flashing the button, and set boostersMenuVisible, which Update reads to close the panel on an
 * outside touch. While a booster is available, the button loops a wobble that opening stops and
 * closing restarts.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Booster panel that slides by its own size plus a margin in scrollDirection, hides on any touch
/// outside it and its button, and pulses the button while a booster is available.
/// </summary>
public class BoostersMenu : MonoBehaviour
{

    #region Member Variables

    [SerializeField]
    protected GameObject scroll;
    [SerializeField]
    protected float scrollMargin;
    [SerializeField]
    protected Button button;
    [SerializeField]
    protected BoostersPresenter boostersPresenter;

    [SerializeField]
    protected BostersMenuScrollDirection scrollDirection = BostersMenuScrollDirection.Right;

    /// <summary>
    /// Open and closed local positions of the panel, set once in Init and used only as tween
    /// targets by ShowBoosters and HideBoosters.
    /// </summary>
    protected Vector2 scrollPosEnd;
    protected Vector2 scrollPosInit;

    /// <summary>
    /// Chooses ToggleMenu's branch and gates the outside-touch check; it changes when a slide
    /// starts, not when it ends.
    /// </summary>
    protected bool boostersMenuVisible;

    protected Sequence animationMenu;
    protected Sequence animationAvailable;

    #endregion

    #region Lifecycle Methods

    private void Awake()
    {
        bool enabled = GameManager.BoosterManager.IsBoosterEnabledForLastGameLevel();
        Init(enabled);
        if (enabled) IntroduceBoostersMenu();
    }

    private void Update()
    {
        if (boostersMenuVisible && TouchOutsideMenu())
        {
            HideBoosters();
        }
    }   

    #endregion

    #region Public Methods

    public void ToggleMenu()
    {
        if (!boostersMenuVisible)
        {    
            ShowBoosters();
        }
        else
        {
            HideBoosters();
        }        
    }

    public void ShowBoosters()
    {        
        // Nothing opens while the board is paused; unlike HideBoosters there is no force option.
        if (!scroll || !button || BoardIsPaused())
        {
            return;
        }
        // Stops the pulse and any half-done slide and resets the button's scale and rotation, so
        // the slide starts from a known state.
        KillAnimations();

        Ease ease = Ease.InOutCubic;
        // The button fades out in 0.02 s alongside the 0.3 s slide, then fades back in over 0.4 s
        // once the slide has finished.
        animationMenu = DOTween.Sequence().Append(scroll.transform.DOLocalMove(scrollPosEnd, 0.3f, false)).SetEase(ease).
            Join(button.image.DOFade(0, 0.02f)).SetEase(Ease.OutCubic).Append(button.image.DOFade(1, 0.4f)).SetEase(ease).Play();

        GameManager.Sound.Play(Sound.Popup_Open,true);
        boostersMenuVisible = true;
    }

    public void HideBoosters(bool force = false)
    {        
        if (!scroll)
        {
            return;
        }

        // force lets a booster spawn close the panel even while the board is paused.
        if (!force && BoardIsPaused())
        {
            return;
        }
        KillAnimations();
        
        Ease ease = Ease.InOutCubic;
        // Same shape as the opening sequence with a 0.2 s slide; the trailing callback restarts
        // the availability pulse that KillAnimations stopped.
        animationMenu = DOTween.Sequence().Append(scroll.transform.DOLocalMove(scrollPosInit, 0.2f, false)).SetEase(ease).
            Join(button.image.DOFade(0, 0.02f)).SetEase(Ease.OutCubic).Append(button.image.DOFade(1, 0.4f)).SetEase(ease).AppendCallback(PlayAnimationAvailable).Play();


        GameManager.Sound.Play(Sound.Popup_Close,true);
        boostersMenuVisible = false;
    }
      
    #endregion

    #region Protected Methods    

    /// <summary>
    /// scrollPosInit must be read before anything moves the panel, and InitScrollPosEnd adds its
    /// offset to the same current position. With enabled false nothing is wired and the object is
    /// switched off, so Update never runs.
    /// </summary>
    protected void Init(bool enabled)
    {
        if (enabled)
        {
            if (scroll)
            {
                scrollPosInit = scroll.transform.localPosition;
            }

            if (button)
            {
                button.onClick.AddListener(ToggleMenu);
            }

            if (boostersPresenter)
            {
                boostersPresenter.PresentBoosters();
            }

            InitScrollPosEnd();

            GameManager.BoosterManager.eventBoosterSpawnedOnBoard.AddListener(OnBoosterSpawnedOnBoard);

            PlayAnimationAvailable();

        } else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The offset is the panel's rect size plus scrollMargin along one axis; e.g. a 400x120 rect,
    /// margin 20, direction Right and resting position (-400, 0) give an end position of (20, 0).
    /// Without a RectTransform the size is zero, so only the margin moves it.
    /// </summary>
    protected void InitScrollPosEnd()
    {
        scrollPosEnd = Vector2.zero;

        if (!scroll)
        {
            return;
        }       

        RectTransform rectTransform = scroll.gameObject.transform as RectTransform;
        Vector2 size = rectTransform ? rectTransform.rect.size : Vector2.zero;
        Vector2 offset = Vector2.zero;

        switch (scrollDirection)
        {
            case BostersMenuScrollDirection.Down:
                offset.y = -size.y - scrollMargin;
                break;
            case BostersMenuScrollDirection.Up:
                offset.y = size.y + scrollMargin;
                break;
            case BostersMenuScrollDirection.Right:
                offset.x = size.x + scrollMargin;
                break;
            case BostersMenuScrollDirection.Left:
                offset.x = -size.x - scrollMargin;
                break;
            default:
                break;
        }
        scrollPosEnd = (Vector2)scroll.transform.localPosition + offset;
    }

    /// <summary>
    /// Only a touch-down frame counts. The touch goes from screen to world through Camera.main,
    /// then into the panel's local space, the same space its rect is expressed in.
    /// </summary>
    protected bool TouchOutsideMenu()
    {      
        if (!scroll || !Utils.GetTouchDown())
        {
            return false;
        }

        // convert touch position from screen to scroll's space
        Vector2 touchPos = Utils.GetTouchPosition();
        Vector2 touchPosWorldPos = Camera.main.ScreenToWorldPoint(touchPos);
        Vector2 touchPosScroll = scroll.transform.InverseTransformPoint(touchPosWorldPos);

        // A touch on the button is left to its click, which toggles the menu; hiding here would let
        // that click open the menu again.
        RectTransform buttonRect = button ? button.transform as RectTransform : null;
        if (buttonRect && buttonRect.rect.Contains(buttonRect.InverseTransformPoint(touchPosWorldPos)))
        {
            return false;
        }

        // calculate touch outside scroll      
        RectTransform rectTransform = scroll.gameObject.transform as RectTransform;
        if (!rectTransform)
        {
            return false;
        }       

        return !rectTransform.rect.Contains(touchPosScroll);
    }

    protected bool BoardIsPaused()
    {
        Board board = GameManager.Board;
        return board ? board.IsPaused() : false;
    }

    protected void OnBoosterSpawnedOnBoard(int boosterId)
    {
        HideBoosters(true);
    }

    protected void KillAnimations()
    {
        KillAnimation(animationAvailable);
        KillAnimation(animationMenu);

        ResetButtonTransform();
    }

    // static

    protected static void KillAnimation(Sequence anim)
    {
        if (anim != null && anim.IsPlaying())
        {
            anim.Kill();
        }
    }
    #endregion

    #region Private Methods   

    protected void PlayAnimationAvailable()
    {
        if (!button || !boostersPresenter || !boostersPresenter.HasAvailableBooster())
        {
            return;
        }

        KillAnimation(animationAvailable);
        ResetButtonTransform();

        // One cycle is a 1.5 s punch rotation of 15 degrees about z, joined with a 0.1 s scale-up
        // to 1.2 easing back to 1.0 over 1.4 s, then 8 s of rest, 9.5 s in all; SetLoops(-1)
        // repeats it until it is killed.
        animationAvailable = DOTween.Sequence().Append(button.transform.DOPunchRotation(Vector3.forward * 15.0f, 1.5f, 10, 1f))
            .Join(DOTween.Sequence().Append(button.transform.DOScale(1.2f, 0.1f).SetEase(Ease.OutCubic))
                .Append(button.transform.DOScale(1.0f, 1.4f).SetEase(Ease.OutCubic)))
            .AppendInterval(8.0f)
            .SetLoops(-1);
    }

    protected void IntroduceBoostersMenu()
    {
        // The flag is set before the delayed callback runs, so the tip is scheduled at most once
        // until the tutorial state changes.
        if (GameManager.Tutorial.BoostersMenuIntroduced || !button)
        {
            return;
        }
        GameManager.Tutorial.SetBoostersMenuIntroduced();

        Utils.DispatchAfter0(this, () => {

            Vector3 pos = new Vector3();
            
            WhiteBoxOverlay whiteBox = GameManager.WhiteBoxPool.Get();
            GameManager.Sound.Play(Sound.UI_ButtonDown, true);

            RectTransform rectTransform = button.gameObject.transform as RectTransform;
            Rect rectW = rectTransform.rect;
            // The tip sits 15 units left of the button's centre and 10 above its bottom edge, in
            // the button's local space, then is converted to world space.
            pos.x = rectW.center.x - 15.0f;
            pos.y = rectW.yMin + 10;

            whiteBox.textLabel.Key = "tutorial_boosters_menu";
            whiteBox.transform.position = rectTransform.TransformPoint(pos);
            whiteBox.SetPointerPosition(WhiteBoxOverlay.Orientation.TopRight);
            whiteBox.AnimateIn();

        }, 0.5f);
    }

    protected void ResetButtonTransform()
    {
        if (!button)
        {
            return;
        }
        button.transform.localScale = Vector3.one;
        button.transform.localEulerAngles = Vector3.zero;
    }
    #endregion

}
