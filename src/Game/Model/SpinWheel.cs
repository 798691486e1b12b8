using Game.Container;
using System;

namespace Game.Model
{
  [Serializable]
  public class SpinWheel : IDeserializable
  {
    public enum Status : int
    {
      /// waiting to be locked
      Waiting         = 0,
      /// can be spun
      ReadyToSpin     = 1
    }

    /// <summary>
    /// Kept as obsolete errors so the old fields cannot be used in code.
    /// </summary>
    [Obsolete("Deprecated", true)]
    private long _startedUnlockUptime;
    [Obsolete("Deprecated", true)]
    private long _readyToOpenUptime;
    
    /// <summary>
    /// Invalid open time means the wheel was never locked, which counts as ready.
    /// </summary>
    private DateTime m_OpenTime = DateTimeExtensions.GetInvalid();
    
    public SpinWheel() {}

    /// <summary>
    /// Status of the spin wheel
    /// </summary>
    public Status CurrentStatus
    {
      get 
      { 
        if (!m_OpenTime.IsValid()) return Status.ReadyToSpin;
        return m_OpenTime.IsExpired() ? Status.ReadyToSpin : Status.Waiting; 
      }
    }

    /// <summary>
    /// Retrieves seconds till wheel will be spun
    /// </summary>
    public long SecondsTillOpening
    {
      get 
      {
        // Caps the open time at the configured timer, so the countdown cannot run longer than one
        // timer length. This getter writes to state.
        m_OpenTime = m_OpenTime.ClampMax(GameManager.Cfg.SpinWheelTimer);
        return m_OpenTime.SecondsTill(); 
      }
    }

    /// <summary>
    /// Wheel can be spun right now
    /// </summary>
    public bool CanBeOpened
    {
      get { return CurrentStatus == Status.ReadyToSpin; }
    }
    
    /// <summary>
    /// Starts spin wheel unlocking
    /// </summary>
    public void StartUnlocking()
    {
      // Locks the wheel for the configured number of seconds from now, in UTC.
      m_OpenTime = DateTime.UtcNow.AddSeconds(GameManager.Cfg.SpinWheelTimer);
    }

    public void PostDeserialize(Model model) {}
  }
}
