/*
 * Pages horizontally through canvas-width content views laid side by side in a scroll rect, each
 * page followed by a gap of margin times the page width. On drag release a fast swipe or the
 * nearest page picks the target, and Update then eases the content toward it each frame. PageIndex
 * shows only the current page's CanvasGroup and raises OnPageIndexChange, while UpdateVisibility
 * reveals a neighbour once it is dragged into view.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class TabBarTransitionView : MonoBehaviour, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEndDragHandler
{
    public delegate void TabBarTransitionViewDelegate(TabBarTransitionView transitionView);

    public event TabBarTransitionViewDelegate OnPageIndexChange;

    public MobileScrollRect scrollRect;

    private List<GameObject> contentViews = new List<GameObject>();
    /// <summary>
    /// Kept parallel with contentViews and read without null checks, so every added view needs a
    /// CanvasGroup.
    /// </summary>
    private List<CanvasGroup> contentGroups = new List<CanvasGroup>();
    private int _pageIndex = 0;

    private bool dragging = false;
    private bool pageSnapInProgress = false;
    private float desiredAnchoredXPosition = 0;

    public float margin = 0.1f;
    private const float SpeedSlideThreshold = 400.0f;
    private const float PageSnapThreshold = 1.0f;
    private const float LerpSnapFactor = 0.25f;

    public int PageIndex
    {
        get
        {
            return this._pageIndex;
        }
        set
        {
            this._pageIndex = value;

            int length = this.contentViews.Count;
            for (int i = 0; i < length; ++i)
            {
                float alpha = i == this._pageIndex ? 1.0f : 0.0f;
                if (alpha != this.contentGroups[i].alpha)
                {
                    this.contentGroups[i].alpha = alpha;
                }

                // Hidden pages with a NestedScrollRect that is not a PagingScrollRect scroll back
                // to the top.
                if (i != this._pageIndex)
                {
                    var scroller = this.contentGroups[i].GetComponent<NestedScrollRect>();
                    if ( scroller != null && scroller as PagingScrollRect == null )
                        scroller.verticalNormalizedPosition = 1;
                }
            }

            // The event fires on every assignment, even when the index is unchanged.
            if( this.OnPageIndexChange != null )
            {
                this.OnPageIndexChange(this);
            }
        }
    }

    //************** UNITY OVERRIDES **************


    void Awake()
    {
        this.ResizeScrollViewContent();
    }

    void Update()
    {
        // Snapping waits while the finger is down so it doesn't fight the drag.
        if (!this.dragging && this.pageSnapInProgress)
        {
            this.UpdateAnchoredXPosition();
        }
    }

    //*********** PUBLIC METHODS ***********************

    public void AddContentView(GameObject contentView)
    {
        this.contentViews.Add (contentView);
        this.contentGroups.Add(contentView.GetComponent<CanvasGroup>());
        contentView.transform.SetParent (this.scrollRect.content.transform, false);
        this.UpdateContentViewsLayout ();
        this.ResizeScrollViewContent ();
    }

    public GameObject GetContentView(int idx)
    {
        if (idx >= this.contentViews.Count)
        {
            return null;
        }
        return this.contentViews [idx];
    }

    public void ScrollToPage(int page)
    {
        float pageWidth = this.GetPageWidth();
        int pageViewsCount = this.contentViews.Count;

        page = Mathf.Clamp(page, 0, pageViewsCount - 1);
        // Page p sits at -(p·W·(1+margin) + W·margin/2); with W 1080 and margin 0.1, page 2 gives
        // -(2376 + 54) = -2430.
        this.desiredAnchoredXPosition = -(page * pageWidth * (1 + this.margin) + pageWidth * this.margin / 2);
        this.pageSnapInProgress = true;

        // PageIndex changes at the start of the snap, not when it lands, so the target page is
        // visible during the glide.
        this.PageIndex = page;
    }

    public void GoToPage(int page)
    {
        float pageWidth = this.GetPageWidth();
        int pageViewsCount = this.contentViews.Count;

        page = Mathf.Clamp(page, 0, pageViewsCount - 1);
        this.SetAnchoredXPosition(-(page * pageWidth * (1 + this.margin) + pageWidth * this.margin / 2));

        this.PageIndex = page;
    }

    //********** UIScrollViewDelegate ***********************

    public void OnDrag(PointerEventData eventData)
    {
        this.UpdateVisibility();
    }

    void UpdateVisibility()
    {
        float currPos = this.scrollRect.content.anchoredPosition.x;

        float pageWidth = this.GetPageWidth() * (1 + this.margin);
        // At rest on page p this gives about p + 0.5, so a neighbour shows once the content moves
        // a tenth of a page toward it: above p + 0.6 the next page, below p + 0.4 the previous
        // one.
        float ctrPos = -currPos + pageWidth/2 - GetPageWidth() * this.margin / 2;

        float currPage = ctrPos / pageWidth;
        bool nextOffscreen = currPage > this.PageIndex + 0.6f;
        bool prevOffscreen = currPage < this.PageIndex + 0.4f;

        if (this.PageIndex < this.contentViews.Count - 1)
        {
            var group = this.contentGroups[this.PageIndex + 1];
            float visibility = nextOffscreen ? 1 : 0;
            if (group.alpha != visibility)
            {
                group.alpha = visibility;
            }
        }

        if (this.PageIndex > 0)
        {
            CanvasGroup group = this.contentGroups[this.PageIndex - 1];
            float visibility = prevOffscreen ? 1 : 0;
            if (group.alpha != visibility)
            {
                group.alpha = visibility;
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        this.dragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        this.dragging = false;

        int targetIndex = 0;

        // Calculate target page index
        if (this.scrollRect.velocity.x < -(SpeedSlideThreshold))
        {
            // Content moving left faster than 400 units per second means the next page;
            // out-of-range targets are clamped by ScrollToPage.
            targetIndex = this.PageIndex + 1;
        }
        else if (this.scrollRect.velocity.x > SpeedSlideThreshold)
        {
            targetIndex = this.PageIndex - 1;
        }
        else
        {
            targetIndex = this.GetPageForAnchoredPosition(this.scrollRect.content.anchoredPosition);
        }

        // Clearing inertia leaves the lerp in Update as the only mover.
        this.scrollRect.velocity = Vector2.zero;

        this.ScrollToPage(targetIndex);
    }

    protected void OnApplicationPause(bool pauseStatus)
    {
        // A pause mid-drag ends the drag with a blank event so the snap still runs; OnEndDrag only
        // reads the scroll rect, not the event.
        if (this.dragging)
        {
            // If we are in draggin moment when recieving pause event - terminate it
            this.OnEndDrag(new PointerEventData(EventSystem.current));
        }
    }

    //************* PRIVATE METHODS **********************

    private void UpdateContentViewsLayout()
    {
        // Updating content views layout
        float widthAnchorStep = 1.0f / this.contentViews.Count;
        // Each view gets an equal slice of the content's anchors: with 4 views, view 1 spans 0.25
        // to 0.5.
        float nextAnchorOffset = 0;
        for (int i = 0; i < this.contentViews.Count; i++)
        {
            // Setting anchors
            GameObject contentView = this.contentViews[i];
            RectTransform contentViewRect = contentView.transform as RectTransform;
            contentViewRect.anchorMin = new Vector2(nextAnchorOffset, 0);
            contentViewRect.anchorMax = new Vector2(nextAnchorOffset + widthAnchorStep, 1);

            nextAnchorOffset += widthAnchorStep;
        }
    }

    private void ResizeScrollViewContent()
    {
        // Updating scroll size
        int pageCount = this.contentViews.Count;
        Vector2 scrollMaxSizeAnchor = this.scrollRect.content.anchorMax;
        // 4 pages with margin 0.1 set anchorMax.x to 4.4, or 1.1 per page: the page plus its gap.
        scrollMaxSizeAnchor.x = pageCount * (1 + this.margin);
        this.scrollRect.content.anchorMax = scrollMaxSizeAnchor;
    }

    private void UpdateAnchoredXPosition()
    {
        float currentX = this.scrollRect.content.anchoredPosition.x;
        // Within one unit the snap ends on the exact target; otherwise each frame closes a quarter
        // of the gap, e.g. 400 → 300 → 225 units, an ease that depends on frame rate.
        float offset = Mathf.Abs(currentX - this.desiredAnchoredXPosition);

        // Check if page snapping is close enough
        if (offset < PageSnapThreshold)
        {
            this.SetAnchoredXPosition(this.desiredAnchoredXPosition);
            this.pageSnapInProgress = false;
            // Stop scroll inertia to avoid juggling
            this.scrollRect.velocity = Vector2.zero;
        }
        else
        {
            float newXPos = Mathf.Lerp(currentX, this.desiredAnchoredXPosition, LerpSnapFactor);
            this.SetAnchoredXPosition(newXPos);
        }

        this.UpdateVisibility();
    }

    private int GetPageForAnchoredPosition(Vector2 anchoredPosition)
    {
        int pageViewsCount = this.contentViews.Count;
        float pageWidth = this.GetPageWidth() * (1 + this.margin); // max width with margin included at end
        float screenCenterAnchoredPosition = -anchoredPosition.x + pageWidth/2;
        // Centre divided by page-plus-gap width, truncated: with W 1080 and margin 0.1, x = -1800
        // gives (1800 + 594) / 1188 ≈ 2.02, so page 2; the page switches a little before halfway
        // across.
        int targetPageIndex = (int)(screenCenterAnchoredPosition/pageWidth);
        targetPageIndex = Mathf.Clamp(targetPageIndex, 0, pageViewsCount - 1);

        return targetPageIndex;
    }

    private void SetAnchoredXPosition(float xPosition)
    {
        Vector2 anchoredPosition = this.scrollRect.content.anchoredPosition;
        anchoredPosition.x = xPosition + this.margin / 2;
        this.scrollRect.content.anchoredPosition = anchoredPosition;
    }

    //***** Utilities ***********

    private float GetPageWidth()
    {
        // Page width is read from the main canvas at each call.
        Canvas mainCanvas = GameManager.MainCanvas;
        RectTransform mainCanvasRect = mainCanvas.transform as RectTransform;
        float pageWidth = mainCanvasRect.rect.width;
        return pageWidth;
    }
}
