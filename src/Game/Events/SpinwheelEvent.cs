/*
 * Serializable CommonEvent holding three integer fields: Type, Amount and DoubleButton.
 */
using System;

namespace Game.Events
{
	[Serializable]
	public class SpinwheelEvent : CommonEvent
	{
		public int Type;
		public int Amount;
		public int DoubleButton;
	}
}
