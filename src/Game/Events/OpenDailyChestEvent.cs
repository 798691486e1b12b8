using System;
using UnityEngine;

namespace Game.Events
{
	[Serializable]
	public class OpenDailyChestEvent : CommonEvent
	{
		public string Rew_Type;
		public int Amount;
		public int Rew_Left;
		public int ConsecutiveDays;
		
        public override void Init()
		{
			base.Init();
		}

        /// <summary>
        /// Builds and sends a daily chest event in one call.
        /// </summary>
        public static void Track(string type, int amount, int rewardsLeft)
        {
            OpenDailyChestEvent gpEvent = new Game.Events.OpenDailyChestEvent();
            gpEvent.Init();
            gpEvent.Rew_Type = type;
            gpEvent.Amount = amount;
            gpEvent.Rew_Left = rewardsLeft;
            // This tracking path always sends -1 for ConsecutiveDays.
            gpEvent.ConsecutiveDays = -1;

            GameManager.Get.TrackEvent("OpenDailyChest", gpEvent, true);
        }
	}
}
