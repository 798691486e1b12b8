// Stands in for the install-attribution service: records what it is told, reaches no network.
/// <summary>
/// Single instance for install attribution. No attribution service is reachable: it keeps the
/// consent and counts what it is told to track, and logs each call.
/// </summary>
public class AppsFlyerManager
{
    public static AppsFlyerManager Instance { get { return m_instance; } }

    protected static AppsFlyerManager m_instance = new AppsFlyerManager();

    protected bool m_initialized;
    protected bool m_consent;
    protected int m_adViews;
    protected int m_adClicks;
    protected int m_levelAchieved;
    protected int m_purchases;

    protected AppsFlyerManager()
    {
    }

    public void Init()
    {
        // LoadingScreenPreload and GameManager both call this; only the first call counts.
        if (m_initialized)
            return;
        m_initialized = true;
        Log.d("[AppsFlyer] init");
    }

    public void SetGdprConsent(bool consent)
    {
        m_consent = consent;
        Log.d("[AppsFlyer] GdprConsent:%@", consent);
    }

    public void TrackAdView()
    {
        m_adViews++;
        Log.d("[AppsFlyer] ad view %@", m_adViews);
    }

    public void TrackAdClick()
    {
        m_adClicks++;
        Log.d("[AppsFlyer] ad click %@", m_adClicks);
    }

    public void TrackLevelAchieved(int levelId)
    {
        if (levelId > m_levelAchieved)
            m_levelAchieved = levelId;
        Log.d("[AppsFlyer] level achieved %@", levelId);
    }

    public void TrackPurchase(Store.StoreArgs args)
    {
        m_purchases++;
        Log.d("[AppsFlyer] purchase %@ %@", args.ProductDefinition.id, args.actualCurrencyISOCode);
    }
}
