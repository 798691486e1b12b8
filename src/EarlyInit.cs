/*
 * Makes sure a GameManager object exists when the scene wakes, creating one from the prefab if
 * none is found, and only then initializes resolution and scene state through it.
 */
using UnityEngine;

public class EarlyInit : MonoBehaviour
{
    public GameObject gameManagerPrefab;

    void Awake ()
    {
		GameObject gameManager = GameObject.Find ("GameManager");
		if (gameManager == null)
		{
			gameManager = GameObject.Instantiate <GameObject> (gameManagerPrefab);
			gameManager.name = "GameManager";
		}
		
        Log.d("EarlyInit => Awake");
		
        // Init resolution
        GameManager.Get.UpdateResolution();
        GameManager.Get.InitInScene();

        AndroidJNIHelper.debug = false;
    }
}
