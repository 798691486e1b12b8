/*
 * Drives the map screen's side buttons (key chest, spin wheel, daily login, daily event, win
 * streak) and picks one tutorial or intro step to show. OnEnable subscribes to PlayerManager and
 * PopupManager events and refreshes every button, and OnDisable removes the same handlers. Each
 * Refresh method reads Player and Tutorial state and then toggles visibility and rewires button
 * listeners. StartTutorial checks its conditions in a fixed order and acts on the first one that
 * matches, so at most one step runs per call. Key-earned animations wait until no extra popups are
 * open.
 */
using UnityEngine;
using Game.Model;
using System;
using UnityEngine.UI;

using UTNotifications;
using DG.Tweening;
using TMPro;

public class MapMenu : MonoBehaviour
{
    public TimeChestPresenter[] TimeChestPresenters;
    public KeyChestPresenter KeyChestPresenter;
    public DailyEventPresenter DailyEventPresenter;
    public DailyLoginPresenter DailyLoginPresenter;
    public SpinWheelPresenter SpinWheelPresenter;
    public WinStreakMapButtonPresenter WinStreakPresenter;
    public GameObject LeftColumnTopContainer;
    public GameObject RightColumnTopContainer;

    public MapView mapView;
    public CanvasGroup timechestCanvasGroup;

    [Space(10)]
    public PopupView PopupViewPrefab;
    public EventPopupContentView EventPopupContentViewPrefab;
    public TitlePopupButton TitlePopupButtonPrefab;

    /// <summary>
    /// Set in Start, so the first activation, where OnEnable runs before Start, leaves the tutorial
    /// to Start and it does not run twice; later re-enables start it from OnEnable.
    /// </summary>
    bool started = false;
    /// <summary>
    /// Cached in Awake and read by the overlay placement methods to scale their vertical offsets.
    /// </summary>
    private CanvasScaler canvasScaler;

    private PlayerManager _playerManager
    {
        get
        {
            return GameManager.PlayerManager;
        }
    }

    private Player _player
    {
        get
        {
            return GameManager.Player;
        }
    }

    void OnEnable()
    {
        // Each handler added here is removed in OnDisable, so an inactive menu gets no callbacks.
        _playerManager.OnKeyChestChanged += ChestListChanged;
        _playerManager.OnGameEventReceived += DailyEventChanged;
        _playerManager.OnGameEventCompleted += DailyEventChanged;
        _playerManager.OnDailyLoginRewarded += DailyLoginChanged;

        GameManager.PopupManager.OnChildCountChange += OnPopupCountChange;

        RefreshDailyLogin();
        RefreshKeyChest();
        RefreshSpinWheel();
        RefreshWinStreak();   
        // GiveDailyEvent runs before RefreshDailyEvent so the presenter shows the event state as
        // it stands after that call.
        _playerManager.GiveDailyEvent();
        RefreshDailyEvent();
        if (started)
        {
            StartTutorial();
        }
    }

    void Awake()
    {
        canvasScaler = GameManager.MainCanvas.GetComponent<CanvasScaler>();
    }

    void Start()
    {
        started = true;
        StartTutorial();
    }

