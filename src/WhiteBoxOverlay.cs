/*
 * Shows a tooltip-style box (text label, background and pointer) that pops in and out with DOTween
 * scale and colour tweens. A static reference tracks the box shown most recently: AnimateIn
 * dismisses the previous box before showing this one, and ClearWhiteBox dismisses whichever box is
 * current. The positioning methods decode an Orientation value into horizontal and vertical parts,
 * then set the pointer's anchors and offsets and the box's pivot or offset. Relayout toggles the
 * object off and on with ignoreEnable set, so the enable and disable handlers skip their reset
 * work. Dismissal is gated by canBeDismissed, which becomes true 0.2 seconds after AnimateIn and
 * false again when AnimateOut starts.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class WhiteBoxOverlay : MonoBehaviour
{
    /// <summary>
    /// The ones digit gives u (0 left, 1 center, 2 right) and the tens digit gives v (0 bottom, 1
    /// top); TopLeft = 10 moves the top values into the tens.
    /// </summary>
    public enum Orientation
    {
        BottomLeft,
        BottomCenter,
        BottomRight,

        TopLeft = 10,
        TopCenter,
        TopRight,
    }

    private static WhiteBoxOverlay lastWhiteBox;
    public bool canAnimateOut = true;
    public bool visible = true;

    public LocalTextMeshUGUI textLabel;
    public Image background;
    public Image pointer;
    public LayoutElement textLayout;
    private float maxWidth = 200f;
    public Action onAnimateOut;
    public bool DestroyObjectAfterAnimOut;

    // For optimization GC
    public bool pooled;

    /// <summary>
    /// Only true after AnimateIn's 0.2 second timer ends or when another box forces dismissal;
    /// AnimateOut and touch dismissal do nothing while false.
    /// </summary>
    private bool canBeDismissed;
    private bool ignoreEnable;

    public static void ClearWhiteBox()
    {
        if (lastWhiteBox != null)
        {
            // Set first because AnimateOut returns early otherwise, even if the box's own timer
            // has not finished.
            lastWhiteBox.canBeDismissed = true;
            lastWhiteBox.AnimateOut();
        }
    }

    private void Awake()
    {
        if (visible)
        {
            Relayout();
        }
        else
        {
            gameObject.SetActive(false);
        }
        canBeDismissed = false;
    }

    private void OnEnable()
    {
        if (ignoreEnable)
        {
            return;
        }

        // Reapplies the width stored by SetMaxWidth, or 200 after OnDisable has reset it.
        if (textLayout != null)
        {
            textLayout.preferredWidth = maxWidth;
        }

        Relayout();
    }

    private void OnDisable()
    {
        if (ignoreEnable)
        {
            return;
        }
        // Puts the box back at zero and the pointer at the top-right anchor, so the next showing
        // starts from a known layout.
        maxWidth = 200f;
        RectTransform whiteBoxRect = transform as RectTransform;
        RectTransform pointerRect = pointer.transform as RectTransform;
        whiteBoxRect.anchoredPosition = Vector2.zero;
        pointerRect.anchoredPosition = new Vector2(-50, 0);
        pointerRect.anchorMin = Vector2.one;
        pointerRect.anchorMax = Vector2.one;
    }

    private void OnGUI()
    {
        if (!canBeDismissed)
            return;

        // Once dismissable, any touch release closes the box.
        if (canAnimateOut && Utils.GetTouchUp())
        {
            AnimateOut();
        }
    }

    public void Relayout()
    {
        // The flag keeps OnDisable from resetting positions and OnEnable from resetting width
        // while the object is toggled to re-run its components' enable handlers.
        ignoreEnable = true;
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        ignoreEnable = false;
    }

    public void MovePointer(Orientation orientation)
    {
        RectTransform whiteBoxRect = transform as RectTransform;
        RectTransform pointerRect = pointer.transform as RectTransform;

        // Rebuilding first makes rect.width match the current text before diff is taken.
        LayoutRebuilder.ForceRebuildLayoutImmediate(whiteBoxRect);
        // Example: width 270 gives diff 100; TopLeft moves the pointer to x -100 and the box to x
        // 100. Bottom orientations change nothing here.
        float diff = (whiteBoxRect.rect.width - 70f) / 2;
        if (orientation == Orientation.TopLeft)
        {
            pointerRect.anchoredPosition = new Vector2(-diff, 1);
            whiteBoxRect.anchoredPosition = new Vector2(diff, 425);
        }
        else if (orientation == Orientation.TopCenter)
        {
            pointerRect.anchoredPosition = new Vector2(0, 1);
            whiteBoxRect.anchoredPosition = new Vector2(0, 425);
        }
        else if (orientation == Orientation.TopRight)
        {
            pointerRect.anchoredPosition = new Vector2(diff, 1);
            whiteBoxRect.anchoredPosition = new Vector2(-diff, 425);
        }
    }

    public void SetPointerPosition(Orientation orientation)
    {
        Relayout();

        // Example: BottomRight (2) gives u=2, v=0; TopCenter (11) gives u=1, v=1.
        var u = (int)orientation % 10;
        var v = (int)orientation / 10;

        RectTransform whiteBoxRect = transform as RectTransform;
        RectTransform pointerRect = pointer.transform as RectTransform;

        // The x shift is 120, 60 or 0 for left, center or right, and bottom adds 110 in y; it adds
        // to the current anchored position rather than replacing it.
        Vector2 offsetFactor = new Vector2(120 - 60 * u, 0);

        if ((int)orientation < 10)
        {
            offsetFactor.y += 110;
        }

        whiteBoxRect.anchoredPosition += offsetFactor;

        // Anchor x is 0, 0.5 or 1 and y is 0 or 1; the pointer x offset of 50, 0 or -50 keeps it
        // inside the matching edge.
        float anchorX = u * 0.5f;
        float anchorY = v * 1f;

        float pointerOffsetX = 50 + -50 * u;

        var anchor = new Vector2(anchorX, anchorY);
        pointerRect.anchorMin = anchor;
        pointerRect.anchorMax = anchor;
        pointerRect.anchoredPosition = new Vector2(pointerOffsetX, 0);

        // Bottom orientations mirror the pointer vertically so it points down, however often this
        // is called on the same pointer.
        if (v == 0)
        {
            Vector3 pointerScale = pointerRect.localScale;
            pointerRect.localScale = new Vector3(pointerScale.x, -Mathf.Abs(pointerScale.y), pointerScale.z);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(whiteBoxRect);
    }

    public void SetPosition(Orientation orientation, Vector2 position)
    {
        var u = (int)orientation % 10;
        var v = (int)orientation / 10;

        RectTransform pointerRect = pointer.transform as RectTransform;

        float xA = u * 0.5f;
        float yA = v * 1f;

        float xPointOffset = 50 + -50 * u;

        var anchor = new Vector2(xA, yA);
        pointerRect.anchorMin = anchor;
        pointerRect.anchorMax = anchor;
        pointerRect.anchoredPosition = new Vector2(xPointOffset, 0);

        if (v == 0)
        {
            Vector3 pointerScale = pointerRect.localScale;
            pointerRect.localScale = new Vector3(pointerScale.x, -Mathf.Abs(pointerScale.y), pointerScale.z);
        }

        // Flips both parts so the box's pivot sits opposite the pointer: a left pointer (u=0)
        // becomes u=2 and pivot x 0.23.
        u = 2 - u;
        v = v == 0 ? 1 : 0;

        RectTransform rect = transform as RectTransform;
        var pivotX = 0.5f;
        if (u == 0)
        {
            pivotX = 0.77f;
        }
        if (u == 2)
        {
            pivotX = 0.23f;
        }

        // A bottom pointer gives pivot y 0, so the box sits above the target with its pointer
        // underneath.
        rect.pivot = new Vector2(pivotX, v == 0 ? 1 : 0);

        // Moves the target 0.75 world units away from the pointer side; rect.position is in world
        // space.
        position.y += v == 0 ? -0.75f : 0.75f;

        rect.position = position;

    }

    public Sequence AnimateIn()
    {
        float delay = 0f;
        if (lastWhiteBox != null && lastWhiteBox != this)
        {
            lastWhiteBox.canBeDismissed = true;
            lastWhiteBox.AnimateOut();
            // The short delay lets the previous box begin its exit first.
            delay = 0.1f;
        }
        lastWhiteBox = this;

        transform.localScale = Vector3.zero;
        background.color = Color.clear;
        pointer.color = Color.clear;
        // Stops earlier show or hide tweens that use this box as their id.
        DOTween.Kill(this);
        Relayout();

        // Shares the id so a later Kill(this) also cancels this timer.
        DOTween.Sequence().AppendInterval(0.2f).SetId(this).OnComplete(() =>
        {
            canBeDismissed = true;
        });

        // After the delay, scales to 1.1 while fading in over 0.15s, then settles to 1 in 0.05s.
        return
        DOTween.Sequence().AppendInterval(delay).Append(transform.DOScale(1.1f, 0.15f).SetEase(Ease.OutQuad)).Join(background.DOColor(Color.white, 0.15f).SetEase(Ease.OutQuad)).Join(pointer.DOColor(Color.white, 0.15f).SetEase(Ease.OutQuad)).SetId(this).Append(transform.DOScale(1, 0.05f)).AppendCallback(() =>
        {
            if (canBeDismissed)
                Relayout();
        });
    }

    public void AnimateOut()
    {
        if (!canBeDismissed || !canAnimateOut)
            return;
        DOTween.Kill(this);
        // Clearing the flag makes repeat calls return until the box is shown again.
        canBeDismissed = false;

        // Grows to 1.1, shrinks to zero over 0.125s, then Hide runs.
        DOTween.Sequence().Append(transform.DOScale(1.1f, 0.05f)).Append(transform.DOScale(0f, 0.125f).SetEase(Ease.InQuad)).Join(background.DOColor(Color.white, 0.125f).SetEase(Ease.InQuad)).Join(pointer.DOColor(Color.white, 0.125f).SetEase(Ease.InQuad)).SetId(this).AppendCallback(() =>
        {
            Hide();
        });
    }

    public void Hide()
    {
        // An inactive box returns here, so the callback and recycling run at most once per
        // showing.
        if (!isActiveAndEnabled)
        {
            return;
        }

        if(onAnimateOut != null)
        {
            onAnimateOut();
        }

        DOTween.Kill(this);

        if(pooled)
            GameManager.WhiteBoxPool.Recycle(this);
        else if (!DestroyObjectAfterAnimOut)
            gameObject.SetActive(false);
        else
            Destroy(gameObject);
    }

    public void SetMaxWidth(float width)
    {
        // Kept so OnEnable can reapply it after Relayout.
        maxWidth = width;
        if (textLayout != null)
        {
            textLayout.preferredWidth = width;
        }
    }
}
