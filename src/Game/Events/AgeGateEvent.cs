/*
 * Analytics event that adds the player's age, held as a string, to the common event fields.
 */
using System;

namespace Game.Events
{
	[Serializable]
	public class AgeGateEvent : CommonEvent
	{
		public string Age;
	}
}
