/*
 * Runs the main-menu layer: a top bar shows gems, gold, team level and energy, and a tab bar gets
 * its pages from MenuList in Awake. Awake wires the buttons and finds the parent canvas and
 * raycaster. Start subscribes to the player manager's change events, and OnEnable/OnDisable toggle
 * input, canvas visibility, and the scroll and popup listeners. Resource gains arrive as deltas
 * that pile up until the popup layer holds only its static children. They are then played back as
 * flying icons whose staggered delays are chained through the shared flyingDelay field. Energy
 * text and its countdown refresh on events and about once per second from Update.
 */
using System;
using System.Collections;
using Debug = UnityEngine.Debug;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Game.Model;

/// <summary>
/// The inspector must assign MenuList, TabBarController, the top-bar widgets and the prefabs,
/// because Awake and Start use them directly.
/// </summary>
public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Order matters: each entry is added to the tab bar with its array position as its index, so
    /// ScrollToIndex(1) targets the second entry.
    /// </summary>
    public TabBarController.Menu[] MenuList;
    public TabBarController TabBarController;
    public CanvasGroup TopMenuCanvasGroup;

    [Header("Settings")]
    public Button SettingsButton;

    [Header("Gems")]
    public Button DiamondsButton;
    public Button DiamondsAddButton;
    public Image DiamondAmountIcon;
    public TextMeshProUGUI DiamondAmountLabel;

    [Header("Gold")]
    public Button GoldButton;
    public Button GoldAddButton;
    public Image GoldAmountIcon;
    public TextMeshProUGUI GoldAmountLabel;

    [Header("Experience")]
    public Button ExperienceButton;
    public Image ExperienceIcon;
    public TextMeshProUGUI LevelLabel;

    [Header("Energy")]
    public Button EnergyButton;
    public Image EnergyAmountIcon;
    public Image EnergyTimerBackground;
    public TextMeshProUGUI EnergyAmountLabel;
    public TextMeshProUGUI EnergyTimerLabel;

    [Space(20)]
    [Header("Prefabs")]
    public PopupView PopupViewPrefab;
    public PopupView PaperPopupViewPrefab;
    public SettingsPopupContentView SettingsPopupContentViewPrefab;
    public DebugMenuPopoverContentView DebugMenuPopoverContentViewPrefab;
    public TitlePopupButton TitlePopupButtonPrefab;
    public Image FlyingResourcePrefab;

    /// <summary>
    /// These are pending deltas not yet shown. They build up while popups are open or the menu is
    /// disabled, and each UpdateAmountOf method resets its own total to zero once it flushes it.
    /// </summary>
    private int accumulatedGold;
    private int accumulatedDiamonds;
    private int accumulatedCards;
    private int accumulatedXP;

    /// <summary>
    /// Unscaled seconds since the last energy timer refresh; Update keeps only the fractional part
    /// after each tick.
    /// </summary>
    private float cumulatedTime = 0f;
    // We need to offset the animations in case player opened multiple popups in short time (to avoid gps trafic jams)
    private float flyingDelay = 0;
    /// <summary>
    /// Holds the last count reported by the popup manager; Update offers the quit dialog only while
    /// this is zero.
    /// </summary>
    private int currentlyOpenPopups;
    /// <summary>
    /// A looping pulse built once in Awake and played only while energy is infinite; UpdateEnergy
    /// toggles Play and Pause instead of rebuilding it.
    /// </summary>
    private Sequence m_EnergyPulsateSeq;

    /// <summary>
    /// Found on an ancestor in Awake and read and written through InputEnabled; canvas and mapMenu
    /// are likewise cached references.
    /// </summary>
    private GraphicRaycaster graphicRaycaster = null;
    private Canvas canvas = null;
    private MapMenu mapMenu = null;

    public bool InputEnabled
    {
        // Awake must have found a raycaster before this is read, since the value is read directly.
        get
        {
            // the canvas.enabled flag is being controlled by the game managers screenFader.FadeIn/FadeOut
            return graphicRaycaster.enabled;
        }

        set
        {
            // graphic raycaster is only turned off when reaching the main menu before FadeIn, to ensure input is locked
            if (graphicRaycaster)
            {
                // An assignment made before a raycaster exists is dropped rather than remembered.
                graphicRaycaster.enabled = value;
            }
        }
    }

    /// <summary>
    /// Looked up on each access, so it follows whatever player GameManager holds now; the currency
    /// handlers compare against it.
    /// </summary>
    private Player _player => GameManager.Player;

    public MapMenu MapMenu
    {
        get
        {
            // Unity's overloaded boolean check also treats a destroyed component as missing, so
            // the lookup runs again if the cached MapMenu was destroyed.
            if (!mapMenu)
            {
                // Goes through GameManager.MainMenu rather than this instance's own fields, and
                // takes the MapMenu component from the Island page's content.
                mapMenu = GameManager.MainMenu.TabBarController.tabBarTransitionView
                    .GetContentView(TabBarController.Menu.Island).GetComponent<MapMenu>();
            }
            return mapMenu;
        }
    }

    /// <summary>
    /// Awake runs before Start, so the tab pages and button listeners exist before any model events
    /// are subscribed.
    /// </summary>
    void Awake()
    {
        // add the menus to tab bar controller
        for (int i = 0; i < MenuList.Length; i++)
        {
            var menu = MenuList[i];
            // Index i is the page position used later by ScrollToIndex, ContentAtIndex and the
            // Menu enum comparisons.
            TabBarController.AddMenu(menu, i);
        }

        // Searching from the parent skips this object's own components. The raycaster and canvas
        // found here are what InputEnabled and OnEnable/OnDisable toggle.
        graphicRaycaster = transform.parent.GetComponentInParent<GraphicRaycaster>();
        canvas = transform.parent.GetComponentInParent<Canvas>();

        SettingsButton.onClick.AddListener(SettingsButtonWasSelected);

        DiamondsButton.onClick.AddListener(DiamondsButtonWasSelected);
        DiamondsAddButton.onClick.AddListener(AddDiamondsButtonWasSelected);

        GoldButton.onClick.AddListener(GoldButtonWasSelected);
        GoldAddButton.onClick.AddListener(AddGoldButtonWasSelected);
        ExperienceButton.onClick.AddListener(ExperienceButtonSelected);

        EnergyButton.onClick.AddListener(EnergyButtonWasSelected);

        // Loops without end (-1) after a 0.25 s delay, and is paused at once so it runs only when
        // UpdateEnergy plays it.
        m_EnergyPulsateSeq = AnimUtil.Pulsate(EnergyAmountLabel.transform, 0.1f, -1).SetDelay(0.25f);
        m_EnergyPulsateSeq.Pause();
    }

    /// <summary>
    /// These subscriptions are removed in OnDestroy, not OnDisable, so deltas keep arriving while
    /// the menu is disabled. The UpdateAmountOf methods only accumulate them until the menu is
    /// active again.
    /// </summary>
    void Start()
    {
        // listen to Player Model events
        PlayerManager playerManager = GameManager.Model.playerManager;
        playerManager.OnDiamondAmountChanged += OnDiamondAmountChanged;
        playerManager.OnGoldAmountChanged += OnGoldAmountChanged;
        playerManager.OnCardsAmountChanged += OnCardsAmountChanged;
        playerManager.OnTeamExperienceChanged += TeamXPChanged;
        playerManager.OnEnergyChanged += EnergyChanged;

        // set initial values
        GoldAmountLabel.text = _player.Gold.ToString();
        DiamondAmountLabel.text = _player.Diamonds.ToString();
        // A zero delta with nothing pending takes the first branch of UpdateAmountOfXP, so this
        // just writes the current team level if the component is active.
        UpdateAmountOfXP(0);
    }

    void Update()
    {

        // Unscaled time keeps the countdown ticking while Time.timeScale is slowed or zero.
        cumulatedTime += Time.unscaledDeltaTime;
        if (cumulatedTime > 1.0f)
        {
            // Subtracting the floor keeps only the remainder. For example, 1.3 s becomes 0.3 s,
            // and a 2.4 s frame hitch becomes 0.4 s with just one refresh.
            cumulatedTime -= Mathf.Floor(cumulatedTime);
            UpdateEnergyTimer();
        }

        // on OSX the ESC key would be already catched for when popup is still open; on Android game would quit anyway ;)
        if (Utils.GetKeyUp(KeyCode.Escape) && currentlyOpenPopups == 0)
        {
            // This is reached only with no popup open. Confirming quits the application, and
            // declining does nothing.
            GameManager.PopupManager.PresentYesNoPopup(
                "quit_game_title".LocalizedString(),
                "quit_game_desc".LocalizedString(),
                (bool yes) =>
                {
                    if (yes)
                        Application.Quit();
                });
        }

        // In debug builds only, releasing the E key asks for confirmation before clearing the
        // player's booster stock.
        if (Debug.isDebugBuild && Utils.GetKeyUp(KeyCode.E))
        {
            GameManager.PopupManager.PresentYesNoPopup("Reset Boosters", "Debug Process: are you sure you want to clear your booster stock?",
            (bool yes) =>
            {
                if (yes)
                {
                    GameManager.PlayerManager.ResetBoosters();
                }
            });
        }
        
    }

    /// <summary>
    /// Must remove the same handler delegates Start added; otherwise the player manager keeps
    /// references to this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        // remove Model listeners
        PlayerManager playerManager = GameManager.Model.playerManager;
        playerManager.OnDiamondAmountChanged -= OnDiamondAmountChanged;
        playerManager.OnGoldAmountChanged -= OnGoldAmountChanged;
        playerManager.OnCardsAmountChanged -= OnCardsAmountChanged;
        playerManager.OnTeamExperienceChanged -= TeamXPChanged;
        playerManager.OnEnergyChanged -= EnergyChanged;
    }

    /// <summary>
    /// Each enable re-adds the scroll and popup listeners that OnDisable removes, resets the tab
    /// position, starts the menu music and flushes deltas held while the menu was hidden.
    /// </summary>
    void OnEnable()
    {
        var scrollView = TabBarController.tabBarTransitionView.scrollRect;
        var playerManager = GameManager.Model.playerManager;
        scrollView.onValueChanged.AddListener(OnScrollViewDidMove);

        // Popup count updates set currentlyOpenPopups and flush pending deltas when the last popup
        // closes.
        GameManager.PopupManager.OnChildCountChange += OnPopupCountChange;

        // ScrollToStart never yields a value, so StartCoroutine runs it to completion inside this
        // call.
        StartCoroutine(ScrollToStart());

        // play the menu music
        GameManager.Sound.Play(Sound.BG_Menu, true);

        // Flushes the deltas gathered while disabled; it resets flyingDelay first, so older queued
        // delays do not push these back.
        CheckAccumulatedValues();

        // check if there are 2 pieces of the item of the same level to fuse.
        if (_player.TutorialProgress.Island2Introduced && !_player.TutorialProgress.FusingIntroduced)
        {
            // The fuse help is armed only between the second-island intro and the fusing intro,
            // and only if the player has completed at least 100 levels or owns more items than
            // heroes. It then waits for a tab change.
            if (GameManager.PlayerManager.LevelsCompleted() >= 100 || _player.Items.Count > _player.Heroes.Count)
            {
                var tabBar = TabBarController.tabBarMenu;

                // The handler unsubscribes itself after showing the help. OnDisable also removes
                // it, and each OnEnable may add it again.
                tabBar.OnSelectedButtonIndexChange += CheckFuseHelpTutorial;
            }
        }

        UpdateEnergy();

        // Undoes OnDisable by unlocking input and showing the canvas.
        InputEnabled = true;

        canvas.enabled = true;
    }

    /// <summary>
    /// Resets flyingDelay, adds room for any keys earned this session, then flushes each nonzero
    /// pending total in the order gold, diamonds, cards, XP. Gold, diamonds and cards each extend
    /// flyingDelay so the next one queues behind. XP animates without that delay.
    /// </summary>
    private void CheckAccumulatedValues()
    {
        flyingDelay = 0.0f;

        if (_player.LastKeyEarnedInSession > 0)
        {
            // Example: 3 keys earned gives 0.5 + 3 × FlyingKeyOffset seconds before the first
            // resource flies.
            flyingDelay += 0.5f + _player.LastKeyEarnedInSession * Config.FlyingKeyOffset;
        }

        if (accumulatedGold != 0)
        {
            // A zero delta only retries the flush of the amount already pending.
            UpdateAmountOfGold(0);
        }

        if (accumulatedDiamonds != 0)
        {
            UpdateAmountOfDiamonds(0);
        }

        if (accumulatedCards != 0)
        {
            UpdateAmountOfCards(0);
        }

        if (accumulatedXP != 0)
        {
            UpdateAmountOfXP(0);
        }
    }

    /// <summary>
    /// Fires on every tab selection change but acts only on the Cards tab. It picks a highest-level
    /// item and, if one exists, a lower-level item to pair with it in the fusing help.
    /// </summary>
    private void CheckFuseHelpTutorial(TabBarMenu tabBarMenu)
    {
        if (tabBarMenu.SelectedButtonIndex == TabBarController.Menu.Cards)
        {
            // With fewer than two items the handler stays subscribed, so the check repeats on
            // later visits to Cards.
            if (_player.Items.Count < 2)
            {
                return;
            }

            // initialized to the first entry of the Items List.
            Item item1 = _player.Items[0];

            // search for the item with the highest level
            for (int i = 0, count = _player.Items.Count; i < count; i++)
            {
                // Strict > keeps the first of several items tied at the top level.
                if (_player.Items[i].Level > item1.Level)
                {
                    item1 = _player.Items[i];
                }
            }

            // The default partner is whichever of the first two entries is not item1; it is used
            // when every item shares item1's level.
            Item item2 = item1 != _player.Items[1] ? _player.Items[1] : _player.Items[0];

            // search for an item 2 with a lower level than item 1
            for (int i = 0, count = _player.Items.Count; i < count; i++)
            {
                // Each match overwrites, so the last lower-level item in the list wins. Example:
                // levels [3,1,2] give item1 level 3 and item2 level 2.
                if (_player.Items[i].Level < item1.Level)
                {
                    item2 = _player.Items[i];
                }
            }

            // The help is shown, fusing is marked as introduced and saved, and only then does the
            // handler unsubscribe, so the help appears once.
            GameManager.PopupManager.PresentItemFusingHelp(item1, item2);
            GameManager.Tutorial.SetFusingIntroduced();
            GameManager.PlayerManager.Save();
            tabBarMenu.OnSelectedButtonIndexChange -= CheckFuseHelpTutorial;
        }
    }

    /// <summary>
    /// Chooses the starting tab without animation. Outside the tutorial it is always index 1.
    /// During the tutorial it is index 2 only when TutsPlayed exceeds Config.TutorialLevels by 4 or
    /// 5.
    /// </summary>
    private IEnumerator ScrollToStart()
    {
        if (MenuList.Length > 0)
        {
            if (GameManager.PlayerManager.IsInTutorial())
            {
                // This is pretty ugly and arbitrary, will need to tweak this for future islands too
                int tutorialLevels = GameManager.Player.TutsPlayed - Config.TutorialLevels;
                // Example: a difference of 4 or 5 selects index 2, while a difference of 3 or 6
                // keeps index 1.
                int index = tutorialLevels > 3 && tutorialLevels < 6 ? 2 : 1;
                ScrollToIndex(index, false);
            }
            else
            {
                ScrollToIndex(1, false);
            }
        }

        // skip coroutine and scroll to start in first frame
        yield break;
    }

    /// <summary>
    /// Undoes OnEnable's listeners and hides the canvas; the model subscriptions from Start stay in
    /// place.
    /// </summary>
    void OnDisable()
    {
        var tabBarMenu = TabBarController.tabBarMenu;
        var scrollView = TabBarController.tabBarTransitionView.scrollRect;
        var playerManager = GameManager.Model.playerManager;

        tabBarMenu.OnSelectedButtonIndexChange -= CheckFuseHelpTutorial;

        scrollView.onValueChanged.RemoveListener(OnScrollViewDidMove);

        GameManager.PopupManager.OnChildCountChange -= OnPopupCountChange;

        // remove existing whitebox if it still exists
        WhiteBoxOverlay.ClearWhiteBox();

        // Locks input together with hiding the canvas, so the hidden menu cannot take clicks.
        InputEnabled = false;

        canvas.enabled = false;
    }

    /// <summary>
    /// Keeps the tab highlight and the content page in step. When animated the page scrolls,
    /// otherwise it jumps straight there. idx is a page position as registered in Awake.
    /// </summary>
    public void ScrollToIndex(int idx, bool animated)
    {
        TabBarMenu tabBarMenu = TabBarController.tabBarMenu;
        TabBarTransitionView tabBarTransitionView = TabBarController.tabBarTransitionView;

        tabBarMenu.SetSelectedButtonIndex(idx, animated);

        if (animated)
        {
            tabBarTransitionView.ScrollToPage(idx);
        }
        else
        {
            tabBarTransitionView.GoToPage(idx);
        }
    }

    /// <summary>
    /// Returns the content object registered at that page position; no range check happens here.
    /// </summary>
    public GameObject ContentAtIndex(int idx)
    {
        var tabBarTransitionView = TabBarController.tabBarTransitionView;
        return tabBarTransitionView.GetContentView(idx);
    }

    /// <summary>
    /// Opens settings and records two analytics events for the tap.
    /// </summary>
    private void SettingsButtonWasSelected()
    {
        PresentSettingsPopup();
        GameManager.Get.TrackGA("UI:Settings");
        GameManager.Get.TrackFlurry("UI_Click_Settings", null, true);
    }

    /// <summary>
    /// Shows a pooled info bubble moved down by 1.5 × ScreenFit.AspectRatio from the gem button,
    /// then animates it in.
    /// </summary>
    private void DiamondsButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown, true);
        Vector3 newPos = DiamondsButton.transform.position;
        newPos.y += -1.5f * ScreenFit.AspectRatio;
        WhiteBoxOverlay wb = GameManager.WhiteBoxPool.Get();
        wb.textLabel.Key = "gems_d";
        wb.transform.position = newPos;
        wb.AnimateIn();

        GameManager.Get.TrackGA("UI:Gems");
        GameManager.Get.TrackFlurry("UI_Click_Gems", null, true);
    }

    private void AddDiamondsButtonWasSelected()
    {
        // Fetches the store page before switching tabs, then waits 0.1 s on a DOTween sequence
        // before scrolling it to the diamond section.
        StoreView sv = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();
        GameManager.MainMenu.TabBarController.SelectedIndex = TabBarController.Menu.Store;
        DOTween.Sequence().AppendInterval(0.1f).OnComplete(() => sv.ScrollToDiamondStore()); // something scrolls me to the top right after jumping to the store, so i need that delay
    }

    private void GoldButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown, true);
        Vector3 newPos = GoldButton.transform.position;
        newPos.y += -1.5f * ScreenFit.AspectRatio;
        WhiteBoxOverlay wb = GameManager.WhiteBoxPool.Get();
        wb.textLabel.Key = "gold_d";
        wb.transform.position = newPos;
        wb.AnimateIn();

        GameManager.Get.TrackGA("UI:Gold");
        GameManager.Get.TrackFlurry("UI_Click_Gold", null, true);
    }

    private void AddGoldButtonWasSelected()
    {
        // Same steps as the diamond path, but it ends at the gold section.
        StoreView sv = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();
        GameManager.MainMenu.TabBarController.SelectedIndex = TabBarController.Menu.Store;
        DOTween.Sequence().AppendInterval(0.1f).OnComplete(() => sv.ScrollToGoldStore()); // something scrolls me to the top right after jumping to the store, so i need that delay
    }

    /// <summary>
    /// Offsets the bubble down and left by 0.75 × AspectRatio each and caps its width at 150. A
    /// formatter fills the level key with current XP and the next level's requirement, or shows the
    /// max text when there is no next level.
    /// </summary>
    private void ExperienceButtonSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown, true);
        Vector3 newPos = ExperienceButton.transform.position;
        newPos.y += -0.75f * ScreenFit.AspectRatio;
        newPos.x += -0.75f * ScreenFit.AspectRatio;
        WhiteBoxOverlay wb = GameManager.WhiteBoxPool.Get();
        wb.SetMaxWidth(150.0f);
        // The lambda reads GameManager.Player each time it runs rather than capturing values at
        // assignment.
        wb.textLabel.textFormatter = (key) =>
        {
            Player p = GameManager.Player;
            if (p.Team.HasNextLevel)
                return string.Format(key, p.Team.ExperiencePoints, p.Team.NextLevel.experience);
            else
                return "max".LocalizedString();
        };
        wb.textLabel.Key = "level_d";
        wb.transform.position = newPos;
        // The pointer is set to top-left, then moved 30 units further left in its anchored space.
        wb.SetPointerPosition(WhiteBoxOverlay.Orientation.TopLeft);
        RectTransform pointerTransform = (RectTransform)wb.pointer.transform;
        var pos = pointerTransform.anchoredPosition;
        pos.x -= 30.0f;
        pointerTransform.anchoredPosition = pos;
        wb.AnimateIn();

        GameManager.Get.TrackGA("UI:Experience");
        GameManager.Get.TrackFlurry("UI_Click_Experience", null, true);
    }

    private void EnergyButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown, true);

        // A positive time until the next energy point opens the energy shop; otherwise the
        // energy_full floating message shows.
        if (GameManager.PlayerManager.GetTimeTillNextEnergy() > 0)
        {
            GameManager.PopupManager.PresentEnergyShopPopup();
        }
        else
        {
            GameManager.FloatingLabelManager.ShowMessage("energy_full".LocalizedString(), true);
        }

        GameManager.Get.TrackGA("UI:Energy");
        GameManager.Get.TrackFlurry("UI_Click_Energy", null, true);
    }

    private void PresentSettingsPopup()
    {
        // Builds a pooled popup shell plus settings content, links content to shell, and allows
        // dismissal by tapping outside. Debug builds get two extra buttons before the popup is
        // presented.
        PopupView popupView = (PopupView)GameManager.Pool.Instantiate(PopupViewPrefab);

        // create the SettingsPopupContent
        SettingsPopupContentView contentView = (SettingsPopupContentView)GameManager.Pool.Instantiate(SettingsPopupContentViewPrefab);

        // set the popupView on the content
        contentView.popupView = popupView;

        // add the content to the popupView
        popupView.AddContentView(contentView.gameObject);
        popupView.DismissTappingOutside = true;

        // debug menu option
        if (Debug.isDebugBuild)
        {
            TitlePopupButton debugButton =
                (TitlePopupButton)GameManager.Pool.Instantiate(TitlePopupButtonPrefab);
            debugButton.GetComponent<RectTransform>().localScale =
                new Vector3(0.75f, 0.75f, 0.75f);
            debugButton.titleLabel.text = "DEBUG";

            // Dismisses settings before opening the debug menu, so the two popups do not stack.
            popupView.AddButtonView(debugButton.gameObject, () =>
            {
                popupView.Dismiss(true, null);
                PresentDebugMenuPopup();
            });

            TitlePopupButton button = (TitlePopupButton)GameManager.Pool.Instantiate(TitlePopupButtonPrefab);
            button.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 0.75f, 0.75f);
            button.titleLabel.text = "RESET PLAYER";

            // Resets the player model, then loads the LoadingPreload scene.
            popupView.AddButtonView(button.gameObject, () =>
            {
                popupView.Dismiss(true, null);
                GameManager.Model.ResetPlayer();
                SceneManager.LoadScene("LoadingPreload");
            });
        }

        PopupManager popupManager = GameManager.PopupManager;
        popupView.PresentFrom(popupManager, true, null);
    }

    /// <summary>
    /// Follows the same shell-plus-content pattern as settings, but uses the paper popup prefab,
    /// and tapping outside does not dismiss it.
    /// </summary>
    public void PresentDebugMenuPopup()
    {
        PopupView popupView = (PopupView)GameManager.Pool.Instantiate(PaperPopupViewPrefab);

        // create the SettingsPopupContent
        DebugMenuPopoverContentView contentView =
            (DebugMenuPopoverContentView)GameManager.Pool.Instantiate(DebugMenuPopoverContentViewPrefab);

        // set the popupView on the content
        contentView.popupView = popupView;

        // add the content to the popupView
        popupView.AddContentView(contentView.gameObject);

        PopupManager popupManager = GameManager.PopupManager;
        popupView.DismissTappingOutside = false;
        popupView.PresentFrom(popupManager, true, null);
    }

    /// <summary>
    /// Fades the top bar and shifts it by its own height. Example: height 120 and factor 0.5 give
    /// alpha 0.5 and y = -60; factor 0 gives y = 0, and values outside 0..1 are clamped.
    /// </summary>
    private void UpdateTopMenuVisibility(float visibilityFactor)
    {
        float factor = Mathf.Clamp01(visibilityFactor);

        TopMenuCanvasGroup.alpha = factor;

        // move the panel slightly down if less visible
        RectTransform rt = TopMenuCanvasGroup.transform as RectTransform;
        float rtHeight = rt.rect.height;

        Vector2 pos = rt.anchoredPosition;
        pos.y = -(rtHeight * factor);
        rt.anchoredPosition = pos;
    }

    /// <summary>
    /// Adds the delta to the pending total. While active, a negative total snaps the label to the
    /// real gold and clears it. A positive total flies in only when the popup layer holds just its
    /// static children and no popup is about to open; otherwise it waits for
    /// CheckAccumulatedValues.
    /// </summary>
    private void UpdateAmountOfGold(int changedAmount)
    {
        accumulatedGold += changedAmount;
        var popupManager = GameManager.PopupManager;

        if (isActiveAndEnabled)
        {
            // Example: +50 then -80 while a popup is open leaves -30. On flush the label jumps to
            // the current gold, and the +50 is not flown.
            if (accumulatedGold < 0)
            {
                // In this case it must be an Item Upgrade, so don't animate
                GoldAmountLabel.text = _player.Gold.ToString();
                accumulatedGold = 0;
            }
            else if (popupManager.transform.childCount == Config.StaticChildren && !popupManager.willOpenPopup)
            {
                // The total is passed as a delegate so the last arrival reads the live gold value
                // at that moment.
                AnimateFlyingResources(accumulatedGold, () => _player.Gold, "menu-top-coin-icon", Sound.UI_Flying_Gold, GoldAmountIcon.transform, GoldAmountLabel);
                // Cleared right after the animation starts; the amount was already passed in by
                // value.
                accumulatedGold = 0;
            }
        }
    }

    /// <summary>
    /// Unlike gold, there is no negative branch: any pending total flies once the layer is idle.
    /// The null label means only the Cards tab icon pulses, and the zero total is read only for
    /// label text.
    /// </summary>
    private void UpdateAmountOfCards(int changedAmount)
    {
        accumulatedCards += changedAmount;
        var popupManager = GameManager.PopupManager;

        if (isActiveAndEnabled && popupManager.transform.childCount == Config.StaticChildren && !popupManager.willOpenPopup)
        {
            AnimateFlyingResources(accumulatedCards, () => 0 /* Amount is reset to zero after each openCard, so a hack for now */, "menu-heroes-icon", Sound.UI_Flying_Card, TabBarController.tabBarMenu.GetTabBarButton(TabBarController.Menu.Cards).icon.transform, null);
            accumulatedCards = 0;
        }
    }

    /// <summary>
    /// Same flow as gold, using the diamond counter and icon.
    /// </summary>
    private void UpdateAmountOfDiamonds(int changedAmount)
    {
        accumulatedDiamonds += changedAmount;
        var popupManager = GameManager.PopupManager;

        if (isActiveAndEnabled)
        {
            if (accumulatedDiamonds < 0)
            {
                // In this case it must be debug, so don't animate
                DiamondAmountLabel.text = _player.Diamonds.ToString();
                accumulatedDiamonds = 0;
            }
            else if (popupManager.transform.childCount == Config.StaticChildren && !popupManager.willOpenPopup)
            {
                AnimateFlyingResources(accumulatedDiamonds, () => _player.Diamonds, "menu-top-gem-icon", Sound.UI_Flying_Diamond, DiamondAmountIcon.transform, DiamondAmountLabel);
                accumulatedDiamonds = 0;
            }
        }
    }

    /// <summary>
    /// While active, nothing pending just rewrites the level label. Otherwise, once the popup layer
    /// is idle, a pending gain larger than the current experience points takes the level-up path,
    /// and a smaller or equal one flies into the experience icon.
    /// </summary>
    private void UpdateAmountOfXP(int changedAmount)
    {
        accumulatedXP += changedAmount;
        var popupManager = GameManager.PopupManager;

        if (isActiveAndEnabled)
        {
            if (accumulatedXP == 0)
            {
                // In this case it must be debug or reset, so update
                LevelLabel.text = _player.Team.Level.ToString();
            }
            else if (popupManager.transform.childCount == Config.StaticChildren && !popupManager.willOpenPopup)
            {
                // Example: 30 XP pending with ExperiencePoints 20 gives 20 - 30 < 0, so the
                // level-up popup runs instead of the flying animation.
                if (_player.Team.ExperiencePoints - accumulatedXP < 0)
                {
                    accumulatedXP = 0;
                    // The recursive call with zero takes the first branch and refreshes the level
                    // label.
                    UpdateAmountOfXP(accumulatedXP);
                    // Passes the team plus the configured energy and diamond rewards to the popup.
                    GameManager.PopupManager.PresentLevelUpTeamPopup(_player.Team, Config.LevelUpEnergy, Config.LevelUpDiamonds);

                    if (GameManager.Tutorial.KeyChestIntroduced)
                    {
                        // Goes through the lazily cached MapMenu property, which looks up the
                        // island page on first use.
                        MapMenu.KeyChestPresenter.PresentKeyChest(_player.KeyChest);
                    }
                }
                else
                {
                    AnimateFlyingExperience(accumulatedXP);
                    accumulatedXP = 0;
                }
            }
        }
    }

    public void UpdateEnergy()
    {
        // Does nothing while inactive; OnEnable calls this again, so changes made while hidden
        // still reach the label.
        if (isActiveAndEnabled)
        {
            Player p = GameManager.Player;
            PlayerManager playerManager = GameManager.PlayerManager;

            if (playerManager.HasInfiniteEnergy())
            {
                EnergyAmountLabel.text = "infinite".LocalizedString();
                EnergyAmountLabel.color = Color.yellow;
                m_EnergyPulsateSeq.Play();
            }
            else
            {
                EnergyAmountLabel.color = Color.white;
                m_EnergyPulsateSeq.Pause();
                // Example: 3 current energy with a maximum of 5 shows 3/5.
                EnergyAmountLabel.text = $"{p.CurrentEnergy}/{p.MaxEnergyNew}";
            }

            UpdateEnergyTimer();

            // we ask for notifications when running out of energy.
            if (p.Analytics.RanOutOfEnergy == 2 &&
                (p.Booleans & Player.BoolFlags.AskedForNotifications) == 0)
            {
                // The flag is set before the request, so the request happens only once, on an
                // update where the run-out counter equals 2.
                p.Booleans |= Player.BoolFlags.AskedForNotifications;
                GameManager.Get.RegisterForLocalNotifications(true);
            }
        }
    }

    /// <summary>
    /// Infinite-energy time takes priority over the regeneration countdown. With neither left, the
    /// text is cleared and its background made transparent. Called from Update about once per
    /// second and from UpdateEnergy.
    /// </summary>
    private void UpdateEnergyTimer()
    {
        int infiniteEnergySeconds = GameManager.PlayerManager.InfiniteEnergySecondsLeft();

        if (infiniteEnergySeconds > 0)
        {
            EnergyTimerLabel.text = Utils.FormatInfiniteCountdownTime(infiniteEnergySeconds);
            EnergyTimerBackground.color = Color.white;
        }
        else
        {
            int timer = GameManager.PlayerManager.GetTimeTillNextEnergy();
            if (timer > 0)
            {
                EnergyTimerLabel.text = Utils.FormatShortCountdownTime(timer);
                EnergyTimerBackground.color = Color.white;
            }
            else
            {
                EnergyTimerLabel.text = string.Empty;
                EnergyTimerBackground.color = Color.clear;
            }
        }
    }

    /// <summary>
    /// Spawns staggered icons that fly to target. Each arrival pulses target, plays the next step
    /// of the sound sequence and sets label to a running total, with the last arrival showing the
    /// live total. Adds its own length to flyingDelay so the next call queues behind it.
    /// </summary>
    private void AnimateFlyingResources(int amount, Func<int> totalAmount, string spriteName, string sound, Transform target, TextMeshProUGUI label, float delay = 0)
    {
        if (amount == 0)
        {
            return;
        }

        // Offset the animation here to queue it after the item upgrade
        delay += flyingDelay;

        // Limit flying animation to max 10 instances if needed
        int flyingCount = amount;
        // Example: 6 flies 6 icons; 7 flies ceil(3.5) = 4; 25 flies min(13, 10) = 10, each worth
        // 2.5.
        if (amount > 6)
        {
            flyingCount = Mathf.Min(Mathf.CeilToInt(amount / 2.0f), 10);
        }

        float amountPerObject = (float)amount / (float)flyingCount;
        // Assumes the live total already includes the delta. Example: gold 150 after +30 starts
        // the running label at 120.
        int startAmount = totalAmount() - amount;
        // Shared by every arrival callback, so a pulse still running is killed before the next
        // restarts from 1.25.
        Tween jump = null;
        Sprite sprite = GameManager.GetContent.GetSprite(spriteName);

        // The appear sound plays once, after the same delay the first icon waits.
        DOTween.Sequence().AppendInterval(delay).OnComplete(() => {
            GameManager.Sound.Play(Sound.UI_Resources_Appear, true);
        });

        // Animate all of the needed objects
        for (int i = 0; i < flyingCount; ++i)
        {
            GameObject fly = Instantiate(FlyingResourcePrefab.gameObject);
            fly.GetComponent<Image>().sprite = sprite;
            fly.transform.SetParent(transform);
            // Example: start 120 and amount 30 over 10 icons gives 3 each, so labels read 123, 126
            // and so on, with the last replaced by the live total.
            int newAmount = (int)Mathf.Round(startAmount + (amountPerObject * (i + 1)));
            // Copied per iteration so each callback keeps its own index for the sound step and the
            // last-icon check.
            int seq = i;

            AnimUtil.FlyToPosition(fly.transform, Vector2.zero, target.position, 0.6f, i * Config.FlyingResourceOffset + delay).OnComplete(() => {
                if (jump != null)
                {
                    jump.Kill();
                }

                target.localScale = Vector3.one * 1.25f;

                jump = target.DOScale(1.0f, 0.2f);

                GameManager.Sound.PlaySequence(sound, seq);

                if (label)
                {
                    // totalAmount() is read at arrival time, so changes made during the flight
                    // show on the final label.
                    label.text = seq == flyingCount - 1 ? totalAmount() + "" : newAmount + "";
                }

                Destroy(fly);
            });
        }

        // Example: 10 icons push later animations back by 10 × FlyingResourceOffset + 0.25 s.
        flyingDelay += (flyingCount * Config.FlyingResourceOffset) + 0.25f;
    }

    /// <summary>
    /// Like AnimateFlyingResources, but fixed to the experience icon with a 0.1 s stagger and no
    /// flyingDelay. It steps LevelLabel across level boundaries as icons arrive.
    /// </summary>
    private void AnimateFlyingExperience(int amount)
    {
        if (amount == 0)
        {
            return;
        }

        Transform target = ExperienceIcon.transform;
        Sprite sprite = GameManager.GetContent.GetSprite("deck-level-bg");
        int flyingCount = amount;
        float amountPerObject = 1.0f;
        int startAmount = _player.Team.ExperiencePoints - amount;

        // Limit flying animation to max 10 instances if needed
        if (amount > 10)
        {
            // Only gains above 10 are split. Example: 25 XP gives 10 icons of 2.5, while 8 XP
            // gives 8 icons of 1.
            flyingCount = Mathf.Min(Mathf.CeilToInt(amount / 2.0f), 10);
            amountPerObject = (float)amount / (float)flyingCount;
        }

        Config.TeamLevel currentLevel;
        // A negative start means the gain crossed into the current level; adding that level's
        // experience value converts it back. Example: -15 with a value of 40 gives 25.
        if (startAmount < 0)
        {
            // Started animating when overflowed to new level
            currentLevel = _player.Team.CurrentLevel;
            startAmount = currentLevel.experience + startAmount;
        }
        else if (_player.Team.HasNextLevel)
        {
            currentLevel = _player.Team.NextLevel;
        }
        else
        {
            currentLevel = _player.Team.CurrentLevel;
        }

        // Shared across arrivals so each new pulse kills the previous one.
        Tween jump = null;

        GameManager.Sound.Play(Sound.UI_Resources_Appear, true);

        for (int i = 0; i < flyingCount; ++i)
        {
            GameObject fly = Instantiate(FlyingResourcePrefab.gameObject);
            fly.GetComponent<Image>().sprite = sprite;
            fly.transform.SetParent(transform);
            int newAmount = (int)Mathf.Round(startAmount + (amountPerObject * (i + 1)));
            int seq = i;

            AnimUtil.FlyToPosition(fly.transform, Vector2.zero, target.position, 0.6f, i * 0.1f).OnComplete(() => {
                if (jump != null)
                {
                    jump.Kill();
                }

                target.localScale = Vector3.one * 1.25f;

                jump = target.DOScale(1.0f, 0.2f);

                GameManager.Sound.PlaySequence(Sound.UI_Flying_Diamond, seq);

                // Update label between flyings in case of overflowing to next level
                if (newAmount >= currentLevel.experience)
                {
                    // Reaching the current threshold refreshes the level label and moves the
                    // threshold to the next level when one exists.
                    startAmount -= currentLevel.experience;
                    LevelLabel.text = _player.Team.CurrentLevel.level.ToString();

                    if (_player.Team.HasNextLevel)
                    {
                        currentLevel = _player.Team.NextLevel;
                    }
                }

                // Make sure atleast the last of the flying resources updates the label in case there are no levelups
                if (seq == flyingCount - 1 && _player.Team.HasNextLevel)
                {
                    // While a next level exists, the final arrival always rewrites the level
                    // label.
                    LevelLabel.text = _player.Team.CurrentLevel.level.ToString();
                }

                Destroy(fly);
            });
        }
    }

    // MARK: Events from the Model

    private void OnDiamondAmountChanged(Player listenedPlayer, int changedAmount)
    {
        // A fresh model change restarts the queue delay at zero, so it is not offset by animations
        // queued earlier.
        flyingDelay = 0;

        // Changes for any player other than the current one are ignored.
        if (_player == listenedPlayer)
        {
            UpdateAmountOfDiamonds(changedAmount);
        }
    }

    private void OnGoldAmountChanged(Player listenedPlayer, int changedAmount)
    {
        flyingDelay = 0;

        if (_player == listenedPlayer)
        {
            UpdateAmountOfGold(changedAmount);
        }
    }

    private void OnCardsAmountChanged(Player listenedPlayer, int changedAmount)
    {
        flyingDelay = 0;

        if (_player == listenedPlayer)
        {
            UpdateAmountOfCards(changedAmount);
        }
    }

    /// <summary>
    /// When the count drops to zero, the deltas held back while popups were open are flushed.
    /// </summary>
    private void OnPopupCountChange(int openedPopups)
    {
        currentlyOpenPopups = openedPopups;

        if (openedPopups == 0)
        {
            CheckAccumulatedValues();
        }
    }

    /// <summary>
    /// Forwards every XP change whichever player sent it, and leaves flyingDelay untouched.
    /// </summary>
    private void TeamXPChanged(Player player, int experience)
    {
        UpdateAmountOfXP(experience);
    }

    /// <summary>
    /// Any energy change refreshes the amount label, the pulse state and the timer.
    /// </summary>
    private void EnergyChanged(Player player)
    {
        UpdateEnergy();
    }

    /// <summary>
    /// Registered on the tab scroll view in OnEnable; its body is empty, so scrolling triggers
    /// nothing here.
    /// </summary>
    private void OnScrollViewDidMove(Vector2 pos) { }
}
