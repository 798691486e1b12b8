/*
 * Shows the results of a won level. PresentWin fills in the chest, stars and gold, and sets the
 * Animator parameters that choose the sequence. The other public methods each trigger one sound,
 * effect or label change. ShowContinue ends the sequence by showing the continue button and
 * calling the completion callback. Tapping after the first second plays the rest of the animation
 * at double speed.
 */
using DG.Tweening;
using Game.Model;
using Game.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class WinPopupContentView : MonoBehaviour
{
    public Image chestImage;
    public Image chestImageSmall;
    public TextMeshProUGUI chestLabel;
    public TextMeshProUGUI ribbonLabel;
    public TextMeshProUGUI rewardLabel;

    public GameObject starContainer;
    public Image star1;
    public Image star2;
    public Image star3;
    public GameObject chestContainer;
    public GameObject chestClaimedContainer;
    public GameObject NoFreeSlotsContainer;

    public TextMeshProUGUI keyLabel;

    public GameObject goldContainer;
    public TextMeshProUGUI goldLabel;
    public TextMeshProUGUI goldMultiplierLabel;
    public Canvas winShield;
    public Transform continueButton;

    public ParticleSystem dustPS;
    public ParticleSystem confettiPS;
    private Animator animator;
    private UnityAction onAnimationComplete;
    private bool touchEnabled;

    private Level level;
    private int finalGold; 

    void Awake()
    {
        animator = GetComponent<Animator>();

        // Taps are ignored for the first second after the popup appears.
        DOTween.Sequence().AppendInterval(1f).AppendCallback(() => touchEnabled = true);
    }

    /// <summary>
    /// The first tap after touch is enabled sets the animator to double speed and disables further
    /// taps, so it can only happen once.
    /// </summary>
    void OnGUI()
    {
        if (!touchEnabled)
            return;

        if (Utils.GetTouchUp())
        {
            animator.speed = 2;
            touchEnabled = false;
        }
    }

    public void PresentWin(Level level, ChestDefinition chest, int keys, int baseGold, float goldMultiplier, int gold, bool canClaimReward, UnityAction onAnimationComplete)
    {
        this.onAnimationComplete = onAnimationComplete;
        this.level = level;

        // With a chest and a free slot, the full chest is shown. With a chest but no free slot,
        // the small icon and "no free slots" view are shown. With no chest at all, the "claimed"
        // container is shown.
        if (chest != null)
        {
            if (canClaimReward)
            {
                chestContainer.SetActive(true);
                chestLabel.text = chest.name.LocalizedString();
                chestImage.sprite = chest.Icon;
            }
            else
            {
                NoFreeSlotsContainer.SetActive(true);
                chestImageSmall.sprite = chest.Icon;
            }
        }
        else
        {
            chestClaimedContainer.SetActive(true);
        }

        // The star row is hidden for any level whose ID is at or above the tutorial minimum.
        if (level.ID >= Config.TutorialMinLevel)
        {
            starContainer.SetActive(false);
        }

        ribbonLabel.text = "win".LocalizedString();
        rewardLabel.text = "reward".LocalizedString();

        finalGold = gold;

        var bonus = goldMultiplier > 1;

        animator.SetInteger("Stars", level.CompletedQuests);
        animator.SetBool("GoldBonus", bonus);

        goldContainer.SetActive(baseGold > 0);

        // The label first shows the base gold. ShowGoldBonus later replaces it with the final
        // total.
        if (gold > 0)
        {
            goldLabel.text = string.Format("+{0}", baseGold);
        }

        // Only shown when the multiplier is above 1 and a label is assigned. The conversion to a
        // percentage is done by Utils.
        if (goldMultiplierLabel && bonus)
        {
            goldMultiplierLabel.text = string.Format("+{0}%", Utils.BonusMultiplierToPercent(goldMultiplier));
        }
    }

    /// <summary>
    /// Sets the animation speed back to normal and disables tapping before showing the continue
    /// button.
    /// </summary>
    public void ShowContinue()
    {
        this.touchEnabled = false;
        animator.speed = 1;

        // The quest stars tutorial appears only once: TutsQuest is set to 1 and saved, and it only
        // shows when fewer than 3 quests were completed.
        if (GameManager.Player.TutsPlayed >= Config.MaxTutorialStep && GameManager.Player.TutsQuest == 0 && level.CompletedQuests < 3)
        {
            GameManager.Player.TutsQuest = 1;
            var pointer = Instantiate(GameManager.GetContent.GetPrefab<WhiteBoxOverlay>("WhiteBoxOverlay").gameObject, GameManager.PopupManager.transform).GetComponent<WhiteBoxOverlay>();
            pointer.pooled = false;
            pointer.DestroyObjectAfterAnimOut = true;
            GameManager.Sound.Play(Sound.UI_ButtonDown);

            // The pointer is placed just below and slightly to the right of the star row.
            var position = starContainer.transform.position;
            position.y += -0.9f;
            position.x += 0.05f;
            pointer.textLabel.Key =
                "tutorial_quest_stars";
            pointer.transform.position = position;
            pointer.DestroyObjectAfterAnimOut = true;
            pointer.SetPointerPosition(WhiteBoxOverlay.Orientation.TopCenter);
            pointer.AnimateIn();
            GameManager.PlayerManager.Save();
        }

        // The continue button starts at scale 0 and grows to full size over 0.75 s after a 0.2 s
        // wait.
        if (continueButton)
        {
            DOTween.Sequence().AppendCallback(() =>
            {
                continueButton.gameObject.SetActive(true);
                continueButton.localScale = Vector3.zero;
            })
            .AppendInterval(0.2f)
            .Append(continueButton.DOScale(Vector3.one, 0.75f).SetEase(Ease.OutBack));
        }
            

        if (onAnimationComplete != null)
            onAnimationComplete();
    }

    public void ShowGoldBonus()
    {
        GameManager.Sound.Play(Sound.UI_Flying_Gold);
        // Changes the label from the base gold to the final total, keeping the label unchanged
        // when the final total is 0.
        if (goldLabel && finalGold > 0)
            goldLabel.text = string.Format("+{0}", finalGold);
    }

    public void RemoveSortingLayerOverride()
    {
        // Turns off the shield canvas's sorting override so that it uses the sorting of its parent
        // canvas again.
        winShield.overrideSorting = false;
    }

    public void PlaySoundWon()
    {
        GameManager.Sound.Play(Sound.Game_Round_Won);
    }

    public void PlayConfetti()
    {
        confettiPS.Play();
    }

    public void PlayDust()
    {
        dustPS.Play();
    }

    public void PlaySoundDropChest()
    {
        // The drop sound only plays when the claimable chest is shown, not for the small icon or
        // the claimed view.
        if (chestContainer.activeSelf)
        {
            GameManager.Sound.Play(Sound.UI_Chest_Drop);
        }
    }

    public void PlaySoundGoldBonus()
    {
        GameManager.Sound.Play(Sound.Counter_Tick);
    }
}