    /// <summary>
    /// The checks are ordered, and the first matching condition wins and returns. For example, a
    /// player who has completed level 8 but has not yet been shown the item-removal news sees only
    /// that news on this call.
    /// </summary>
    private void StartTutorial()
    {
        // When this returns true, the menu intro starts and none of the later checks are made.
        if (GameManager.Tutorial.HasFinishedOnboarding())
        {
            TutorialMenuIntro tutorial = GameManager.GetContent.GetItem<TutorialMenuIntro>("TutorialMenuIntro");
            tutorial.StartSteps();
            return;
        }

        if (!GameManager.Tutorial.ItemsRemoved)
        {
            GameManager.PopupManager.PresentNewsPopup("message_item_removal", () => 
            {
                // The 250-diamond grant and the ItemsRemoved flag are saved together, inside the
                // callback passed to PresentNewsPopup.
                GameManager.PlayerManager.AddDiamonds(250);
                GameManager.Player.TutorialProgress.SetItemsRemoved();
                GameManager.PlayerManager.Save();
            });

            return;
        }

        if (GameManager.Tutorial.FirstItemAwarded && !GameManager.Tutorial.ItemsIntroduced)
        {
            TutorialOverlay2 tutorial = GameManager.GetContent.GetItem<TutorialOverlay2>("TutorialOverlay2");
            tutorial.StartSteps();
            return;
        }

        // Needs level 2 complete, the key chest already introduced, and more than
        // Config.DailyLoginHiddenHours of local time since the install date.
        if (GameManager.PlayerManager.IsLevelCompleted(2)
            && GameManager.Tutorial.KeyChestIntroduced
            && (DateTime.Now - GameManager.Player.Analytics.InstallDate).TotalHours > Config.DailyLoginHiddenHours
            && !GameManager.Tutorial.DailyLoginIntroduced)
        {
            TutorialDailyLoginOverlay tutorial = GameManager.GetContent.GetItem<TutorialDailyLoginOverlay>("TutorialDailyLoginOverlay");
            return;
        }


        if (GameManager.PlayerManager.IsLevelCompleted(Config.IntroduceSpinWheel) && !GameManager.Tutorial.SpinWheelIntroduced)
        {
            TutorialOverlay4 tutorial = GameManager.GetContent.GetItem<TutorialOverlay4>("TutorialOverlay4");
            return;
        }

        if (GameManager.PlayerManager.IsLevelCompleted(8)
            && !GameManager.Tutorial.Island2Introduced)
        {
            // The flag is saved before the overlay starts, so a restart mid-tutorial does not
            // repeat it.
            GameManager.Tutorial.SetIsland2Introduced();
            GameManager.PlayerManager.Save();

            TutorialOverlay3 tutorial = GameManager.GetContent.GetItem<TutorialOverlay3>("TutorialOverlay3");
            tutorial.StartSteps();
            return;
        }

        if (!GameManager.Tutorial.RateUsIntroduced && GameManager.PlayerManager.IsLevelCompleted(Config.RateUsLevel))
        {
            // The callback uses the native rating dialog when Native reports one is available and
            // otherwise opens Config.RateURL.
            GameManager.PopupManager.PresentRateUsPopup(() =>
            {
                if (Native.HasRateUsPopup())
                {
                    Native.ShowRateUsPopup();
                }
                else
                {
                    Application.OpenURL(Config.RateURL);
                }
            });
            return;
        }


        if (GameManager.PlayerManager.IsLevelCompleted(Config.UnlockCardPacksLevel)
         && !GameManager.Tutorial.DailyCardPacksIntroduced)
        {
            // The flag is set and saved before the dialog is shown, so this branch is taken only once.
            GameManager.Tutorial.SetDailyCardPacksIntroduced();
            GameManager.PlayerManager.ResetCardPacks();
            GameManager.PlayerManager.Save();

            // Assigned by the first sequence callback and read by the second, which runs after
            // Config.CharacterDialogWait.
            CharacterDialogContentView characterDialogContentView = null;

            DOTween.Sequence()
                    .AppendCallback(() =>
                    {
                        // Declared before assignment so the dismiss lambda can capture it; by the
                        // time the lambda runs, the variable holds the presented popup.
                        PopupView popupView = null;
                        popupView = GameManager.PopupManager.PresentCharacterPopup("tutorial-villager", "tutorial_cardpack", CharacterDialogContentView.Side.Right, () =>
                        {
                            popupView.Dismiss(true);

                            // The StoreView is fetched from the tab content first, then the store
                            // tab is selected, and only after that is it scrolled and animated.
                            StoreView storeView = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();
                            GameManager.MainMenu.TabBarController.SelectedIndex = TabBarController.Menu.Store;
                            storeView.ScrollToDailyCardPacks();
                            storeView._CardPacksView.AnimateCardsIntroduction();

                        });


                        characterDialogContentView = popupView.ContentView.GetComponent<CharacterDialogContentView>();
                    })
                    .AppendInterval(Config.CharacterDialogWait)
                    .AppendCallback(() =>
                    {
                        // Touch is enabled only after the wait, so the dialog cannot be dismissed
                        // before the interval passes.
                        characterDialogContentView.EnableTouch();
                    });
            return;
        }



    }



    void OnDisable()
    {
        _playerManager.OnKeyChestChanged -= ChestListChanged;
        _playerManager.OnGameEventReceived -= DailyEventChanged;
        _playerManager.OnGameEventCompleted -= DailyEventChanged;
        _playerManager.OnDailyLoginRewarded -= DailyLoginChanged;
        GameManager.PopupManager.OnChildCountChange -= OnPopupCountChange;
    }

    private void PlayButtonPressed()
    {
        int id;
        // The next level follows the last one recorded. For example, last.ID 7 starts level 8, and
        // with no last level it starts level 1.
        Level last = GameManager.PlayerManager.LastLevel();
        if (last == null)
        {
            id = 1;
        }
        else
        {
            id = last.ID + 1;
        }

        GameManager.Sound.Play(Sound.UI_ButtonDown);

        GameManager.Get.StartLevel(id);
    }

