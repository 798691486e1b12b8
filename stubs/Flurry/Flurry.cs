// Stand-in for the Flurry analytics SDK (global Flurry, FlurryAndroid, FlurryIOS): takes the session and events and sends nothing.
using System.Collections.Generic;

public sealed class Flurry
{
    public static Flurry Instance { get; } = new Flurry();

    private Flurry()
    {
    }

    public void StartSession(string iOSApiKey, string androidApiKey)
    {
    }

    public void LogEvent(string eventName)
    {
    }

    public void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
    }
}

public static class FlurryAndroid
{
    public static void SetLogEnabled(bool enabled)
    {
    }
}

public static class FlurryIOS
{
    public static void SetDebugLogEnabled(bool enabled)
    {
    }
}
