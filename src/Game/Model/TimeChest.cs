/*
 * Chest that unlocks over time: m_OpenTime stays invalid until StartUnlocking sets it
 * secondsToUnlock ahead or ForceOpen sets it to now, and CurrentStatus compares it with the clock.
 * _definition is not serialized, so after loading, PostDeserialize must look it up again by
 * ChestIdentifier before StartUnlocking or SecondsTillOpening read it.
 */
using System;

namespace Game.Model
{
	[Serializable]
	public class TimeChest : IDeserializable
	{
		public enum Status
		{
			Locked,
			Unlocking,
			ReadyToOpen
		}

		[Obsolete("Deprecated", true)] private long _startedUnlockUptime;
		[NonSerialized] private ChestDefinition _definition;
		[Obsolete("Deprecated", true)] [NonSerialized] private long _readyToOpenUptime;

		private DateTime m_OpenTime = DateTimeExtensions.GetInvalid();

		public int ChestIdentifier { get; internal set; }
		public string notificationKey { get; internal set; }

		public ChestDefinition Definition { get { return this._definition; } }

		public Status CurrentStatus
		{
			get
			{
				// No open time set means unlocking was never started, so a fresh chest is Locked; a
				// forced one opens now.
				if(!m_OpenTime.IsValid())
				{
					return Status.Locked;
				}
				else
				{
					// The chest becomes ready once the open time has passed, with no further call
					// needed.
					return m_OpenTime.IsExpired() ? Status.ReadyToOpen : Status.Unlocking;
				}
			}
		}
		public long SecondsTillOpening
		{
			get
			{
				// Reading this reassigns m_OpenTime through ClampMax with the unlock duration, and
				// it needs _definition to be set.
				m_OpenTime = m_OpenTime.ClampMax(_definition.secondsToUnlock);
				return m_OpenTime.SecondsTill();
			}
		}

		public TimeChest(ChestDefinition chestDefinition)
		{
			this._definition = chestDefinition;
			this.ChestIdentifier = chestDefinition.Identifier;
			m_OpenTime = DateTimeExtensions.GetInvalid();
		}

		public void ForceOpen()
		{
			m_OpenTime = DateTime.UtcNow;
		}

		public void StartUnlocking()
		{
			m_OpenTime = DateTime.UtcNow.AddSeconds(_definition.secondsToUnlock);
		}

		public void PostDeserialize(Model model)
		{
			this._definition = model.definitions.ChestWithID(this.ChestIdentifier);
		}
	}
}