    public WhiteBoxOverlay ShowKeyChestBoxOverlay()
    {
        // The overlay comes from a pool and is returned to the caller, who keeps the reference.
        var overlay = GameManager.WhiteBoxPool.Get();
        GameManager.Sound.Play(Sound.UI_ButtonDown);

        var position = KeyChestPresenter.transform.position;
        // Lerp(m, 1, 0.7) equals m + 0.7 × (1 − m). With matchWidthOrHeight 0 the factor is 0.7
        // and the drop is 0.91; with 1 the factor is 1 and the drop is 1.3.
        position.y -= 1.3f * Mathf.Lerp(canvasScaler.matchWidthOrHeight, 1f, 0.7f); // match between width and height for match hight tablets
        position.x += 1.2f;

        overlay.textLabel.Key = "keychest_d";
        overlay.transform.position = position;
        overlay.AnimateIn();
        return overlay;
    }

    public WhiteBoxOverlay ShowSpinwheelBoxOverlay()
    {
        var overlay = GameManager.WhiteBoxPool.Get();
        GameManager.Sound.Play(Sound.UI_ButtonDown);

        var position = SpinWheelPresenter.transform.position;
        // Same scaling as the key chest overlay, with a 1.5 base. At match 0 the overlay drops
        // 1.05 units.
        position.y -= 1.5f * Mathf.Lerp(canvasScaler.matchWidthOrHeight, 1f, 0.7f); // match between width and height for match hight tablets
        position.x += 1.5f;

        overlay.textLabel.Key = "spin_wheel_d";
        overlay.transform.position = position;
        overlay.AnimateIn();
        return overlay;
    }

    public void RefreshDailyLogin()
    {
        DailyLoginPresenter.gameObject.SetActive(GameManager.Tutorial.DailyLoginIntroduced);
        // RefreshSpinWheel and RefreshDailyEvent set this container with the same expression, so
        // any of the three refreshes leaves it consistent.
        LeftColumnTopContainer.SetActive(GameManager.Tutorial.DailyLoginIntroduced || GameManager.Tutorial.ShowSpinWheel);
    }

    public void RefreshKeyChest()
    {
        Button button = KeyChestPresenter.GetComponent<Button>();
        // Listeners are cleared first so repeated refreshes never stack duplicate click handlers.
        button.onClick.RemoveAllListeners();

        const int DISABLED = -1;

        KeyChest keyChest = _player.KeyChest;

        // LastKeyEarnedInSession is -1 after AnimateKeys has consumed it. The chest stays hidden
        // in that state until KeyChestIntroduced is set.
        if (_player.LastKeyEarnedInSession == DISABLED && !GameManager.Tutorial.KeyChestIntroduced) // Don't show key chest
        {
            KeyChestPresenter.gameObject.SetActive(false);
        }
        else if (keyChest != null)
        {
            // The first refresh after the presenter becomes visible only activates and fills it.
            // The deferred second call finds it active, then wires the button and runs the
            // animation path; returning here prevents doing both in one pass.
            if (!KeyChestPresenter.gameObject.activeSelf)
            {
                KeyChestPresenter.gameObject.SetActive(true);
                KeyChestPresenter.PresentKeyChest(keyChest);

                // Animate after a while, this way we give time to complete score animation before
                Utils.DispatchAfter0(this, () => {
                    RefreshKeyChest();
                }, 0.01f);

                return;
            }

            button.onClick.AddListener(KeyChestWasSelected);

            // A positive count means keys were earned this session and have not been animated yet.
            if (_player.LastKeyEarnedInSession > 0) // Show number
            {
                AnimateKeys();

                if (!_player.TutorialProgress.KeyChestIntroduced)
                {
                    GameManager.GetContent.GetItem<TutorialOverlay1>("TutorialOverlay1");
                }
            }
            else // Don't animate
            {
                KeyChestPresenter.PresentKeyChest(_player.KeyChest);
                // Copies CanBeOpened into the presenter when there is nothing to animate.
                KeyChestPresenter.CanBeOpened = keyChest.CanBeOpened;
            }
        }
        else
        {
            KeyChestPresenter.gameObject.SetActive(false);
        }
    }

    public void RefreshWinStreak()
    {
        // The Unity object truth test skips an unassigned or destroyed presenter, while the
        // win-streak popup is still requested.
        if(WinStreakPresenter)
        {
            WinStreakPresenter.Present();
        }

        GameManager.BoosterManager.PresentWinStreakPopup();
    }

    private void AnimateKeys()
    {
        // While more than Config.StaticChildren popups are open, the count is kept rather than
        // reset to -1. A later refresh, such as OnPopupCountChange with zero, then replays the
        // animation.
        if (GameManager.PopupManager.transform.childCount > Config.StaticChildren)
        {
            return;
        }
        GameManager.Sound.Play(Sound.UI_Resources_Appear);
        KeyChestPresenter.AnimateKeys(_player.LastKeyEarnedInSession);
        // Resetting to -1 makes later refreshes take the no-animation branch.
        _player.LastKeyEarnedInSession = -1;
    }

