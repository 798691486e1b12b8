/*
 * Base for the serializable analytics events, holding a timestamp, install date, int flags and a
 * player name. Init fills these from the current player; FacebookConnected, TestInstance and
 * TestVariation stay 0 unless a caller sets them.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

namespace Game.Events
{
	[Serializable]
	public class CommonEvent
	{
		public DateTime? Time = null;
		public DateTime? InstallDateTime = null;

		public int FacebookConnected = 0;
		public int TestInstance = 0;
		public int TestVariation = 0;
		public int Debug = 0;

		public string Name = null;

		public virtual void Init()
		{
			Time = System.DateTime.Now;
			InstallDateTime = GameManager.Player.Analytics.InstallDate;
			Debug = UnityEngine.Debug.isDebugBuild ? 1 : 0;
			
            Name = GameManager.Player.UUID;
			// Name falls back to the UUID when the player's name is empty.
			if (GameManager.Player.Name.Length > 0)
			{
				Name = GameManager.Player.Name;
			}
		}
	}
}
