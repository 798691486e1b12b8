/*
 * Serializable CommonEvent holding a product string and three integer counts as public fields.
 */
using System;

namespace Game.Events
{
	[Serializable]
	public class ShopEvent : CommonEvent
	{
		public string Product;
		public int CoinsBeforePurchase;
		public int GemsBeforePurchase;
		public int MaxTowerLevelCompleted;
	}
}
