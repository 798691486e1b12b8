/*
 * Shows a team level-up as an animated reveal (PresentLevelUp) or as a static summary (Present).
 * The animated path shows the previous level and the old damage multiplier. It then shrinks and
 * shakes the level icon, swaps to the new level with particles, and scales in the reward and
 * multiplier panels. OnGUI works as in the other popups: a tap before the end sets time to 10×
 * speed, and a tap after the end restores it and calls the dismiss callback.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;

public class LevelUpTeamPopupContentView : MonoBehaviour
{
    public LocalTextMeshUGUI levelUpLabel;
    public RectTransform levelIcon;
    public TextMeshProUGUI levelLabel;

    [Header("Rewards")]
    public CanvasGroup rewardCG;
    public TextMeshProUGUI energyRewardLabel;
    public TextMeshProUGUI gemRewardLabel;

    [Header("Damage Multiplier")]
    public CanvasGroup damageMultiplierCG;
    public TextMeshProUGUI damageMultiplierLabel;
    public TextMeshProUGUI damageDescriptionLabel;

    [Header("Particles")]
    public ParticleSystem lightEffect;
    public ParticleSystem sparkleEffect;
    public ParticleSystem sparkleBurst;

    bool touchEnabled;
    bool skipAnimation;

    UnityEngine.Events.UnityAction dismissAction;

    public void PresentLevelUp(Game.Model.Team team, int energy, int gems, UnityEngine.Events.UnityAction dismiss)
    {
        touchEnabled = false;
        dismissAction = dismiss;
        StartCoroutine(AnimationRoutine(team, energy, gems));
    }

    /// <summary>
    /// Static version with no animation. It shows the current level and multiplier, hides the
    /// rewards, and sets skipAnimation at once so the first accepted tap dismisses.
    /// </summary>
    public void Present(Game.Model.Team team, UnityEngine.Events.UnityAction dismiss)
    {
        dismissAction = dismiss;

        levelUpLabel.Key = "team_level";
        levelLabel.text = team.Level + "";

        rewardCG.alpha = 0f;
        damageMultiplierCG.alpha = 1f;
        // The multiplier is shown as a whole percentage over 1. A multiplier of 1.25 gives "+
        // 25%".
        damageMultiplierLabel.text = string.Format("+ {0}%", Mathf.RoundToInt((team.DamageMultiplier - 1f) * 100f));
        damageDescriptionLabel.text = string.Format("damage_multiplier_d".LocalizedString(), Mathf.RoundToInt((team.DamageMultiplier - 1f) * 100f));

        // Taps are ignored for the first 0.5s so the tap that opened the popup does not also close
        // it.
        DOTween.Sequence().AppendInterval(0.5f).AppendCallback(() => touchEnabled = true);
        skipAnimation = true;
    }

    private void OnGUI()
    {
        if (!touchEnabled)
            return;

        if (Utils.GetTouchUp())
        {
            if (skipAnimation)
            {
                Time.timeScale = 1f;
                dismissAction();
                touchEnabled = false;
            }
            else
            {
                GameManager.Sound.Play(Sound.UI_ButtonActivate);
                SkipAnimation();
            }
        }
    }

    string ProgressString(int collected, int required)
    {
        string format = "cards_remaining".LocalizedString();
        return string.Format(format, collected.ToString(), required.ToString());
    }

    IEnumerator AnimationRoutine(Game.Model.Team team, int energy, int gems)
    {
        float defaultScale = 1f;
        float duration = 1.5f;

        // Starting state: the icon at half scale, the title hidden, and the reward and multiplier
        // panels at zero scale until they pop in.
        levelIcon.localScale = Vector3.one * 0.5f;
        levelUpLabel.TextComponent.enabled = false;
        damageMultiplierCG.transform.localScale = Vector3.zero;

        levelLabel.text = (team.Level - 1) + "";
        // The big label starts at the old multiplier and is updated after the panel appears. The
        // description shows the new value from the start.
        damageMultiplierLabel.text = string.Format("+ {0}%", Mathf.RoundToInt((team.LastDamageMultiplier - 1f) * 100f));
        damageDescriptionLabel.text = string.Format("damage_multiplier_d".LocalizedString(), Mathf.RoundToInt((team.DamageMultiplier - 1f) * 100f));

        rewardCG.transform.localScale = Vector3.zero;

        energyRewardLabel.text = "+" + energy;
        gemRewardLabel.text = "+" + gems;


        yield return DOTween.Sequence()
                            .Append(levelIcon.DOScale(defaultScale, .5f).SetEase(Ease.OutBack))
                            .WaitForCompletion();

        // Touch is accepted once the icon reaches full scale, so the rest of the sequence can be
        // sped up.
        touchEnabled = true;

        // Captured after the grow, so the icon shrinks to 0.8 over 1.5s and then bounces back to 1
        // with overshoot 20.
        Vector3 currentScale = levelIcon.localScale;
        Tweener scaleBack = levelIcon.DOScale(currentScale, 0.3f).SetEase(Ease.OutBack);
        scaleBack.easeOvershootOrAmplitude = 20;

        DOTween.Sequence()
                .Append(levelIcon.DOScale(defaultScale - .2f, duration).SetEase(Ease.InCubic))
                .Append(scaleBack);

        Tween shakeRotation = levelIcon.DOShakeAnchorPos(duration, 5, 20);
        // Jumping to the shake's end and playing it backwards runs the shake in reverse, finishing
        // at its starting state.
        shakeRotation.Goto(shakeRotation.Duration(), false);
        shakeRotation.PlayBackwards();

        // The level number, sparkles and sound change just before the shrink ends.
        yield return new WaitForSeconds(duration - 0.05f);

        // Level Up Animation
        sparkleEffect.Play();
        sparkleBurst.Play();

        levelLabel.text = team.Level + "";
        GameManager.Sound.Play(Sound.Card_Obtained);

        yield return new WaitForSeconds(0.05f);

        lightEffect.gameObject.SetActive(true);
        lightEffect.transform.localScale = Vector3.zero;
        lightEffect.transform.DOScale(2.2f, 1.5f).SetEase(Ease.OutBack);
        lightEffect.Play();

        levelUpLabel.TextComponent.enabled = true;

        RectTransform levelUpLabelRT = levelUpLabel.transform as RectTransform;
        levelUpLabelRT.anchoredPosition = new Vector2(0, 250);
        levelUpLabelRT.localScale = Vector3.zero;

        DOTween.Sequence()
                .Append(levelUpLabelRT.DOAnchorPosY(300f, .75f))
                .Join(levelUpLabelRT.DOScale(1f, .5f));

        yield return new WaitForSeconds(.75f);

        // The rewards pop in 0.75s after the title, and the multiplier panel follows 0.5s later.
        rewardCG.transform.transform.DOScale(1f, 0.4f).SetEase(Ease.OutCubic).easeOvershootOrAmplitude = 2f;

        yield return new WaitForSeconds(.5f);

        damageMultiplierCG.transform.DOScale(1f, 0.4f).SetEase(Ease.OutCubic).easeOvershootOrAmplitude = 2f;

        yield return new WaitForSeconds(.5f);

        // The percentage moves from the old to the new multiplier with a small upward punch.
        damageMultiplierLabel.text = string.Format("+ {0}%", Mathf.RoundToInt((team.DamageMultiplier - 1f) * 100f));
        damageMultiplierLabel.transform.DOPunchPosition(Vector3.up * 10f, 0.3f, 3, 1, false);


        // Ends the animated phase, so the next tap dismisses, and undoes any 10× speed-up.
        skipAnimation = true;
        Time.timeScale = 1;
    }

    void SkipAnimation()
    {
        Time.timeScale = 10;
    }
}
