using System.Linq;
using DG.Tweening;
using Game.Settings;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Game.Model;

/// <summary>
/// A base that all popups should inherit off
/// </summary>
public class PopupView : MonoBehaviour
{
	// Required Components
	public HorizontalOrVerticalLayoutGroup ButtonLayoutGroup;
	/// <summary>
	/// Optional; when present it is wired to close the popup with the close callbacks.
	/// </summary>
	public Button CloseButton;
	/// <summary>
	/// Also enables dismissal through the Escape key; cleared whenever the close button is hidden.
	/// </summary>
	public bool DismissTappingOutside;
	/// <summary>
	/// While enabled, a full-screen popup sets the main camera's culling mask to zero so nothing
	/// behind it renders.
	/// </summary>
	public bool FullScreen;

	// View Controller
	public GameObject ContentView;
	public Transform Container;

	// Private
	private CanvasGroup _canvasGroup;

	/// <summary>
	/// Each callback is run at most once, then cleared, so a repeated appear or disappear does not
	/// fire it twice.
	/// </summary>
	private UnityAction _onCloseButtonPressed;
	private UnityAction _onPopupDidAppear;
	private UnityAction _onPopupDidDisappear;
	private UnityAction _onPopupDismissed;
	private UnityAction _onPopupDismissedFromCloseButton;

	// Private - Components
	private RectTransform _rectTransform;

	#region Public Properties

	/// <summary>
	/// The container if one is assigned, otherwise the popup's own transform
	/// </summary>
	private Transform ContainerTransform
	{
		// Unity's overloaded bool check also treats a destroyed Container as absent.
		get { return Container ? Container : transform; }
	}

	#endregion

	#region Unity Methods

	private void Awake()
	{
		_canvasGroup = GetComponent<CanvasGroup>();

		// We allow for the rect transform to be on a container object or the popup object itself
		_rectTransform = ContainerTransform.GetComponent<RectTransform>();

		if (CloseButton != null)
			CloseButton.onClick.AddListener(ClosePopupButtonPressed);

        // Hiding the close button in the tutorial also turns off tap-outside and Escape dismissal.
        if (GameManager.Player.IsInTutorial)
        {
            SetCloseButtonVisible(false);
        }
	}

