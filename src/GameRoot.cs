/*
 * Centers this object on the main camera's safe area when asked.
 */
using UnityEngine;

public class GameRoot : MonoBehaviour 
{
	public void SetPosition()
    {
        Rect safeArea = CameraExtensionSafeArea.getSafeArea(Camera.main);
        

        transform.position = safeArea.center;
        
    }
}
