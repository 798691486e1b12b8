/*
 * Analytics event for an in-app purchase, with the product, its cost in USD and the highest tower
 * level completed.
 */
using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class IAPEvent : CommonEvent
	{
		public string Product;
		public int CostInUSD;

        public int MaxTowerLevelCompleted;

		public override void Init()
		{
			base.Init();
		}
	}
}
