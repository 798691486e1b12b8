/*
 * Holds a store offer with an end time and a duration, and reports whether it is still running
 * from the seconds left until that end time.
 */
using System;
using Game.Model;

public class StoreDeal
{
    public string priceFactor { get; internal set; }
    public string rewardFactor { get; internal set; }

    public bool Seen { get; internal set; }
    public DateTime UntilDate { get; internal set; }
    public int DurationInSec { get; internal set; }
    public int Resource { get; internal set; }
    public StoreOfferReason Reason { get; internal set; }

    public bool IsActive
    {
        get { return SecondsActive > 0L; }
    }

    public long SecondsActive
    {
        get
        {
            // The getter writes the ClampMax result back to UntilDate before measuring, so reading
            // SecondsActive or IsActive can change UntilDate.
            UntilDate = UntilDate.ClampMax(DurationInSec);
            return UntilDate.SecondsTill();
        }
    }

    public StoreDeal()
    {
        // A default deal's end time is set two days before it is created, so it starts with an end
        // date already behind the current UTC time.
        UntilDate = DateTime.UtcNow.AddDays(-2d);
        DurationInSec = 0;
        Seen = false;
        priceFactor = string.Empty;
        rewardFactor = string.Empty;
    }

    public StoreDeal(long durationInSec)
    {
        UntilDate = DateTime.UtcNow.AddSeconds(durationInSec);
        // DurationInSec keeps the int cast of the argument, while UntilDate uses the full long
        // value.
        DurationInSec = (int)durationInSec;
        Seen = false;
        priceFactor = string.Empty;
        rewardFactor = string.Empty;
    }
}
