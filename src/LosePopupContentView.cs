/*
 * Fills the defeat popup: chest icon, stars from completed quests, a random localized tip and an
 * optional gold reward. ShowContinue then animates the continue and retry buttons in.
 */
using DG.Tweening;
using Game.Model;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LosePopupContentView : MonoBehaviour
{
    public Image chestImage;
    public Image chestOverlayImage;
    public TextMeshProUGUI ribbonLabel;
    public TextMeshProUGUI rewardLabel;
    public Image star1;
    public Image star2;
    public Image star3;
    public GameObject goldContainer;
    public TextMeshProUGUI goldLabel;
    public TextMeshProUGUI tipLabel;
    public Transform continueButton;
    public Transform retryButton;
    public string[] tipsKeys;

    public void PresentLoss(Game.Model.Level level, ChestDefinition chest, int gold)
    {
        if (chest != null)
        {
            chestImage.enabled = true;
            chestOverlayImage.enabled = true;
            chestImage.sprite = chest.Icon;
        }
        else
        {
            chestImage.enabled = false;
            chestOverlayImage.enabled = false;
        }

        int completed = level.CompletedQuests;

        // Stars are only switched on, never off, in this order: one completed quest lights star2,
        // two add star3, and three add star1.
        if (completed > 0)
            star2.enabled = true;
        if (completed > 1)
            star3.enabled = true;
        if (completed > 2)
            star1.enabled = true;

        // Localize
        ribbonLabel.text = "defeat".LocalizedString();

        rewardLabel.text = "reward".LocalizedString();
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Length - 1
        // can be picked. The array must not be empty.
        tipLabel.text = string.Format("tip".LocalizedString(), tipsKeys[Random.Range(0, tipsKeys.Length)].LocalizedString());
        goldContainer.SetActive(gold > 0);

        // With no gold, both the gold row and the "reward" heading are hidden.
        if (gold > 0)
        {
            goldLabel.text = string.Format("+{0}", gold);
            goldContainer.SetActive(true);
        }
        else
        {
            rewardLabel.enabled = false;
            goldContainer.SetActive(false);
        }
    }

    public void ShowContinue()
    {
        // Nothing happens unless both buttons are assigned.
        if (continueButton && retryButton)
        {
            Sequence sequence = DOTween.Sequence();

            continueButton.gameObject.SetActive(true);
            retryButton.gameObject.SetActive(true);

            // The retry button must carry a CanvasGroup. It fades in 0.25s after the continue
            // button finishes scaling from 0.7 to 1.
            CanvasGroup cg = retryButton.GetComponent<CanvasGroup>();

            cg.alpha = 0f;
            continueButton.localScale = Vector3.one * .7f;

            sequence.Append(continueButton.DOScale(1f, .5f).SetEase(Ease.OutBack))
                    .AppendInterval(.25f)
                    .Append(cg.DOFade(1, .35f));
        }
    }

    public void PlaySoundLost()
    {
        GameManager.Sound.Play(Sound.Game_Round_Lost);
    }
}
