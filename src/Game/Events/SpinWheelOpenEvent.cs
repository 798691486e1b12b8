using System;

namespace Game.Events
{
	[Serializable]
	public class SpinWheelOpenEvent : CommonEvent
	{
		/// <summary>
		/// 1 when an ad was loaded as the wheel opened, else 0.
		/// </summary>
		public int HasAd;
	}
}
