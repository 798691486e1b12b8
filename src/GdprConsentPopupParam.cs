/*
 * Holds three GDPR consent choices (ads, offers, outside ads), set here only by the constructor,
 * and exposes each both as a bool and mapped to Player.GdprConsentStatus. Instances compare by
 * value through Equals, GetHashCode and the equality operators.
 */
using System;
using Game.Model;

public class GdprConsentPopupParam
{
	protected bool m_ads;
	protected bool m_offers;
    protected bool m_outsideAds;

	/// <summary>
	/// All three flags stay false, so every status property reports Refused.
	/// </summary>
	public GdprConsentPopupParam()
	{
	}

    public GdprConsentPopupParam(bool consentAds, bool consentOffers, bool outsideAds)
	{
		m_ads = consentAds;
		m_offers = consentOffers;
        m_outsideAds = outsideAds;
	}

	public bool Ads { get { return m_ads; } }
	
	public bool Offers { get { return m_offers; } }

    public bool OutsideAds { get { return m_outsideAds; } }

	public Player.GdprConsentStatus PlayerStatusAds { get { return ToPlayerStatus(m_ads); } }
	
	public Player.GdprConsentStatus PlayerStatusOffers { get { return ToPlayerStatus(m_offers); } }

	public Player.GdprConsentStatus PlayerStatusOutsideAds { get { return ToPlayerStatus(m_outsideAds); } }

	public override bool Equals(object obj)
	{
		GdprConsentPopupParam p = obj as GdprConsentPopupParam;
		if (ReferenceEquals(p, null))
		{
			return false;
		}
		return m_ads == p.m_ads && m_offers == p.m_offers && m_outsideAds == p.m_outsideAds;
	}

	public override int GetHashCode()
	{
		// Each flag sets its own bit, so the eight combinations hash to distinct values 0–7; for
		// example, ads and outside ads true gives 1|4 = 5.
		return (m_ads ? 1 : 0) | (m_offers ? 2 : 0) | (m_outsideAds ? 4 : 0);
	}

	public static bool operator ==(GdprConsentPopupParam a, GdprConsentPopupParam b)
	{
		// Two nulls compare equal and one null compares unequal; this check runs before a.Equals,
		// so Equals is never called on a null reference.
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return ReferenceEquals(a, b);
		}
		return a.Equals(b);
	}

	public static bool operator !=(GdprConsentPopupParam a, GdprConsentPopupParam b)
	{
		return !(a == b);
	}

	protected Player.GdprConsentStatus ToPlayerStatus(bool consent)
	{
		// False always maps to Refused.
		return consent ? Player.GdprConsentStatus.Accepted : Player.GdprConsentStatus.Refused;
	}
}
