/*
 * Runs the loading-scene startup sequence: it makes sure a GameManager exists, shows the age gate
 * and GDPR popups when needed, then starts two independent jobs, a cloud save sync and an online
 * settings refresh, and finally hands over to the "Game" scene. Popup callbacks set enteredAge and
 * enteredGdprConsents, which WaitForAgeGate polls each frame. The sync ends in one of
 * RestorePlayer, DoNotRestore or NoSync, and each of them sets syncingComplete and wasRestored.
 * OnlineSettingsUpdated sets onlineSettingsComplete. LoadScene waits on these flags, and each
 * network job has a 10-second timeout coroutine so the flags get set even without a reply.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class LoadingScreen : MonoBehaviour {
    public GameObject gameManagerPrefab;

    private IEnumerator timeOutRoutine;
    private IEnumerator socialTimeOutRoutine;
    private bool onlineSettingsComplete;
    private bool syncingComplete;
    private bool wasRestored;
    private bool enteredAge;
    private bool enteredGdprConsents;


    private void Awake () {
        Debug.Log ("LoadingScreen Awake");

        // create GameManager
        GameObject gameManager = GameObject.Find ("GameManager");
        // The GameManager is looked up by name, so one that already exists is reused; a new
        // instance is renamed so later GameObject.Find("GameManager") calls match it instead of
        // the default "(Clone)" name.
        if (gameManager == null) {
            gameManager = Instantiate (gameManagerPrefab) as GameObject;
            gameManager.name = "GameManager";
        }
    }


    private void Start () {
        enteredGdprConsents = false;
        Log.d (" == DRAGON LOADED == ");

        // Cloud sync is held off until the sync decision below sets MaySync back to true.
        if (GameManager.Model != null && GameManager.PlayerManager != null && GameManager.Player != null) {
            GameManager.Player.MaySync = false;
        }

        Player p = GameManager.Player;
        if (p != null) {
            // Counts one app session per loading-screen start, and only when a player already
            // exists.
            ++p.Analytics.AppSessions;
        }
        StartCoroutine (WaitForAgeGate ());
    }


    /// <summary>
    /// Shows age gate and gdpr if necessary, before starting game.
    /// </summary>
    /// <returns>Routine</returns>
    private IEnumerator WaitForAgeGate () {
        Log.d ("Player has birthdate? %@", GameManager.Player.Birthdate.IsValid ());
        // The age gate is shown only when no valid birthdate is stored, and the coroutine waits
        // frame by frame until the popup callback sets enteredAge.
        if (!GameManager.Player.Birthdate.IsValid ()) {
            ShowAgeGate ();
            while (!this.enteredAge) {
                yield return null;
            }
        }

        // The GDPR popup is skipped for underage players and when all three consent statuses have
        // already been asked; otherwise the coroutine waits for the popup (or its failure path) to
        // set enteredGdprConsents.
        if (GameManager.Player.IsUnderage || (GameManager.Player.GdprConsentAds != Game.Model.Player.GdprConsentStatus.NotAsked && GameManager.Player.GdprConsentOffers != Player.GdprConsentStatus.NotAsked && GameManager.Player.GdprConsentOutsideAds != Player.GdprConsentStatus.NotAsked)) {
            // Do nothing
        } else {
            // Show popup
            ShowGdprConsents ();
            while (!this.enteredGdprConsents) {
                yield return null;
            }
        }

        GameManager.Get.InitKilooLogging ();
        GameManager.Get.InitGA ();

        // Gets true only when the consent popup ran or failed to display in this session; when the
        // popup was skipped, the flag is still false.
        GdprUtils.Init (this.enteredGdprConsents);

        // Sync and settings refresh are both started before LoadScene, which only polls their
        // completion flags, so the two run side by side.
        UpdateSaveGame ();

        UpdateOnlineSettings ();

        StartCoroutine (LoadScene ());
    }


    /// <summary>
    /// Waits for the sync decision, then picks how to reach the game. A restored save always loads
    /// "Game" fresh. If "Game" is already loaded and LevelState exists, the loading scenes are
    /// unloaded instead. Otherwise "Game" is loaded with activation held until the settings refresh
    /// completes.
    /// </summary>
    private IEnumerator LoadScene () {
        // wait for player and settings
        while (!syncingComplete) {
            yield return null;
        }
        Log.d ("Syncing complete ...");
        Log.d ("Player was updated? %@", wasRestored);

        Canvas nonBlurCanvas = GameManager.Get.nonBlurCanvas;
        AsyncOperation async = null;
        if (wasRestored) {
            // Go straight to the main game
            async = SceneManager.LoadSceneAsync("Game");
            // The scene loads in the background but is not activated until allowSceneActivation is
            // set to true below.
            async.allowSceneActivation = false;
        } else {
            var gameScene = GetGameSceneIfPossible();
            Log.d("GameScene != null? %@", gameScene != null);
            Log.d("LevelState != null? %@", GameManager.LevelState != null);
            // Preloaded path: after a fixed 2.5-second delay, input and the non-blur canvas and
            // camera are enabled, then both loading scenes are unloaded. This path never waits for
            // onlineSettingsComplete.
            if (gameScene != null && GameManager.LevelState != null) {
                // Main game was preloaded so pop it immediately
                yield return new WaitForSeconds(2.5f);
                Utils.SetInputEnabled(true);
                if (nonBlurCanvas) nonBlurCanvas.gameObject.SetActive(true);
                if (GameManager.MainCamera) GameManager.MainCamera.nonBlurCamera.enabled = true;
                var unload1 = SceneManager.UnloadSceneAsync("Loading");
                var unload2 = SceneManager.UnloadSceneAsync("LoadingPreload");
                yield return unload1;
                yield return unload2;

                // The same enables are applied again once both unloads have finished.
                Utils.SetInputEnabled(true);
                if (nonBlurCanvas) nonBlurCanvas.gameObject.SetActive(true);
                if (GameManager.MainCamera) GameManager.MainCamera.nonBlurCamera.enabled = true;
                yield break;
            } else {
                // Go straight to the main game
                async = SceneManager.LoadSceneAsync("Game");
                async.allowSceneActivation = false;
            }
        }

        // wait for settings to update
        while (!onlineSettingsComplete) {
            yield return null;
        }

        // Reached only on the two LoadSceneAsync paths, so async is non-null here.
        async.allowSceneActivation = true;

        if (nonBlurCanvas != null) {
            nonBlurCanvas.gameObject.SetActive(true);
        }

        yield return async;
    }


    /// <summary>
    /// Linear search of GameManager.LoadedScenes by name; returns the first scene named "Game", or
    /// null when there is none.
    /// </summary>
    private Scene? GetGameSceneIfPossible() {
        for (int i = 0, n = GameManager.LoadedScenes.Count; i < n; ++i) {
            if ("Game".Equals(GameManager.LoadedScenes[i].name)) {
                return GameManager.LoadedScenes[i];
            }
        }
        return null;
    }


    private void UpdateSaveGame () {
        // Underage players skip social authentication entirely and go straight to local play with
        // WasSignedIn false.
        if (GameManager.Player.IsUnderage) {
            NoSync (false);
            return;
        }
        
        // Stored so the auth callback can stop the timeout; if the timeout fires first, NoSync
        // runs and a late callback is ignored.
        StartCoroutine (socialTimeOutRoutine = SocialTimeOut ());
        GameManager.Social.Authenticate ((bool success) => {
            // Ignores a callback that arrives after SocialTimeOut has already finished the sync
            // through NoSync.
            if (syncingComplete) {
                return;
            }
            if (socialTimeOutRoutine != null) {
                StopCoroutine (socialTimeOutRoutine);
            }

            if (success) {
                Log.d ("LoadingScreen: Auth SUCCESS");
                // Opens the "player" save slot; SaveGameLoaded then reads it, or falls back to
                // NoSync if it cannot be opened.
                GameManager.Social.InitSaveGame ("player", SaveGameLoaded);
            } else {
                Log.d ("LoadingScreen: Auth FAIL");
                NoSync (false);
            }
        });
    }


    private void SaveGameLoaded (bool success) {
        if (success) {
            Log.d ("LoadingScreen: Open SaveGame SUCCESS");
            GameManager.Social.ReadSaveGame ("player", SaveGameRead);
        } else {
            Log.d ("LoadingScreen: Open SaveGame FAIL");
            NoSync ();
        }
    }


    /// <summary>
    /// Chooses between the cloud save and the local player. Any exception while deciding falls back
    /// to NoSync, so loading never stalls here.
    /// </summary>
    private void SaveGameRead (Player player) {
        try {
            if (player != null) {
                Log.d ("LoadingScreen: Read SaveGame SUCCESS");

                int localLevel = PlayerManager.LastLevelID (GameManager.Player);
                int socialLevel = PlayerManager.LastLevelID (player);

                Log.d ("LoadingScreen: Local  Starts = %@; LastUpdated = %@; LastLevelID = %@", GameManager.Player.Starts, GameManager.Player.LastUpdated.ToTimeStampString (), localLevel);
                Log.d ("LoadingScreen: Social Starts = %@; LastUpdated = %@; LastLevelID = %@", player.Starts, player.LastUpdated.ToTimeStampString (), socialLevel);
                // The cloud save wins when its last level is higher, or when levels are equal and
                // it was updated later. For example, local 12 and cloud 15 gives restore; 12 and
                // 12 with a newer cloud timestamp also gives restore.
                bool restore = (socialLevel > localLevel || (socialLevel == localLevel && player.LastUpdated > GameManager.Player.LastUpdated));
                Log.d ("LoadingScreen: Social SaveGame isNewer: " + restore);

                // On a first start or when the player was never signed in, the user decides
                // through popups and the restore flag above is not used. The social timeout was
                // already stopped, so nothing ends the wait while these popups are open.
                if (GameManager.Player.Starts < 1 || !GameManager.Player.WasSignedIn) {
                    GameObject canvas = GameObject.Find ("LoadingCanvas");
                    PopupManager pm = canvas.GetComponentInChildren<PopupManager> ();

                    string title = "restore_title".LocalizedString ();
                    string desc = "restore_desc".LocalizedString ();
                    string title1 = "restore_title_1".LocalizedString ();
                    string desc1 = "restore_desc_1".LocalizedString ();

                    // Yes restores the cloud save. No opens a second confirmation: yes there
                    // resets the player and deletes the cloud saves, while no calls SaveGameRead
                    // again, which shows the first popup once more. The close buttons are hidden
                    // so one of the answers must be chosen.
                    PopupView view = pm.PresentYesNoPopup (title, desc, delegate(bool yes) {
                        if (yes) {
                            RestorePlayer (player);
                        } else {
                            PopupView view1 = pm.PresentYesNoPopup (title1, desc1, delegate(bool yes1) {
                                if (yes1) {
                                    DoNotRestore ();
                                } else {
                                    SaveGameRead (player);
                                }
                            });
                            view1.SetCloseButtonVisible (false);
                        }
                    });
                    view.SetCloseButtonVisible (false);
                } else {
                    if (restore) {
                        RestorePlayer (player);
                    } else {
                        NoSync ();
                    }
                }
            } else {
                Log.d ("LoadingScreen: Read SaveGame FAIL");
                NoSync ();
            }
        } catch (System.Exception ex) {
            Log.LogException ("SaveGameRead", ex);
            NoSync ();
        }
    }


    private void RestorePlayer (Player player) {
        Log.d ("LoadingScreen: RestorePlayer");
        // The pre-restore player is kept before SetPlayer replaces it, so it can be passed with
        // the two popup flags to MergePlayerPreloadData.
        var currentPlayerState = GameManager.Model.player;
        GameManager.Model.SetPlayer (player, false);
        GameManager.Model.MergePlayerPreloadData (currentPlayerState, this.enteredAge, this.enteredGdprConsents);
        GameManager.Player.MaySync = true;
        GameManager.Player.WasSignedIn = true;
        syncingComplete = true;
        wasRestored = true;
    }


    private void DoNotRestore () {
        Log.d ("LoadingScreen: DoNotRestore");
        var currentPlayerState = GameManager.Model.player;
        GameManager.Model.ResetPlayer ();
        GameManager.Model.MergePlayerPreloadData (currentPlayerState, enteredAge, enteredGdprConsents);

        // When signed in, MaySync and WasSignedIn are set only inside the delete callback, while
        // syncingComplete below is set at once, so loading can go on before the deletion reports
        // back.
        if (GameManager.Social.IsSignedIn ()) {
            GameManager.Social.DeleteAllSaveGames ((bool deleted) => {
                if (!deleted) {
                    Log.e ("Error: Deleting all SaveGames");
                }
                GameManager.Player.MaySync = true;
                GameManager.Player.WasSignedIn = true;
            });
        } else {
            GameManager.Player.MaySync = true;
            GameManager.Player.WasSignedIn = false;
        }
        syncingComplete = true;
        wasRestored = false;
    }


    /// <summary>
    /// Finishes the sync without touching the save data. The default signedIn is true; the
    /// auth-failure, timeout and underage paths pass false.
    /// </summary>
    private void NoSync (bool signedIn = true) {
        Log.d ("LoadingScreen: NoSync");

        // An underage player who had signed in before is signed out of the social service.
        if (GameManager.Player.WasSignedIn && GameManager.Player.IsUnderage) {
            GameManager.Social.SignOut ();
        }
        socialTimeOutRoutine = null;
        GameManager.Player.MaySync = true;
        GameManager.Player.WasSignedIn = signedIn;
        syncingComplete = true;
        wasRestored = false;
    }


    private void UpdateOnlineSettings () {
        GameManager gm = GameManager.Get;
        Log.d ("LoadingScreen => Reachability(%@)" , Application.internetReachability);
        // When online, the handler is subscribed before the request starts and a 10-second timeout
        // runs beside it. When offline, the settings step is marked complete at once with failure.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            gm.OnOnlineSettingsUpdated += OnlineSettingsUpdated;
            gm.UpdateOnlineSettings ();
            StartCoroutine (timeOutRoutine = TimeOut ());
        } else {
            timeOutRoutine = null;
            OnlineSettingsUpdated (false);
        }
    }


    private void OnlineSettingsUpdated (bool success) {
        if (success) {
            // The handler is removed only on success; on the timeout path TimeOut removes it
            // itself.
            GameManager.Get.OnOnlineSettingsUpdated -= OnlineSettingsUpdated;
        }
        // Stops the pending timeout so it cannot call this method a second time.
        if (timeOutRoutine != null) {
            StopCoroutine (timeOutRoutine);
        }
        Log.d ("LoadingScreen => Updated(%@)" , success);
        Log.d ("LoadingScreen => Valid(%@)" , GameManager.SettingsValid);
        Log.d ("LoadingScreen => Settings(%@)" , GameManager.Settings == null ? "null" : "not-null");
        
        onlineSettingsComplete = true;
    }


    /// <summary>
    /// After 10 seconds without a settings reply, the settings step is marked complete as failed
    /// and the handler is removed so a late reply is not delivered.
    /// </summary>
    private IEnumerator TimeOut () {
        yield return new WaitForSeconds (10f); // in seconds

        Log.w ("LoadingScreen => !!TIME OUT!!");
        OnlineSettingsUpdated (false);
        GameManager.Get.OnOnlineSettingsUpdated -= OnlineSettingsUpdated;
    }


    /// <summary>
    /// After 10 seconds without an auth reply, the sync finishes through NoSync(false); the auth
    /// callback then returns early because syncingComplete is set.
    /// </summary>
    private IEnumerator SocialTimeOut () {
        yield return new WaitForSeconds (10f); // in seconds

        Log.w ("LoadingScreen: Social TimeOut");
        NoSync (false);
    }


    private void ShowAgeGate() {
        GameObject canvas = GameObject.Find ("LoadingCanvas");
        PopupManager pm = canvas.GetComponentInChildren<PopupManager> ();
        pm.PresentAgeGatePopup (birthdate => {
            string countryIso = Native.DeviceCountry;
            int coppaAge;
            // The COPPA age is looked up by device country in Config.CoppaAge and defaults to 13
            // when the country is missing.
            if (!Config.CoppaAge.TryGetValue (countryIso, out coppaAge)) {
                coppaAge = 13;  // This is a number usually used for coppa in the USA
            }
            GameManager.Player.Birthdate = birthdate;
            // LegalAge is stored in days at 365 per year, so the default 13 gives 13 * 365 = 4745.
            GameManager.Player.LegalAge = coppaAge * 365;
            GameManager.Player.EnteredAge = true;
            this.enteredAge = true;
            GameManager.Get.TrackFlurry("AgeGateResult", new Dictionary<string, object> {{"Date", birthdate.ToString()}}, true);
        });
    }


    private void ShowGdprConsents() {
        GameObject canvas = GameObject.Find ("LoadingCanvas");
        PopupManager pm = canvas ? canvas.GetComponentInChildren<PopupManager> () : null;
        Player player = GameManager.Player;
        // If the popup cannot be shown, the step is marked done so WaitForAgeGate does not wait
        // forever.
        if (pm == null || player == null) {
            Log.e ("[LoadingScreen] Failed to display popup GdprConsent");
            this.enteredGdprConsents = true;
            return;
        }
        // The popup starts from the consents the player has already given.
        GdprConsentPopupParam statusParams = new GdprConsentPopupParam(player.GdprConsentAdsGiven, player.GdprConsentOffersGiven, player.GdprConsentOutsideAdsGiven);
        pm.PresentGdprConsentPopup(true, statusParams, consents => {
            // A null popup result is replaced with a default parameter object, so the three
            // statuses below are still written.
            if (consents == null) {
                consents = new GdprConsentPopupParam();
            }
            player.GdprConsentAds = consents.PlayerStatusAds;
            player.GdprConsentOffers = consents.PlayerStatusOffers;
            player.GdprConsentOutsideAds = consents.PlayerStatusOutsideAds;
            this.enteredGdprConsents = true;
        });
    }
}
