/*
 * One quest row. Present fills it from a quest that has a QuestGlobalDefinition and a StateGlobal
 * state, in one of three layouts: claimed, in progress with a bar, or complete with a claim
 * button. The claim button runs the caller's claim callback and then ClaimPressed, which switches
 * to the claimed layout with a bounce. AnimateOut fades the whole row.
 */
using DG.Tweening;
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestAreaView : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    public LocalTextMeshUGUI descriptionLabelLocal;
    public CanvasGroup newBadge;

    public CanvasGroup contentContainer;
    public CanvasGroup claimedContainer;

    [Header("Bar")]  
    public CanvasGroup barCG;
    public Image barFill;
    public TextMeshProUGUI countLabel;
    public MonsterWavePresenter monsterPresenter;
    public Image barIconImage;
    
    [Header("Buttons")]
    public Button claimButton;
    public Button dismissButton;

    [Header("Rewards")]
    public Transform rewardContainer;
    public CanvasGroup rewardPanel;
    public QuestRewardPresenter experience;
    public QuestRewardPresenter gold;
    public QuestRewardPresenter gems;
    public GameObject rewardItemPrefab;

    private Quest quest;

    public Quest Quest
    {
        get { return quest; }
    }

    public void Present(Quest quest, Island island, bool showNew, UnityEngine.Events.UnityAction claim)
    {
        this.quest = quest;

        var questDefinition = quest.definition as QuestGlobalDefinition;
        // A state or definition of another type hides the row and logs it. The quest field has
        // already been replaced.
        if (!(quest.CurrentState is Quest.StateGlobal state) || questDefinition == null)
        {
            canvasGroup.alpha = 0f;
            Log.d("Error with quest definition or definition state: "+ quest.Description);
            return;
        }
        
        canvasGroup.alpha = 1f;
        
        descriptionLabelLocal.textFormatter = (str) => questDefinition.GetDescription(quest, false);
        descriptionLabelLocal.Key = "on";

        // The claimed layout changes only the containers and the badge. The bar, buttons and
        // rewards keep their earlier values.
        if (state.claimed)
        {
            contentContainer.alpha = 0f;
            contentContainer.interactable = false;
            claimedContainer.alpha = 1f;
                       
            newBadge.alpha = 0f;
            
            return;
        }

        claimedContainer.alpha = 0f;
        contentContainer.alpha = 1f;
        contentContainer.interactable = true;
        
        countLabel.text = questDefinition.GetDescription(quest, true);
        // Float division, e.g. 3 of 10 gives a fill of 0.3.
        barFill.fillAmount = (float) questDefinition.GetCurrentCount(quest)/(float) questDefinition.GetTotalCount();
        
        newBadge.alpha = showNew ? 1 : 0;

        if (questDefinition.IsComplete(quest))
        {
            barCG.alpha = 0f;
            
            // Views are reused across islands and calls, so old listeners are removed first. The
            // caller's claim runs before ClaimPressed.
            claimButton.onClick.RemoveAllListeners();
            claimButton.onClick.AddListener(claim);
            claimButton.onClick.AddListener(ClaimPressed);
            claimButton.gameObject.SetActive(true);
        }
        else
        {
            barCG.alpha = 1f;
            
            claimButton.gameObject.SetActive(false);
        }

        // Defeat-enemy quests show the monster in place of the bar icon. Other quests clear the
        // monster presenter with null.
        if (questDefinition is DefeatEnemyQuest)
        {
            var q = questDefinition as DefeatEnemyQuest;
            var monster = new Monster(GameManager.Get.MonsterWithID(q.EnemyID));
            monsterPresenter.PresentMonster(monster);
            barIconImage.enabled = false;
        }
        else
        {
            barIconImage.enabled = true;
            monsterPresenter.PresentMonster(null);
        }

        // Each reward presenter hides itself for a zero amount.
        experience.Present(questDefinition.RewardExperience);
        gold.Present(questDefinition.RewardGold);
        gems.Present(questDefinition.RewardGems);
    }

    public void ClaimPressed()
    {
        contentContainer.alpha = 0f;
        contentContainer.interactable = false;
        claimedContainer.alpha = 1f;

        GameManager.Sound.Play(Sound.UI_ChestOpened);

        // Scales up to 1.25 over 0.35 s, then back to 1 over 0.1 s with an OutBack ease.
        var seq = DOTween.Sequence();
        seq.Append(claimedContainer.transform.DOScale(1.25f, 0.35f)).Append(
            claimedContainer.transform.DOScale(1f, 0.1f).SetEase(Ease.OutBack));
    }

    public Sequence AnimateOut()
    {
        // Fades the row out over 0.5 s; the sequence is returned so callers can chain it or wait
        // on it.
        var seq = DOTween.Sequence().Append(canvasGroup.DOFade(0f, 0.50f));
        return seq;
    }
}
