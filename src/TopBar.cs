/*
 * Runs the in-battle top bar: the combo label animation, a sliding quest reminder, and fading the
 * whole bar in or out. Awake points the parent canvas at the main game camera and caches the
 * canvas group and the reminder image. SetCombo, ShowQuestReminder and SetVisible each stop their
 * previous tween before building a new one, so repeated calls restart the animation rather than
 * stacking.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class TopBar : MonoBehaviour
{
    public RectTransform topContainer;

    public Button closeButton;
    public Button questButton;
    public BoostersMenu boostersMenu;

    // ---
    // top container

    public TextMeshProUGUI waveLabel;

    public Image gold;
    public TextMeshProUGUI goldCount;

    public TextMeshProUGUI comboLabel;

    // ---------
    public QuestsPresenter quests;
    public TextMeshProUGUI uncompletedQuestCount;
    public Image checkQuestSprite;
    public Image xQuestSprite;
    // ---------

    public HeroSwitchPanel _HeroSwitchPanel;
    public CanvasGroup _HeroesMenuCG;

    public Image[] hearts;

    public Sprite heartFull;
    public Sprite heartEmpty;


    public RectTransform questReminderBox;
    public TextMeshProUGUI questReminderText;


    private CanvasGroup canvasGroup;

    private Image questReminderBoxImage;

    private Tween tweenPulse;
    private Tween tweenJump;

    private Sequence tweenQuestReminder;

    private Tween tweenVisible;

    private void Awake()
    {
        var canvas = gameObject.GetComponentInParent<Canvas>();
        canvas.worldCamera = GameManager.MainCamera.mainCamera;

        // GetComponentInParent also checks this object, so the RequireComponent group is always
        // found.
        canvasGroup = GetComponentInParent<CanvasGroup>();
        questReminderBoxImage = questReminderBox.GetComponent<Image>();
    }

    private void OnDestroy()
    {
        // Only the reminder sequence is stopped here; Kill(true) completes it first.
        if (tweenQuestReminder != null && tweenQuestReminder.IsPlaying())
            tweenQuestReminder.Kill(true);
    }

    public void SetCombo(int count)
    {
        // The pulse is stopped in place without completing, because the scale is reset below.
        if (tweenPulse != null)
            tweenPulse.Kill(false);

        // Counts below ComboBasic clear the label and return before any new tween starts.
        if (count < Config.ComboBasic)
        {
            comboLabel.text = string.Empty;
            return;
        }
        
        comboLabel.text = string.Format("x{0}", count);

        float start;
        float end;
        float speed;
        float jumpMax;

        // Three tiers. Below ComboAwesome: scale 0.6 to 0.7, speed 0.5, jump 5. Below ComboEpic:
        // 0.7 to 0.8, 0.3, 10. Otherwise: 0.9 to 1.0, 0.2, 15.
        if (count < Config.ComboAwesome)
        {
            start = 0.6f;
            end = 0.7f;
            speed = 0.5f;
            jumpMax = 5;
        }
        else if (count < Config.ComboEpic)
        {
            start = 0.7f;
            end = 0.8f;
            speed = 0.3f;
            jumpMax = 10;
        }
        else
        {
            start = 0.9f;
            end = 1.0f;
            speed = 0.2f;
            jumpMax = 15;
        }

        // The jump is completed so the label is back at its rest position before the next punch.
        if (tweenJump != null) tweenJump.Kill(true);

        comboLabel.transform.localScale = Vector3.one * start;
        tweenPulse = AnimUtil.Pulse(comboLabel.transform, end, speed);
        tweenJump = comboLabel.transform.DOPunchPosition(Vector3.up * jumpMax, 0.25f, 1);
    }

    public void ShowQuestReminder(bool visible)
    {
        if (tweenQuestReminder != null)
            tweenQuestReminder.Kill(true);

        Vector2 start;
        Vector2 end;

        Color colorStart;
        Color colorEnd;

        Color textStart;
        Color textEnd;

        if (visible)
        {
            start = new Vector2(24, 24);
            end = new Vector2(130, 24);

            colorStart = Color.white;
            colorEnd = new Color(1f, 1f, 1f, 0f);

            textStart = Color.clear;
            textEnd = Color.black;
        }
        else
        {
            start = new Vector2(130, 24);
            end = new Vector2(24, 24);

            colorStart = new Color(1f, 1f, 1f, 0f);
            colorEnd = Color.white;

            textStart = Color.black;
            textEnd = Color.clear;
        }

        // The image starts at colorEnd and tweens to colorStart. Showing: it goes from transparent
        // to white while the box widens from 24 to 130 and the text fades to black. Hiding: the
        // text fades first, then the box shrinks and the image fades out.
        questReminderBox.sizeDelta = start;
        questReminderBoxImage.color = colorEnd;
        questReminderText.color = textStart;

        if (visible)
        {
            // Fades in for 0.5s, widens for 0.25s, shows the text for 0.2s, holds for 2s, then
            // calls itself with false, so hiding starts about 2.95s after showing.
            tweenQuestReminder = DOTween.Sequence()
                .Append(questReminderBoxImage.DOColor(colorStart, 0.5f))
                .Append(questReminderBox.DOSizeDelta(end, 0.25f))
                .Append(questReminderText.DOColor(textEnd, 0.2f))
                .AppendInterval(2)
                .AppendCallback(() => ShowQuestReminder(false));
        }
        else
        {
            tweenQuestReminder = DOTween.Sequence()
                .Append(questReminderText.DOColor(textEnd, 0.2f))
                .Append(questReminderBox.DOSizeDelta(end, 0.25f))
                .Append(questReminderBoxImage.DOColor(colorStart, 0.5f));
        }
    }

    public void SetVisible(bool visible)
    {
        // Interactable serves as the visible flag, so a repeated call with the same value does not
        // restart the animation.
        if (canvasGroup.interactable == visible) { return; }

        canvasGroup.interactable = visible;
        canvasGroup.blocksRaycasts = visible;

        if (tweenVisible != null && tweenVisible.IsPlaying())
        {
            tweenVisible.Kill(false);
        }

        // endAnchorPosY is used as the fade alpha. Showing moves the container to y 0 while fading
        // to 1; hiding moves it to y 50 while fading to 0.
        float startAnchorPosY;
        float endAnchorPosY;

        if (visible)
        {
            startAnchorPosY = 0.0f;
            endAnchorPosY = 1.0f;
        }
        else
        {
            startAnchorPosY = 50.0f;
            endAnchorPosY = 0.0f;
        }

        tweenVisible = DOTween.Sequence()
            .Append(topContainer.DOAnchorPosY(startAnchorPosY, 0.3f))
            .Join(canvasGroup.DOFade(endAnchorPosY, 0.3f));
    }
}
