/*
 * Adds vertical page snapping to a nested scroll rect. Awake places one anchor per content child,
 * 509 units apart. OnEndDrag picks a target page from the release velocity and offset, and
 * ScrollTo records it. Update then eases the content toward that page each frame while no touch is
 * active.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PagingScrollRect : NestedScrollRect
{
    [Header("Settings")]
    [Tooltip("Enable snapping to pages")]
    public bool PagingEnabled;

    List<Vector2> m_Anchors = new List<Vector2>();
    bool m_IsSnapping;
    Vector2 m_SnapPosition;
    readonly float m_SnapThreshold = 1f;
    int m_CurrentIdx;
    int m_MaxIdx;

    protected override void Update()
    {
        base.Update();
        if (m_TouchCount == 0 && m_IsSnapping)
        {
            UpdateAnchoredPosition();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_Anchors.Clear();
        m_Anchors.Capacity = content.childCount;
        for (int x = 0, total = content.childCount; x < total; x++)
        {
            // Anchors are stored positive; ScrollTo negates y, so page x sits at content y = -509
            // * x.
            m_Anchors.Add(new Vector2(0, 509 * x));
        }

        // Keeps a limit set through SetMaxPage before Awake; otherwise the last child is the last
        // page.
        if (m_MaxIdx == 0)
        {
            m_MaxIdx = m_Anchors.Count - 1;
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // Read before base.OnEndDrag so the check uses the routing state of the drag that just
        // ended.
        var wasRouted = routeToParent;
        base.OnEndDrag(eventData);
        if (!wasRouted)
        {
            int idx = m_CurrentIdx;
            // based on final position
            var currentPos = content.anchoredPosition;

            // based on velocity
            if (velocity.y > 0 && velocity.y > 1500)
            {
                idx = m_CurrentIdx - 1;
            }
            else if (velocity.y < 0 && velocity.y < -1500)
            {
                idx = m_CurrentIdx + 1;
            }
            else if(Mathf.Abs(m_Anchors[m_CurrentIdx].y + currentPos.y) > 50)
            {
                if(velocity.y > 0)
                {
                    idx = m_CurrentIdx - 1;
                }
                else
                {
                    idx = m_CurrentIdx + 1;
                }
            }

            // Clamping keeps flicks past either end on the first or last page.
            ScrollTo(Mathf.Clamp(idx, 0, m_MaxIdx));
        }
    }

    public void ScrollTo(int idx, bool animated = true)
    {
        velocity = Vector2.zero;
        Vector2 anchor = m_Anchors[idx];
        anchor.y = -anchor.y;
        m_CurrentIdx = idx;
        if (animated)
        {
            m_SnapPosition = anchor;
            m_IsSnapping = true;
        }
        else
        {
            content.anchoredPosition = anchor;
        }
    }

    public void SetIdx(int idx)
    {
        // Changes the page index only; the content does not move.
        m_CurrentIdx = idx;
    }

    public void SetMaxPage(int idx)
    {
        m_MaxIdx = idx;
    }

    public Vector2 GetAnchorOf(int idx)
    {
        return m_Anchors[idx];
    }

    void UpdateAnchoredPosition()
    {
        float current = content.anchoredPosition.y;
        float distance = Mathf.Abs(current - m_SnapPosition.y);
        if (distance < m_SnapThreshold)
        {
            SetContentAnchoredPosition(m_SnapPosition);
            m_IsSnapping = false;
            velocity = Vector2.zero;
        }
        else
        {
            // Closes 25% of the remaining gap each frame, e.g. 100 → 75 → 56.25, until the gap is
            // under m_SnapThreshold; x is set to 0.
            float newY = Mathf.Lerp(current, m_SnapPosition.y, 0.25f);
            SetContentAnchoredPosition(new Vector2(0, newY));
        }
    }
}
