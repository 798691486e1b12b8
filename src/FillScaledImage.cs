using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]       // The object can be scaled up and down in canvas space, and the fill is supposed to fill the parent
[ExecuteInEditMode]
public class FillScaledImage : MonoBehaviour {
    protected static readonly Vector2 VECTOR_CENTER = new Vector2(0.5f, 0.5f);

    protected Vector2 LastParentSize;
    protected Vector2 LastScale;

    void Awake() {
    }

    void Start() {
        Fill();
    }

    void Update() {
        Fill();
    }

    /// <summary>
    /// Sizes the rect so that after its local scale it exactly covers the parent, e.g. parent
    /// 200x100 at scale 2 gives 100x50 centred.
    /// </summary>
    protected void Fill() {
        RectTransform rt = transform as RectTransform;
        RectTransform parent = transform.parent as RectTransform;

        if (rt == null || parent == null) {
            return;
        }

        // determine the parent's data
        Rect parentRect = parent.rect;
        Vector2 parentSize = parentRect.size;

        // determine our data
        Rect currentRect = rt.rect;
        Vector2 currentScale = rt.localScale;

        // early out if those parameters are the same as last time
        if (LastParentSize == parentSize && LastScale == currentScale) {
            return;
        }

        // get the size to set the image to
        Vector2 size = new Vector2(parentSize.x / currentScale.x, parentSize.y / currentScale.y);

        // determine our anchors
        Vector2 halfSize = size / 2f;

        // Centred anchors make the offsets equal the full size, half on each side.
        rt.anchorMin = rt.anchorMax = FillScaledImage.VECTOR_CENTER;

        rt.offsetMin = -halfSize;
        rt.offsetMax = halfSize;

        // update the annotation data related to previous scaling and size
        LastParentSize = parentSize;
        LastScale = currentScale;
    }
}
