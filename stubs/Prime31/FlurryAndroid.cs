// Stand-in for the Prime31 Flurry analytics plug-in for Android: the game starts a session and
// logs named events, with or without parameters. This stand-in accepts every call and sends,
// keeps and prints nothing.
using System.Collections.Generic;

public static class FlurryAndroid
{
    public static void onStartSession(string apiKey)
    {
    }

    public static void setLogEnabled(bool enabled)
    {
    }

    public static void logEvent(string eventName, bool isTimed)
    {
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
    {
    }
}
