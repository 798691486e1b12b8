using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scroll view inside another one: a drag that starts along an axis this view does not scroll is
/// handed to the drag handlers of its parents (the outer scroll view and its pager) until it ends.
/// </summary>
public class NestedScrollRect : ScrollRect
{
    protected bool routeToParent;
    protected int m_TouchCount;

    public bool IsDragging
    {
        get { return m_TouchCount > 0 && !routeToParent; }
    }

    protected virtual void Update()
    {
        // A drag handed to the parent must not leave this view coasting on an earlier fling.
        if (routeToParent)
        {
            velocity = Vector2.zero;
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        m_TouchCount++;
        float dx = Mathf.Abs(eventData.delta.x);
        float dy = Mathf.Abs(eventData.delta.y);
        routeToParent = (!horizontal && dx > dy) || (!vertical && dy > dx);

        if (routeToParent)
        {
            ForParents<IBeginDragHandler>(handler => handler.OnBeginDrag(eventData));
        }
        else
        {
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            ForParents<IDragHandler>(handler => handler.OnDrag(eventData));
        }
        else
        {
            base.OnDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            ForParents<IEndDragHandler>(handler => handler.OnEndDrag(eventData));
        }
        else
        {
            base.OnEndDrag(eventData);
        }

        routeToParent = false;
        m_TouchCount = Mathf.Max(0, m_TouchCount - 1);
    }

    private void ForParents<T>(Action<T> action) where T : class
    {
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            foreach (Component component in parent.GetComponents<Component>())
            {
                T handler = component as T;
                if (handler != null)
                {
                    action(handler);
                }
            }
        }
    }
}
