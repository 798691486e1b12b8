/*
 * Shows a list of quests as rows created under a content view, with a separator between rows, and
 * keeps them current by presenting each cached quest again. PresentQuests stores the quest array,
 * the show-progress flag and the rows it creates. With progress on, it also starts a one-second
 * looping refresher that calls RefreshQuests. When a hold button is assigned, holding it disables
 * other input, refreshes the rows, and grows and fades in the scroll panel; releasing it shrinks
 * and fades the panel out. RefreshQuests relies on the cached row list and the quest array lining
 * up by index.
 */
using DG.Tweening;
using Game.Model;
using System.Collections.Generic;
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class QuestsPresenter : MonoBehaviour {

    [Header("Prefabs")]
    public QuestPresenter prefab;
    public GameObject questSeparatorPrefab;
    public CanvasGroup container;
    public RectTransform scroll;
    public HoldButton holdButton;
    public GameObject contentView;
    public Button infoButton;
    public WhiteBoxOverlay questInfoOverlay;

    private Vector2 sizeOriginal;
    private Vector2 sizeSmall;
    private Tween backgroundAnimation;
    private Quest[] cachedQuests;
    private List<QuestPresenter> cachedPresenter;
    private bool cachedShowProgress;
    private Tween questRefresher;

    private void Awake() {
        cachedPresenter = new List<QuestPresenter>();
        if (holdButton != null) {
            // The panel starts hidden and ignores clicks only in the hold-button setup; sizeSmall
            // keeps the original width with a height of 100, the collapsed size the open animation
            // grows from.
            sizeOriginal = scroll.sizeDelta;
            sizeSmall = sizeOriginal;
            sizeSmall.y = 100;
            holdButton.OnHoldChange += OnHoldChange;
            container.alpha = 0;
            container.blocksRaycasts = false;
        }
        if(infoButton != null) {
            infoButton.onClick.AddListener(OnInfoButtonPressed);
        }        
    }

    private void OnHoldChange(bool hold) {
        // Killing a running sequence keeps the previous open or close tween from fighting the new
        // one over size and alpha.
        if (backgroundAnimation != null && backgroundAnimation.IsPlaying()) {
            backgroundAnimation.Kill();
        }
        // Input elsewhere stays off while holding and comes back on release; OnDestroy also turns
        // it back on, so destroying the panel mid-hold does not leave input disabled.
        Utils.SetInputEnabled(!hold);
        if (hold) {
            RefreshQuests();
            // Snapping to the small size first means every open grows from the collapsed height,
            // for example from 100 up to the original height in 0.2 s.
            scroll.sizeDelta = sizeSmall;
            container.blocksRaycasts = true;
            backgroundAnimation = DOTween.Sequence().
                Append(scroll.DOSizeDelta(sizeOriginal, 0.2f).SetEase(Ease.OutQuart)).
                Join(container.DOFade(1, 0.1f));
        } else {
            container.blocksRaycasts = false;
            backgroundAnimation = DOTween.Sequence().
                Append(scroll.DOSizeDelta(sizeSmall, 0.2f)).
                Join(container.DOFade(0, 0.15f));
        }
    }

    private void OnInfoButtonPressed() {
        GameManager.Sound.Play(Sound.UI_ButtonDown);
        questInfoOverlay.AnimateIn();
    }

    private void OnDestroy() {
        Utils.SetInputEnabled(true);
        if (questRefresher != null) {
            questRefresher.Kill();
        }
    }

    public void PresentQuests(Quest[] quests, bool showProgress) {
        cachedQuests = quests;
        cachedPresenter.Clear();
        cachedShowProgress = showProgress;
        // The refresher is created at most once, so later calls reuse it; SetLoops(-1) repeats it
        // until OnDestroy kills it.
        if (showProgress && questRefresher == null) {
            questRefresher = DOTween.Sequence().
                AppendInterval(1f).
                AppendCallback(() => {
                    RefreshQuests();
                }).
                SetLoops(-1);
        }
        for (int i = 0, length = quests.Length; i < length; i++) {
            // A separator goes before every row except the first, so n quests produce n - 1
            // separators.
            if (i > 0) {
                Instantiate(questSeparatorPrefab, contentView.transform);
            }
            QuestPresenter p = Instantiate(prefab, contentView.transform).GetComponent<QuestPresenter>();
            p.PresentQuest(quests[i], showProgress);
            cachedPresenter.Add(p);
        }
    }
    public void RefreshQuests() {
        // The same index i reads both lists, so the row count must not exceed the length of the
        // cached quest array.
        for (int i = 0, length = cachedPresenter.Count; i < length; i++) {
            cachedPresenter[i].PresentQuest(cachedQuests[i], cachedShowProgress);
        }
    }
}
