/*
 * Runs the free pouch timer. m_OpenTime holds when the pouch can next be opened, and its invalid
 * starting value means it is ready at once. Claim restarts the timer for
 * Config.FreePouchUnlockSeconds, marks the pouch new and returns a chest id picked by the player's
 * island. Viewed combines the new flag with readiness.
 */
using System;
using UnityEngine;

namespace Game.Model {
	[Serializable]
	public class FreePouch : IDeserializable
	{
		public enum Status
		{
			Waiting,
			/// <summary>
			/// Closed is an alias with the same value as Waiting (0), so the two compare equal;
			/// Ready is 1.
			/// </summary>
			Closed = Waiting,
			Ready
		}



		[System.Obsolete("Deprecated", true)]
		private int m_StartedUnlockUptime;

        [System.Obsolete("Deprecated", true)]
        private int m_ReadyToOpenUptime;

		/// <summary>
		/// Starts true, so a pouch that is ready on first load reads as not viewed.
		/// </summary>
		private bool m_New = true;

		private DateTime m_OpenTime = DateTimeExtensions.GetInvalid();



        public FreePouch () { }



		public Status CurrentStatus
		{
			get
			{
				if (!m_OpenTime.IsValid())
				{
					return Status.Ready;
				}
				return m_OpenTime.IsExpired() ? Status.Ready
                    : Status.Waiting;
			}
		}

		public int SecondsTillOpening
		{
			get
			{
				// The getter writes back: m_OpenTime is replaced by its ClampMax result with the
				// unlock duration before the seconds are read.
				m_OpenTime = m_OpenTime.ClampMax(Config.FreePouchUnlockSeconds);
				return m_OpenTime.SecondsTill();
			}
		}

		public bool CanBeOpened
		{
			get
			{
				return CurrentStatus == Status.Ready;
			}
		}

		public bool Viewed
		{
			get
			{
                // Reads false only while the pouch is both new and ready; while it is waiting this
                // is always true.
                return !(m_New && CanBeOpened);
			}
            set
            {
                // Writes are ignored while the pouch is waiting, so marking it viewed only sticks
                // once it is ready.
                if (CanBeOpened)
                {
                    m_New = !value;
                }
            }
		}



		public int Claim()
		{
			m_OpenTime = DateTime.UtcNow.AddSeconds(Config.FreePouchUnlockSeconds);
			m_New = true;
			// Island 1 maps to FreePouchChestID itself, and island 3 maps to FreePouchChestID + 2.
			return Config.FreePouchChestID + (GameManager.Player.Island - 1);
		}

		public void PostDeserialize(Model model)
		{
		}

	}
}
