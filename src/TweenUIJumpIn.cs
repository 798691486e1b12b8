/*
 * Entrance animation that starts from initialScale and initialAlpha and runs three sequences in
 * parallel: a fade in after fadeDelay, a scale to 1 followed by a small shake, and two jumps that
 * land back on the starting anchored position.
 */
using DG.Tweening;
using UnityEngine;

public class TweenUIJumpIn : MonoBehaviour
{
    public float jumpHeight = 85f;
    public float secondJumpHeight = 10f;
    
    public Vector3 initialScale;
    public float jumpTime = 0.4f;
    public float secondJumpTime = 0.2f;
    public float initialAlpha;

    public float fadeDelay = 0.14f;
    public float fadeTime = 0.18f;
    public float scaleTime = 0.2f;
    
    public AnimationCurve jumpCurve;
    
    public CanvasGroup canvasGroup;

    public void Animate()
    {
        var rectTransform = (RectTransform) canvasGroup.transform;
        var initialAnchoredPosition = rectTransform.anchoredPosition;

        rectTransform.localScale = initialScale;
        canvasGroup.alpha = initialAlpha;

        GameManager.Sound.Play(Sound.UI_Chest_Drop_Quiet);

        var fadeSequence = DOTween.Sequence();
        fadeSequence.AppendInterval(fadeDelay).Append(canvasGroup.DOFade(1, fadeTime));

        var scaleSequence = DOTween.Sequence();
        // With the defaults the scale ends at 0.34 s and the shake starts at fadeDelay + jumpTime
        // = 0.54 s, while the second jump starts at 0.4 s.
        scaleSequence.AppendInterval(fadeDelay).Append(rectTransform.DOScale(1, scaleTime))
            .AppendInterval(jumpTime-scaleTime).Append(rectTransform.DOShakeScale(secondJumpTime,0.05f,1,0,true));


        var jumpSequence = DOTween.Sequence();
        // Both jumps end at the starting position, so the element hops in place, 85 units and then
        // 10 with the defaults.
        jumpSequence.Append(rectTransform.DOJumpAnchorPos(initialAnchoredPosition, jumpHeight, 1, jumpTime).SetEase(jumpCurve))
            .Append(rectTransform.DOJumpAnchorPos(initialAnchoredPosition, secondJumpHeight, 1, secondJumpTime).SetEase(jumpCurve));
    }
}
