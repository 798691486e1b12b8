using System;

/// <summary>
/// Formats a special offer as one readable line with its id, product, factors, timestamps and
/// redeemable flag, for logging.
/// </summary>
internal static class SpecialOfferExtensions {
	public static string ToLongString(this SpecialOffer offer) {
		var value = String.Format("id:\"{0}\" product:\"{1}\" countFactor:{2:F3} priceFactor:{3:F3} finishedAt:\"{4}\" activatedAt:\"{5}\" redeemable={6}", offer.id, offer.product, offer.countFactor, offer.priceFactor, offer.finishedAt.ToTimeStampString(), offer.activatedAt.ToTimeStampString(), offer.redeemable);      
		return value;
	}
}
