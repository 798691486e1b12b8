using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class QuestCompleteEvent : CommonEvent
	{
		public int Quest_Index;
		public int World_ID;
		
        /// <summary>
        /// Does not call Init; the caller must call it before sending.
        /// </summary>
        public QuestCompleteEvent(int island, int quest)
		{
			Quest_Index = quest;
			World_ID = island;
		}
	}
}
