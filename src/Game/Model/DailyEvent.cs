/*
 * Tracks the player's daily event: the id and date of the last completed event, plus the GameEvent
 * currently held, if any. CurrentStatus derives one of three states from whether that date is
 * valid and expired and whether an event is held. TimeSpanTillNextEvent turns the same date into a
 * countdown. PostDeserialize only forwards to the held event, so its definition objects are
 * rebuilt after loading.
 */
using System;

namespace Game.Model
{

	[Serializable]
	public class DailyEvent : IDeserializable
	{
		public enum Status
		{
			WaitingForEvent,
			Received,
			Cooldown
		}

		private const int SecondsInOneDay = 86400;



		public DailyEvent()
		{
			LastCompletedEventId = 0;
			LastCompletedDate = DateTimeExtensions.GetInvalid();
			EventInProgress = null;
		}


		public int LastCompletedEventId { get; internal set; }

		/// <summary>
		/// With the error flag set to true, any code that references this property fails to
		/// compile; the property itself is still declared.
		/// </summary>
		[System.Obsolete("Deprecated", true)]
		public long LastCompletedUptime { get; internal set; }

		public GameEvent EventInProgress { get; internal set; }

		public DateTime LastCompletedDate { get; internal set; }

		/// <summary>
		/// The cooldown runs until the completion date (a day after the last event) has passed;
		/// without a valid date there is none.
		/// </summary>
		public Status CurrentStatus
		{
			get
			{
				if (!LastCompletedDate.IsValid())
				{
					// With no valid date, the status depends only on whether an event is held.
					return EventInProgress == null ? Status.WaitingForEvent : Status.Received;
				}
				// A valid date that has not expired wins over a held event: even with
				// EventInProgress set, the status stays Cooldown until the date expires.
				return !LastCompletedDate.IsExpired() ? Status.Cooldown
					: EventInProgress == null ? Status.WaitingForEvent : Status.Received;
			}
		}

		public TimeSpan TimeSpanTillNextEvent
		{
			get
			{
				// The getter writes back: LastCompletedDate is replaced by its ClampMax result
				// with one day's seconds before the countdown is read.
				LastCompletedDate = LastCompletedDate.ClampMax(DailyEvent.SecondsInOneDay);
				var countDownInSeconds = LastCompletedDate.SecondsTill();
				// The hours/minutes/seconds constructor normalises large second counts, e.g. 3700
				// seconds gives 1:01:40.
				return new TimeSpan(0, 0, countDownInSeconds);
			}
		}

        public void PostDeserialize(Model model)
        {
            if (EventInProgress != null)
            {
                EventInProgress.PostDeserialize(model);
            }
        }
    }
}