    private void RefreshSpinWheel()
    {
        Button button = SpinWheelPresenter.GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        // The button is hidden when ShowSpinWheel is false, but the listener below is still added
        // whenever a SpinWheel exists.
        button.gameObject.SetActive(GameManager.Tutorial.ShowSpinWheel);
        LeftColumnTopContainer.SetActive(GameManager.Tutorial.DailyLoginIntroduced || GameManager.Tutorial.ShowSpinWheel);

        if (_player.SpinWheel != null)
        {
            button.onClick.AddListener(SpinWheelSelected);
            SpinWheelPresenter.PresentSpinWheel();
        }
    }

    private void RefreshDailyEvent()
    {
        LeftColumnTopContainer.SetActive(GameManager.Tutorial.DailyLoginIntroduced || GameManager.Tutorial.ShowSpinWheel );
        DailyEventPresenter.PresentDailyEvent(_player.DailyEvent);

        // The click listener is rewired only while the event is in the Received state.
        if (_player.DailyEvent.CurrentStatus == DailyEvent.Status.Received)
        {
            Button button = DailyEventPresenter.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(DailyEventSelected);
        }
    }

    private void PresentDailyEventPopup(DailyEvent dailyEvent)
    {
        // The popup, content view and button are all instantiated through GameManager.Pool and
        // assembled here before presenting.
        PopupView popupView = (PopupView)GameManager.Pool.Instantiate(PopupViewPrefab);
        EventPopupContentView eventPopupContentView = (EventPopupContentView)GameManager.Pool.Instantiate(EventPopupContentViewPrefab);
        eventPopupContentView.Presenter.PresentDailyEvent(dailyEvent);

        popupView.AddContentView(eventPopupContentView.gameObject);

        TitlePopupButton buttonContaier = (TitlePopupButton)GameManager.Pool.Instantiate(TitlePopupButtonPrefab);
        buttonContaier.titleLabel.text = "play".LocalizedString();

        popupView.AddButtonView(buttonContaier.gameObject, () =>
        {
            // Completion is recorded before the popup is dismissed.
            _playerManager.CompletedDailyGameEvent();
            popupView.Dismiss(true);
        });

        PopupManager popupManager = GameManager.PopupManager;
        popupView.PresentFrom(popupManager, true);
    }

    #region Button callbacks
    private void KeyChestWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);

        // The presenter's flag is refreshed at tap time, since the chest state may have changed
        // since the last refresh.
        KeyChestPresenter.CanBeOpened = _player.KeyChest.CanBeOpened;
        if (_player.KeyChest.CanBeOpened)
        {
            _playerManager.OpenKeyChest();
        }
        else
        {
            ShowKeyChestBoxOverlay();
        }
    }

    private void DailyEventSelected()
    {
        GameManager.Sound.Play(Sound.UI_DailyEventClicked);

        if (_player.DailyEvent.CurrentStatus == DailyEvent.Status.Received)
        {
            PresentDailyEventPopup(_player.DailyEvent);
        }
    }

    public void SpinWheelSelected()
    {
        GameManager.Sound.Play(Sound.Popup_Open);

        // There are three outcomes: the wheel popup when it can be opened and the network is
        // reachable, an error popup when offline, or a floating message when it cannot be opened
        // yet.
        if (_player.SpinWheel.CanBeOpened)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                GameManager.PopupManager.PresentSpinWheel(SpinWheelPresenter.UpdateChestUI);
            }
            else
            {
                GameManager.PopupManager.PresentMessagePopup("no_internet".LocalizedString(), "error_internet".LocalizedString(), (bool success) => { });
            }
        }
        else
        {
            GameManager.FloatingLabelManager.ShowMessage("spinning_w".LocalizedString(), true);
        }
    }
    #endregion
    
    #region Listeners
    private void OnPopupCountChange(int openedPopups)
    {
        // A count of zero re-runs RefreshKeyChest so that a key animation deferred by AnimateKeys
        // can play.
        if (openedPopups == 0) // In case it was disabled because a popup just close, enable it again
        {
            RefreshKeyChest();
        }
    }

    private void ChestListChanged(Player player)
    {
        RefreshKeyChest();
    }
    private void DailyEventChanged(Player player, GameEvent receivedEvent)
    {
        RefreshDailyEvent();
    }
    private void DailyLoginChanged(Player player, DailyLogin.Reward reward)
    {
        DailyLoginPresenter.UpdateState();
    }
    #endregion
}
