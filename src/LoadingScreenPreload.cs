/*
 * Runs first in the loading sequence: it shows a random localized tip, makes sure an EventSystem
 * exists for UI input, and then loads the "Loading" scene additively on top of this one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/**
 * Preload Additive Loading Scene
 */
public class LoadingScreenPreload : MonoBehaviour {
    public Text hintLabel;
    public Localization locale;


    private void Awake () {
        // Initializes the manager singleton in Awake, so this happens before Start.
        AppsFlyerManager.Instance.Init ();
    }


    void Start () {
        // The upper bound is exclusive for ints, so the key is one of tip0 to tip9.
        int i = Random.Range (0, 10);
        string k = string.Format ("tip{0}", i);
        // The "tip" string is a format with {0}, and the chosen tip text fills that slot.
        hintLabel.text = string.Format (locale["tip"], locale[k]);
        hintLabel.enabled = false; hintLabel.enabled = true;    // reapply font

        EventSystem eventSystem = (EventSystem)FindObjectOfType (typeof (EventSystem));
        // An EventSystem with a standalone input module is created only when none exists in the
        // loaded scenes; a drag must pass 40 pixels before it counts as a drag.
        if (eventSystem == null) {
            Debug.Log ("Create EventSystem");
            GameObject eventSystemGO = new GameObject ("EventSystem");
            eventSystem = eventSystemGO.AddComponent<EventSystem> ();
            eventSystemGO.AddComponent<StandaloneInputModule> ();
            eventSystem.pixelDragThreshold = 40;

            eventSystem.sendNavigationEvents = true;
            eventSystem.UpdateModules ();
        }

        StartCoroutine (LoadNextScene ());
    }


    IEnumerator LoadNextScene () {
        // Additive mode keeps this scene loaded while "Loading" loads; LoadingScreen unloads both
        // on its preloaded-game path.
        AsyncOperation async = SceneManager.LoadSceneAsync ("Loading", LoadSceneMode.Additive);
        yield return async;
    }
}
