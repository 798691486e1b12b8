using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class RateUsPopupEvent : CommonEvent
	{
		/// <summary>
		/// The meaning of each value is set by the caller.
		/// </summary>
		public int Result;

		public RateUsPopupEvent()
		{

		}
	}
}
