/*
 * Analytics event for buying a gem product. Track creates the event, runs Init for the common
 * fields, sets product and price, then passes it to TrackEvent under the name GemPurchase.
 */
using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class GemPurchaseEvent : CommonEvent
	{
		public string Product;
		public int Price;

        public override void Init()
		{
			base.Init();
		}

        public static void Track(string product, int price)
        {
            GemPurchaseEvent gpEvent = new Game.Events.GemPurchaseEvent();
            gpEvent.Init();
            gpEvent.Product = product;
            gpEvent.Price = price;

            GameManager.Get.TrackEvent("GemPurchase", gpEvent, true);
        }
	}
}
