// Stands in for the ad network: rewarded videos that are always ready and always watched.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Rewarded video ads. No ad network is reachable: a requested ad is ready on the next frame and a
/// played ad counts as watched on the frame after it starts. Results go to the last listener given,
/// which RemoveListener drops so that a late answer cannot reach a closed view.
/// </summary>
public class AdManager : MonoBehaviour
{
    private bool isChild;
    private bool consent;
    private bool adLoaded;
    private Action<bool> loadListener;
    private Action<bool, bool> playListener;

    public void ConfigureAds(bool isChild, bool consent)
    {
        this.isChild = isChild;
        SetGdprConsent(consent);
    }

    public void SetGdprConsent(bool consent)
    {
        this.consent = consent;
        Log.d("[AdManager] child:%@ consent:%@", isChild, this.consent);
    }

    public bool HasAd()
    {
        return adLoaded;
    }

    public void RequestAd(Action<bool> onLoaded)
    {
        loadListener = onLoaded;
        StartCoroutine(LoadAd());
    }

    /// <summary>
    /// onDone gets (success, clicked). Without a loaded ad nothing can be shown and it fails.
    /// </summary>
    public void PlayAd(Action<bool, bool> onDone)
    {
        playListener = onDone;
        StartCoroutine(ShowAd(adLoaded));
        adLoaded = false;
    }

    public void RemoveListener()
    {
        loadListener = null;
        playListener = null;
    }

    private IEnumerator LoadAd()
    {
        yield return null;
        adLoaded = true;
        Action<bool> listener = loadListener;
        loadListener = null;
        if (listener != null)
            listener(true);
    }

    private IEnumerator ShowAd(bool watched)
    {
        yield return null;
        if (watched && GameManager.CurrentSession != null)
            GameManager.CurrentSession.VideosWatchedInSession++;
        Action<bool, bool> listener = playListener;
        playListener = null;
        if (listener != null)
            listener(watched, false);
    }
}
