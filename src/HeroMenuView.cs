/*
 * Builds the hero collection screen: one card container per colour in COLOR_ORDER, filled in turn
 * with team heroes, unused heroes, locked not-owned heroes and then unknown placeholders until
 * each holds Config.MaxHeroesPerColor cards. Each real hero's card is kept by HeroIdentifier, so
 * card-change and level-up events from the player manager, subscribed in Start and removed in
 * OnDestroy, can re-present that card and move a newly unlocked one ahead of locked ones. Tapping
 * or force-touching a card opens its detail popup through HeroMenuPopupPresenter.
 */
using System.Collections.Generic;
using Game.Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(HeroMenuPopupPresenter))]
[RequireComponent(typeof(MobileScrollRect))]
public class HeroMenuView : MonoBehaviour
{
    /// <summary>
    /// Sets the top-to-bottom order of the colour containers; a hero whose colour is not listed has
    /// no container, and the lookup in SetupData throws for it.
    /// </summary>
    static readonly StoneColor[] COLOR_ORDER = { StoneColor.Blue, StoneColor.Yellow, StoneColor.Green, StoneColor.Purple, StoneColor.Red };

    [Header("Prefab References")]
    public GameObject _HeroCardContainer;
    public GameObject _HeroCardPrefab;

    [Header("UI References")]
    public Transform _HeroCardContainerParent;

    HeroMenuPopupPresenter m_PopupPresenter;
    /// <summary>
    /// Keyed by HeroIdentifier; Dictionary.Add throws if two heroes in the three lists share an
    /// identifier. Placeholders are not stored.
    /// </summary>
    Dictionary<int, HeroPresenter> m_HeroPresenters;

    public Player player { get; private set; }
    public PlayerManager playerManager { get; private set; }

    void Awake()
    {
        player = GameManager.Model.player;
        playerManager = GameManager.Model.playerManager;

        m_PopupPresenter = GetComponent<HeroMenuPopupPresenter>();
    }

    void Start()
    {
        playerManager = GameManager.Model.playerManager;
        playerManager.OnHeroCollectedCardsChanged += UpdateHero;
        playerManager.OnHeroLevelChanged += HeroDidUpgrade;

        SetupData();
    }

    void OnDestroy()
    {
        playerManager.OnHeroCollectedCardsChanged -= UpdateHero;
        playerManager.OnHeroLevelChanged -= HeroDidUpgrade;
    }

    void SetupData()
    {
        var colorContainerParents = new Dictionary<StoneColor, RectTransform>();
        Player player = GameManager.Player;

        var heroEquipList = player.Team.MemberHeroes;
        m_HeroPresenters = new Dictionary<int, HeroPresenter>();

        // create color container in order
        for (int i = 0, c = COLOR_ORDER.Length; i < c; i++)
        {
            colorContainerParents.Add(COLOR_ORDER[i], AddHeroContainer(COLOR_ORDER[i]));
        }

        // add heroes to the team members
        for (int i = 0, c = heroEquipList.Length; i < c; i++)
        {
            var hero = heroEquipList[i].Hero;
            var presenter = AddHeroPresenter(hero, colorContainerParents[hero.Definition.color]);
            m_HeroPresenters.Add(hero.HeroIdentifier, presenter);
        }

        // add unused heroes
        for (int i = 0, c = GameManager.Player.UnusedHeroes.Length; i < c; i++)
        {
            var hero = GameManager.Player.UnusedHeroes[i];
            var presenter = AddHeroPresenter(hero, colorContainerParents[hero.Definition.color]);
            m_HeroPresenters.Add(hero.HeroIdentifier, presenter);
        }

        // add not owned members
        Game.Model.Hero[] notOwnedHeroes = GameManager.Player.NotOwnedHeroes;
        for (int i = 0, c = notOwnedHeroes.Length; i < c; i++)
        {
            var hero = notOwnedHeroes[i];
            var presenter = AddHeroPresenter(hero, colorContainerParents[hero.Definition.color], false);
            m_HeroPresenters.Add(hero.HeroIdentifier, presenter);
        }

        // add unknown member up to the max heroes
        for (int i = 0, c = COLOR_ORDER.Length; i < c; i++)
        {
            StoneColor color = COLOR_ORDER[i];
            var colorContainer = colorContainerParents[color];
            // childCount includes every card, so a colour with 3 real heroes and a maximum of 8
            // gets 5 placeholders; one already at the maximum gets none.
            while (colorContainer.childCount < Config.MaxHeroesPerColor)
            {
                AddUnknownHeroPresenter(color, colorContainer);
            }
        }
    }

    RectTransform AddHeroContainer(StoneColor color)
    {
        var instance = GameObject.Instantiate(_HeroCardContainer);
        var rectTransform = instance.transform as RectTransform;
        rectTransform.SetParent(_HeroCardContainerParent, false);

        return rectTransform;
    }

    HeroPresenter AddHeroPresenter(Game.Model.Hero hero, RectTransform parent, bool unlocked = true)
    {
        HeroPresenter presenter = SetupPresenter(parent);
        presenter.PresentHero(hero, unlocked);

        return presenter;
    }

