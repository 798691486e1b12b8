/*
 * Shows a character portrait that slides in from the left or right edge, with a speech bubble that
 * scales in after half a second. The tap-to-continue hint stays hidden until EnableTouch is
 * called. After that, the next touch-up in OnGUI disables touch, sets the public tapped flag and
 * invokes the callback.
 */
using Game.Model;
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Style;
using DG.Tweening;

public class CharacterDialogContentView : MonoBehaviour
{
    public enum Side { Right, Left }

    public RectTransform characterViewer;
    public Image characterImage;

    public LocalText dialogText;

    public Text tapContinue;

    public GameObject rightArrow;
    public GameObject leftArrow;

    [HideInInspector]
    public bool tapped;

    public void Awake()
    {
        tapContinue.transform.DOPunchScale(Vector3.one * 0.05f, 1.5f, 0).SetLoops(-1);
        GameManager.Sound.Play(Sound.UI_SpeechPopup);
    }

    private bool touchEnabled;
    private Action callback;
    public Action Callback { set { callback = value; } }

    public void PresentCharacter(Sprite character, string localTextKey, Side side = Side.Left, Action callback = null)
    {
        this.callback = callback;

        characterImage.sprite = character;

        // Left anchors to the bottom-left corner (0,0) and Right to the bottom-right corner (1,0).
        // The image pivot matches, so offsets are measured from that edge.
        Vector2 sideVector = (side == Side.Left) ? Vector2.zero : Vector2.right;
        characterViewer.anchorMin = sideVector;
        characterViewer.anchorMax = sideVector;
        characterViewer.anchoredPosition = Vector2.zero;

        RectTransform characterImageRT = characterImage.rectTransform;
        characterImageRT.anchorMin = sideVector;
        characterImageRT.anchorMax = sideVector;
        characterImageRT.pivot = sideVector;
        // The image starts one full width off-screen: a 300-wide portrait on the left begins at x
        // = -300 and slides to -20 over 1.25s.
        characterImageRT.anchoredPosition = new Vector2((side == Side.Left) ? -characterImageRT.rect.width : characterImageRT.rect.width, 0);
        characterImageRT.DOAnchorPosX(((side == Side.Left) ? -20 : 20), 1.25f).SetEase(Ease.OutQuart);

        var dialogViewer = dialogText.transform.parent;
        dialogViewer.localScale = Vector2.zero;

        DOTween.Sequence()
            .AppendInterval(0.5f)
            .Append(dialogViewer.DOScale(1f, 0.4f).SetEase(Ease.OutBack))
            .Join(dialogViewer.DOPunchPosition(Vector3.up * 20, 0.5f, 2));

        rightArrow.SetActive(side == Side.Right);
        leftArrow.SetActive(side == Side.Left);

        dialogText.Key = localTextKey;
        // The hint is hidden here so it appears only once EnableTouch is called.
        tapContinue.gameObject.SetActive(false);
    }

    public void EnableTouch()
    {
        touchEnabled = true;
        tapContinue.gameObject.SetActive(true);
    }

    private void OnGUI()
    {
        if (!touchEnabled) return;

        if (Utils.GetTouchUp())
        {
            // Touch is cleared first so a single tap fires the callback only once; EnableTouch
            // must be called again to accept another tap.
            touchEnabled = false;
            tapped = true;
            GameManager.Sound.Play(Sound.UI_ButtonDown);
            if (callback != null)
            {
                callback();
            }
        }
    }
}
