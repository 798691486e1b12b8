/*
 * Routes the player's GDPR consent flags to the ad, attribution, offers and Facebook SDKs, and
 * reports them to analytics. Init configures each SDK once. If Facebook is not ready yet, Init
 * defers it until Facebook's initialization event fires. ApplyChanges pushes updated flags after
 * that and does nothing until Init has completed. Every consent read goes through
 * GameManager.Player, so a missing player reads as no consent.
 */
using System.Collections.Generic;

using Game;
using Game.Model;

using UnityEngine;


public class GdprUtils
{
    /// <summary>
    /// Set only at the end of a completed Init. An early return because GameManager.Get is missing
    /// leaves it false, so a later Init call can retry.
    /// </summary>
    protected static bool m_initialized;

    public static bool HeyzapAdsConsent => GameManager.Player != null ? GameManager.Player.GdprConsentAdsGiven : false;

    public static bool AppsFlyerConsent => GameManager.Player != null ? GameManager.Player.GdprConsentAdsGiven : false;

    public static bool GameOfWhalesConsent => GameManager.Player != null ? GameManager.Player.GdprConsentOffersGiven : false;

    public static bool FacebookAnalyticsConsent => GameManager.Player != null ? GameManager.Player.GdprConsentAdsGiven : false;

    public static string TrackingConsents => TrackingConsentsString();

    public static void Init(bool answered)
    {
        if (m_initialized) return;

        GameManager gm = GameManager.Get;
        if (!gm) return;

        Player player = GameManager.Player;
        // With no player loaded, the user is treated as underage, which is the restrictive ad
        // setting.
        bool  isChild = player != null ? player.IsUnderage : true;

        if (GameManager.AdManager != null)
            GameManager.AdManager.ConfigureAds(isChild, HeyzapAdsConsent);

        if (GameManager.AF != null)
            GameManager.AF.SetGdprConsent(AppsFlyerConsent);

        if (GameManager.GoW != null)
            GameManager.GoW.Init(GameOfWhalesConsent);

        if (Facebook.Unity.FB.IsInitialized)
            FBApplyGdpr();
        else
            gm.OnFacebookInitialized += FBInitialized;

        // Init tracks only when answered is true, whereas ApplyChanges always tracks.
        if (answered)
            TrackGdpr();

        m_initialized = true;
    }

    public static void ApplyChanges()
    {
        // Calls made before Init are ignored, not queued.
        if (!m_initialized) return;

        if (GameManager.AdManager != null)
            GameManager.AdManager.SetGdprConsent(HeyzapAdsConsent);

        if (GameManager.AF != null)
            GameManager.AF.SetGdprConsent(AppsFlyerConsent);

        if (GameManager.GoW != null)
            GameManager.GoW.SetGdprConsent(GameOfWhalesConsent);

        if (Facebook.Unity.FB.IsInitialized)
            FBApplyGdpr();

        TrackGdpr();
    }

    #region Facebook

    protected static void FBInitialized()
    {
        GameManager gm = GameManager.Get;
        if (!gm) return;

        FBApplyGdpr();
    }

    protected static void FBApplyGdpr()
    {
        bool state = FacebookAnalyticsConsent;

        Log.d("[Facebook] GdprConsent:%@ FB.Mobile.SetAdvertiserIDCollectionEnabled(%@)", state, state);

        // Facebook exceptions are logged and swallowed, so Init and ApplyChanges still go on to
        // tracking.
        try
        {
            Facebook.Unity.FB.Mobile.SetAdvertiserIDCollectionEnabled(state);
        }
        catch (System.Exception ex)
        {
            Log.LogException("FBApplyGdpr", ex);
        }
    }

    #endregion

    #region External Analytics

    protected static void TrackGdpr()
    {
        GameManager gm = GameManager.Get;

        gm.TrackFlurry("DeviceIdLog",
                       new Dictionary<string, object>
                       {
                           ["Consent"] = TrackingConsentsString()
                       },
                       true);
    }

    /// <summary>
    /// The order is ads;offers;outside ads. For example, ads consent given and the others refused
    /// gives "true;false;false".
    /// </summary>
    protected static string TrackingConsentsString()
    {
        Player player = GameManager.Player;
        if (player == null)
            return "false;false;false";

        string value = string.Format("{0};{1};{2}", TrackingBoolString(player.GdprConsentAdsGiven),
                                     TrackingBoolString(player.GdprConsentOffersGiven),
                                     TrackingBoolString(player.GdprConsentOutsideAdsGiven));

        return value;
    }

    protected static string TrackingBoolString(bool b)
    {
        return b ? "true" : "false";
    }
    #endregion
}
