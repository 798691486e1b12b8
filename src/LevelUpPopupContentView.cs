/*
 * Drives the level-up popup for one hero or one item, from the card counter running down to the
 * stat changes and the XP reward. PresentHero or PresentItem stores the target and the dismiss
 * callback, reads the card requirement from Config.UpgradeCardsRequired and starts
 * AnimationRoutine. The routine grows the card, then runs several tweens in parallel: the counter,
 * the progress bar, a card shrink and bounce, and a shader sweep. It then plays the level-up burst
 * and waits for the attribute presenter before showing XP. OnGUI reads taps: the first tap during
 * the animation speeds up global time, and a tap after the routine finishes dismisses the popup.
 */
using DG.Tweening;
using Game.Model;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPopupContentView : MonoBehaviour
{
    public TextMeshProUGUI levelUpLabel;
    public TextMeshProUGUI xpLabel;
    public RectTransform xpContainer;

    [Space(20)]
    public ItemPresenter itemPresenter;
    public HeroPresenter heroPresenter;
    public AttributePresenter attrPresenter;

    [Space(20)]
    public RectTransform cardContainer;
    public GameObject nextLevelContainer;
    public TextMeshProUGUI cardsDetailLabel;
    public ProgressBar levelUpBar;

    public ParticleSystem levelUpPS;
    public ParticleSystem lightEffect;

    /// <summary>
    /// Target value for the card material's "_HSBCVec" property. The routine tweens the material to
    /// this value, then back to a fixed default of (0, .5, .5, .5).
    /// </summary>
    public Vector4 shaderValue = new Vector4(0f, 1f, 0.5f, 0.5f);

    /// <summary>
    /// Gates OnGUI. It stays false until the card's grow tween finishes, and it is cleared again on
    /// dismiss so one tap dismisses only once.
    /// </summary>
    bool touchEnabled;
    /// <summary>
    /// While false, a tap speeds up the animation. Once AnimationRoutine sets it true at the end,
    /// the next tap dismisses the popup.
    /// </summary>
    bool skipAnimation;

    /// <summary>
    /// Starting card count. It stays fixed as the denominator of the progress label while the local
    /// count falls to zero.
    /// </summary>
    int maxCards;

    UnityEngine.Events.UnityAction dismissAction;

    Game.Model.Hero selectedHero;
    Item selectedItem;

    public void PresentHero(Game.Model.Hero hero, int experience, UnityEngine.Events.UnityAction dismiss)
    {
        touchEnabled = false;
        dismissAction = dismiss;
        selectedHero = hero;
        itemPresenter.PresentItem(null);
        heroPresenter.PresentHero(hero);

        // Rows are indexed by Level - 1, so a level 3 hero reads row 2, and heroes always use
        // column 0. The next-level value is -1 when there is no next level.
        int requiredCards = Config.UpgradeCardsRequired[hero.Level - 1][0];
        int newRequiredCards = hero.HasNextLevel ? Config.UpgradeCardsRequired[hero.Level][0] : -1;

        StartCoroutine(AnimationRoutine(requiredCards, newRequiredCards, experience));
    }

    /// <summary>
    /// Clears the hero presenter. selectedHero is reset here, so a view that presented a hero
    /// earlier takes the item branch.
    /// </summary>
    public void PresentItem(Item item, int experience, UnityEngine.Events.UnityAction dismiss)
    {
        touchEnabled = false;
        dismissAction = dismiss;
        selectedItem = item;
        selectedHero = null;
        itemPresenter.PresentItem(item);
        heroPresenter.PresentHero(null);

        int requiredCards;
        int newRequiredCards;

        // The item's quality enum value picks the column, so items of different quality at the
        // same level can need different card counts.
        int qualityIndex = (int)item.Definition.quality;
        requiredCards = Config.UpgradeCardsRequired[item.Level - 1][qualityIndex];
        newRequiredCards = item.HasNextLevel ? Config.UpgradeCardsRequired[item.Level][qualityIndex] : -1;

        StartCoroutine(AnimationRoutine(requiredCards, newRequiredCards, experience));
    }

    void Awake()
    {
        levelUpLabel.text = "level_up".LocalizedString();
    }

    private void OnGUI()
    {
        if (!touchEnabled)
            return;

        if (Utils.GetTouchUp())
        {
            if (skipAnimation)
            {
                // Time.timeScale is global and may still be 10 from SkipAnimation, so it is
                // restored before the dismiss callback runs.
                Time.timeScale = 1f;
                dismissAction();
                touchEnabled = false;
            }
            else
            {
                GameManager.Sound.Play(Sound.UI_ButtonActivate);
                // The first tap does not stop anything. It makes every scaled tween and
                // WaitForSeconds run ten times faster until the routine resets the scale.
                SkipAnimation();
            }
        }
    }

    string ProgressString(int collected, int required)
    {
        string format = "cards_remaining".LocalizedString();
        return string.Format(format, collected.ToString(), required.ToString());
    }

    void XPAnimation(int xp)
    {
        int count = 0;
        int loops = xp;

        if (loops > 10)
            loops = 10;

        // Ticks are capped at 10. With xp 25: loops 10, steps 2, and the label shows +2, +4 … +18
        // and then +25. With xp 7: loops 7, steps 1, ending at +7.
        int steps = xp / loops;

        DOTween.Sequence()
               .AppendCallback(() =>
               {
                   count++;

                   // The last tick prints the exact total, so the remainder lost to integer
                   // division (25 versus 10 × 2) still appears.
                   if (count < loops)
                       xpLabel.text = string.Format("+{0}", count * steps);
                   else
                       xpLabel.text = string.Format("+{0}", xp);

                   GameManager.Sound.Play(Sound.XP_Tick);
               })
               .Append(xpContainer.transform.DOScale(new Vector3(1.03f, 0.98f, 1f), 0.06f))
               .Append(xpContainer.transform.DOScale(new Vector3(0.98f, 1.03f, 1f), 0.06f))
               .OnComplete(() =>
               {
                   // Each loop squashes and stretches the container, so its scale is set back to
                   // one once all loops end.
                   xpContainer.transform.localScale = Vector3.one;
               })
               .SetLoops(loops);
    }

    IEnumerator AnimationRoutine(int cards, int newCards, int experience)
    {
        int loops = cards;
        float duration = .5f;

        // The cards parameter is reused as the running count inside the tick callback, so its
        // first value is kept here.
        maxCards = cards;
        Vector4 defaultShaderValue = new Vector4(0f, .5f, .5f, .5f);

        Coroutine attrCoroutine = null;
        CanvasGroup attrCanvasGroup = attrPresenter.GetComponent<CanvasGroup>();
        CanvasGroup xpCanvasGroup = xpContainer.GetComponent<CanvasGroup>();

        // default settings
        levelUpBar.SetProgress(1f, false);
        // The "level up" text, the XP panel and the light effect stay hidden until the level-up
        // moment, and the card returns to its normal scale and position.
        levelUpLabel.enabled = false;
        xpCanvasGroup.alpha = 0f;
        lightEffect.gameObject.SetActive(false);
        cardContainer.localScale = new Vector3(1f, 1f, 1f);
        cardContainer.anchoredPosition = Vector3.zero;

        // The detail label is optional, so every write to it is null-checked.
        if (cardsDetailLabel != null)
            cardsDetailLabel.text = ProgressString(cards, maxCards);

        Image cardImage;
        TextMeshProUGUI levelLabel;
        int level, health;
        float crit;
        int healing, attack;

        // Select Hero
        if (selectedHero != null)
        {
            cardImage = heroPresenter.icon;
            levelLabel = heroPresenter.levelLabel2;
            level = selectedHero.Level;
            // Shows the previous level's avatar first. The current one is swapped in after the
            // burst.
            heroPresenter.icon.sprite = selectedHero.GetAvatar(level - 1);
            health = selectedHero.CurrentLevel.health - selectedHero.PreviousLevel.health;
            crit = selectedHero.CurrentLevel.crit - selectedHero.PreviousLevel.crit;
            healing = selectedHero.CurrentLevel.healingPower - selectedHero.PreviousLevel.healingPower;

            // Attack is the only hero stat scaled by the team's damage multiplier. The previous
            // value is rounded with RoundTo(…, 2) and the gain with RoundTo(…, 1).
            float multiplier = GameManager.Team.DamageMultiplier;
            float rawAttackPower = selectedHero.PreviousLevel.attackPower * multiplier;
            int attackPower = Utils.RoundTo(rawAttackPower, 2);
            float attackF = (selectedHero.CurrentLevel.attackPower * multiplier) - (selectedHero.PreviousLevel.attackPower * multiplier);
            attack = Utils.RoundTo(attackF, 1);
            // The deltas are all zero here, so the panel starts with the pre-level values. It is
            // kept invisible until after the burst.
            attrPresenter.PresentAttributeDelta(selectedHero, selectedHero.PreviousLevel.health, selectedHero.PreviousLevel.crit, attackPower, selectedHero.PreviousLevel.healingPower, 0, 0f, 0, 0);
        }
        else
        {
            cardImage = itemPresenter.icon;
            levelLabel = itemPresenter.levelLabel2;
            level = selectedItem.Level;
            health = selectedItem.CurrentLevel.health - selectedItem.PreviousLevel.health;
            crit = selectedItem.CurrentLevel.crit - selectedItem.PreviousLevel.crit;
            attack = selectedItem.CurrentLevel.attackPower - selectedItem.PreviousLevel.attackPower;
            healing = selectedItem.CurrentLevel.healingPower - selectedItem.PreviousLevel.healingPower;
            attrPresenter.PresentAttributeDelta(selectedItem, selectedItem.PreviousLevel.health, selectedItem.PreviousLevel.crit, selectedItem.PreviousLevel.attackPower, selectedItem.PreviousLevel.healingPower);
        }

        // The material the card image actually renders with. The "_HSBCVec" tweens below act on
        // it.
        Material cardMaterial = cardImage.materialForRendering;

        // default attributes
        attrCanvasGroup.alpha = 0f;
        // The label first shows the previous level. The model already holds the new level, which
        // appears at the burst.
        levelLabel.text = (level - 1) + "";

        // Grows the card to 1.4 and lifts it 35 units. The routine waits for this before any
        // counting starts.
        yield return DOTween.Sequence()
                            .Append(cardContainer.DOScale(1.4f, .5f).SetEase(Ease.OutBack))
                            .Join(cardContainer.DOAnchorPosY(35, .5f).SetEase(Ease.OutBack))
                            .WaitForCompletion();

        // The tick count is capped at 13, and the duration grows with it: 1–2 ticks take 0.5s, 3–4
        // take 0.75s, and 5 or more take 1s.
        if (loops > 13)
            loops = 13;

        if (loops < 3)
            duration = .5f;
        else if (loops < 5)
            duration = .75f;
        else
            duration = 1f;

        // With 20 cards: loops 13, duration 1s, interval about 0.077s, steps 1. The label counts
        // 19, 18 … 8, and the 13th tick jumps to 0. With 4 cards: four ticks of 0.1875s count 3,
        // 2, 1, 0.
        float interval = duration / loops;
        int steps = cards / loops;

        // Taps are accepted from here on, so the counting phase and everything after it can be
        // sped up.
        touchEnabled = true;

        // The bar was set full above and drains linearly to empty over the same duration as the
        // counter.
        DOTween.To(() =>
        {
            return levelUpBar.progressBar.fillAmount;
        }, (x) =>
        {
            levelUpBar.progressBar.fillAmount = x;
        }, 0f, duration)
            .SetEase(Ease.Linear);

        int count = 0;
        DOTween.Sequence()
                .AppendCallback(() =>
                {
                    count++;
                    // The final tick forces zero, so the division remainder never leaves a
                    // leftover count.
                    if (count < loops)
                        cards -= steps;
                    else
                        cards = 0;

                    if (cardsDetailLabel != null)
                        cardsDetailLabel.text = ProgressString(cards, maxCards);
                    GameManager.Sound.Play(Sound.Card_Tick);
                })
                .AppendInterval(interval)
                .SetLoops(loops)
                .OnComplete(() =>
                {
                    // Writes the zero state again after the loops, so the label ends at 0 whatever
                    // the last callback wrote.
                    if (cardsDetailLabel != null)
                        cardsDetailLabel.text = ProgressString(0, maxCards);
                });


        // Captured after the grow, so it is 1.4. The scaleBack tween returns the card there with
        // an OutBack overshoot of 20.
        Vector3 currentScale = cardContainer.localScale;
        Tweener scaleBack = cardContainer.DOScale(currentScale, 0.3f).SetEase(Ease.OutBack);
        scaleBack.easeOvershootOrAmplitude = 20;

        // The card shrinks to 1.0 over the counting duration, then snaps back to 1.4 at the
        // level-up moment.
        DOTween.Sequence()
                .Append(cardContainer.DOScale(1.0f, duration).SetEase(Ease.InCubic))
                .Append(scaleBack);

        // Starts a quarter into the counting, sweeps the material to shaderValue over 80% of the
        // duration, pauses briefly, then returns to the default over 0.6s.
        DOTween.Sequence()
               .AppendInterval(duration * 0.25f)
               .Append(cardMaterial.DOVector(shaderValue, "_HSBCVec", duration * 0.8f).SetEase(Ease.InCubic))
               .AppendInterval(0.025f)
               .Append(cardMaterial.DOVector(defaultShaderValue, "_HSBCVec", 0.6f));

        // Heroes also fade their overlay icon out on the same timing as the shader sweep, then
        // fade it back to white.
        if (selectedHero != null)
        {
            // hero icon animation
            DOTween.Sequence()
                    .AppendInterval(duration * 0.25f)
                    .Append(heroPresenter.overlayIcon.DOColor(new Color(1f, 1f, 1f, 0f), duration * 0.8f).SetEase(Ease.InCubic))
                    .AppendInterval(0.075f)
                    .Append(heroPresenter.overlayIcon.DOColor(Color.white, .6f));
        }

        // Together with the 0.05s wait below, the burst and the upgrade sound land when the
        // counting duration ends.
        yield return new WaitForSeconds(duration - 0.05f);

        // Level Up Animation
        levelUpPS.Play();
        levelUpPS.Emit(50);

        yield return new WaitForSeconds(0.05f);

        GameManager.Sound.Play(Sound.Action_UpgradeHero);

        lightEffect.gameObject.SetActive(true);
        lightEffect.transform.localScale = Vector3.zero;
        lightEffect.transform.DOScale(2.2f, 1.5f).SetEase(Ease.OutBack);
        lightEffect.Play();

        levelUpLabel.enabled = true;

        RectTransform levelUpLabelRT = levelUpLabel.rectTransform;
        levelUpLabelRT.anchoredPosition = new Vector2(0, 250);
        levelUpLabelRT.localScale = Vector3.zero;

        DOTween.Sequence()
                .Append(levelUpLabelRT.DOAnchorPosY(300f, 1.5f))
                .Join(levelUpLabelRT.DOScale(1f, 1f));

        levelLabel.text = level + "";
        levelLabel.transform.parent.DOPunchScale(Vector3.one * 0.5f, 0.4f);

        // adding new information
        if (selectedHero != null)
        {
            // The avatar switches to GetAvatar() with no argument, at the same time as the level
            // number changes.
            heroPresenter.icon.sprite = selectedHero.GetAvatar();

            yield return new WaitForSeconds(1f);

            attrCanvasGroup.alpha = 1f;

            float rawAttackPower = selectedHero.PreviousLevel.attackPower * GameManager.Team.DamageMultiplier;
            int attackPower = Utils.RoundTo(rawAttackPower, 2);
            // This call passes the real deltas and a true flag. Its returned Coroutine is stored
            // so the routine can wait for it.
            attrCoroutine = attrPresenter.PresentAttributeDelta(selectedHero, selectedHero.PreviousLevel.health, selectedHero.PreviousLevel.crit, attackPower, selectedHero.PreviousLevel.healingPower, health, crit, attack, healing, true);
        }
        else
        {
            yield return new WaitForSeconds(1f);

            attrCanvasGroup.alpha = 1f;

            attrCoroutine = attrPresenter.PresentAttributeDelta(selectedItem, selectedItem.PreviousLevel.health, selectedItem.PreviousLevel.crit, selectedItem.PreviousLevel.attackPower, selectedItem.PreviousLevel.healingPower, health, crit, attack, healing, true);
        }

        // The XP only appears after the attribute animation finishes, when one was returned.
        if (attrCoroutine != null)
            yield return attrCoroutine;
        // The animation is over, so the next tap dismisses. The time scale is reset in case a tap
        // sped it up.
        skipAnimation = true;
        Time.timeScale = 1;

        xpCanvasGroup.alpha = 1f;
        XPAnimation(experience);
    }

    void SkipAnimation()
    {
        // Runs the whole game at ten times speed. Only the routine's end or a dismissing tap sets
        // it back to 1.
        Time.timeScale = 10;
    }
}
