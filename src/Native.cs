// Stands in for the device bridge (the native plug-in for clipboard, device ids, uptime, version, rate-us and vibration).
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Answers from this machine what the phone would answer. There is no store review dialog and no
/// vibration motor here, so callers fall back to their own paths.
/// </summary>
public static class Native
{
    private static bool vibrationPrepared;

    public static string Clipboard { get; set; }

    /// <summary>
    /// Two-letter ISO country code of the machine's region.
    /// </summary>
    public static string DeviceCountry => RegionInfo.CurrentRegion.TwoLetterISORegionName;

    public static string DeviceUUID => SystemInfo.deviceUniqueIdentifier;

    /// <summary>
    /// Seconds since the start on the engine's real-time clock, so a pause is measured in the host's frames.
    /// </summary>
    public static long SystemUptime => (long)Time.realtimeSinceStartup;

    public static string VersionName => typeof(Native).Assembly.GetName().Version.ToString(3);

    /// <summary>
    /// Build number from the version: major × 10000 + minor × 100 + build.
    /// </summary>
    public static int VersionCode
    {
        get
        {
            Version v = typeof(Native).Assembly.GetName().Version;
            return v.Major * 10000 + v.Minor * 100 + v.Build;
        }
    }

    public static bool HasRateUsPopup()
    {
        return false;
    }

    public static void ShowRateUsPopup()
    {
        Log.w("Native: no store review dialog on this device");
    }

    public static void PrepareVibration()
    {
        vibrationPrepared = true;
    }

    public static void PlayVibration()
    {
        Log.d("Native: vibrate (prepared: %@)", vibrationPrepared);
    }

    public static void ReleaseVibration()
    {
        vibrationPrepared = false;
    }
}