	private void Update()
    {
		// Check if we should respond to a tap outside the popup region
		if (DismissTappingOutside)
		{
            // Only the topmost sibling reacts, so one tap or Escape closes just the front popup
            // when they are stacked.
            if (transform.parent != null && transform.GetSiblingIndex() != transform.parent.childCount - 1)
				return;

            if (Utils.GetKeyUp(KeyCode.Escape))
			{
				Log.d("!!! DISMISS VIA ESCAPE !!!");
				Dismiss(true, null); // Dismiss Animated
            }
			else if (Utils.GetTouchUp())
			{
				// Ignore if touch is inside of UI.
				if (EventSystem.current != null)
				{
					var currentSelected = EventSystem.current.currentSelectedGameObject;

					// A tap on a selected control inside the popup does not count as an outside
					// tap.
					if (currentSelected != null && currentSelected.transform.IsChildOf(ContainerTransform))
						return;
				}

				var touchPosition = (Vector2)Utils.GetTouchPosition();

				// Ignore if touch is inside of the popup rect.
				if (RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, touchPosition, Camera.main))
					return;

				Log.d("!!! DISMISS VIA OUTSIDE TOUCH !!!");

				Dismiss(true, null); // Dismiss Animated
            }
		}
	}

	private void OnEnable()
	{
		if(FullScreen)
		{
			// A zero mask renders nothing; OnDisable puts back the mask stored on the popup
			// manager.
			GameManager.PopupManager.mainCamera.cullingMask = 0;
		}
	}

	private void OnDisable()
	{
		// The camera may already be destroyed while the scene is unloading.
		if(FullScreen && GameManager.PopupManager.mainCamera != null)
		{
			GameManager.PopupManager.mainCamera.cullingMask = GameManager.PopupManager.cameraCullingMask;
		}
	}

	#endregion

	#region Instance Methods

	/// <summary>
	/// Sets the close button visible status. If visibility is false
	/// that pretty much guarantees that the popup has to be dismissed
	/// by the user somehow...
	/// </summary>
	public void SetCloseButtonVisible(bool visible)
	{
		if (CloseButton != null)
			CloseButton.gameObject.SetActive(visible);

		// If close button is invisible, let's also assume we don't want to dismiss when tapping outside of container
		if (visible == false)
			DismissTappingOutside = false;
	}

	/// <summary>
	/// Sets the popup's close button actions when pressed.
	/// </summary>
	/// <param name="onCloseButtonPressed">On close button pressed.</param>
	/// <param name="onPopupDismissed">On popup dismissed.</param>
	public void SetCloseButtonActions(UnityAction onCloseButtonPressed, UnityAction onPopupDismissed = null)
	{
		_onCloseButtonPressed = onCloseButtonPressed;
		_onPopupDismissedFromCloseButton = onPopupDismissed;
	}

	/// <summary>
	/// Sets the action invoked when the popup is dismissed
	/// </summary>
	public void SetOnDismiss(UnityAction onDismiss)
	{
		_onPopupDismissed = onDismiss;
	}

	/// <summary>
	/// Adds a button view. The provided GameObject must contain a button.
	/// If you do not need a custom button you can use the provided PopupButtonView.prefab
	/// </summary>
	/// <param name="buttonView">Button view.</param>
	/// <param name="buttonAction">Button action.</param>
	public void AddButtonView(GameObject buttonView, UnityAction buttonAction)
	{
		var button = buttonView.GetComponent<Button>();

		if (button)
		{
			// Set the button to a child of the ButtonLayoutGroup
			buttonView.transform.SetParent(ButtonLayoutGroup.transform, false);

			if (buttonAction != null)
				button.onClick.AddListener(buttonAction);
		}
		else
		{
			Log.e("Provided button view does not contain a Button component");
		}
	}

	/// <summary>
	/// Adds the content view, allowing a developer
	/// to programmatically add content to the popup
	/// </summary>
	public void AddContentView(GameObject contentView)
	{
		this.ContentView = contentView;
		contentView.transform.SetParent(ContainerTransform, false);
		contentView.transform.SetAsFirstSibling();
	}

	/// <summary>
	/// Presents the popup from a popup manager
	/// </summary>
	public void PresentFrom(PopupManager popupManager, bool animated = true, UnityAction onCompletion = null)
	{
		// Without a RectTransform the popup is never parented or shown, and onCompletion never
		// runs.
		var rectTransform = ContainerTransform as RectTransform;

		if (rectTransform == null)
			return;

		_onPopupDidAppear = onCompletion; // Save for later

		// Set the container as a child of the popup manager
		transform.SetParent(popupManager.transform, false);

		// Animate
		if (animated)
		{
            // Starts slightly shrunk and grows to full size in 0.25 s; WillAppear runs first, so
            // raycasts stay blocked until DidAppear.
            rectTransform.localScale = new Vector3(0.9f, 0.9f, 0.9f);

            var sequence = DOTween.Sequence();
			sequence.AppendCallback(() =>{ WillAppear(); })
			.Append(ContainerTransform.DOScale(1f, .25f).SetEase(Ease.OutSine))
			.AppendCallback(() => { DidAppear(); });
		}
		else
		{
			rectTransform.localScale = Vector3.one;
			// Routing through a sequence delays the callbacks by a tween update instead of running
			// them inside this call.
			var sequence = DOTween.Sequence();
			sequence.AppendCallback(() =>{ WillAppear(); DidAppear(); });
		}
	}

	public void Dismiss(bool animated = true, UnityAction onCompletion = null)
    {
		// "this" is false once the object is destroyed, so a second Dismiss after destruction
		// returns early.
		var rectTransform = this ? ContainerTransform as RectTransform : null;
        if (rectTransform == null)
            return;

        // The callback is stored only after WillDisappear, and DidDisappear reads it, so that
        // order must hold.
        WillDisappear();
        _onPopupDidDisappear = onCompletion; // Save for later if needed

        var endScale = Vector3.zero;
		if (animated)
		{
			// Both branches close at once: the scale drops to zero and the popup is destroyed
			// within this call.
			rectTransform.localScale = endScale;
			DidDisappear();
        }
		else
		{
			rectTransform.localScale = endScale;
			DidDisappear();
        }

		// Runs after DidDisappear, so the object is already queued for destruction when this
		// callback fires.
		if (_onPopupDismissed != null)
		{
			_onPopupDismissed();
			_onPopupDismissed = null; // Possible PopupDidDisappear called twice
		}

    }

	#endregion

	#region Private Methods

	private void ClosePopupButtonPressed()
	{
        // Fire user given event
        if (_onCloseButtonPressed != null)
        {
            // The user callback runs before the dismissal, while the popup is still intact.
            _onCloseButtonPressed();
        }

		//Fire event after the popup is dismissed disappear
		Dismiss(true, _onPopupDismissedFromCloseButton);

		GameManager.Sound.Play(Sound.Popup_Close);
	}

	#endregion

	#region Animation Callback Methods

	private void WillAppear()
	{
        // Blocks input to the popup during the open animation, and the map stops taking touches
        // while any popup opens.
        _canvasGroup.blocksRaycasts = false;

		if(GameManager.MainMenu != null)
		{
			var mapView = GameManager.MainMenu.MapMenu.mapView;
			if(mapView != null)
			{
				mapView.SetTouchEnabled(false);
			}
		}

        if (DismissTappingOutside)
        {
            GameManager.Sound.Play(Sound.Popup_Open);
        }
	}

    private void DidAppear()
    {
        _canvasGroup.blocksRaycasts = true;

        if (_onPopupDidAppear != null)
        {
            _onPopupDidAppear();
            _onPopupDidAppear = null; // Possible PopupDidAppear called twice
        }
    }

    private void WillDisappear()
    {
        _canvasGroup.blocksRaycasts = false;

        if (DismissTappingOutside)
        {
            GameManager.Sound.Play(Sound.Popup_Close);
        }
    }

    private void DidDisappear()
    {
        _canvasGroup.blocksRaycasts = true;
        // Destroy is deferred to the end of the frame, so the callbacks below still run on a live
        // object.
        Destroy(gameObject);

        if (_onPopupDidDisappear != null)
        {
            _onPopupDidDisappear();
            _onPopupDidDisappear = null; // Possible PopupDidDisappear called twice
        }

		if(GameManager.MainMenu != null)
		{
			var mapView = GameManager.MainMenu.MapMenu.mapView;
			if(mapView != null)
			{
				// Turns map touches back on even when another popup is still open.
				mapView.SetTouchEnabled(true);
			}
		}
    }

	#endregion
}
