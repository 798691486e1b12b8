/*
 * Runs a one-time spin wheel tutorial. It slides an overlay toward the spin wheel, opens the spin
 * wheel box overlay, then waits for a tap on the hand button. Start blocks main menu input and
 * marks the player as in the tutorial. After 0.1 s, a nested sequence waits 0.5 s, moves the
 * overlay over 2 s, opens the box with animate-out off, and on completion enables touch and
 * animate-out. The accepted tap records the introduction, saves, restores input, destroys the
 * overlay and selects the spin wheel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class TutorialOverlay4 : MonoBehaviour {

    public Canvas canvas;
    public Image overlayImage;
    public Button handButton;

    [Header("UI Anchored Positions")]
    public RectTransform Position0;

    bool touchEnabled;
    RectTransform overlayTransform;
    WhiteBoxOverlay spinWheelOverlay;

    private Game.Model.Player player
    {
        get
        {
            return GameManager.Player;
        }
    }

    // Use this for initialization
    void Start () {        
        touchEnabled = false;
        
        overlayTransform = overlayImage.GetComponent<RectTransform>();
        
        handButton.onClick.AddListener(OnTapTarget);
        
        canvas.worldCamera = Camera.main;

        GameManager.Player.IsInTutorial = true;
        GameManager.MainMenu.InputEnabled = false;

        AnimUtil.Rotate(handButton.transform);

        overlayTransform.position = Position0.position;

        DOTween.Sequence().
                AppendInterval(0.1f).
                AppendCallback(()=>
                {
                    // The target is the spin wheel presenter's position shifted 0.2 units down.
                    DOTween.Sequence().AppendInterval(0.5f).Append(overlayTransform.DOMove(GameManager.MainMenu.MapMenu.SpinWheelPresenter.transform.position - Vector3.up*0.2f, 2f)).AppendCallback(()=>
                    {
                        spinWheelOverlay = GameManager.MainMenu.MapMenu.ShowSpinwheelBoxOverlay();
                        // Animate-out stays off only until OnComplete below, which runs right
                        // after this final callback.
                        spinWheelOverlay.canAnimateOut = false;
                    }).OnComplete
                    (()=>
                        {
                          touchEnabled = true;
                          // ShowSpinwheelBoxOverlay's result may be null, hence the check.
                          if(spinWheelOverlay!= null)
                          {                              
                              spinWheelOverlay.canAnimateOut = true;
                          }
                        }
                    );                    
                });     
        if (ScreenFit.ThinDevice)
        {
            ScreenFit.SetMatchFactorOf(gameObject, ScreenFit.AspectRatio);
        }
    }

    void OnTapTarget()
    {
        if (!touchEnabled)
        {
            return;
        }

        // touchEnabled is cleared before acting, so a second release cannot repeat these steps.
        if ( Utils.GetTouchUp() )
        {
            // The introduced flag is saved right away, before input returns to the menu.
            GameManager.Tutorial.SetSpinWheelIntroduced();
            GameManager.PlayerManager.Save();

            touchEnabled = false;
            
            GameManager.Player.IsInTutorial = false;
            GameManager.MainMenu.InputEnabled = true;
            
            // Unity destroys the object only after the current frame's update, so
            // SpinWheelSelected below still runs.
            Destroy(gameObject);

            GameManager.MainMenu.MapMenu.SpinWheelSelected();
        }
    }
}
