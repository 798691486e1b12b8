using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scroll view tuned for touch: a released fling keeps speedupFactor times its speed, and the
/// content can be moved to a vertical position, at once or with a short glide.
/// </summary>
public class MobileScrollRect : NestedScrollRect
{
    public float speedupFactor = 1.5f;

    public override void OnEndDrag(PointerEventData eventData)
    {
        bool routed = routeToParent;
        base.OnEndDrag(eventData);
        if (!routed)
        {
            velocity *= speedupFactor;
        }
    }

    public void SetContentAnchoredYPosition(float y, bool animated)
    {
        velocity = Vector2.zero;
        content.DOKill();
        if (animated)
        {
            content.DOAnchorPosY(y, 0.3f).SetEase(Ease.OutQuad);
        }
        else
        {
            SetContentAnchoredPosition(new Vector2(content.anchoredPosition.x, y));
        }
    }
}
