using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class QuestStatusEvent : CommonEvent
	{
		public int World;
		public int Q1;
		public int Q2;
		public int Q3;
		
        /// <summary>
        /// Q3 is sent as 1 or 0 rather than a bool.
        /// </summary>
        public QuestStatusEvent(int island, int numStars, int numEnemiesKilled, bool dragonDefeated)
		{
			this.World = island;
			Q1 = numStars;
			Q2 = numEnemiesKilled;
			Q3 = (dragonDefeated?1:0);
		}
	}
}
