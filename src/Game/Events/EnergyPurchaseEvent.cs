/*
 * Analytics event for an energy purchase, with current energy, item, gems before buying and time
 * to next energy.
 */
using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class EnergyPurchaseEvent : CommonEvent
	{
        public int CurrentEnergy;
		public string ItemBought;
		public int GemsBeforePurchase;
        public int TimeUntilNextEnergy;
	}
}
