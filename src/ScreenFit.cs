/*
 * Measures the main camera's aspect ratio on Awake and stores it with a thin-device flag in static
 * fields. On screens narrower than 9:16, it sets the tagged canvases' CanvasScaler match factor to
 * that ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFit : MonoBehaviour
{
 public static float AspectRatio;
 public static bool ThinDevice;
 
 void Awake () 
 {
  Camera camera = Camera.main;
  
  int screenWidth = camera.pixelWidth;
  int screenHeight= camera.pixelHeight;

  float baseAspectRatio = 9f/16f;
  float desiredAspectRatio = (float)screenWidth / (float)screenHeight;

  // Example: 1080 x 2340 gives 0.4615 against 0.5625, a diff of 0.101 above 0.025, so ThinDevice
  // is true; wider screens give 0.
  float diff = (desiredAspectRatio < baseAspectRatio) ? baseAspectRatio - desiredAspectRatio : 0f;

  AspectRatio = desiredAspectRatio;
  ThinDevice = diff > 0.025f;

  if (ThinDevice)
  {
   SetMatchFactor("MainCanvas",  desiredAspectRatio);
   SetMatchFactor("PopupCanvas",  desiredAspectRatio);
   SetMatchFactor("LoadingCanvas",  desiredAspectRatio);
  }
 }

 public static void SetMatchFactor(string tag, float factor)
 {
  GameObject go = GameObject.FindWithTag(tag);
  if (!go)
    return;
  
  var com = go.GetComponent<CanvasScaler>();
  com.matchWidthOrHeight = factor;
 }

 public static void SetMatchFactorOf(GameObject obj, float factor)
 {
  CanvasScaler s = obj.GetComponent<CanvasScaler>();
  s.matchWidthOrHeight = factor;
 }
}
