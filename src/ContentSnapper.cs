/*
 * Snaps a scrolled list so that one child sits at the center point. The drag handlers only set
 * flags. Once a drag ends and the scroll velocity falls below velocityMin, Update picks the
 * nearest child among the unlocked ones and calls ScrollToChild. Each later frame then steps the
 * content along a quadratic Bezier curve in UpdatePosition. The public ScrollToChild can also
 * start a snap directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContentSnapper : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
    const float DistanceThreshold = 0.01f;

    /// <summary>
    /// Scroll speed below which a snap target is looked for; below velocityMin2 the snap always
    /// starts, and between the two only when moving toward the target.
    /// </summary>
    public float velocityMin = 500;
    public float velocityMin2 = 400;
    public float LerpSnapFactor = 0.11f;
    public float pos1Scaler = 0.25f;

    public MobileScrollRect scrollRect;
    public Transform parent;
    public Transform center;

    bool pageSnapInProgress;

    bool dragging;
    bool slowingDown;

    Vector2 pos0;
    Vector2 pos1;
    Vector2 pos2;
    float t;

    Vector2 desiredPosition = Vector2.zero;

    void Update() {

        if (!dragging && slowingDown) {
            if (scrollRect.velocity.magnitude < velocityMin) {


                // Only the first Island + 1 children count, capped by childCount: with Island 2
                // and 5 children, children 0 to 2 are checked.
                int count = Mathf.Min(GameManager.Player.Island + 1, parent.childCount);

                float minDistance = float.PositiveInfinity;
                Transform island = null;
                for (int i = 0; i < count; i++) {
                    var isl = parent.GetChild(i);
                    if (minDistance > (center.position - isl.position).magnitude) {
                        minDistance = (center.position - isl.position).magnitude;
                        island = isl;
                    }
                }

                if(island) {
                    Vector2 directionIn = (island.position - center.position).normalized;
                    // With unit vectors, |d + v| > 1 holds when the angle between them is under
                    // 120 degrees, so a faster scroll still snaps if it heads within 120 degrees
                    // of the direction to the island.
                    if (scrollRect.velocity.magnitude < velocityMin2
                        || (directionIn + scrollRect.velocity.normalized).magnitude > scrollRect.velocity.normalized.magnitude) {
                        slowingDown = false;
                        // ScrollToChild reads the velocity to bend the curve, so it must run
                        // before the velocity is zeroed; zeroing stops scroll inertia from
                        // fighting the snap.
                        ScrollToChild(island);
                        scrollRect.velocity = Vector2.zero;
                    }
                }
            }
        }

        // A new drag pauses the snap without clearing pageSnapInProgress.
        if (!dragging && pageSnapInProgress && !slowingDown) {
            UpdatePosition();
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        dragging = true;
    }

    public void OnDrag(PointerEventData eventData) {

    }

    public void OnEndDrag(PointerEventData eventData) {
        dragging = false;
        slowingDown = true;
    }

    public void ScrollToChild(Transform child) {
        pos0 = scrollRect.content.position;
        pos2 = scrollRect.content.position + (center.position - child.position);

        // The control point lies along the current velocity at pos1Scaler of the total distance,
        // so the curve leaves in the direction of motion: a 400-unit snap at 0.25 puts it 100
        // units ahead.
        pos1 = scrollRect.content.position + (Vector3)(scrollRect.velocity.normalized * (pos2 - pos0).magnitude * pos1Scaler);
        t = 0;

        desiredPosition = scrollRect.content.position + (center.position - child.position);
        pageSnapInProgress = true;
    }

    void UpdatePosition() {
        var currentPos = (Vector2)scrollRect.content.position;
        // Within 0.01 units the content is set exactly on target and the snap ends.
        if ((currentPos - desiredPosition).magnitude < DistanceThreshold) {
            SetPosition(desiredPosition);
            pageSnapInProgress = false;
        }
        else {
            var position = Utils.QuadraticBezier(pos0, pos1, pos2, t);
            // t closes 11% of its gap to 1 each frame (0, 0.11, 0.2079, ...) and never reaches 1,
            // so the distance check above ends the snap; each frame uses t from before the update,
            // so the first frame stays at pos0.
            t = Mathf.Lerp(t, 1, LerpSnapFactor);
            SetPosition(position);
        }
    }

    void SetPosition(Vector2 position) {
        scrollRect.content.position = position;
    }
}
