/*
 * Runs the chest-opening popup as a tap-driven sequence. PresentChest counts the leading non-None
 * picks into maximumPick and starts currentPick at -1, and InitialPresentation then steps to the
 * first card. Each tap release while touchEnabled advances currentPick and calls ShowNextPick,
 * which animates the next card through PresentPickAnimated and PresentCardFound. Once currentPick
 * reaches maximumPick it shows the reward summary, or with onlyCards just waits, and a final
 * release calls the dismiss action. Touches during an animation raise Time.timeScale to 10 to
 * fast-forward it; it goes back to 1 after each card, in the summary and on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Game.Model;
using DG.Tweening;

public class OpenChestPopupContentView : MonoBehaviour
{
    public TextMeshProUGUI chestCount;
    public Image chestCountImage;
    public TextMeshProUGUI amountText;
    public GameObject nextLevelContainer;
    public TextMeshProUGUI cardsDetailLabel;
    public ProgressBar levelUpBar;
    public RectTransform cardBG;

    public GridLayoutGroup cardSummaryContainer;
    public GameObject rewardContainer;
    public GameObject goldContainer;
    public TextMeshProUGUI goldLabel;
    public TextMeshProUGUI goldMultiplierLabel;
    public GameObject gemContainer;
    public TextMeshProUGUI gemLabel;
    public GameObject cardPrefab;

    [Space(10)]
    public HeroPresenter heroPresenter;
    public ItemPresenter itemPresenter;
    public ChestAnimation chestAnimation;

    /// <summary>
    /// Set only after an animation finishes; while false, touches fast-forward instead of
    /// advancing.
    /// </summary>
    bool touchEnabled = false;

    /// <summary>
    /// Index of the card on screen: -1 before the first, maximumPick during the summary or final
    /// wait, and one higher once PresentSummary bumps it.
    /// </summary>
    int currentPick = 0;
    /// <summary>
    /// Number of picks before the first None entry; only these are revealed one by one.
    /// </summary>
    int maximumPick = 0;
    /// <summary>
    /// Cleared on the last card so later touches no longer squash the chest.
    /// </summary>
    bool scaleChest = true;
    UnityAction dismissAction;
    /// <summary>
    /// Holds every pick, including any that follow a None entry.
    /// </summary>
    PlayerManager.CardPick[] cardPicks;
    PlayerManager.ChestOpenResult result;
    bool onlyCards;

    public void PresentChest(ChestDefinition chest, PlayerManager.ChestOpenResult result, UnityAction dismiss, bool onlyCards = false)
    {
        this.onlyCards = onlyCards;
        // Starts at -1 so the increment in InitialPresentation lands on the first card.
        currentPick = -1;
        maximumPick = 0;
        // Counts up to the first None; for example Item, Hero, None, Item gives 2.
        for (int i = 0; i < result.picks.Count; i++)
        {
            if (result.picks[i].type != PlayerManager.CardPick.CardType.None)
            {
                maximumPick++;
                continue;
            }
            break;
        }

        dismissAction = dismiss;

        cardPicks = result.picks.ToArray();
        this.result = result;
       
        Sprite iconTop = chest.Icon;
        Sprite iconClosed = chest.IconTop;
        Sprite iconBottom = chest.IconBottom;
        Sprite iconLight = chest.IconLight;

        // chestClosed gets chest.Icon and chestTop gets chest.IconTop.
        chestAnimation.chestClosed.sprite = iconTop;
        chestAnimation.chestBottom.sprite = iconBottom;
        chestAnimation.chestTop.sprite = iconClosed;
        chestAnimation.chestLight.sprite = iconLight;

        // A chest without an IconTop sprite gets a transparent top image.
        if (iconClosed == null)
        {
            chestAnimation.chestTop.color = Color.clear;
        }
        else {
            chestAnimation.chestTop.color = Color.white;
        }

        // With currentPick at -1 this shows maximumPick, so 3 picks show 3.
        chestCount.text = (maximumPick - 1 - currentPick).ToString();

        // Requires result.picks to hold at least one entry.
        InitialPresentation(result.picks[0]);

        // Touch stays off until the first card's animation completes.
        touchEnabled = false;
        scaleChest = true;
    }

    void OnGUI()
    {
        // While an animation runs and cards remain, a touch speeds the game clock tenfold so
        // scaled-time tweens and waits finish quickly.
        if (touchEnabled == false && currentPick < maximumPick)
        {
            if (Utils.GetTouchDown())
            {
                Time.timeScale = 10.0f;
            }
        }

        if (touchEnabled == false)
            return;

        // Squashes the chest while the finger is down; the release tweens it back to 0.8.
        if (Utils.GetTouchDown() && scaleChest)
        {
            chestAnimation.transform.localScale = new Vector3(0.78f, 0.7f, 1.0f);
        }


        // A release advances one step. With 3 picks and a summary, the summary bumps currentPick
        // to 4, so the next release makes it 5, which is above 3 and dismisses.
        if (Utils.GetTouchUp())
        {
            touchEnabled = false;
            chestAnimation.transform.DOScale(new Vector3(0.8f, 0.8f, 1.0f), 0.25f);
            currentPick++;

            if (currentPick > maximumPick)
            {
                dismissAction();
            }
            else
            {
                ShowNextPick();
                GameManager.Sound.Play(Sound.UI_ButtonDown);
            }
        }
    }

    /// <summary>
    /// Below maximumPick the next card is animated; at maximumPick the summary runs, or with
    /// onlyCards touch comes back after 0.5 s so the next release dismisses.
    /// </summary>
    void ShowNextPick()
    {
        if (currentPick == maximumPick)
        {
            if (onlyCards)
            {
                DOTween.Sequence().AppendInterval(0.5f).AppendCallback(() =>
                {
                    touchEnabled = true;
                });
            }
            else
            {
                StartCoroutine(PresentSummary());
            }
        }
        else
        {
            StartCoroutine(PresentPickAnimated(cardPicks[currentPick]));
        }
    }

    /// <summary>
    /// Restores normal speed if the popup closes while fast-forwarding.
    /// </summary>
    void OnDisable()
    {
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Hides the amount and card. With onlyCards it hides the chest, moves its parent up 125 units
    /// and uses no delay; otherwise it plays the chest's appear animation and waits 1 s. It then
    /// steps currentPick from -1 to 0 and shows the first card.
    /// </summary>
    void InitialPresentation(PlayerManager.CardPick pick)
    {
        amountText.enabled = false;
        cardBG.localScale = Vector3.zero;

        float time = 1.0f;
        if (onlyCards)
        {
            chestAnimation.canvasGroup.alpha = 0.0f;
            chestAnimation.transform.parent.Translate(Vector3.up * 125.0f);
            time = 0.0f;
        }
        else
        {
            chestAnimation.Appear();
        }

        this.DispatchAfter(() =>
        {
            currentPick++;
            ShowNextPick();

        }, time);
    }

    IEnumerator PresentPickAnimated(PlayerManager.CardPick pick)
    {
        // The chest-opened sound plays only when the chest itself is on screen.
        if (!onlyCards)
            GameManager.Sound.Play(Sound.UI_ChestOpened);

        // The last card plays the chest's last-card animation and stops tap squashing; cards after
        // the first play the next-card animation, and the first plays neither.
        if (currentPick == maximumPick - 1)
        {
            chestAnimation.LastCard();
            scaleChest = false;
        }
        else if (currentPick > 0)
        {
            chestAnimation.NextCard();
        }

        // Shows how many cards remain after this one, e.g. maximumPick 3 and currentPick 0 give 2.
        chestCount.text = (maximumPick - 1 - currentPick).ToString();

        yield return PresentCardFound(pick);

        // Touch returns only after the count-up completes, and speed is reset to normal.
        touchEnabled = true;
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Shows one card with the hero or item presenter and slides it in. It then counts the amount
    /// up in at most 15 ticks while the level bar fills from the pre-chest count to the current
    /// one.
    /// </summary>
    IEnumerator PresentCardFound(PlayerManager.CardPick pick)
    {
        bool hasNextLevel;
        int collected = 0, baseCollected = 0, startCollected = 0;
        int required = 0;
        amountText.transform.localScale = Vector3.one;
        amountText.enabled = false;
        levelUpBar.gameObject.SetActive(false);

        {
            Transform ribbon, container;
            if (pick.type == PlayerManager.CardPick.CardType.Item)
            {
                Item item = GameManager.Player.OwnedItemWithIdentifier((pick.obj as ItemDefinition).Identifier);
                heroPresenter.PresentHero(null, true);
                itemPresenter.PresentItem(item);
                ribbon = itemPresenter.nameLabel.transform.parent;
                container = itemPresenter.containerGameObject.transform;
                hasNextLevel = item.HasNextLevel;

                // The owned item already includes this pick, so subtracting the amount gives the
                // count before the chest; 12 collected with a pick of 5 starts the bar at 7.
                if (hasNextLevel)
                {
                    baseCollected = item.CollectedCards;
                    collected = item.CollectedCards - pick.amount;
                    required = item.RequiredCardsForNextLevel;
                }
            }
            else
            {
                Game.Model.Hero hero = GameManager.Player.OwnedHeroWithIdentifier((pick.obj as HeroDefinition).Identifier);
                heroPresenter.PresentHero(hero, true);
                itemPresenter.PresentItem(null);
                ribbon = heroPresenter.nameLabel.transform.parent;
                container = heroPresenter.containerGameObject.transform;
                hasNextLevel = hero.HasNextLevel;

                // Same pre-chest arithmetic as for items.
                if (hasNextLevel)
                {
                    baseCollected = hero.CollectedCards;
                    collected = hero.CollectedCards - pick.amount;
                    required = hero.RequiredCardsForNextLevel;
                }
            }

            // The card starts 100 units down at zero scale and the ribbon is flattened
            // horizontally, so the tweens below can grow them in.
            cardBG.anchoredPosition = new Vector2(0.0f, -100.0f);
            cardBG.localScale = Vector2.zero;
            ribbon.localScale = new Vector3(0.0f, 1.0f, 1.0f);

            if (hasNextLevel)
            {
                SetProgress(collected, required, false);
            }

            // The card rises to y 114 and grows over 0.5 s; the ribbon starts 0.4 s in, and the
            // method waits for the ribbon to finish.
            DOTween.Sequence()
            .Append(cardBG.DOAnchorPosY(114, 0.5f).SetEase(Ease.OutBack))
            .Join(cardBG.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack));

            yield return new WaitForSeconds(0.4f);
            yield return ribbon.DOScaleX(1.0f, 0.25f).SetEase(Ease.OutBack).WaitForCompletion();
        }

        amountText.enabled = true;
        amountText.rectTransform.DOPunchScale(Vector3.one * 0.1f, 0.25f, 1, 1);
        amountText.text = string.Empty;

        if (hasNextLevel)
        {
            levelUpBar.gameObject.SetActive(true);
        }

        // Caps the count-up at 15 ticks; steps is the truncated per-tick increment. An amount of
        // 40 gives 15 loops of 2, so 14 ticks reach 28 and the last tick snaps to the full total.
        int loops = pick.amount;
        if (loops > 15)
        {
            loops = 15;
        }

        int steps = (int)((float)pick.amount / (float)loops);
        int count = 0;

        // Baseline that lets the label show the amount gained so far instead of the total.
        startCollected = collected;

        // Each loop runs the callback, then a two-stage 0.06 s squash of the bar and amount label,
        // so one tick takes about 0.12 s.
        yield return DOTween.Sequence()
            .AppendCallback(() =>
            {
                count++;
                // Intermediate ticks add steps; the last tick snaps to baseCollected so truncation
                // never leaves the bar short.
                if (count < loops)
                {
                    collected += steps;
                }
                else
                {
                    // final step
                    collected = baseCollected;
                }

                if (hasNextLevel)
                {
                    SetProgress(collected, required, true);
                }
                amountText.text = string.Format("{0}x", collected - startCollected);

                GameManager.Sound.Play(Sound.Counter_Tick);
            })
            .Append(nextLevelContainer.transform.DOScale(new Vector3(1.05f, 0.95f, 1.0f), 0.06f))
            .Join(amountText.transform.DOScale(new Vector3(1.05f, 0.95f, 1.0f), 0.06f))
            .Append(nextLevelContainer.transform.DOScale(new Vector3(0.95f, 1.05f, 1.0f), 0.06f))
            .Join(amountText.transform.DOScale(new Vector3(0.95f, 1.05f, 1.0f), 0.06f))
            .SetLoops(loops)
            .OnComplete(() =>
            {
                // Rewrites the label to the exact amount, since the last tick's collected minus
                // startCollected is 0 when the card has no next level.
                amountText.text = string.Format("{0}x", pick.amount);
            })
            .WaitForCompletion();


    }

    IEnumerator PresentSummary()
    {
        // Moves currentPick past maximumPick so touches stop fast-forwarding and the next release
        // dismisses.
        currentPick++;
        amountText.gameObject.SetActive(false);
        cardBG.gameObject.SetActive(false);
        heroPresenter.containerGameObject.SetActive(false);
        itemPresenter.containerGameObject.SetActive(false);
        nextLevelContainer.SetActive(false);
        chestCount.gameObject.SetActive(false);
        chestCountImage.gameObject.SetActive(false);
        cardSummaryContainer.gameObject.SetActive(true);
        Time.timeScale = 1.0f;
        rewardContainer.SetActive(true);

        // The grid constraint grows with the pick count: above 9 it uses 4, 5 to 9 use 3, and
        // fewer keep the layout's own value. None entries are counted too.
        if (cardPicks.Length > 9)
        {
            cardSummaryContainer.constraintCount = 4;
        }
        else if (cardPicks.Length > 4)
        {
            cardSummaryContainer.constraintCount = 3;
        }

        // Above 6 picks the grid uses scale 1, up to 2 picks are enlarged 1.75x with extra top
        // padding, and 3 to 6 keep the existing scale.
        if (cardPicks.Length > 6)
        {
            cardSummaryContainer.transform.localScale = Vector3.one;
        }
        else if (cardPicks.Length <= 2)
        {
            cardSummaryContainer.transform.localScale = Vector3.one * 1.75f;
            cardSummaryContainer.padding.top = 50;
        }

        // With a bonus the label first shows baseGold, and the animation below switches it to the
        // full gold amount.
        bool goldBonus = result.goldMultiplier > 1.0f;

        if (result.gold > 0)
        {
            goldContainer.SetActive(true);
            goldLabel.text = string.Format("+{0}", goldBonus ? result.baseGold : result.gold);
        }
        else
        {
            goldContainer.SetActive(false);
        }

        // The multiplier label is optional; without a bonus it is hidden.
        if (goldMultiplierLabel)
        {
            if (goldBonus)
            {
                goldMultiplierLabel.text = string.Format("+{0}%", Utils.BonusMultiplierToPercent(result.goldMultiplier));
            }
            else
            {
                goldMultiplierLabel.enabled = false;
            }
        }

        if (result.gems > 0)
        {
            gemContainer.SetActive(true);
            gemLabel.text = string.Format("+{0}", result.gems);
        }
        else
        {
            gemContainer.SetActive(false);
        }

        Transform t = cardSummaryContainer.gameObject.transform;

        // None picks are skipped; each card spawns at zero scale for the staggered pop-in below.
        for (int i = 0, l = cardPicks.Length; i < l; ++i)
        {
            PlayerManager.CardPick pick = cardPicks[i];
            if (pick.type == PlayerManager.CardPick.CardType.None)
                continue;

            var obj = Instantiate(cardPrefab, t);
            obj.transform.localScale = Vector3.zero;
            HeroItemCardPresenter presenter = obj.GetComponent<HeroItemCardPresenter>();

            if (pick.type == PlayerManager.CardPick.CardType.Item)
            {
                Item item = GameManager.Player.OwnedItemWithIdentifier((pick.obj as ItemDefinition).Identifier);
                presenter.PresentItem(item, pick.amount);
            }
            else
            {
                Game.Model.Hero hero = GameManager.Player.OwnedHeroWithIdentifier((pick.obj as HeroDefinition).Identifier);
                presenter.PresentHero(hero, pick.amount);
            }
        }

        // Each child pops in 0.05 s after the one before, so the fifth starts at 0.2 s.
        for (int i = 0, l = cardSummaryContainer.transform.childCount; i < l; ++i)
        {
            cardSummaryContainer.transform.GetChild(i).DOScale(1.0f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.05f * i);
        }

        // The multiplier fades in over 1 s while it swells to 1.3 and settles with a tick. After a
        // 0.5 s pause the gold label switches to the multiplied total with a scale punch.
        if (goldBonus && goldLabel && goldMultiplierLabel)
        {
            var c = goldMultiplierLabel.color;
            c.a = 0.0f;
            goldMultiplierLabel.color = c;
            goldMultiplierLabel.transform.localScale = new Vector3(0.5f, 0.5f, 0.8f);

            yield return DOTween.Sequence()
                .Append(goldMultiplierLabel.DOFade(1.0f, 1.0f).SetEase(Ease.InOutCubic))
                .Join(DOTween.Sequence()
                .Append(goldMultiplierLabel.transform.DOScale(1.3f, 0.6f).SetEase(Ease.InCubic))
                .AppendCallback(() =>
                {
                    GameManager.Sound.Play(Sound.Counter_Tick);
                })
                .Append(goldMultiplierLabel.transform.DOScale(1.0f, 0.2f).SetEase(Ease.OutQuad)))
                .AppendInterval(0.5f)
                .Append(DOTween.Sequence()
                .AppendInterval(0.1f)
                .AppendCallback(() =>
                {
                    GameManager.Sound.Play(Sound.UI_Flying_Gold);
                    goldLabel.text = string.Format("+{0}", result.gold);
                }))
                .Join(DOTween.Sequence()
                    .Append(goldLabel.transform.DOScale(1.6f, 0.2f).SetEase(Ease.InCubic))
                    .Append(goldLabel.transform.DOScale(1.0f, 0.3f).SetEase(Ease.OutQuad)))
                    .WaitForCompletion();
        }

        // Touch comes back a second after everything settles, so the next release dismisses.
        yield return new WaitForSeconds(1.0f);

        touchEnabled = true;

    }


    /// <summary>
    /// Writes the localized count text and sets the bar to collected divided by required, e.g. 7 of
    /// 20 gives 0.35.
    /// </summary>
    void SetProgress(int collected, int required, bool animated)
    {
        cardsDetailLabel.text = ProgressString(collected, required);
        levelUpBar.SetProgress(((float)collected / (float)required), animated);
    }

    /// <summary>
    /// The localized cards_remaining format receives collected as {0} and required as {1}.
    /// </summary>
    string ProgressString(int collected, int required)
    {
        string l = "cards_remaining".LocalizedString();
        return string.Format(l, collected.ToString(), required.ToString());
    }

    /// <summary>
    /// Shows the level bar only when the hero can still level up, and sets it directly from the
    /// hero's current counts without animation.
    /// </summary>
    void PresentHeroProgressBar(Game.Model.Hero hero)
    {
        bool hasNextLevel = hero.HasNextLevel;
        nextLevelContainer.SetActive(hasNextLevel);

        if (hasNextLevel)
        {
            cardsDetailLabel.text = ProgressString(hero.CollectedCards, hero.RequiredCardsForNextLevel);
            levelUpBar.Progress = ((float)hero.CollectedCards / (float)hero.RequiredCardsForNextLevel);
        }
    }

    /// <summary>
    /// Item counterpart of PresentHeroProgressBar, reading the item's own counts.
    /// </summary>
    void PresentItemProgressBar(Item item)
    {
        bool hasNextLevel = item.HasNextLevel;
        nextLevelContainer.SetActive(hasNextLevel);

        if (hasNextLevel)
        {
            cardsDetailLabel.text = ProgressString(item.CollectedCards, item.RequiredCardsForNextLevel);
            levelUpBar.Progress = ((float)item.CollectedCards / (float)item.RequiredCardsForNextLevel);
        }
    }

}
