/*
 * Sets an image's fill amount from a ratio clamped to 0..1 and mapped linearly between minRatio
 * and maxRatio. The gauge presenter drives it through Ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinStreakImageFillPresenter : MonoBehaviour {

    [SerializeField]
    protected Image image;

    [SerializeField]
    protected float minRatio;

    [SerializeField]
    protected float maxRatio;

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

        // For example, minRatio 0.1, maxRatio 0.9 and ratio 0.5 give a fill amount of 0.5.
        float f = Mathf.Lerp(minRatio, maxRatio, this.ratio);
        image.fillAmount = f;
    }

}
