/*
 * Shows one day's daily-login reward tile through Present, Collect and Peek. Present draws it
 * either as claimed or as an unopened box that pops in. Collect switches it to claimed and returns
 * a DOTween sequence that bursts the box. Peek reveals an unclaimed reward under a tooth question
 * mark without claiming it. All three pick the sprite through AssignRewardImage, which reads the
 * collected field, so that field must be set first.
 */
using DG.Tweening;
using static Game.Model.DailyLogin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardViewer : MonoBehaviour {

    // Various things to assign
    public Image backgroundPanel;
    public Button button;
    public CanvasGroup box;
    [Header("Claimed Variables")]
    public Image rewardImage;
    public Image claimedImage;
    public Image tooth;
    public Image toothQuestionMark;
    public TextMeshProUGUI amountLabel;
    [Header("Sprite References")]
    public Sprite bgClaimedSprite;
    public Sprite bgUnclaimedSprite;
    public Sprite dailyToothSprite;
    public Sprite dailyToothBgSprite;

    // Variables
    private bool collected;

    // Constants
    private const float MAX_ANIM_REWARD_SIZE_FACTOR = 1.1f;
    private const float MAX_ANIM_BOOSTER_SIZE_FACTOR = 1.1f;
    private const float BOOSTER_ACTUAL_DISPLAY_SIZE = 85f;
    private const float BOOSTER_PACK_DISPLAY_SIZE = 110f;
    private const float REWARD_DISPLAY_SIZE = 72f;

    // Objects
    private Game.Model.DailyLogin.Reward reward;

    /// <summary>
    /// Setting this only stores the reward and redraws nothing, but Peek draws from this value.
    /// </summary>
    public Game.Model.DailyLogin.Reward Reward {
        get {
            return reward;
        }
        set {
            reward = value;
        }
    }

    public bool Collected {
        get {
            return collected;
        }
    }

    public void Present(Game.Model.DailyLogin.Reward reward, bool collected) {
        this.collected = collected;
        this.reward = reward;

        amountLabel.text = "x" + reward.Amount;
        AssignRewardImage(reward);

        // Tooth Visuals
        tooth.enabled = reward.hasTeeth && collected;
        // The tooth shows only on claimed tiles whose reward has teeth.
        toothQuestionMark.enabled = false;
        // Reward, amount and stamp show only once claimed; an unclaimed tile keeps them hidden
        // behind the box.
        claimedImage.enabled = collected;
        rewardImage.enabled = collected;
        amountLabel.enabled = collected;

        if (collected) // Not Interactable
        {
            backgroundPanel.sprite = bgClaimedSprite;
            tooth.sprite = dailyToothBgSprite;

            // Claimed tiles hide the box entirely so the reward image beneath it is visible.
            box.alpha = 0f;
        } else {
            backgroundPanel.sprite = bgUnclaimedSprite;
            box.alpha = 1f;
            // Unclaimed boxes start at 90% scale and grow to full size over 0.4 s; this sequence
            // is neither stored nor returned.
            box.transform.localScale = Vector3.one * 0.9f;

            DOTween.Sequence()
                .Append(box.transform.DOScale(1f, 0.4f));
        }
    }

    /// <summary>
    /// The returned sequence first grows the box to 1.1 while fading it out (0.2 s). The reward
    /// image then punches (0.4 s), and the stamp scales to 1 with OutBack (0.2 s), for 0.8 s in
    /// total.
    /// </summary>
    public Sequence Collect(Game.Model.DailyLogin.Reward reward, ParticleSystem breakBoxPS) {
        // Assign the Variables
        collected = true;
        if (reward.hasTeeth) {
            tooth.enabled = true;
            tooth.sprite = dailyToothBgSprite;
        }
        backgroundPanel.sprite = bgClaimedSprite;

        // Visuals
        breakBoxPS.transform.position = transform.position;
        breakBoxPS.Play();

        // collected is already true here, so a booster shows its real sprite at 85 rather than the
        // mixed pack at 110.
        AssignRewardImage(reward);
        rewardImage.enabled = collected;
        amountLabel.text = "x" + reward.Amount;
        amountLabel.enabled = collected;
        claimedImage.enabled = collected;
        claimedImage.transform.localScale = Vector3.zero;

        // DOTween
        return DOTween.Sequence().Append(box.transform.DOScale(MAX_ANIM_REWARD_SIZE_FACTOR, 0.2f))
            .Join(box.DOFade(0f, 0.2f))
            .Append(rewardImage.transform.DOPunchScale(Vector3.one * MAX_ANIM_REWARD_SIZE_FACTOR, 0.4f, 10))
            .Append(claimedImage.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack));
    }

    public void Peek() {
        if (collected) // Not Interactable
            return;
        // With collected still false, a booster shows the mixed-pack sprite at size 110.
        AssignRewardImage(reward);
        rewardImage.enabled = true;
        amountLabel.text = "x" + reward.Amount;
        amountLabel.enabled = true;
        tooth.sprite = dailyToothBgSprite;
        tooth.enabled = true;
        tooth.color = Utils.ClearWhite;
        toothQuestionMark.enabled = true;
        toothQuestionMark.color = Utils.ClearWhite;

        // The box fades out over 1 s, then the tooth and question mark fade in together over the
        // next second.
        DOTween.Sequence().Append(box.DOFade(0f, 1f)).Append(tooth.DOFade(1f, 1f)).Join(toothQuestionMark.DOFade(1f, 1f));
    }

    private void AssignRewardImage(Game.Model.DailyLogin.Reward reward) {

        if (reward.reward == RewardID.Booster) {
            float size = collected ? BOOSTER_ACTUAL_DISPLAY_SIZE : BOOSTER_PACK_DISPLAY_SIZE;
            rewardImage.sprite = GameManager.GetContent.GetSprite(collected ? reward.GetSpriteID() : "booster-mixed-pack-small");
            rewardImage.rectTransform.sizeDelta = new Vector2(size, size);
        } else {
            rewardImage.sprite = GameManager.GetContent.GetSprite(reward.GetSpriteID());
            rewardImage.rectTransform.sizeDelta = new Vector2(REWARD_DISPLAY_SIZE, REWARD_DISPLAY_SIZE);
        }

    }

}
