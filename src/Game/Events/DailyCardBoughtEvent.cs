/*
 * Analytics event for one daily card purchase: card ID, price, currency type and amount bought.
 */
using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class DailyCardBoughtEvent : CommonEvent
	{
		public int Card_id;
        public int Price;
        public string Price_type;
        public int Amount;
	}
}
