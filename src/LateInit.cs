/*
 * Runs once on Start after the game has loaded. It resumes the tutorial or starts a stored level,
 * sets up notifications and input, sends session analytics, then counts and saves the start before
 * creating a profile. The focus and pause callbacks turn the Android JNI helper's debug flag off
 * again, and the quit callback is empty.
 */
using UnityEngine;
using Game.Model;
using System.Collections.Generic;

/// <summary>
/// Perform any initializations here. Will be called after the game has been loaded.
/// </summary>
public class LateInit : MonoBehaviour
{
    void Start()
    {
        Log.d("Late Init");
        Player p = GameManager.Model.player;

        // The tutorial takes priority. A stored start level is launched only once TutsPlayed
        // reaches Config.MaxTutorialStep, and -1 means there is no level to start.
        if(p.TutsPlayed < Config.MaxTutorialStep)
            GameManager.Get.StartTutorialStep();
        else if(GameManager.GameState.startLevel != -1)
            GameManager.Get.StartLevel(GameManager.GameState.startLevel, true);

        UINotification.RegisterForNotifications();
        Input.multiTouchEnabled = false;

        // Any one of the three consent flags is enough to send the device advertising ID below.
        // Otherwise "na" is sent in its place.
        bool consentGiven = p.GdprConsentAdsGiven || p.GdprConsentOffersGiven || p.GdprConsentOutsideAdsGiven;
        GameManager.Get.TrackGA("UI:SessionStart");
        GameManager.Get.TrackFlurry("UI_Screen_FrontUI", null, true);
        GameManager.Get.TrackFlurry("DailyStart", new Dictionary<string, object> {
            { "Gems",        p.Diamonds.ToString() },
            { "Coins",       p.Gold.ToString()     },
            { "GAID",        consentGiven ? Kiloo.Common.Plugins.DeviceUtility.DeviceUtility.GetAndroidAdvertisingID() : "na" },
            { "AllowedUserIdLog", GdprUtils.TrackingConsents }
        }, true);

        // The install date is converted to UTC before formatting, so the tracked value does not
        // depend on the device's time zone.
        string installTime = GameManager.Player.Analytics.InstallDate.ToUniversalTime().ToString();
        GameManager.Get.TrackFB("InstallDate", new Dictionary<string, object> { { "DateOfInstall", installTime } });

        AndroidJNIHelper.debug = false;

        // The counter is incremented before Save, so the saved player data already includes this
        // session.
        GameManager.Player.Starts++;
        GameManager.PlayerManager.Save();

        GameManager.Get.CreateGoWProfile();
    }

    private void OnApplicationFocus(bool focused)
    {
        AndroidJNIHelper.debug = false;
    }

    private void OnApplicationPause(bool paused)
    {
        AndroidJNIHelper.debug = false;
    }

    private void OnApplicationQuit()
    {

    }
}
