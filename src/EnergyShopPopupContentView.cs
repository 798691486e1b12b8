/*
 * Runs an energy shop popup with three options: refill energy, buy infinite energy, or open the
 * spin wheel. Present wires the buttons, fills cost and description labels, hides the spin wheel
 * row when the tutorial says so, and refreshes both timers once. After that, Update refreshes them
 * about once per second. A purchase tap disables both purchase buttons and sets
 * m_PauseButtonUpdate, so the timer refresh leaves them alone while the store confirmation is
 * open. Present must run before Update refreshes, because m_SpinWheel is assigned only there.
 */
using Game.Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EnergyShopPopupContentView : MonoBehaviour {

    public TMPro.TextMeshProUGUI _energyAmountLabel;
    public TMPro.TextMeshProUGUI _timerEnergy;
    public LayoutElement _layoutElement;

    public PopupOptionPanel _refillEnergyOption;
    public PopupOptionPanel _infiniteEnergyOption;
    public PopupOptionPanel _spinWheelOption;

    /// <summary>
    /// Unscaled seconds since the last refresh; only the fractional part is kept after each tick.
    /// </summary>
    float m_CumulatedTime;
    SpinWheel m_SpinWheel;
    /// <summary>
    /// Closes the hosting popup; it is called before a purchase proceeds or the spin wheel opens.
    /// </summary>
    UnityAction m_Dismiss;

    // for avoiding spamming buttons
    bool m_PauseButtonUpdate;

    public void Present(UnityAction dismiss)
    {
        _refillEnergyOption._button.onClick.AddListener(OnRefillEnergyTap);
        _infiniteEnergyOption._button.onClick.AddListener(OnInfiniteEnergyTap);
        _spinWheelOption._button.onClick.AddListener(OnSpinWheelTap);

        _refillEnergyOption._buttonLabel.text = Config.EnergyRefillGemCost + string.Empty;

        // Dividing by 3600 turns the duration from seconds into hours, so 7200 seconds shows as 2.
        _infiniteEnergyOption._description.text = string.Format(StringExtensions.LocalizedString("energy_infinite_d"), Config.SecondsEnergyInfinite / 3600);
        _infiniteEnergyOption._buttonLabel.text = Config.EnergyInfiniteGemCost + string.Empty;

        if (!GameManager.Tutorial.ShowSpinWheel)
        {
            _spinWheelOption.gameObject.SetActive(false);
            // Shrinks the content to fit the two remaining rows once the spin wheel row is hidden.
            _layoutElement.preferredHeight = 450;
        }

        m_SpinWheel = GameManager.Player.SpinWheel;
        m_Dismiss = dismiss;
        
        // Fills the labels immediately instead of waiting for the first one-second tick.
        UpdateEnergyTimer();
        UpdateSpinWheelTimer();
    }

    void Update()
    {
        // Unscaled time keeps the countdowns moving even when Time.timeScale is 0.
        m_CumulatedTime += Time.unscaledDeltaTime;
        if (m_CumulatedTime > 1)
        {
            // Keeps the leftover fraction: 1.03 becomes 0.03. A long 2.5-second frame gives 0.5
            // and only one refresh.
            m_CumulatedTime -= Mathf.Floor(m_CumulatedTime);

            UpdateEnergyTimer();
            UpdateSpinWheelTimer();
        }
    }

    void UpdateEnergyTimer()
    {
        Player player = GameManager.Player;
        PlayerManager playerManager = GameManager.PlayerManager;


        int infiniteEnergySecondsLeft = GameManager.PlayerManager.InfiniteEnergySecondsLeft();
        // While infinite energy is active, the energy count is replaced by an "infinite" countdown
        // and both purchase buttons are disabled. The early return skips the normal count display.
        if (infiniteEnergySecondsLeft > 0)
        {
            _energyAmountLabel.text = StringExtensions.LocalizedString("infinite");
            _timerEnergy.text = string.Format(StringExtensions.LocalizedString("over_in"), Utils.FormatInfiniteCountdownTime(infiniteEnergySecondsLeft));

            // Skipped while a confirmation is pending, so SetButtonsActive keeps control of the
            // buttons.
            if(!m_PauseButtonUpdate)
            {
                _refillEnergyOption._button.interactable = false;
                _infiniteEnergyOption._button.interactable = false;
            }

            return;
        }

        int timeTillNextEnergy = GameManager.PlayerManager.GetTimeTillNextEnergy();

        // Refill is tappable only while GetTimeTillNextEnergy reports a positive wait. At zero the
        // button is disabled and the timer label is cleared.
        if(!m_PauseButtonUpdate)
            _refillEnergyOption._button.interactable = timeTillNextEnergy > 0;

        _energyAmountLabel.text = string.Format("{0}/{1}", player.CurrentEnergy, player.MaxEnergyNew);
        _timerEnergy.text = timeTillNextEnergy > 0 ? string.Format(StringExtensions.LocalizedString("more_in"), Utils.FormatShortCountdownTime(timeTillNextEnergy)) : string.Empty;
    }

    void UpdateSpinWheelTimer()
    {
        SpinWheel.Status spinWheelStatus = m_SpinWheel.CurrentStatus;

        // "go" is written only when the button turns interactable, not on every tick. While the
        // wheel isn't ready, the countdown is rewritten each second, with fractional seconds
        // truncated by the int cast.
        if (spinWheelStatus == SpinWheel.Status.ReadyToSpin)
        {
            if (!_spinWheelOption._button.interactable)
            {
                _spinWheelOption._button.interactable = true;
                _spinWheelOption._buttonLabel.text = StringExtensions.LocalizedString("go");
            }
        }
        else
        {
            if (_spinWheelOption._button.interactable)
            {
                _spinWheelOption._button.interactable = false;
            }

            _spinWheelOption._buttonLabel.text = Utils.FormatShortCountdownTime((int)m_SpinWheel.SecondsTillOpening);
        }
    }

    /// <summary>
    /// Also sets the pause flag that stops UpdateEnergyTimer from overriding interactable. Toggling
    /// enabled off and on makes each button re-run its enable handling after the change. The spin
    /// wheel button is not affected.
    /// </summary>
    void SetButtonsActive(bool active)
    {
        m_PauseButtonUpdate = !active;
        _refillEnergyOption._button.interactable = active;
        _refillEnergyOption._button.enabled = false;
        _refillEnergyOption._button.enabled = true;

        _infiniteEnergyOption._button.interactable = active;
        _infiniteEnergyOption._button.enabled = false;
        _infiniteEnergyOption._button.enabled = true;
    }

    /// <summary>
    /// Opens the store's confirmation popup for the refill pack. On confirm, it closes this popup
    /// and the confirmation, then buys; if BuyEnergyRefill fails, it offers a shortcut to the store
    /// tab's diamond section. On cancel, it only re-enables the purchase buttons.
    /// </summary>
    void OnRefillEnergyTap()
    {
        SetButtonsActive(false);

        StoreView sv = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();

        RefillEnergy refillEnergyPack = GameManager.Store.Provider.RefillEnergyPack;
        bool canBuyEnergyRefill = GameManager.Store.CanBuyEnergyRefill();

        sv.PresentConfirmationPopupForProduct(refillEnergyPack, canBuyEnergyRefill, (popup) =>
        {
            m_Dismiss?.Invoke();
            popup.Dismiss();

            if (!GameManager.Store.BuyEnergyRefill())
            {
                sv.PresentToFewDiamondsPopup(()=> {
                    GameManager.MainMenu.TabBarController.SelectedIndex = TabBarController.Menu.Store;
                    sv.ScrollToDiamondStore();
                }, null);
            }
        },
        () =>
        {
            SetButtonsActive(true);
        });
    }
    
    /// <summary>
    /// Same flow as OnRefillEnergyTap, but for the infinite energy pack and BuyInfiniteEnergy.
    /// </summary>
    void OnInfiniteEnergyTap()
    {
        SetButtonsActive(false);

        StoreView sv = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();

        InfiniteEnergy infiniteEnergyPack = GameManager.Store.Provider.InfiniteEnergyPack;
        bool canBuyInfiniteEnergy = GameManager.Store.CanBuyInfiniteEnergy();

        sv.PresentConfirmationPopupForProduct(infiniteEnergyPack, canBuyInfiniteEnergy, (popup) =>
        {
            m_Dismiss?.Invoke();
            popup.Dismiss();

            if (!GameManager.Store.BuyInfiniteEnergy())
            {
                sv.PresentToFewDiamondsPopup(()=> {
                    GameManager.MainMenu.TabBarController.SelectedIndex = TabBarController.Menu.Store;
                    sv.ScrollToDiamondStore();
                }, null);
            }
        },
        () =>
        {
            SetButtonsActive(true);
        });
    }
    
    void OnSpinWheelTap()
    {
        // Closes this popup first, then presents the spin wheel with the map's chest UI refresh as
        // its callback.
        m_Dismiss();
        GameManager.PopupManager.PresentSpinWheel(GameManager.MainMenu.MapMenu.SpinWheelPresenter.UpdateChestUI);
    }
}
