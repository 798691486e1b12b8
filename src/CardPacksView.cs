/*
 * Shows up to three daily card packs from the store provider in a fixed pool of presenter
 * instances, and keeps a countdown to UTC midnight on a label. Awake builds the pool before
 * OnEnable subscribes to the player manager's hero events, which refresh only the presenters
 * showing the affected hero. Each whole second of unscaled time, Update redraws the countdown.
 * When the player's card packs have expired, it reloads the store view's packs, re-presents this
 * view's packs and replays their staggered intro.
 */
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CardPacksView : MonoBehaviour
{
    /// <summary>
    /// Size of the presenter pool; ReloadData shows at most this many packs and hides the rest.
    /// </summary>
    private const int PooledCards = 3;

    [Header("Prefab Reference")]
    public GameObject _HeroDailyCardPresenterPrefab;
    [Header("UI References")]
    public RectTransform _DailyCardsTitle;
    public RectTransform _DailyCardsContainer;
    public TextMeshProUGUI _CounterLabel;
    public CardPackSelected OnCardPackSelected;

    int m_SecondsTillOpening;
    /// <summary>
    /// Whole second of unscaled time seen in the previous frame; it starts at zero, so Update first
    /// fires once unscaled time reaches one second.
    /// </summary>
    int m_CurrentSecond;
    CardPackPresenter[] m_CardPackPresenters;

    public delegate void CardPackSelected(CardPackPresenter presenter);

    void Awake()
    {
        m_CardPackPresenters = new CardPackPresenter[PooledCards];
        for (int i = 0, length = m_CardPackPresenters.Length; i < length; i++)
        {
            GameObject dailyPresenter = Instantiate(_HeroDailyCardPresenterPrefab);
            dailyPresenter.transform.SetParent(_DailyCardsContainer, false);
            var cardPackPresenter = dailyPresenter.GetComponent<CardPackPresenter>();
            // The lambda captures this iteration's local, so each button reports its own presenter
            // to OnCardPackSelected.
            cardPackPresenter._Button.onClick.AddListener(() => OnCardPackSelected(cardPackPresenter));

            m_CardPackPresenters[i] = cardPackPresenter;
            // Presenters start hidden until ReloadData assigns them a pack.
            dailyPresenter.SetActive(false);
        }
    }

    void OnEnable()
    {
        GameManager.Model.playerManager.OnHeroCollectedCardsChanged += UpdateHero;
        GameManager.Model.playerManager.OnHeroLevelChanged += HeroDidUpgrade;
        for (int i = 0, length = m_CardPackPresenters.Length; i < length; i++)
        {
            m_CardPackPresenters[i].UpdateProgressBar();
        }
    }

    void OnDisable()
    {
        // Unsubscribing mirrors OnEnable, so a disabled view receives no hero events and repeated
        // enable cycles do not stack handlers.
        GameManager.Model.playerManager.OnHeroCollectedCardsChanged -= UpdateHero;
        GameManager.Model.playerManager.OnHeroLevelChanged -= HeroDidUpgrade;
    }

    void UpdateHeroProgess(Game.Model.Hero hero)
    {
        for (int i = 0, length = m_CardPackPresenters.Length; i < length; i++)
        {
            // Only presenters whose Hero equals the changed hero redraw their progress bar.
            if (m_CardPackPresenters[i].Hero == hero)
            {
                m_CardPackPresenters[i].UpdateProgressBar();
            }
        }
    }

    public void SetVisible(bool visible)
    {
        // Toggling enabled runs OnEnable or OnDisable, so hiding the view also drops its event
        // subscriptions and stops Update.
        enabled = visible;
        _DailyCardsTitle.gameObject.SetActive(visible);
        _DailyCardsContainer.gameObject.SetActive(visible);
    }

    void Update()
    {
        // Fires once per change of whole second: if the last frame at 4.9 s stored 4 and this
        // frame at 5.01 s gives 5, then 5 - 4 is not zero and the label updates.
        if ((int)Time.unscaledTime - m_CurrentSecond != 0)
        {
            m_SecondsTillOpening = GameManager.SecondsTillUTCMidnight;
            _CounterLabel.text = string.Format("daily_cards_counter".LocalizedString(), Utils.FormatCountdownFullTime(m_SecondsTillOpening));

            // On expiry the store view reloads its packs first, then this view re-presents them
            // from the provider and animates them in.
            if (GameManager.PlayerManager.CardPacksExpired(GameManager.CurrentUTCTime))
            {
                var storeView = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView((int)MainMenuView.Tab.Store).GetComponent<StoreView>();
                storeView.ReloadCardPacks();
                ReloadData();
                AnimateCardsIntroduction();
            }
        }
        m_CurrentSecond = (int)Time.unscaledTime;
    }

    public void ReloadData()
    {
        for (int i = 0, length = m_CardPackPresenters.Length; i < length; i++)
        {
            var presenter = m_CardPackPresenters[i];
            // Presenter i shows pack i; with two packs, presenters 0 and 1 are shown and presenter
            // 2 is hidden.
            if (i < GameManager.Store.Provider.CardPacks.Length)
            {
                var cardPack = GameManager.Store.Provider.CardPacks[i];
                presenter.gameObject.SetActive(true);
                presenter.Present(cardPack);
            }
            else
            {
                presenter.gameObject.SetActive(false);                
            }
        }
    }

    public void AnimateCardsIntroduction()
    {
        for (int i = 0, length = m_CardPackPresenters.Length; i < length; i++)
        {
            if (!m_CardPackPresenters[i].gameObject.activeSelf)
            {
                continue;
            }
            // Delays grow by 0.2 s per index: 0.15, 0.35 and 0.55 s for three active presenters.
            m_CardPackPresenters[i].AnimateCardIntroduction(0.15f + i * 0.2f);
        }
    }

    void UpdateHero(Game.Model.Hero hero)
    {
        UpdateHeroProgess(hero);
    }

    void HeroDidUpgrade(Player player, Game.Model.Hero hero)
    {
        UpdateHeroProgess(hero);
    }
}
