/*
 * Shows story panels one at a time: StartAtFrame loads a panel's sprite and localized text and
 * starts a fade-in, slow zoom and fade-out sequence whose last callback calls StartAtFrame for the
 * next panel. Update lets a tap skip ahead once EnableTouchDelay has passed. Awake disables the
 * game UI; running past the last frame re-enables it, runs the done listener and destroys the
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class StoryFrame : MonoBehaviour
{
    [System.Serializable]
    public class StoryFramePanel
    {
        public Sprite     sprite;
        public string     textKey;
    }

    public Image            image;
    public Canvas           canvas;
    public TextMeshProUGUI  label;
    public Sprite[]         frames;

    public StoryFramePanel[] storyFrames;

    [Space(20)]
    [Range(1,10)]
    public float            AutoPlayDelay;
    [Range(0,2)]
    public float            EnableTouchDelay;

    private int currentFrame;
    private bool touchEnabled;
    private UnityEngine.Events.UnityAction doneAction;
    private float timeElapsed;

    private LabelScaleThroughAnimation labelScaleThroughAnimation;
    private DG.Tweening.Tween frameAnimation;
    private DG.Tweening.Tween labelAnimation;

    public void StartAtFrame(int frame)
    {
        // The end test counts frames, so a tap or callback past the last panel ends the whole
        // story here.
        if (frame >= frames.Length)
        {
            frameAnimation?.Kill(false);
            GameManager.Get.SetUIEnabled(true);

            if (doneAction != null)
            {
                doneAction();
            }
            Destroy(gameObject);
            return;
        }

        currentFrame = frame;
        touchEnabled = false;

        image.sprite = storyFrames[frame].sprite;
        image.color = Utils.ClearWhite;
        image.transform.localScale = Vector3.one;
        label.text = storyFrames[ frame ].textKey.LocalizedString();

        if (frameAnimation != null && frameAnimation.IsPlaying())
        {
            frameAnimation.Kill(false);
        }

        if (labelAnimation != null && labelAnimation.IsPlaying())
        {
            labelAnimation.Kill(false);
        }

        // Timings add up to AutoPlayDelay: with 5, the label animates for 4 s after a 1 s delay,
        // and the image takes 0.2 + 4.6 + 0.2 = 5 s before advancing.
        labelAnimation = labelScaleThroughAnimation.Animate(AutoPlayDelay - 1).SetDelay(1);
        frameAnimation = DOTween.Sequence().Append
            ( image.DOFade(1,0.2f)
            ).Append
            ( image.transform.DOScale(1.05f, AutoPlayDelay - 0.4f)
                .SetEase(Ease.Linear)
            ).Append
            ( image.DOFade(0,0.2f)
            ).AppendCallback(delegate
                {
                    StartAtFrame(currentFrame + 1);
                }
            );

        // Restarting the timer keeps taps disabled for EnableTouchDelay seconds into each new
        // panel.
        timeElapsed = 0;
    }

    public void SetDoneListener(UnityEngine.Events.UnityAction done)
    {
        doneAction = done;
    }

    //**************** PRIVATE ***********************

    private void Awake()
    {
        canvas.worldCamera = Camera.main;
        touchEnabled = false;
        image.color = Utils.ClearWhite;
        labelScaleThroughAnimation = label.GetComponent<LabelScaleThroughAnimation>();

        GameManager.Get.SetUIEnabled(false);
    }

    private void Update()
    {
        timeElapsed += Time.deltaTime;

        if (timeElapsed >= EnableTouchDelay)
        {
            touchEnabled = true;
        }

        if (!touchEnabled)
        {
            return;
        }

        if (Utils.GetTouchUp())
        {
            // StartAtFrame kills the running sequence without completing it, so its advance
            // callback cannot also fire for this tap.
            touchEnabled = false;
            StartAtFrame(currentFrame + 1);
        }
        return;
    }
}
