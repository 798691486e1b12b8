/*
 * Serializable CommonEvent holding an Identifier string plus coin and level counts.
 */
using System;

namespace Game.Events
{
	[Serializable]
	public class UpgradeEvent : CommonEvent
	{
		public string Identifier;
		public int CoinsBeforeUpgrade;
		public int LevelBeforeUpgrade;
	}
}
