/*
 * Builds and runs an in-battle panel for swapping team heroes, with one column per stone color,
 * until the first valid board selection. Start wires the two buttons, sets the panel height on
 * thin devices and calls Present. Present fills each column in a fixed order: the current member
 * first, then owned unused heroes, then locked not-owned heroes, then unknown placeholders up to
 * Config.MaxHeroesPerColor. Board selection events show or hide hero HP bars and the change
 * button. Once a selection reaches the board minimum, the panel hides and unsubscribes itself.
 * SwitchHero depends on the member card being child 0 of its column, which holds because Present
 * adds members first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Game.Model;
using System;

public class HeroSwitchPanel : MonoBehaviour {

    [Header("Prefab References")]
    public GameObject _HeroSwitchColumnPrefab;
    public GameObject _HeroSwitchPresenterPrefab;

    [Header("UI References")]
    public Button _ChangeHuntersButton;
    public Button _ContinueButton;

    public CanvasGroup _HeroSwitcherCG;

    /// <summary>
    /// Maps each team member's stone color to its column; built in Present and read by SwitchHero.
    /// Dictionary.Add throws if two members share a color.
    /// </summary>
    Dictionary<StoneColor, RectTransform> m_ColumnDictionary;

    /// <summary>
    /// Punch tweens from the last swap, kept so that a quick second swap can complete them before
    /// starting new ones.
    /// </summary>
    private Tween m_OldHeroTween;
    private Tween m_NewHeroTween;

    public void Start() {
        _ChangeHuntersButton.onClick.AddListener(OnChangeHuntersClick);
        _ContinueButton.onClick.AddListener(OnContinueClick);

        // On thin devices only the height is changed, to 525; the width in sizeDelta is kept.
        if (ScreenFit.ThinDevice) {
            RectTransform rectT = (RectTransform)transform;
            Vector2 v = rectT.sizeDelta;
            v.y = 525f;
            rectT.sizeDelta = v;
        }

        // Runs after the buttons are wired; its ShowHunterSwitchPanel(false) call leaves the
        // change button showing and Continue hidden.
        Present();
    }

    // ------------------------------------------------------------------------
    public void OnEnable() {
        // These handlers are removed only in StoppedSelection, once a selection meets the board
        // minimum.
        GameManager.Board.OnStartedSelection += SelectionStarted;
        GameManager.Board.OnStoppedSelection += StoppedSelection;
    }

    // ------------------------------------------------------------------------
    private void SelectionStarted(Tile tile) {
        // While a selection is in progress, HP bars are shown and the change button is hidden, so
        // the panel cannot be opened mid-selection.
        for (int i = 0; i < GameManager.Battle.heroes.Length; i++) {
            GameManager.Battle.heroes[i].hBase.hpBarCG.alpha = 1;
        }
        _ChangeHuntersButton.gameObject.SetActive(false);
    }

    // ------------------------------------------------------------------------
    private void StoppedSelection(int num, int nstatic) {
        // Example with a minimum of 3: a 2-tile selection restores the button and hides the HP
        // bars again, while a 3-tile one hides the panel and unsubscribes, so later selections no
        // longer reach it.
        if (num >= GameManager.Board.minimumSelection) {
            SetVisible(false);
            GameManager.Board.OnStartedSelection -= SelectionStarted;
            GameManager.Board.OnStoppedSelection -= StoppedSelection;
        } else {
            _ChangeHuntersButton.gameObject.SetActive(true);
            for (int i = 0; i < GameManager.Battle.heroes.Length; i++) {
                GameManager.Battle.heroes[i].hBase.hpBarCG.alpha = 0;
            }
        }
    }

    // ------------------------------------------------------------------------
    public void Present() {
        // Rebuilt on every Present call; the column prefabs are instantiated fresh below.
        m_ColumnDictionary = new Dictionary<StoneColor, RectTransform>();
        Player p = GameManager.Player;

        int i;
        int count;

        RectTransform rectT;

        HeroEquip[] members = p.Team.MemberHeroes;
        // Create the columns
        i = 0;
        count = members.Length;
        for (; i < count; i++) {
            GameObject columnGO = GameObject.Instantiate(_HeroSwitchColumnPrefab);
            rectT = (RectTransform)columnGO.transform;
            rectT.SetParent(_HeroSwitcherCG.transform, false);
            // Each member's card is the first child added to its column, which SwitchHero relies
            // on.
            m_ColumnDictionary.Add(members[i].Hero.Definition.color, rectT);

            HeroInGamePresenter newHeroPresenter = AddHeroSwitchPresenter(members[i].Hero, rectT, false);
            newHeroPresenter._HeroButton.onClick.AddListener(() => {
                GameManager.FloatingLabelManager.ShowMessage("hunter_already_assigned".LocalizedString(), true);
            });
        }

        // Add the hunters you have
        i = 0;
        // Unused heroes go into their color's column; the indexer throws KeyNotFoundException if
        // no member has that color.
        count = GameManager.Player.UnusedHeroes.Length;
        for (; i < count; i++) {
            // A loop-local copy, so each click lambda captures its own hero rather than a shared
            // loop variable.
            Game.Model.Hero currentHero = GameManager.Player.UnusedHeroes[i];

            HeroInGamePresenter presenter = AddHeroSwitchPresenter(currentHero, m_ColumnDictionary[currentHero.Definition.color], false);
            presenter._HeroButton.onClick.AddListener(() => SwitchHero(currentHero, presenter));
        }

        // Add the hunters you don't own yet
        Game.Model.Hero[] nonMembers = GameManager.Player.NotOwnedHeroes;
        i = 0;
        count = nonMembers.Length;
        for (; i < count; i++) {
            // Not-owned heroes whose color has no column are skipped, unlike unused heroes.
            if (m_ColumnDictionary.ContainsKey(nonMembers[i].Definition.color)) {
                HeroInGamePresenter presenter = AddHeroSwitchPresenter(nonMembers[i], m_ColumnDictionary[nonMembers[i].Definition.color], true);
                presenter._HeroButton.onClick.AddListener(() => {
                    GameManager.FloatingLabelManager.ShowMessage("hunter_not_found".LocalizedString(), true);
                });
            }
        }

        i = 0;
        count = members.Length;
        for (; i < count; i++) {
            StoneColor currentColor = members[i].Hero.Definition.color;
            rectT = m_ColumnDictionary[currentColor];

            // SetParent updates childCount at once, so this pads each column to MaxHeroesPerColor;
            // a column already at or above that count gets nothing.
            while (rectT.childCount < Config.MaxHeroesPerColor) {
                GameObject presenter = GameObject.Instantiate(_HeroSwitchPresenterPrefab);
                presenter.transform.SetParent(rectT, false);

                HeroInGamePresenter p2 = presenter.GetComponent<HeroInGamePresenter>();
                p2.PresentUnkownHero(currentColor);
                p2._HeroButton.onClick.AddListener(() => {
                    GameManager.FloatingLabelManager.ShowMessage("hunter_not_found".LocalizedString(), true);
                });
            }
        }

        // Starts collapsed: the switcher is hidden, the change button shown, and the board
        // unpaused through SetPaused(false, ...).
        ShowHunterSwitchPanel(false);
        
        i = 0;
        // HP bars stay hidden while the panel is in play; SelectionStarted shows them again.
        for (; i < GameManager.Battle.heroes.Length; i++) {
            GameManager.Battle.heroes[i].hBase.hpBarCG.alpha = 0;
        }
    }

    // ------------------------------------------------------------------------
    public void ShowHunterSwitchPanel(bool show) {
        // Opening pauses the board and shows Continue; closing resumes the board and shows the
        // change button again.
        _HeroSwitcherCG.alpha = show ? 1 : 0;
        _HeroSwitcherCG.interactable = show;
        _HeroSwitcherCG.blocksRaycasts = show;

        _ChangeHuntersButton.gameObject.SetActive(!show);
        _ContinueButton.gameObject.SetActive(show);

        GameManager.Board.SetPaused(show, true, true);
    }

    // ------------------------------------------------------------------------
    public void SetVisible(bool visible) {
        // Unlike ShowHunterSwitchPanel, this changes only the canvas group and leaves the buttons
        // and the board pause state untouched.
        _HeroSwitcherCG.alpha = visible ? 1 : 0;
        _HeroSwitcherCG.blocksRaycasts = visible;
        _HeroSwitcherCG.interactable = visible;
    }

    // ------------------------------------------------------------------------
    private HeroInGamePresenter AddHeroSwitchPresenter(Game.Model.Hero hero, RectTransform parent, bool locked) {
        GameObject newHeroPresenter = GameObject.Instantiate(_HeroSwitchPresenterPrefab);
        newHeroPresenter.transform.SetParent(parent, false);

        HeroInGamePresenter switchPresenter = newHeroPresenter.GetComponent<HeroInGamePresenter>();
        switchPresenter.Present(hero, locked);

        return switchPresenter;
    }

    // ------------------------------------------------------------------------
    private void SwitchHero(Game.Model.Hero newHero, HeroInGamePresenter presenter) {
        // The new hero takes the team slot of its own color, and the two cards swap contents.
        RectTransform parentContainer = m_ColumnDictionary[newHero.Definition.color];
        // Child 0 is the member card because Present adds members before any other card in the
        // column.
        HeroInGamePresenter activeHeroPresenter = parentContainer.GetChild(0).GetComponent<HeroInGamePresenter>();
        PlayerManager pm = GameManager.PlayerManager;

        Team team = GameManager.Team;
        HeroEquip heroEquip = Array.Find(team.MemberHeroes, h => h.Hero.Definition.color == newHero.Definition.color);
        // oldHero is read before UseHeroOnHeroEquip changes the slot, so the tapped card can show
        // it afterwards.
        Game.Model.Hero oldHero = heroEquip.Hero;

        // If the player manager refuses, nothing changes: no UI update, tween or sound.
        if (pm.CanUseHeroOnHeroEquip(newHero, heroEquip) == false) { return; }

        pm.UseHeroOnHeroEquip(newHero, heroEquip, true);

        activeHeroPresenter.Present(newHero, false);
        // Existing listeners are removed first, so the old swap handler does not also run.
        activeHeroPresenter._HeroButton.onClick.RemoveAllListeners();
        activeHeroPresenter._HeroButton.onClick.AddListener(() => {
            GameManager.FloatingLabelManager.ShowMessage("hunter_already_assigned".LocalizedString(), true);
        });

        presenter.Present(oldHero, false);
        presenter._HeroButton.onClick.RemoveAllListeners();
        // Rebinding with oldHero lets repeated taps on the same card swap the two heroes back and
        // forth.
        presenter._HeroButton.onClick.AddListener(() => SwitchHero(oldHero, presenter));

        // Kill(true) completes a running punch, so the new punch starts from the card's rest
        // scale.
        if (m_NewHeroTween != null && m_NewHeroTween.IsPlaying()) { m_NewHeroTween.Kill(true); }
        if (m_OldHeroTween != null && m_OldHeroTween.IsPlaying()) { m_OldHeroTween.Kill(true); }

        // The tapped card dips by 0.1 over 0.25s and the member card swells by 0.1 over 0.35s,
        // both with vibrato 10 and elasticity 1.
        m_NewHeroTween = presenter.transform.DOPunchScale(Vector3.one * -0.1f, 0.25f, 10, 1);
        m_OldHeroTween = activeHeroPresenter.transform.DOPunchScale(Vector3.one * 0.1f, 0.35f, 10, 1);
        GameManager.Sound.Play(Sound.Hero_Revive);
    }

    // ------------------------------------------------------------------------
    private void OnChangeHuntersClick() {
        ShowHunterSwitchPanel(true);
    }

    // ------------------------------------------------------------------------
    private void OnContinueClick() {
        ShowHunterSwitchPanel(false);
    }
}
