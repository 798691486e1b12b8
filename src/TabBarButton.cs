/*
 * Tab bar button that moves and resizes its icon and shows or hides its title depending on whether
 * it is selected, either tweening with LeanTween or snapping at once. SetSelected records the new
 * state and runs the layout update, while Awake lays out the unselected state without animation.
 * It also drives an optional count badge and a highlight that any layout update clears.
 */
using System;

public class TabBarButton : UnityEngine.UI.Button
{
    public UnityEngine.UI.Image icon, highlight;
    public TMPro.TextMeshProUGUI text;
    public LocalTextMeshUGUI textLocal;
    public UnityEngine.UI.Image badge;
    public TMPro.TextMeshProUGUI badgeLabel;

    private bool _selected;

    public bool Selected
    {
        get { return _selected; }
    }

    public void SetSelected(bool selected, bool animated)
    {
        // Repeated calls with the same state do nothing, so no tween restarts; otherwise the
        // layout change is always animated.
        if (_selected == selected)
        {
            return;
        }

        _selected = selected;
        this.UpdateImageAndTextPosition(true);
    }

    public void SetBadgeCount(int count, bool hasNew)
    {
        // Zero hides the badge; any other count, negative included, shows it with a sprite picked
        // by hasNew.
        if (count == 0)
        {
            this.badge.gameObject.SetActive(false);
            return;
        }

        this.badge.gameObject.SetActive(true);

        if (hasNew)
        {
            this.badge.sprite = GameManager.GetContent.GetSprite("menu-update-bubble");
        }
        else
        {
            this.badge.sprite = GameManager.GetContent.GetSprite("menu-update-bubble-green");
        }

        badgeLabel.text = String.Format("{0}", count);
    }

    public void SetHightlight()
    {
        // The highlight is only turned on for an unselected tab and stays until the next layout
        // update clears it.
        if (!Selected)
        {
            highlight.enabled = true;
        }
    }

    //************** PRIVATE ********************

    protected override void Awake()
    {
        base.Awake();
        this.UpdateImageAndTextPosition(false);
    }

    private void UpdateImageAndTextPosition(bool animated)
    {
        float time = 0.25f;

        float iconFromY = this.icon.rectTransform.anchoredPosition.y;
        // Selected tabs lift the icon to y 7 and grow it to 50, unselected ones drop it to -10 at
        // size 40.
        float iconToY = this._selected ? 7.0f : -10.0f;

        float textFromY = this.text.rectTransform.anchoredPosition.y;
        float textToY = this._selected ? 12 : -12;

        // The alpha tween always starts at 0, so deselecting hides the title at once while
        // selecting fades it in over 0.25 s.
        float textFromAlpha = 0.0f;    
        float textToAlpha = this._selected ? 1.0f : 0.0f;

        float iconFromDimen = this.icon.rectTransform.sizeDelta.x;
        float iconToDimen = this._selected ? 50.0f : 40.0f;

        if (this.highlight.enabled)
        {
            this.highlight.enabled = false;
        }

        if (animated)
        {
            // Animate Icon Y Position
            LeanTween.value(this.icon.gameObject, (float v) =>
            {
                this.SetIconAnchoredYPosition(v);
            }, iconFromY, iconToY, time).setEaseOutQuint().setOnComplete(() =>
            {
                // Writing the exact target on completion makes the end state independent of the
                // last eased step.
                this.SetIconAnchoredYPosition(iconToY);
            });

            // Animate Text Y Position
            LeanTween.value(this.text.gameObject, (float v) =>
            {
                this.SetTextAnchoredYPosition(v);
            }, textFromY, textToY, time).setEaseOutQuint().setOnComplete(() =>
            {
                this.SetTextAnchoredYPosition(textToY);
            });

            // Animate Text Alpha
            LeanTween.value(this.text.gameObject, (float v) =>
            {
                this.SetTextAlpha(v);
            }, textFromAlpha, textToAlpha, time).setEaseOutQuint().setOnComplete(() =>
            {
                this.SetTextAlpha(textToAlpha);
            });

            // Animate Icon Size
            LeanTween.value(this.icon.gameObject, (float v) =>
            {
                this.SetIconSize(v);
            }, iconFromDimen, iconToDimen, time).setEaseOutQuint().setOnComplete(() =>
            {
                this.SetIconSize(iconToDimen);
            });
        }
        else
        {
            // Without animation all four properties jump straight to their targets.
            this.SetIconAnchoredYPosition(iconToY);
            this.SetTextAnchoredYPosition(textToY);
            this.SetTextAlpha(textToAlpha);
            this.SetIconSize(iconToDimen);
        }
    }

    private void SetIconAnchoredYPosition(float anchoredYPosition)
    {
        UnityEngine.Vector2 anchoredPosition = this.icon.rectTransform.anchoredPosition;
        anchoredPosition.y = anchoredYPosition;
        this.icon.rectTransform.anchoredPosition = anchoredPosition;
    }

    private void SetTextAnchoredYPosition(float anchoredYPosition)
    {
        UnityEngine.Vector2 anchoredPosition = this.text.rectTransform.anchoredPosition;
        anchoredPosition.y = anchoredYPosition;
        this.text.rectTransform.anchoredPosition = anchoredPosition;
    }

    private void SetTextAlpha(float alpha)
    {
        this.text.alpha = alpha;
    }

    /// <summary>
    /// Width and height both take the same value, keeping the icon square.
    /// </summary>
    private void SetIconSize(float dimen)
    {
        this.icon.rectTransform.sizeDelta = new UnityEngine.Vector2(dimen, dimen);
    }
}
