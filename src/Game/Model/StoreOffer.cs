/*
 * Time-limited store offer: the constructor sets the expiry to the current UTC time plus the
 * duration, and whether the offer is active comes from the seconds left until UntilDate.
 */
using System;

namespace Game.Model
{
	[Serializable]
	public class StoreOffer : IDeserializable
	{
		[Obsolete("Deprecated", true)]
		public long UntilUptime { get; internal set; }

		public int PricingTier { get; internal set; }
		public string ReducedBy { get; internal set; }
		public int RewardChestID { get; internal set; }
		public int RewardGems { get; internal set; }
		public int RewardGold { get; internal set; }

		public bool Seen { get; internal set; }
		public DateTime UntilDate { get; internal set; }
		public int DurationInSec { get; internal set; }
		public StoreOfferReason Reason { get; internal set; }

		/// <summary>
		/// Zero or fewer seconds left counts as expired.
		/// </summary>
		public bool IsActive { get { return this.SecondsActive > 0L; } }
		public long SecondsActive
		{
			get
			{
				// Reading this property also reassigns UntilDate through ClampMax with
				// DurationInSec before the remaining seconds are measured, so even a getter call
				// changes state.
				this.UntilDate = this.UntilDate.ClampMax(this.DurationInSec);
				return this.UntilDate.SecondsTill();
			}
		}

		public StoreOffer(long durationInSec)
		{
			this.UntilDate = DateTime.UtcNow.AddSeconds(durationInSec);
			this.DurationInSec = (int)durationInSec;
			this.Seen = false;
			this.PricingTier = 0;
			this.ReducedBy = null;
			this.RewardChestID = 0;
			this.RewardGems = 0;
			this.RewardGold = 0;
		}

		public void PostDeserialize(Model model)
		{
		}
	}
}
