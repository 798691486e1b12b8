/*
 * Runs a short tutorial overlay. Its first accepted tap switches the tab bar to Log; once the
 * Island tab is chosen, the map moves to island 1 and a character dialog opens. The next tap
 * reveals the map crosshair and removes the overlay. Awake blocks main menu input and marks the
 * player as in the tutorial. Start subscribes to tab changes so that choosing Island runs
 * ShowNewIsland. Taps pass through OnTapTarget, gated by touchEnabled, which each step clears
 * while it acts and timed sequences set again. currentStep advances only inside
 * ProcessTouchAtStep.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialOverlay3 : MonoBehaviour
{
    public Canvas canvas;
    public GraphicRaycaster graphicRaycaster;
    public Image overlayImage;
    public Image handImage;

    bool touchEnabled;
    int currentStep;
    RectTransform overlayTransform;
    RectTransform handTransform;
    Button handButton;

    TabBarMenu tabBarMenu;
    PopupManager manager;
    PopupView popupView;

    MapView mapView;

    [Header("UI Anchored Positions")]
    public RectTransform Position0;

    /// <summary>
    /// Snaps the overlay and hand to Position0 with touch off; the hand also takes Position0's
    /// anchors, so both are placed against the same anchor.
    /// </summary>
    public void StartSteps()
    {
        touchEnabled = false;

        overlayTransform.position = Position0.position;

        handTransform.anchorMax = Position0.anchorMax;
        handTransform.anchorMin = Position0.anchorMin;
        handTransform.position = Position0.position;
    }

    public void GotoStep(int step)
    {
        Log.d("GotoStep(%@)", step);

        // Step 0 tweens both onto Position0 and reopens touch after 1 s. Step 1 hides them and
        // returns input to the main menu. Step 2 only reopens touch after 1 s.
        switch (step)
        {
            case 0:

                overlayTransform.DOMove(Position0.position, 0.5f, true);
                handTransform.DOMove(Position0.position, 0.75f, true);
                DOTween.Sequence().
                    AppendInterval(1.0f).
                    AppendCallback(() => { touchEnabled = true; });

                break;

            case 1:

                // Once the hand is inactive, OnGUI polls OnTapTarget, so later steps no longer
                // depend on the hand button.
                overlayTransform.gameObject.SetActive(false);
                handTransform.gameObject.SetActive(false);

                GameManager.MainMenu.InputEnabled = true;
                GameManager.Player.IsInTutorial = false;


                break;

            case 2:
                            
                DOTween.Sequence().
                    AppendInterval(1.0f).
                    AppendCallback(() => { touchEnabled = true; });

                break;

        }
    }

    void ProcessTouchAtStep(int step)
    {
        Log.d("ProcessTouchAtStep(%@)", step);

        switch (step)
        {
            case 0:

                // Switches to Log; step 1 is processed later, when the Island tab is chosen and
                // ShowNewIsland finishes.
                tabBarMenu.SetSelectedButtonIndex((int)MainMenuView.Tab.Log, true);
                GotoStep(++currentStep);

                break;

            case 1:

                popupView = manager.PresentCharacterPopup("tutorial-knight", "tutorial_hero3");

                var characterPopup = popupView.ContentView.GetComponent<CharacterDialogContentView>();
                // The dialog's tap-to-continue marker appears only after
                // Config.CharacterDialogWait has passed.
                DOTween.Sequence().
                        AppendInterval(Config.CharacterDialogWait).
                        OnComplete(() => { characterPopup.tapContinue.gameObject.SetActive(true); });

                GotoStep(++currentStep);

                break;

            case 2:

                // popupView is a Unity object, so this test also skips a popup that has already
                // been destroyed.
                if (popupView)
                {
                    popupView.Dismiss();
                }

                var sr = mapView.crosshair.GetComponent<SpriteRenderer>();
                sr.DOFade(1.0f, 0.5f);

                // Destroying triggers OnDestroy, which unhooks the tab bar handler and clears
                // IsInTutorial.
                Destroy(gameObject);

                break;
        }
    }

    void Awake()
    {
        touchEnabled = false;
        currentStep = 0;

        overlayTransform = overlayImage.GetComponent<RectTransform>();

        handTransform = handImage.GetComponent<RectTransform>();
        handButton = handImage.GetComponent<Button>();

        // Hand clicks still need touchEnabled and a touch up before anything happens.
        handButton.onClick.AddListener(OnTapTarget);

        canvas.worldCamera = Camera.main;

        AnimUtil.Rotate(handImage.transform);

        GameManager.Player.IsInTutorial = true;
        GameManager.MainMenu.InputEnabled = false;

        if (ScreenFit.ThinDevice)
        {
            ScreenFit.SetMatchFactorOf(gameObject, ScreenFit.AspectRatio);
        }
    }

    void OnEnable()
    {
        // Every enable reopens touch 0.5 s later, whatever the current step.
        DOTween.Sequence().
        AppendInterval(0.5f).
        AppendCallback(() => { touchEnabled = true; });
    }

    // Use this for initialization
    void Start()
    {
        // The tab bar, popup manager and island map view are looked up here, so these fields are
        // null until Start has run.
        var tabBarController = GameManager.MainMenu.TabBarController;
        tabBarMenu = tabBarController.tabBarMenu;
        manager = GameManager.PopupManager;

        mapView = tabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Island).GetComponent<MapMenu>().mapView;

        // Removed again in OnDestroy, so the tab bar keeps no handler on a destroyed overlay.
        tabBarMenu.OnSelectedButtonIndexChange += OnSelectedButtonIndexChange;
    }

    private void OnDestroy()
    {
        tabBarMenu.OnSelectedButtonIndexChange -= OnSelectedButtonIndexChange;
        GameManager.Player.IsInTutorial = false;
    }

    void OnSelectedButtonIndexChange(TabBarMenu tabBarMenu)
    {
        // Only the Island tab matters here; touch stays off until ShowNewIsland has processed the
        // step.
        if (tabBarMenu.SelectedButtonIndex == TabBarController.Menu.Island)
        {
            touchEnabled = false;
            StartCoroutine(ShowNewIsland());
        }
    }

    IEnumerator ShowNewIsland()
    {
        // Disabling the EventSystem and map touch blocks UI and map input while the map moves to
        // island 1.
        var eventSystem = UnityEngine.EventSystems.EventSystem.current;
        if (eventSystem != null)
        {
            eventSystem.enabled = false;
        }

        mapView.SetTouchEnabled(false);

        yield return new WaitForSeconds(0.25f);

        yield return mapView.MoveToIsland(1);

        mapView.SetTouchEnabled(true);

        if (eventSystem != null)
        {
            eventSystem.enabled = true;
        }

        // Resumes at the current step; after the first tap this is step 1.
        ProcessTouchAtStep(currentStep);
    }

    void OnTapTarget()
    {
        if (!touchEnabled)
        {
            return;
        }

        // touchEnabled is cleared before processing, so a single release advances only one step.
        if ( Utils.GetTouchUp() )
        {
            touchEnabled = false;
            ProcessTouchAtStep(currentStep);
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame; while the hand is hidden it polls taps here, and
    /// touchEnabled prevents repeats.
    /// </summary>
    void OnGUI()
    {
        if ( !handTransform.gameObject.activeSelf )
        {
            OnTapTarget();
        }
    }
}