    HeroPresenter AddUnknownHeroPresenter(StoneColor stoneColor, RectTransform parent)
    {
        HeroPresenter presenter = SetupPresenter(parent);
        presenter.PresentUnknownHero(stoneColor);

        return presenter;
    }

    /// <summary>
    /// Every card, placeholder or not, gets tap and force-touch listeners that capture its own
    /// presenter, so each handler knows which card fired.
    /// </summary>
    HeroPresenter SetupPresenter(RectTransform parent)
    {
        var instance = GameObject.Instantiate(_HeroCardPrefab);
        instance.transform.SetParent(parent, false);

        var presenter = instance.GetComponent<HeroPresenter>();

        var button = presenter.GetComponent<Button>();
        if (button)
        {
            button.onClick.AddListener(() => { OnHeroPresenterSelected(presenter); });
        }

        var buttonForceTouch = presenter.GetComponent<ButtonForceTouch>();
        if (buttonForceTouch)
        {
            buttonForceTouch.onForceTouch.AddListener((float pressure) => { OnForceTouch(presenter, pressure); });
            buttonForceTouch.onForceTouchEnd.AddListener((bool cancelled) => { OnForceTouchEnd(presenter, cancelled); });
        }

        return presenter;
    }

    public void UpdateHero(Game.Model.Hero hero)
    {
        if (hero == null)
        {
            return;
        }

        HeroPresenter presenter;
        if (m_HeroPresenters.TryGetValue(hero.HeroIdentifier, out presenter))
        {
            // Unlock state comes from whether the player now owns the hero, not from the list the
            // card was built from.
            bool unlocked = GameManager.PlayerManager.HasHero(hero.HeroIdentifier);
            
            presenter.PresentHero(hero, unlocked);

            // Moves the card up past the locked cards directly before it, stopping at the first
            // unlocked one; e.g. [owned, owned, locked, locked, this] moves this from index 4 to
            // 2. Every child must carry a HeroPresenter, since its Unlocked flag is read.
            if (unlocked)
            {
                Transform container = presenter.transform.parent;
                int index = presenter.transform.GetSiblingIndex();
                for (int i = index - 1; i >= 0; i--)
                {
                    var last = container.GetChild(i).GetComponent<HeroPresenter>();
                    if (last.Unlocked)
                    {
                        break;
                    }

                    index = i;
                }

                presenter.transform.SetSiblingIndex(index);
            }
        }
        else
        {
            Log.e("Cannot update hero %@ that doesn't have a presenter", hero.HeroIdentifier);
        }
    }

    #region Event Handling

    public PopupView OpenHeroDetailPopup(Game.Model.Hero hero)
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown, true);

        // Only owned heroes open a popup; others get a floating message and null is returned.
        if (hero != null && GameManager.PlayerManager.HasHero(hero.HeroIdentifier))
        {
            // Clearing the new flag also refreshes the tab bar badges and saves the player data.
            if (hero.IsNew)
            {
                hero.New = 0;
                GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
                GameManager.PlayerManager.Save();
            }

            Dictionary<string, object> paramsComparison = new Dictionary<string, object>()
            {
                { "CharacterID", hero.HeroIdentifier.ToString() }
            };
            GameManager.Get.TrackFlurry("UI_Click_CharacterInfo", paramsComparison, true);

            return m_PopupPresenter.PresentHeroDetailsPopup(hero);
        }
        else
        {
            GameManager.FloatingLabelManager.ShowMessage("no_heroes_label".LocalizedString(), false);
        }
        return null;
    }

    /// <summary>
    /// HideNewBadge runs even for placeholders and locked heroes, before OpenHeroDetailPopup
    /// decides whether anything opens.
    /// </summary>
    void OnHeroPresenterSelected(HeroPresenter heroPresenter)
    {
        heroPresenter.HideNewBadge();

        OpenHeroDetailPopup(heroPresenter.Hero);
    }

    void OnForceTouch(HeroPresenter presenter, float pressure)
    {
        if (presenter.Hero == null || !presenter.Unlocked)
        {
            return;
        }
        // InverseLerp clamps pressure from 1.5 to 4 into 0 to 1, giving a scale from 1.0 to 1.3;
        // e.g. pressure 2.75 gives 0.5 and scale 1.15.
        presenter.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.3f, Mathf.InverseLerp(1.5f, 4f, pressure));
    }

    void OnForceTouchEnd(HeroPresenter presenter, bool cancelled)
    {
        presenter.transform.localScale = Vector3.one;
        // Only an uncancelled release selects the card, the same path as a tap.
        if (!cancelled)
        {
            OnHeroPresenterSelected(presenter);
        }
    }

    void HeroDidUpgrade(Player player, Game.Model.Hero hero)
    {
        // The card is re-presented before the analytics event, which sends the id prefixed with
        // "ID" and the new level.
        UpdateHero(hero);
        Dictionary<string, object> paramsComparison = new Dictionary<string, object>()
        {
            { "HeroID","ID" + hero.HeroIdentifier.ToString()},
            { "HeroNewLevel",hero.CurrentLevel.level.ToString()}
        };
        GameManager.Get.TrackFlurry("UpgradedHero", paramsComparison, true);
    }
    
    #endregion
}
