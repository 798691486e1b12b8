/*
 * Shows one quest row with a star, a failed marker and the description text. PresentQuest sets the
 * static state for a completed, failed or open quest. CompleteQuestAnimation and
 * FailQuestAnimation return tweens that reveal the result, for the caller to run or chain.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Game.Model;
using TMPro;

/// <summary>
/// Quest presenter.
/// </summary>
public class QuestPresenter : MonoBehaviour 
{
    /// <summary>
    /// Both colors share the same dark tone; failed text uses half alpha.
    /// </summary>
    private static Color textColor = new Color(0.14f, 0.133f, 0.125f, 1.0f);
    private static Color failedTextColor = new Color(0.14f, 0.133f, 0.125f, 0.5f);

    [Header("UI Elements")]
    public Image starIcon;
    public Image questFailedIcon;
    public TextMeshProUGUI descriptionLabel;

    [Header("References")]
    public Sprite starSprite;
    public Sprite starEmptySprite;

    public QuestPresenter()
    {
    }

    public void PresentQuest(Quest quest, bool showProgress, bool animated = false)
    {
        bool isCompeletOrFailed = quest.Completed || quest.Failed;
        // Progress is shown only for quests that are neither completed nor failed.
        this.descriptionLabel.text = quest.GetDescription(isCompeletOrFailed ? false : showProgress);

        questFailedIcon.enabled = false;

        // With animated set, completed and failed quests are drawn as open, so the animation can
        // reveal the result.
        if (quest.Completed && !animated)
        {
            starIcon.sprite = starSprite;
            descriptionLabel.color = textColor;
        }
        else if (quest.Failed && !animated)
        {
            starIcon.sprite = starEmptySprite;
            // TextMeshPro's <s> tag strikes through the failed description.
            descriptionLabel.text = string.Format("<s>{0}</s>", descriptionLabel.text);
            descriptionLabel.color = failedTextColor;
        }
        else
        {
            starIcon.sprite = starEmptySprite;
            descriptionLabel.color = textColor;
        }
    }

    public Tween CompleteQuestAnimation()
    {
        return DOTween.Sequence()
               .AppendCallback(() => { this.starIcon.sprite = starSprite; })
               .Append(starIcon.transform.DOPunchScale(Vector3.one * 0.5f, 0.5f, 7, 0.25f));
    }

    /// <summary>
    /// The marker starts invisible at triple size and waits 0.1 s. It then shrinks to normal over
    /// 0.5 s while fading in over the first 0.25 s, and holds for 0.3 s, about 0.9 s in all.
    /// </summary>
    public Tween FailQuestAnimation()
    {        
        return DOTween.Sequence()
                .AppendCallback(() => 
                {                            
                    questFailedIcon.enabled = true;
                    questFailedIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    questFailedIcon.transform.localScale = Vector3.one * 3.0f;
                })
                .AppendInterval(0.1f)    
                .Append(questFailedIcon.transform.DOScale(1.0f, 0.5f))
                .Join(questFailedIcon.DOFade(1.0f, 0.25f))         
                .AppendInterval(0.3f)
                ;
    }
}
