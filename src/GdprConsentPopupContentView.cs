/*
 * Edits three GDPR consent toggles and reports back to the hosting popup through two callbacks:
 * whether validation is allowed, and whether the button is in play-only mode. A small state
 * machine gates those callbacks: while Present loads toggles (Presenting) or while closing
 * (PrepareClose), the change events from setting isOn reach UpdateValidation and SetButtonPlayOnly
 * but return early. Only in Edit does a user change switch the button to play-only and re-check
 * validation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GdprConsentPopupContentView : MonoBehaviour
{
    [SerializeField]
    protected Button m_buttonSelectAll = null;
    [SerializeField]
    protected Toggle m_toggleConsentAds = null;
    [SerializeField]
    protected Toggle m_toggleConsentOffers = null;
    [SerializeField]
    protected Toggle m_toggleConsentOutsideAds = null;
    [SerializeField]
    protected TextLinkHandler m_linkPrivacyPolicy = null;

    protected enum State
    {
        None,
        Presenting,
        Edit,
        PrepareClose
    }

    protected State m_state = State.None;

    protected UnityAction<bool> m_actionEnableValidation = null;
    protected UnityAction<bool> m_actionSetButtonPlayOnly = null;

    protected bool m_startApp;
    protected bool m_buttonPlayOnly = false;

    /// <summary>
    /// Each consent reads false when its toggle isn't assigned.
    /// </summary>
    public bool ConsentAds => m_toggleConsentAds ? m_toggleConsentAds.isOn : false;
    public bool ConsentOffers => m_toggleConsentOffers ? m_toggleConsentOffers.isOn : false;
    public bool ConsentOutsideAds => m_toggleConsentOutsideAds ? m_toggleConsentOutsideAds.isOn : false;
    /// <summary>
    /// Builds a new snapshot from the three toggles on every access.
    /// </summary>
    public GdprConsentPopupParam Consents => new GdprConsentPopupParam(ConsentAds, ConsentOffers, ConsentOutsideAds);
    /// <summary>
    /// Select-all applies only while the button is not in play-only mode.
    /// </summary>
    public bool ShouldSelectAll => !m_buttonPlayOnly;

    void Awake()
    {
        if (m_buttonSelectAll)
        {
            m_buttonSelectAll.onClick.AddListener(SelectAll);
        }

        if (m_toggleConsentAds)
        {
            m_toggleConsentAds.onValueChanged.AddListener(ConsentAdsChanged);
        }

        if (m_toggleConsentOffers)
        {
            m_toggleConsentOffers.onValueChanged.AddListener(ConsentOffersChanged);
        }

        if (m_toggleConsentOutsideAds)
        {
            m_toggleConsentOutsideAds.onValueChanged.AddListener(ConsentOutsideAdsChanged);
        }

        if (m_linkPrivacyPolicy)
        {
            m_linkPrivacyPolicy.OnLinkClicked += OpenPrivacyPolicy;
        }
    }

    void Start()
    {
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
    }

    void OnDestroy()
    {
        if (m_buttonSelectAll)
        {
            m_buttonSelectAll.onClick.RemoveListener(PrepareCloseAndSelectAll);
        }

        if (m_toggleConsentAds)
        {
            m_toggleConsentAds.onValueChanged.RemoveListener(ConsentAdsChanged);
        }

        if (m_toggleConsentOffers)
        {
            m_toggleConsentOffers.onValueChanged.RemoveListener(ConsentOffersChanged);
        }

        if (m_toggleConsentOutsideAds)
        {
            m_toggleConsentOutsideAds.onValueChanged.RemoveListener(ConsentOutsideAdsChanged);
        }

        if (m_linkPrivacyPolicy)
        {
            m_linkPrivacyPolicy.OnLinkClicked -= OpenPrivacyPolicy;
        }
    }

    public void Present(bool startApp, GdprConsentPopupParam consents, UnityAction<bool> enableValidation, UnityAction<bool> setButtonPlayOnly)
    {
        m_state = State.Presenting;

        m_startApp = startApp;

        // Runs in the Presenting state, so the isOn change events fired here invoke no callbacks.
        SetConsentToggles(consents.Ads, consents.Offers, consents.OutsideAds);

        m_actionSetButtonPlayOnly = setButtonPlayOnly;
        m_actionEnableValidation = enableValidation;

        m_state = State.Edit;

        // Outside app start, this switches to play-only and notifies the host. At app start it
        // requests false, which fires nothing while m_buttonPlayOnly is already false.
        SetButtonPlayOnly(!startApp);
        UpdateValidation();
    }

    public void PrepareCloseAndSelectAll()
    {
        // Entering PrepareClose first means the change events from the toggles below invoke no
        // callbacks.
        m_state = State.PrepareClose;

        SetConsentToggles(true, true, true);
    }

    protected void SetConsentToggles(bool consentAds, bool consentOffers, bool consentOutsideAds)
    {
        if (m_toggleConsentAds)
        {
            m_toggleConsentAds.isOn = consentAds;
        }

        if (m_toggleConsentOffers)
        {
            m_toggleConsentOffers.isOn = consentOffers;
        }

        if (m_toggleConsentOutsideAds)
        {
            m_toggleConsentOutsideAds.isOn = consentOutsideAds;
        }
    }

    protected void SelectAll()
    {
        SetConsentToggles(true, true, true);

        // If every toggle was already on, setting isOn fires no change event, so this explicit
        // call still runs the update.
        ConsentsChanged();
    }

    protected void ConsentAdsChanged(bool value)
    {
        ConsentsChanged();
    }

    protected void ConsentOffersChanged(bool value)
    {
        ConsentsChanged();
    }

    protected void ConsentOutsideAdsChanged(bool value)
    {
        ConsentsChanged();
    }

    protected void ConsentsChanged()
    {
        // Any consent edit during Edit switches the button to play-only.
        SetButtonPlayOnly(true);
        UpdateValidation();
    }

    protected void UpdateValidation()
    {
        if (m_state != State.Edit)
        {
            return;
        }

        // With the app starting and the button in play-only mode, at least one consent must be on:
        // all three off gives false, any one on gives true. In every other case validation is
        // enabled.
        bool enable = m_startApp && m_buttonPlayOnly ? ((m_toggleConsentAds && m_toggleConsentAds.isOn) || (m_toggleConsentOffers && m_toggleConsentOffers.isOn) || (m_toggleConsentOutsideAds && m_toggleConsentOutsideAds.isOn)) : true;

        if (m_actionEnableValidation != null)
        {
            m_actionEnableValidation(enable);
        }
    }

    protected void SetButtonPlayOnly(bool buttonPlayOnly)
    {
        // The callback fires only while editing and only when the value actually changes.
        if (m_state != State.Edit || m_buttonPlayOnly == buttonPlayOnly)
        {
            return;
        }

        m_buttonPlayOnly = buttonPlayOnly;

        if (m_actionSetButtonPlayOnly != null)
        {
            m_actionSetButtonPlayOnly(buttonPlayOnly);
        }
    }

    protected void OpenPrivacyPolicy(string id)
    {
        // Any link in the text opens the same configured privacy policy.
        Magic.Wand.OpenPrivacy(Config.KilooPrivacyPolicy);
    }
}
