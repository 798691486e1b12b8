using System;
using Game.Model;

namespace Game.Events
{
	/// <summary>
	/// Sent when a session starts and when it ends. The ad counters are raised by AdManager while
	/// the session runs; UpdateAll takes a fresh snapshot of the player.
	/// </summary>
	[Serializable]
	public class SessionEvent : CommonEvent
	{
		public int InterstitialsWatchedInSession;
		public int InterstitialsClickedInSession;
		public int VideosWatchedInSession;
		public int VideosClickedInSession;

		public int Coins;
		public int Gems;
		public int LevelsCompleted;
		public int MaxTowerLevelCompleted;
		public int SessionCount;

		public void UpdateAll()
		{
			Player player = GameManager.Player;
			if (player == null)
				return;

			Coins = player.Gold;
			Gems = player.Diamonds;
			LevelsCompleted = player.Analytics.TotalBattlesWon;
			SessionCount = player.Analytics.AppSessions;
			Level lastLevel = GameManager.PlayerManager.LastLevel();
			MaxTowerLevelCompleted = lastLevel != null ? lastLevel.ID : 0;
		}
	}
}
