using System;

/// <summary>
/// Times are UTC. DateTime.MinValue stands for "never set": it is invalid and already expired.
/// </summary>
public static class DateTimeExtensions
{
    public static DateTime GetInvalid()
    {
        return DateTime.MinValue;
    }

    public static bool IsValid(this DateTime d)
    {
        return d != DateTime.MinValue;
    }

    public static bool IsExpired(this DateTime d)
    {
        return d <= DateTime.UtcNow;
    }

    /// <summary>
    /// Caps the time to now plus the given seconds, so a clock moved backwards cannot lengthen a
    /// wait. An invalid time stays invalid.
    /// </summary>
    public static DateTime ClampMax(this DateTime d, double seconds)
    {
        DateTime max = DateTime.UtcNow.AddSeconds(seconds);
        return d > max ? max : d;
    }

    /// <summary>
    /// Whole seconds left until the time, rounded up; 0 once it has passed.
    /// </summary>
    public static int SecondsTill(this DateTime d)
    {
        double seconds = Math.Ceiling((d - DateTime.UtcNow).TotalSeconds);
        return seconds > 0 ? (int)Math.Min(seconds, int.MaxValue) : 0;
    }

    public static string ToTimeStampString(this DateTime d)
    {
        return d.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static DateTime GetNextDayMidnight(this DateTime d)
    {
        return d.Date.AddDays(1);
    }
}
