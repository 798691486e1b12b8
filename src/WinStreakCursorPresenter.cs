/*
 * Moves a cursor image up or down between minY and maxY in proportion to a ratio from 0 to 1, set
 * through Ratio. The stored ratio is clamped even when no image is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinStreakCursorPresenter : MonoBehaviour {

    [SerializeField]
    protected Image image;

    [SerializeField]
    protected float minY;

    [SerializeField]
    protected float maxY;

    protected float ratio = 0f;

    public float Ratio {
        get {
            return ratio;
        }
        set {
            ApplyRatio(value);
        }
    }

    public Image Image {
        get {
            return image;
        }
    }

    void Awake() {
        ApplyRatio(0f); // minimum by default
    }

    protected void ApplyRatio(float ratio) {

        this.ratio = Mathf.Clamp01(ratio);

        if (!image) {
            return;
        }

        RectTransform rt = image.rectTransform;
        Vector2 p = image.rectTransform.anchoredPosition;
        // For example, minY -100, maxY 100 and ratio 0.25 give y = -50; x is left unchanged.
        p.y = Mathf.Lerp(minY, maxY, this.ratio);
        image.rectTransform.anchoredPosition = p;
    }

}
