/*
 * Adds pressure-sensitive press handling to a Button. While a press is held, Update reads the
 * first touch's pressure and raises begin, per-frame and end events as pressure crosses 1.5 and 4.
 * The Button is made non-interactable, and ordinary clicks are re-raised through OnPointerClick,
 * which drops the click if a force touch happened during that press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ButtonForceTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    Button button;

    bool touchDown;
    bool skipTouch;
    bool forceTouching;

    public ForceTouchCallback onForceTouch;
    public ForceTouchBeginCallback onForceTouchBegin;
    public ForceTouchEndCallback onForceTouchEnd;

    void Awake()
    {
        button = GetComponent<Button>();
        // With interactable off, the Button's own click handling is skipped, so its onClick fires
        // only through OnPointerClick below.
        button.interactable = false;

        if (this.onForceTouch == null)
        {
            this.onForceTouch = new ForceTouchCallback();
        }
        if (this.onForceTouchBegin == null)
        {
            this.onForceTouchBegin = new ForceTouchBeginCallback();
        }
        if (this.onForceTouchEnd == null)
        {
            this.onForceTouchEnd = new ForceTouchEndCallback();
        }
    }

    void Update()
    {
        if (!touchDown)
            return;

        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
            {
                // Above 1.5 the press counts as a force touch. Begin fires once per press, the
                // pressure event fires every frame, and the later click is suppressed.
                if (touch.pressure > 1.5f)
                {
                    if (!forceTouching)
                        this.onForceTouchBegin.Invoke();

                    skipTouch = true;
                    forceTouching = true;
                    this.onForceTouch.Invoke(touch.pressure);
                }

                // Above 4, tracking stops, so OnPointerUp will not raise the end event again. The
                // end event gets false here, and true when the finger lifts mid force touch.
                if (touch.pressure > 4f)
                {
                    touchDown = false;
					Native.PlayVibration();
                    this.onForceTouchEnd.Invoke(false);
                }
            }
        }
    }

    #region IPointerDownHandler implementation

    public void OnPointerDown(PointerEventData data)
    {
        // Without pressure support, touchDown stays false. Update then does nothing, and skipTouch
        // never blocks clicks.
        if (Input.touchPressureSupported == false)
            return;

        Native.PrepareVibration();

        touchDown = true;
        skipTouch = false;
        forceTouching = false;
    }

    public void OnPointerUp(PointerEventData data)
    {
        Native.ReleaseVibration();

        if (touchDown && forceTouching)
            this.onForceTouchEnd.Invoke(true);

        touchDown = false;
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (skipTouch)
            return;

        if (button.onClick != null)
        {
            button.onClick.Invoke();
        }
    }

    #endregion

    public class ForceTouchCallback : UnityEvent<float>
    {
    }

    public class ForceTouchBeginCallback : UnityEvent
    {
    }

    public class ForceTouchEndCallback : UnityEvent<bool>
    {
    }
}
