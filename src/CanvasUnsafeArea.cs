/*
 * Stretches this RectTransform back out past the insets that the nearest CanvasChildSafeArea
 * ancestor applied, so on each enabled side it covers the region the safe area cut off. It reruns
 * on Awake, Start and every canvas hierarchy change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Place it on child of parent have CanvasChildSafeArea
/// </summary>
public class CanvasUnsafeArea : UIBehaviour
{
    protected   CanvasChildSafeArea m_canvasChildSafeArea;
    [SerializeField]
    protected   bool                top= true;
    [SerializeField]
    protected   bool                bottom= true;
    [SerializeField]
    protected   bool                left= true;
    [SerializeField]
    protected   bool                right= true;

    //--------------------------
    protected override void Awake()
    {
        base.Awake();
        ApplyScreenUnsafeArea();
    }
    //--------------------------
    protected override void Start()
    {
        base.Start();
        ApplyScreenUnsafeArea();
    }
    //--------------------------
    protected override void OnCanvasHierarchyChanged()
    {
        base.OnCanvasHierarchyChanged();
        ApplyScreenUnsafeArea();
    }
    //--------------------------
    protected void ApplyScreenUnsafeArea()
    {
        // The ancestor is looked up again on every call, so a moved object picks up its new
        // ancestor.
        m_canvasChildSafeArea            = GetComponentInParent<CanvasChildSafeArea>();

        RectTransform rectTransform      = GetComponent   <RectTransform>();
        if (!m_canvasChildSafeArea || !rectTransform) return;

        RectTransform parentRectTransform= m_canvasChildSafeArea.GetComponent<RectTransform>();
        if (!parentRectTransform) return;

        rectTransform.anchorMin          = Vector2.zero;
        rectTransform.anchorMax          = Vector2.one;
        rectTransform.anchoredPosition   = Vector2.zero;

        // The ancestor's offsetMin holds the left and bottom insets and its offsetMax holds minus
        // right and minus top. Example: offsetMin (0, 34) and offsetMax (0, -44) give b 34 and t
        // -44, so the child gets offsetMin (0, -34) and offsetMax (0, 44), reaching 34 down and 44
        // up. A disabled side gives 0 and stays at the parent's edge.
        float l= left   ? parentRectTransform.offsetMin.x : 0;
        float r= right  ? -parentRectTransform.offsetMax.x : 0;
        float t= top    ? parentRectTransform.offsetMax.y : 0;
        float b= bottom ? parentRectTransform.offsetMin.y : 0;

        rectTransform.offsetMin          = new Vector2(-l /*left*/, -b);
        rectTransform.offsetMax          = new Vector2( r /*right*/, -t);
    }
}
