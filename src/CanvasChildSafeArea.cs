using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Place it on parent of child have CanvasUnsafeArea
/// </summary>
public class CanvasChildSafeArea : UIBehaviour
{
    /// <summary>
    /// Shrinks this rect to the device safe area, expressed in the canvas scaler's reference units.
    /// </summary>
    protected   Canvas          m_canvas;
    protected   CanvasScaler    m_canvasScaler;

    //--------------------------
    protected override void Awake()
    {
        base.Awake();

        // If this class don't have Scale With Screen Size, it is unnecessary for this project.
        m_canvas      = GetComponentInParent<Canvas>();
        m_canvasScaler= m_canvas ? m_canvas.GetComponent<CanvasScaler>() : null;

        ApplyScreenSafeArea();
    }

    //--------------------------
    protected override void Start()
    {
        ApplyScreenSafeArea();
    }

    //--------------------------
    // This is main function
    // if has been changed anchorsMin/Max values or resolution you should execute this function
    //--------------------------
    protected void ApplyScreenSafeArea()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (!m_canvasScaler || !m_canvas || !rectTransform) return;

        // if this gameobject have horizontal layout or grid layout component, it will be recommended grid layout to top of hierarchy.

        if (m_canvas.renderMode != RenderMode.ScreenSpaceCamera ||
            m_canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize) return;

        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.anchoredPosition = Vector2.zero;

        // if this gameobject have the aspect ratio fitter component, it will be recommended to disable this component for better understanding

        Vector2 baseScreenSize     = new Vector2(Screen.width, Screen.height);
        Vector2 referenceResolution= ((RectTransform)m_canvas.transform).rect.size; // actual canvas size in canvas units, recommend ScaleWithScreenSize
        Rect    safeArea           = ScreenExt.getSafeArea();

        // caclulating all inset values.
        float left  = referenceResolution.x * ( safeArea.x / baseScreenSize.x);
        float right = referenceResolution.x * (1 - (safeArea.x+safeArea.width)  / baseScreenSize.x);
        float top   = referenceResolution.y * (1 - (safeArea.y+safeArea.height) / baseScreenSize.y);
        float bottom= referenceResolution.y * ( safeArea.y / baseScreenSize.y);

        Mathf.Clamp01(left);
        Mathf.Clamp01(bottom);
        Mathf.Clamp01(right);
        Mathf.Clamp01(top);

        // Positive offsetMin and negative offsetMax pull all four edges inward by the insets.
        rectTransform.offsetMin = new Vector2(left, bottom);
        rectTransform.offsetMax = new Vector2(-right, -top);
    }
}
