/*
 * Drives the main camera. Every second it checks the pixel size and notifies registered listeners
 * when that size changes. It also hands out one of two screen effects with both of them switched
 * off. It builds DOTween zoom sequences that move the camera and change its orthographic size
 * together.
 */
using DG.Tweening;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public delegate void ScreenResolutionChanged ();

public class GameCamera : MonoBehaviour {


    public Camera mainCamera;
    public Camera nonBlurCamera;
    public BlurOptimized blur;
    public TransitionEffects transition;
    public ScreenFlash screenFlash;
    
	public GameObject loadingScreenBackground;
    
	private int width;
	private int height;
    
    
	private ScreenResolutionChanged OnScreenResolutionChanged;
    
	/// <summary>
	/// Counts time since the last resolution check; it is reset to zero, so any remainder past one
	/// second is dropped.
	/// </summary>
	private float updateTime;
    

	/// <summary>
	/// Orthographic size that ZoomOut returns to.
	/// </summary>
	private float defaultOrtroSize = 11;

	// Use this for initialization
	void Start ()
	{
		width = mainCamera.pixelWidth;
		height = mainCamera.pixelHeight;
	}
	
	// Update is called once per frame
	void Update ()
	{
		updateTime += Time.deltaTime;
		// Throttles the size check to about once per second instead of every frame.
		if(updateTime < 1) return;
        
		updateTime = 0;
		int w = mainCamera.pixelWidth;
		int h = mainCamera.pixelHeight;
        
		if(w != width || h != height)
		{
			width = w;
			height = h;
			if(OnScreenResolutionChanged != null)
			{
				OnScreenResolutionChanged();
			}           
		}
	}
    

	public void AddResolutionListener(ScreenResolutionChanged listener)
	{
		OnScreenResolutionChanged += listener;
	}
    

	public void RemoveResolutionListener(ScreenResolutionChanged listener)
	{
		OnScreenResolutionChanged -= listener;
	}
    
    
	public TransitionEffects UseTransitionEffects()
	{
		// Both effects are switched off before either one is returned, so the two never start out
		// enabled together.
		transition.enabled = false;
		screenFlash.enabled = false;
		return transition;
	}
    
    public ScreenFlash UseScreenFlash()
    {
		transition.enabled = false;
		screenFlash.enabled = false;
		return screenFlash;
    }

	public Tween ZoomIn (Vector3 position, float orthoSize, float zoomInTime)
	{
		// Keeps the camera at a fixed depth of -10 whatever z the caller passes.
		position.z = -10;
        return DOTween.Sequence().Append(mainCamera.transform.DOMove(position, zoomInTime))
			.Join(mainCamera.DOOrthoSize(orthoSize, zoomInTime));
	}
    /// <summary>
    /// Returns the camera to the origin at depth -10 and the default size, easing the move with
    /// OutSine.
    /// </summary>
    public Tween ZoomOut (float zoomOutTime)
	{
		var position = Vector3.zero;
		position.z = -10;
        return DOTween.Sequence().Append(mainCamera.transform.DOMove(position, zoomOutTime).SetEase(Ease.OutSine))
			.Join(mainCamera.DOOrthoSize(defaultOrtroSize, zoomOutTime));
	}
}
